// Rooms sort their events by this order, so the talking kinds come before battles.
// The first value is the type of a plain chat event that no tag has typed.
public enum DungeonEventType
{
	RandomRoll,
	Option,
	MultilineOption,
	Roll,
	Treasure,
	Trap,
	Battle,
	ChangeFloor,
}
