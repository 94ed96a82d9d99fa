// Builds the texts of the questions and alerts that several screens show about items.
public static class LanguageHelper
{
	public static void QuestionUseItem(Item item, out string title, out string question)
	{
		title = Language.Get("Item_Use_Title", "Interface");
		question = Language.Get("Item_Use_Question", "Interface").Replace("[item]", "[22AA22]" + item.ItemName() + "[-]");
	}

	public static void AlertItemUseNotPossible(Item item, out string title, out string warning)
	{
		title = Language.Get("Item_Use_NotPossible_Title", "Interface");
		warning = Language.Get("Item_Use_NotPossible_Text", "Interface").Replace("[item]", "[22AA22]" + item.ItemName() + "[-]");
	}
}
