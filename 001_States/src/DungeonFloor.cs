/*
 * A serializable record of one dungeon floor: its rooms, visited room ids, unique items and cell
 * grid.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DungeonFloor
{
    public int floorIndex;
    public List<int> visitedRooms = new List<int>();
    public List<Item> uniqueItems;

    public List<DungeonRoom> rooms;
    public int[,] _cells;
}
