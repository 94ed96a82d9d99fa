/// <summary>
/// What a dungeon sub event does after its chats (DungeonSubEvent.dungeonEventType).
/// </summary>
public enum DungeonSubEventType
{
	DungeonEvent,
	Battle,
	Treasure,
	Trap,
	Item,
	EndRoom,
}
