// How a place is reached from another one on the map.
public enum TravelMethod
{
	ByRoad,
	ByAir,
	ByTeleport,
}
