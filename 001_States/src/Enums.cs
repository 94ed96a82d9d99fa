// Older spelling of the game's enums, kept for the code that names them through Enums.
public static class Enums
{
	public static class QuestType
	{
		public const global::QuestType Travel = global::QuestType.Travel;
		public const global::QuestType Dungeon = global::QuestType.Dungeon;
		public const global::QuestType Craft = global::QuestType.Craft;
	}
}
