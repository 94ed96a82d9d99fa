/// <summary>
/// What a dungeon sub event grants or does; with None, HasReward is false.
/// </summary>
public enum DungeonRewardType
{
	None,
	Item,
	Gold,
	XP,
	Heal,
	HealEnergy,
	Damage,
	DamageEnergy,
	ShowMap,
	RemoveTraps,
	Battle,
	ExitDungeon,
}
