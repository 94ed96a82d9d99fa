/// <summary>
/// Quest place identifiers: throne room, steam flats, ending, or None.
/// </summary>
public enum QuestPlaces
{
	None,
	Place_ThroneRoom,
	Place_SteamFlats,
	Place_Ending,
}
