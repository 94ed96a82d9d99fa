/*
 * Quest kinds, usable anywhere as QuestType through a global using alias.
 */
global using QuestType = Enums.QuestType;

namespace Enums
{
	public enum QuestType
	{
		Battle,
		Waves,
		Collect,
		Slay,
		Kill,
		Craft,
		Deliver,
		Rescue,
		Escort,
		Bribe,
		Travel,
		Dungeon,
		Option,
		CutScene,
		Credits,
	}
}
