using System.Collections.Generic;
/// <summary>
/// A simple helper to save the current dungeon status as GO do not hold states on save.
/// </summary>
public class DungeonRoomsHelper
{
  public string dungeonName;
  public List<DungeonRoom> dungeonRooms;
  public List<int> eventRooms;
  public List<int> visitedRooms;
  public int currentRoom;

  public DungeonRoomsHelper()
  {
  }
}
