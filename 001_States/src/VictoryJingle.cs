// The jingle the victory panel plays when it opens.
public enum VictoryJingle
{
	Normal,
	Boss,
	Quest,
	Treasure,
}
