// The music a place plays (MediaLibrary.PlayPlaceMusic).
public enum PlaceMusic
{
	Forest,
	Plains,
	Village,
	Dungeon,
	Gloomy,
	BigTown,
	Desert,
	Tavern,
	Credits,
}
