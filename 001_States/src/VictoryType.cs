// What the victory panel is showing the rewards of.
public enum VictoryType
{
	Battle,
	Treasure,
	Quest,
	SecretEncounter,
}
