/// <summary>
/// Where a dungeon event came from (DungeonEvent.source): Generated, DEC, EndEvents or Quest.
/// </summary>
public enum DRESource
{
	Generated,
	DEC,
	EndEvents,
	Quest,
}
