// Builds the texts of the questions and alerts shown when an item is to be used.
public static class LanguageHelper
{
	public static void QuestionUseItem(Item item, out string title, out string question)
	{
		title = Language.Get("UseItem_Question_Title", "Interface");
		question = Language.GetWithParams("UseItem_Question_Message", "Interface", new object[] { item.ItemName() });
	}

	public static void AlertItemUseNotPossible(Item item, out string title, out string warning)
	{
		title = Language.Get("UseItem_NotPossible_Title", "Interface");
		warning = Language.GetWithParams("UseItem_NotPossible_Message", "Interface", new object[] { item.ItemName() });
	}
}
