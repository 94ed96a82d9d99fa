/*
 * Saves the state of a dungeon as a protobuf-net object tree. A Dungeon holds the current floor
 * and room position and a list of DungeonFloors. Each floor holds DungeonRooms with their map-icon
 * layout, cells and events. The classes are plain property bags with no logic, and none has a
 * constructor, so every list starts null until a caller assigns one. The ProtoMember tags, not the
 * property names, decide the stored layout, so a tag must not be changed or reused once saves
 * exist.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
    [ProtoContract()]
    public class Dungeon
    {
        private string placeName;
		private int roomIndex;
		private int floorIndex;
		private bool showMap;
        private bool isQuestDungeon;
        private List<DungeonFloor> floors;
        private bool trapRemoved;

        [ProtoMember(1)]
        public string PlaceName
        {
            get { return placeName; }
            set { placeName = value; }
        }

		/// <summary>
		/// Together with FloorIndex, this is the current position. Both are plain ints and are not
		/// checked against Floors here.
		/// </summary>
		[ProtoMember(2)]
		public int RoomIndex
		{
			get { return roomIndex; }
			set { roomIndex = value; }
		}

		[ProtoMember(3)]
		public int FloorIndex
		{
			get { return floorIndex; }
			set { floorIndex = value; }
		}

		[ProtoMember(4)]
		public bool ShowMap
		{
			get { return showMap; }
			set { showMap = value; }
		}

        [ProtoMember(5)]
        public bool IsQuestDungeon
        {
			get { return isQuestDungeon; }
			set { isQuestDungeon = value; }
		}

        /// <summary>
        /// This is null by default. Protobuf-net also leaves it null when reading a save whose list
        /// had no entries, so readers should check it before use.
        /// </summary>
        [ProtoMember(6)]
        public List<DungeonFloor> Floors
        {
            get { return floors; }
            set { floors = value; }
        }

        [ProtoMember(7)]
        public bool TrapRemoved
        {
            get { return trapRemoved; }
            set { trapRemoved = value; }
        }

	}

    [ProtoContract()]
    public class DungeonFloor
    {
        private int _floorIndex;
        private List<Item> _uniqueItems;
        private List<DungeonRoom> _rooms;
        private List<int> _visitedRooms;

        [ProtoMember(1)]
        public int floorIndex
        {
            get { return _floorIndex; }
            set { _floorIndex = value; }
        }

        [ProtoMember(2)]
        public List<Item> uniqueItems
        {
            get { return _uniqueItems; }
            set { _uniqueItems = value; }
        }

        [ProtoMember(3)]
        public List<DungeonRoom> rooms
        {
            get { return _rooms; }
            set { _rooms = value; }
        }

        /// <summary>
        /// This is a plain List, so duplicate room numbers are not prevented.
        /// </summary>
        [ProtoMember(4)]
        public List<int> visitedRooms
        {
            get { return _visitedRooms; }
            set { _visitedRooms = value; }
        }
    }


    [ProtoContract()]
    public class DungeonRoom
    {
        private int _roomId;
        private int _roomSize;
        private bool _isEntrance;
        private int _roomType;
        /// <summary>
        /// Neighbours are stored as ints rather than DungeonRoom references, so each room is
        /// written once and the saved tree has no cycles.
        /// </summary>
        private List<int> _nearbyRooms;
        private List<DungeonEvent> _dungeonEvents;
        /// <summary>
        /// Cell compares by coordinates, so Contains or IndexOf on this list finds a cell by its x
        /// and y.
        /// </summary>
        private List<Cell> _ownCells;
        private bool _rotateIconForDoor;
        private bool _showdoor;
        private bool _rotateIconForDoorInside;
        private float _iconPosX;
        private float _iconPosY;
        private float _iconPosDoorX;
        private float _iconPosDoorY;



        [ProtoMember(1)]
        public int roomId
        {
            get { return _roomId; }
            set { _roomId = value; }
        }

        [ProtoMember(2)]
        public int roomSize
        {
            get { return _roomSize; }
            set { _roomSize = value; }
        }

        [ProtoMember(3)]
        public bool isEntrance
        {
            get { return _isEntrance; }
            set { _isEntrance = value; }
        }

        [ProtoMember(4)]
        public int roomType
        {
            get { return _roomType; }
            set { _roomType = value; }

        }

        [ProtoMember(5)]
        public List<int> nearbyRooms
        {
            get { return _nearbyRooms; }
            set { _nearbyRooms = value; }
        }

        [ProtoMember(6)]
        public List<DungeonEvent> dungeonEvents
        {
            get { return _dungeonEvents; }
            set { _dungeonEvents = value; }
        }

        [ProtoMember(7)]
        public List<Cell> ownCells
        {
            get { return _ownCells; }
            set { _ownCells = value; }
        }

        /// <summary>
        /// Property names differ from their backing fields. rotateIcon uses _rotateIconForDoor,
        /// rotateDoor uses _rotateIconForDoorInside, and doorIconX/Y use _iconPosDoorX/Y. Only the
        /// tag numbers reach the save, so renaming either side leaves stored data readable.
        /// </summary>
        [ProtoMember(8)]
        public bool rotateIcon
        {
            get { return _rotateIconForDoor; }
            set { _rotateIconForDoor = value; }
        }

        [ProtoMember(9)]
        public bool showdoor
        {
            get { return _showdoor; }
            set { _showdoor = value; }
        }


        [ProtoMember(10)]
        public bool rotateDoor
        {
            get { return _rotateIconForDoorInside; }
            set { _rotateIconForDoorInside = value; }
        }

        /// <summary>
        /// The icon and door-icon positions are floats, and no unit or range is enforced here.
        /// </summary>
        [ProtoMember(11)]
        public float iconPosX
        {
            get { return _iconPosX; }
            set { _iconPosX = value; }
        }

        [ProtoMember(12)]
        public float iconPosY
        {
            get { return _iconPosY; }
            set { _iconPosY = value; }
        }

        [ProtoMember(13)]
        public float doorIconX
        {
            get { return _iconPosDoorX; }
            set { _iconPosDoorX = value; }
        }

        [ProtoMember(14)]
        public float doorIconY
        {
            get { return _iconPosDoorY; }
            set { _iconPosDoorY = value; }
        }

    }


    /// <summary>
    /// Holds one room event as three ints and a string; nothing here validates them.
    /// </summary>
    [ProtoContract()]
    public class DungeonEvent
    {
        private int _dungeonEventType;
        private int _DECID;
        private int _source;
        private string _stacked;

        [ProtoMember(1)]
        public int dungeonEventType
        {
            get { return _dungeonEventType; }
            set { _dungeonEventType = value; }
        }

        [ProtoMember(2)]
        public int DECID
        {
            get { return _DECID; }
            set { _DECID = value; }
        }

        [ProtoMember(3)]
        public int source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// Stays null until set. Protobuf-net writes nothing for a null string, so it reads back as
        /// null.
        /// </summary>
        [ProtoMember(4)]
        public string stacked
        {
            get { return _stacked; }
            set { _stacked = value; }
        }
    }
}
