/// <summary>
/// Kinds of secret encounter, from options and battles to dungeons.
/// </summary>
public enum SecretEncounterType
{
	Options,
	Battle,
	AttributeRoll,
	Treasure,
	Riddle,
	TravelTime,
	Dungeon,
}
