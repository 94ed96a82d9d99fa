/*
 * Data for a single dungeon room: its events and current event, its neighbours and cells, and its
 * map icon and door settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonRoom
{
    public int roomId;
    public int roomSize;
    public string background;
    public bool isEntrance = false;
    public int roomType = 0;
    public List<DungeonRoom> nearbyRooms;
    public List<DungeonEvent> dungeonEvents;
    public DungeonEvent currentEvent = null;
    public int currentEventIndex = 0;
    public List<SaveData.Cell> openNearbyNeigbours;
    public List<SaveData.Cell> ownCells;
    public Vector2 iconPos;
    public string spritename, childspritename;
    public bool rotateIcon;
    public Vector2 doorIcon;
    public bool showdoor, rotateDoor;

    /// <summary>
    /// False for a null or empty event list.
    /// </summary>
    public bool HasEvents
    {
        get { return dungeonEvents != null && dungeonEvents.Count > 0; }
    }
    /// <summary>
    /// Looks at the current event's own nested list; false when there is no current event.
    /// </summary>
    public bool HasSubEvents
    {
        get { return currentEvent != null && currentEvent.dungeonEvents != null && currentEvent.dungeonEvents.Count > 0; }
    }
}
