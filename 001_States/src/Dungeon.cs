/*
 * Runs a multi-floor dungeon place. Start either rebuilds a saved layout from SaveData or
 * generates each floor by packing big (2x2), medium (2x1) and small (1x1) rooms onto an integer
 * cell grid, linking neighbours, and adding an end room, a ladder room and random events; it then
 * enters a room. Entering a room plays its events in order through coroutines: MoveToNextEvent
 * shows an event's chat, and ChatEnded (also called back by the chat manager) picks a sub-event by
 * option, dice roll or chance, then resolves battles, treasures, traps, items and rewards.
 * Progress is held in each room's roomType and each floor's visitedRooms. roomType doubles as the
 * index of the next event and is set to 5 once the room is cleared, and progress is saved through
 * SaveManager when a room clears. Trap outcomes are kept in _battleEffects and applied as
 * conditions when a later battle in the same room starts, while AllowMasterMenu locks the master
 * menu as events run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Dungeon : Place 
{
	public Quest DungeonQuest;
	public List<DungeonFloor> floors; //each floor is 4x4 grid for spawnin rooms
	public int trapsProbability = 20;
	public int battlesProbability = 20;
	public int eventsProbability = 20;
	public int treasuresProbability = 20;
	public string dungeonMap;
	public int bigRooms;
	public bool showMap = true;
	public int floorCount;
	public List<string> backgrounds;
	/// <summary>
	/// roomIndex and previousRoom index currentFloor.rooms; generation gives each room the roomId
	/// rooms.Count, so an id is also its index. GoToRoom shifts roomIndex into previousRoom, and
	/// HaveBattle returns there after a fled or lost battle.
	/// </summary>
	public int roomIndex{get;set;}
	public int previousRoom{get;set;}
	public int floorIndex{get;set;} // current floor index
	public DungeonFloor currentFloor
	{
		get
		{
			// Returns null instead of throwing when floors is unset or floorIndex is out of range,
			// e.g. -1 or floors.Count; currentRoom below is null-safe in the same way for
			// roomIndex.
			if(floors!= null && floorIndex >= 0 && floorIndex < floors.Count)
			{
				return floors[floorIndex];
			}
			return null;
		}
	}
	public DungeonRoom currentRoom
	{
		get
		{
			if(currentFloor!=null && currentFloor.rooms != null && roomIndex >= 0 && roomIndex < currentFloor.rooms.Count)
			{
				return currentFloor.rooms[roomIndex];
			}
			else
			{
				return null;
			}
		}
	}
	public float powerlevelModifier;
	public bool trapsRemoved;
	bool _allowMasterMenu = true;
	/// <summary>
	/// Setting the flag also pushes it to MasterManager.Instance.IsAvailable, so the master menu is
	/// blocked while room events run; HandleAvailableSetTo re-asserts it if another caller changes
	/// availability.
	/// </summary>
	bool AllowMasterMenu
	{
		get{ return _allowMasterMenu;}
		set{_allowMasterMenu = value; MasterManager.Instance.IsAvailable = _allowMasterMenu;}
	}
	public string graphicsSetName;
	public List<DungeonEvent> endEvents;
	/// <summary>
	/// Indexed by floor number: Start fills it with floorCount nulls and CreateEndEventsForQuests
	/// replaces them, so a floor with no matching quest end event keeps null and its end room gets
	/// no end event.
	/// </summary>
	List<DungeonEvent> _questEndEvents; // same as endevents but quest endings
	public List<Character> dungeonBoss;
	bool _dungeonStarted;
	public string FloorText
	{
		get
		{
			string text = placeName;
			// Adds the 1-based level only for multi-floor dungeons, e.g. floorIndex 1 with
			// floorCount 3 gives placeName + " - Level 2"; a single-floor dungeon shows just
			// placeName.
			if(floorCount >1)
			{
				text += " - Level " + (floorIndex+1);
			}
			return text;
		}
	}
	public bool IsQuestDungeon
	{
		get
		{
			// True only while the current quest is of type Dungeon and reports IsAtDestination, so
			// the same Dungeon behaves as a quest dungeon or not depending on quest state when
			// each check runs.
			return (GameManager.Instance.CurrentQuest!=null && GameManager.Instance.CurrentQuest.questType == QuestType.Dungeon && GameManager.Instance.CurrentQuest.IsAtDestination);
		}
	}
	public bool ShowDungeonIcon
	{
		get
		{
			// The icon shows when no quest is tied to the dungeon, when that quest is completed,
			// or when it is the current quest, matched by QuestNameId.
			if(DungeonQuest == null)
			{
				return true;
			}
			else if(GameManager.Instance.IsQuestCompleted(DungeonQuest.QuestNameId())||(GameManager.Instance.CurrentQuest!=null && GameManager.Instance.CurrentQuest.QuestNameId() == DungeonQuest.QuestNameId()))
			{
				return true;
			}
			return false;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		// make it able to travel anywhere you can travel to from dungeon
		for(int i = 0; i<5; i++)
			{
				GameManager.Instance.AddPlaceVisited(gameObject.name);
			}
		// Created here, not at declaration; EnterRoom clears it on every entry, so Start must run
		// before the first GoToRoom.
		_battleEffects = new List<BattleCondition>();
		
		// Start appends one entry per floor to endEvents before loading or generating, since
		// AddEndEventToThisDungeon reads endEvents[floor.floorIndex] and LoadPreviousDungeon looks
		// saved end events up by index.
		if(endEvents == null)
		{
			endEvents = new List<DungeonEvent>();
		}
		
		
		// Quest dungeons take per-floor end events from the quest; other dungeons get a null slot
		// per floor except the last, which holds a generated boss battle when dungeonBoss has
		// entries.
		if(IsQuestDungeon)
		{
			_questEndEvents = new List<DungeonEvent>();
			for(int i = 0; i < floorCount; i++)
			{
				_questEndEvents.Add(null);
			}
			CreateEndEventsForQuests();
		}
		else
		{
			//create random battle end events when dungeon is not quest dungeon...
			for(int i = 0; i < floorCount; i++)
			{
				if(floorCount-1 == i && dungeonBoss != null && dungeonBoss.Count > 0)
				{
					DungeonEvent tempEvent = new DungeonEvent();
					tempEvent.dungeonEventType = DungeonEventType.Battle;
					DungeonSubEvent tempSubEvent = new DungeonSubEvent();
					tempSubEvent.dungeonEventType = DungeonSubEventType.Battle;
					// Builds the string HaveBattle parses: bosses named A and B give
					// "[Battle][A][B]", which becomes one monster per bracketed name.
					tempSubEvent.eventAttribute1 = "[Battle]";
					for(int j = 0; j < dungeonBoss.Count; j++)
					{
						tempSubEvent.eventAttribute1 += "[" + dungeonBoss[j].name + "]";
					}
					tempSubEvent.chats = new List<Chat>();
					tempSubEvent.chats.Add(DungeonEventsContainer.Instance.bossbattleChats.GetRandomItem());
					tempEvent.dungeonEvents.Add(tempSubEvent);
					// DECID -1 with source EndEvents marks it as coming from endEvents;
					// AddEndEventToThisDungeon later sets DECID to the floor index so a save can
					// find it again.
					tempEvent.DECID = -1;
					tempEvent.source = DRESource.EndEvents;
					endEvents.Add(tempEvent);
				}
				else
				{
					endEvents.Add(null);
				}
			}
		}
		// The screen is looked up first, but CreateDungeonVisuals runs only after the floors
		// exist.
		DungeonScreen ds = ScreenHelper.Instance.GetScreen("Panel-Dungeon").GetComponent<DungeonScreen>();
		// A matching save restores the old layout and position; otherwise fresh floors are
		// generated and the party starts in room 0 of floor 0, floorIndex being 0 by default.
		if(!LoadPreviousDungeon())
		{
			CreateFloors(floorCount);
			GoToRoom(0);
		}
		else
		{
			// Marking a loaded run as started keeps DungeonScreenOpened from reporting
			// StartedDungeon again for it.
			_dungeonStarted = true;
		}
		ds.CreateDungeonVisuals();
	}
	public void DungeonScreenOpened()
	{
		// Reports the start to StatsCenter once per instance, on the first screen opening of a
		// freshly generated run.
		if(!_dungeonStarted)
		{
			StatsCenter.StartedDungeon();
		}
		_dungeonStarted = true;
	}
	/// <summary>
	/// Restores floors, rooms, neighbour links and events from SaveManager's CurrentDungeon only
	/// when the current place object has a Dungeon, the saved PlaceName equals GameManager's Place
	/// and the saved quest flag equals IsQuestDungeon; otherwise returns false so Start generates a
	/// new layout.
	/// </summary>
	bool LoadPreviousDungeon()
	{
	    // check if we have previous dungeon, and it is for us, and same level as this dungeon
		if(GameManager.Instance.placeGO.GetComponent<Dungeon>()!=null)
		{
			SaveData.Dungeon prevSavedDungeon = SaveManager.Instance.CampaignSave.CurrentDungeon;
			if(prevSavedDungeon!=null && prevSavedDungeon.PlaceName == GameManager.Instance.Place && IsQuestDungeon == prevSavedDungeon.IsQuestDungeon)
			{
				roomIndex = prevSavedDungeon.RoomIndex;
				floorIndex = prevSavedDungeon.FloorIndex;
				showMap = prevSavedDungeon.ShowMap;
				trapsRemoved = prevSavedDungeon.TrapRemoved;
				floors = new List<DungeonFloor>();
				foreach(SaveData.DungeonFloor savedFloor in prevSavedDungeon.Floors)
				{
					DungeonFloor floor = new DungeonFloor();
					floor.floorIndex = savedFloor.floorIndex;
					floor.visitedRooms = savedFloor.visitedRooms;
					if(floor.visitedRooms == null)
					{
						floor.visitedRooms = new List<int>();
					}
					floor.rooms = new List<DungeonRoom>();
					// The grid is recreated at the size generation would use for bigRooms; it is
					// not refilled from the saved rooms' ownCells.
					_bigrooms = bigRooms;
					_mediumrooms = _bigrooms*2 + 1;
					_smallrooms = _bigrooms*3 + 2;
					int gridCoef = (_bigrooms+_mediumrooms+_smallrooms)*2;
					floor._cells = new int[gridCoef,gridCoef];
					for(int i = 0; i < floor._cells.GetUpperBound(0); i++)
					{
						for(int j = 0; j < floor._cells.GetUpperBound(1); j++)
						{
							floor._cells[i,j] = -1;
						}
					}
					
					foreach(SaveData.DungeonRoom savedRoom in savedFloor.rooms)
					{
						DungeonRoom room = new DungeonRoom();
						room.ownCells = savedRoom.ownCells;
						room.openNearbyNeigbours = new List<SaveData.Cell>();
						room.dungeonEvents = new List<DungeonEvent>();
						room.nearbyRooms = new List<DungeonRoom>();
						room.roomId = savedRoom.roomId;
						room.isEntrance = savedRoom.isEntrance;
						// Backgrounds are not saved, so a reloaded room gets a fresh random one.
						room.background = backgrounds.GetRandomItem();
						room.roomSize = savedRoom.roomSize;
						room.roomType = savedRoom.roomType;
						room.rotateIcon = savedRoom.rotateIcon;
						room.rotateDoor = savedRoom.rotateDoor;
						room.showdoor = savedRoom.showdoor;
						room.iconPos = new Vector2(savedRoom.iconPosX, savedRoom.iconPosY);
						room.doorIcon = new Vector2(savedRoom.doorIconX, savedRoom.doorIconY);
						// Sprite names are derived again from roomSize and rotateIcon instead of
						// being saved.
						SetRoomGraphics(room);
						if(savedRoom.dungeonEvents!=null)
						{
							foreach(SaveData.DungeonEvent evt in savedRoom.dungeonEvents)
							{
								// Saved events keep only DECID, source and type. Container events
								// are cloned back from the DungeonEventsContainer list for their
								// type at index DECID, end and quest events come from the
								// per-floor lists built in Start, and anything else, such as a
								// generated ChangeFloor, is rebuilt as a blank event of the saved
								// type.
								int id = evt.DECID;
								DRESource source = (DRESource)evt.source;
								DungeonEventType evtype = (DungeonEventType)evt.dungeonEventType;
								DungeonEvent tempEvent;
								if(source == DRESource.DEC)
								{
									switch(evtype)
									{
									case DungeonEventType.Trap:
										tempEvent = DungeonEventsContainer.Instance.traps[id].Clone();
										break;
									case DungeonEventType.Battle:
										tempEvent = DungeonEventsContainer.Instance.battles[id].Clone();
										// Battles and treasures also restore stacked and copy it
										// into every sub-event's eventAttribute2, as CreateRooms
										// did when stacking.
										tempEvent.stacked = evt.stacked;
										tempEvent.dungeonEvents.ForEach(X=>X.eventAttribute2 = tempEvent.stacked);
										break;
									case DungeonEventType.Treasure:
										tempEvent = DungeonEventsContainer.Instance.treasures[id].Clone();
										tempEvent.stacked = evt.stacked;
										tempEvent.dungeonEvents.ForEach(X=>X.eventAttribute2 = tempEvent.stacked);
										break;
									default:
										tempEvent = DungeonEventsContainer.Instance.events[id].Clone();
										break;
									}
								}
								else if(source == DRESource.EndEvents)
								{
									tempEvent = endEvents[id];
									tempEvent.DECID = id;
									tempEvent.source = source;
								}
								else if(source == DRESource.Quest && IsQuestDungeon)
								{
									tempEvent = _questEndEvents[id];
									tempEvent.DECID = id;
									tempEvent.source = source;
								}
								else
								{
									tempEvent = new DungeonEvent();
									tempEvent.dungeonEventType = evtype;
									tempEvent.DECID = id;
									tempEvent.source = source;
								}
								room.dungeonEvents.Add(tempEvent);
							}
						}
						floor.rooms.Add(room);
					}
					// Links are restored in a second pass because saved nearbyRooms are indexes
					// into the floor's rooms, which must all exist first.
					for(int i = 0; i< floor.rooms.Count; i++)
					{
						if(savedFloor.rooms[i].nearbyRooms!=null)
						{
							for(int j=0; j<savedFloor.rooms[i].nearbyRooms.Count; j++)
							{
								floor.rooms[i].nearbyRooms.Add(floor.rooms[savedFloor.rooms[i].nearbyRooms[j]]);
							}
						}
					}
					floors.Add(floor);
				}
				// Fresh copies of the chat pools are taken so EnterRoom and ChatEnded can draw
				// random lines from them.
				_emptyRoomChat = new List<Chat>(DungeonEventsContainer.Instance.emptyRoomChats);
				_nextEventChat = new List<Chat>(DungeonEventsContainer.Instance.nextEventChats);
				// roomIndex already holds the saved room, so GoToRoom records that same room as
				// previousRoom.
				GoToRoom(roomIndex);
				return true;
			}
		}
		return false;
	}
	#region AvailableRegion
	/// <summary>
	/// Subscribes only while enabled, so a disabled dungeon stops overriding master menu
	/// availability.
	/// </summary>
	void OnEnable()
	{
		MasterManager.AvailableSetTo += HandleAvailableSetTo;
	}
	void OnDisable()
	{
		MasterManager.AvailableSetTo -= HandleAvailableSetTo;
	}
	void HandleAvailableSetTo (bool obj)
	{
		// When another caller sets availability differently from AllowMasterMenu, the dungeon's
		// own value is pushed back.
		if(obj != AllowMasterMenu)
		{
			MasterManager.Instance.IsAvailable = AllowMasterMenu;
		}
	}
	#endregion
	/// <summary>
	/// Reports completion when every floor's visitedRooms count equals its rooms count; GoToRoom
	/// adds each index once, which keeps the counts comparable.
	/// </summary>
	void CheckIfAllRoomsVisited ()
	{
		
		bool visitedALL = true;
		foreach(DungeonFloor floor in floors)
		{
			Debug.Log("Visited rooms: " + floor.visitedRooms.Count + " Floor Rooms: " + floor.rooms.Count);
			if(floor.visitedRooms.Count != floor.rooms.Count)
			{
				visitedALL = false;
			}
		}
		if(visitedALL)
		{
			Debug.Log("Report to Stats Center Dungeon Completed");
			StatsCenter.DungeonCompleted();
		}
	}
	/// <summary>
	/// Each floorIndex is set before CreateRooms, which uses it to decide on an entrance room, and
	/// AddEndEventToThisDungeon uses it to decide on a ladder room.
	/// </summary>
	void CreateFloors (int fcount)
	{
		floors = new List<DungeonFloor>();
		for(int i = 0; i < fcount; i ++)
		{
			DungeonFloor floor = new DungeonFloor();
			floor.floorIndex = i;
			CreateRooms(bigRooms, floor);
			floors.Add(floor);
		}
	}
	#region Rooms
	/// <summary>
	/// Remaining room counts per size for the floor being built: CreateRooms sets them, the first
	/// room and CreateRoom decrement them, and UpdateAvailableSizes turns them into _availabeSizes.
	/// </summary>
	int _bigrooms;
	int _mediumrooms;
	int _smallrooms;
	List<int> _availabeSizes = new List<int>();
	
	/// <summary>
	/// The number is relative, and it tells how many medium rooms are the same size as big room, and so on
	/// </summary>
	/// <param name="roomCount">
	/// A <see cref="System.Int32"/>
	/// </param>
	void CreateRooms (int roomCount, DungeonFloor floor)
	{
		// Counts derive from the big-room count: bigRooms 2 gives 2 big, 5 medium and 8 small
		// rooms and a grid side of (2+5+8)*2 = 30 cells, with the first room placed near the
		// centre.
		_bigrooms = roomCount;
		_mediumrooms = _bigrooms*2 + 1;
		_smallrooms = _bigrooms*3 + 2;
		
		int gridCoef = (_bigrooms+_mediumrooms+_smallrooms)*2;
		
		floor.rooms = new List<DungeonRoom>();
		// A cell holds the roomId of its owner, and -1 marks it free; placement and
		// CheckNearbyCells test for -1.
		floor._cells = new int[gridCoef,gridCoef];
		for(int i = 0; i < floor._cells.GetUpperBound(0); i++)
		{
			for(int j = 0; j < floor._cells.GetUpperBound(1); j++)
			{
				floor._cells[i,j] = -1;
			}
		}
		UpdateAvailableSizes();
		int startId = 0;
		// Floors after the first begin with a one-cell entrance room, roomId 0, holding a
		// ChangeFloor event; it does not use up a small-room count.
		if(floor.floorIndex>0)
		{
			DungeonRoom entrance = new DungeonRoom();
			entrance.roomId = 0;
			entrance.isEntrance = true;
			entrance.background = backgrounds.GetRandomItem();
			entrance.roomSize = 2;
			entrance.ownCells = new List<SaveData.Cell>();
			entrance.openNearbyNeigbours = new List<SaveData.Cell>();
			entrance.dungeonEvents = new List<DungeonEvent>();
			DungeonEvent changeFloorEvent = new DungeonEvent();
			changeFloorEvent.dungeonEventType = DungeonEventType.ChangeFloor;
			entrance.dungeonEvents.Add(changeFloorEvent);
			CreateSmallRoom(entrance, null, floor);
			entrance.roomType = 0;
			entrance.nearbyRooms = new List<DungeonRoom>();
			UpdateAvailableSizes();
			floor.rooms.Add(entrance);
			UpdateAvailableSizes();
			startId = 1;
		}
		
		DungeonRoom room = new DungeonRoom();
		room.roomId = startId;
		// On floor 0 the first generated room is itself the entrance with roomId 0; deeper floors
		// give it roomId 1 and attach it to the entrance.
		room.isEntrance = (startId>0?false:true);
		room.background = backgrounds.GetRandomItem();
		// Integer Random.Range excludes its upper bound, so roomSize is 0 (big), 1 (medium) or 2
		// (small).
		room.roomSize = UnityEngine.Random.Range(0, 3);
		room.ownCells = new List<SaveData.Cell>();
		room.openNearbyNeigbours = new List<SaveData.Cell>();
		room.dungeonEvents = new List<DungeonEvent>();
		
		if(room.roomSize == 0)
		{
			if(startId>0)
			{
				CreateBigRoom(room, floor.rooms[0], floor);
			}
			else
			{
				
				CreateBigRoom(room, null, floor);
			}
			_bigrooms--;
		}
		else if(room.roomSize == 1)
		{
			if(startId>0)
			{
				CreateMediumRoom(room, floor.rooms[0], floor);
			}
			else
			{
				
				CreateMediumRoom(room, null, floor);
			}
			_mediumrooms--;
		}
		else if(room.roomSize == 2)
		{
			if(startId>0)
			{
				CreateSmallRoom(room, floor.rooms[0], floor);
			}
			else
			{
				
				CreateSmallRoom(room, null, floor);
			}
			_smallrooms--;	
		}
		room.roomType = 0;
		room.nearbyRooms = new List<DungeonRoom>();
		
		UpdateAvailableSizes();
		floor.rooms.Add(room);
		UpdateAvailableSizes();
		if(startId>0)
		{
			//Stack entrance and first room
			floor.rooms[0].nearbyRooms.Add(floor.rooms[1]);
			floor.rooms[1].nearbyRooms.Add(floor.rooms[0]);
		}
		// Adds rooms until every size count reaches zero; CreateRoom places nothing when the
		// picked room has no fitting space, and the loop simply picks again.
		while(_availabeSizes.Count > 0)
		{
			DungeonRoom nextRoom;
			// On deeper floors index 0 is never picked here, so the entrance keeps room 1 as its
			// only neighbour; the ChangeFloor handler does nothing for rooms with more than one.
			nextRoom = (startId<=0)?floor.rooms.GetRandomItem():floor.rooms[UnityEngine.Random.Range(1, floor.rooms.Count)];
			if(nextRoom.openNearbyNeigbours.Count > 0)
			{
				CreateRoom(nextRoom, floor);
				UpdateAvailableSizes();
			}
		}
		// The end room is chosen after layout and before random events so it can be skipped below;
		// on non-final floors this also appends the ladder room.
		int endRoomIndex = AddEndEventToThisDungeon(floor);
		
		// Generic events drawn from this copy are removed from it, so each appears at most once
		// per floor; traps, battles and treasures can repeat.
		List<DungeonEvent> dontRepeatForThisFloor = new List<DungeonEvent>(DungeonEventsContainer.Instance.events); // make one copy of events
		
		foreach(DungeonRoom currentRoom in floor.rooms)
		{
			// Room 0, the end room and any room with a ChangeFloor event keep their fixed events;
			// every other room is overwritten with random ones.
			if(currentRoom.roomId == 0 || currentRoom.roomId == endRoomIndex || currentRoom.dungeonEvents.FindIndex(X=>X.dungeonEventType == DungeonEventType.ChangeFloor) > -1)
				continue;
			// Event slots follow size: big 4, medium 2, small 1; GetRandomEvents may return fewer,
			// e.g. a roll of 80 or more with the default 20/20/20/20 adds nothing.
			int eventCount = 1;
			if(currentRoom.roomSize == 0)
			{
				eventCount = 4;
			}
			else if(currentRoom.roomSize == 1)
			{
				eventCount = 2;
			}
			currentRoom.dungeonEvents = GetRandomEvents(eventCount, ref dontRepeatForThisFloor);

		}
		// sort dungeonevents(no battles as fist events to ensure some dialiguegee)
		foreach(DungeonRoom currentRoom in floor.rooms)
		{
			if(currentRoom.dungeonEvents.Count > 1)
			{
				// Sorted by the numeric value of DungeonEventType, so events inside a room run in
				// the enum's declaration order.
				currentRoom.dungeonEvents.Sort((x,y)=>{return x.dungeonEventType.CompareTo(y.dungeonEventType);});
			}
		}
		
		// stack battles
		foreach(DungeonRoom currentRoom in floor.rooms)
		{
			if(currentRoom.roomId == 0 || currentRoom.roomId == endRoomIndex)
				continue;
			int battleCount = 0;
			currentRoom.dungeonEvents.ForEach(obj =>{ if(obj.dungeonEventType == DungeonEventType.Battle) {battleCount++;}});
			if(battleCount == 0)
				continue;
			// Several battles collapse into one: walking backwards removes the later ones, and the
			// first keeps a difficulty of 15 per battle. Three battles give "45" in each
			// sub-event's eventAttribute2 and in stacked, which saves restore and HaveBattle reads
			// as 0.45 for a random encounter.
			int battleDifficulty = 15 * battleCount;
			for(int i = currentRoom.dungeonEvents.Count-1; i >= 0; i--)
			{
				if(currentRoom.dungeonEvents[i].dungeonEventType == DungeonEventType.Battle)
				{					
					if(battleCount > 1)
					{
						Debug.Log("Battle stacked @ fid: " + floor.floorIndex + " rid: "  + currentRoom.roomId);
						battleCount--;
						currentRoom.dungeonEvents.RemoveAt(i);
					}
					else
					{
						currentRoom.dungeonEvents[i].dungeonEvents.ForEach(X=>X.eventAttribute2 = battleDifficulty.ToString());
					}
				}
			}
			currentRoom.dungeonEvents.ForEach(obj =>{ if(obj.dungeonEventType == DungeonEventType.Battle) {obj.stacked = battleDifficulty.ToString();}});
		}
		foreach(DungeonRoom currentRoom in floor.rooms)
		{
			int treasurecount = 0;
			currentRoom.dungeonEvents.ForEach(obj =>{ if(obj.dungeonEventType == DungeonEventType.Treasure) {treasurecount++;}});
			if(treasurecount == 0)
				continue;
			// Treasures merge the same way: with three, the earliest stays, the other two are
			// removed, and bonus 2 is stored in eventAttribute2 and stacked, which GiveTreasure
			// adds to item level and count.
			int treasureBonus = treasurecount-1;
			for(int i = currentRoom.dungeonEvents.Count-1; i >= 0; i--)
			{
				if(currentRoom.dungeonEvents[i].dungeonEventType == DungeonEventType.Treasure)
				{					
					if(treasurecount > 1)
					{
						currentRoom.dungeonEvents.RemoveAt(i);
					}
					else
					{
						currentRoom.dungeonEvents[i].dungeonEvents.ForEach(X=>X.eventAttribute2 = treasureBonus.ToString());
					}
				}
			}
			currentRoom.dungeonEvents.ForEach(obj =>{ if(obj.dungeonEventType == DungeonEventType.Treasure) {obj.stacked = treasureBonus.ToString();}});
		}
		// stack traps (too... less space)
		foreach(DungeonRoom currentRoom in floor.rooms)
		{
			int trapcount = 0;
			currentRoom.dungeonEvents.ForEach(obj =>{ if(obj.dungeonEventType == DungeonEventType.Trap) {trapcount++;}});
			// Traps are trimmed only when a room has three or more, removing from the end until
			// two remain, e.g. four traps become the first two.
			if(trapcount < 3)
				continue;
			for(int i = currentRoom.dungeonEvents.Count-1; i >= 0; i--)
			{
				if(currentRoom.dungeonEvents[i].dungeonEventType == DungeonEventType.Trap && trapcount > 2)
				{					
						currentRoom.dungeonEvents.RemoveAt(i);
						trapcount-=1;
				}
			}
		}
		_emptyRoomChat = new List<Chat>(DungeonEventsContainer.Instance.emptyRoomChats);
		_nextEventChat = new List<Chat>(DungeonEventsContainer.Instance.nextEventChats);
	}
	/// <summary>
	/// For each floor, looks up the end event keyed quest name + "_Level" + 1-based floor +
	/// "_Endroom" and appends every enabled additional dialogue whose localizationKey contains that
	/// key. The event is stored at the floor's index in _questEndEvents with DECID equal to that
	/// index so saves can restore it.
	/// </summary>
	void CreateEndEventsForQuests ()
	{
		for(int i = 0; i < floorCount; i++)
		{
			string id = GameManager.Instance.CurrentQuest.name+"_Level"+(i+1)+"_Endroom";
			DungeonEvent tempEvent = DungeonEventsContainer.Instance.GetEndEvent(id, GameManager.Instance.currentCampaign.name, true);
			foreach(var AdditionalDialogue in GameManager.Instance.CurrentQuest.additionalDialogues)
			{
				if(AdditionalDialogue.UseAdditionalDialogue && AdditionalDialogue.localizationKey.Contains(id))
				{
					AdditionalDialogue.AddAdditionalDialogue(tempEvent.eventChats);
				}
			}
			if(tempEvent!=null)
			{
				tempEvent.DECID = i;
				_questEndEvents[i] = tempEvent;
			}
		}
	}
	int AddEndEventToThisDungeon(DungeonFloor floor)
	{
		// Scores every room by its FindPathList count to room 0 when floorIndex is 0 or less,
		// otherwise to room 1, then sorts from farthest to nearest.
		List<DHC> roomDist = new List<DHC>();
		foreach(DungeonRoom currentRoom in floor.rooms)
		{
			DHC dhc = new DHC();
			if(floorIndex <= 0)// if first floor start from first room
			{
				dhc.distance = FindPathList(currentRoom.roomId, 0, floor);
			}
			else// if deeper than first floor start from the last room
			{
				dhc.distance = FindPathList(currentRoom.roomId, 1, floor);
			}
			dhc.roomid = currentRoom.roomId;
			roomDist.Add(dhc);
		}
		roomDist.Sort((x,y)=>{return y.distance.CompareTo(x.distance);});
		// Picks one of the four farthest rooms (indexes 0 to 3) and retries while the pick is
		// unusable: on floors needing a ladder the room must still have a free adjacent cell, and
		// room 0 is rejected when it has more than one neighbour and no free cell.
		int randomThing = UnityEngine.Random.Range(0, 4);
        //Number 0 should all ways be the entrance. Move entrance back an available room and regenerate if needed.
		// and the stairs down need a free side next to the room
		while(roomDist[randomThing].roomid == 0 && (floor.rooms[roomDist[randomThing].roomid].nearbyRooms.Count>1 && floor.rooms[roomDist[randomThing].roomid].openNearbyNeigbours.Count == 0)
			|| floor.floorIndex < floorCount-1 && floor.rooms[roomDist[randomThing].roomid].openNearbyNeigbours.Count == 0)
		{
			randomThing = UnityEngine.Random.Range(0, 4);
		}
		// The chosen room loses any events it had and holds only the floor's end event, if there
		// is one.
		floor.rooms[roomDist[randomThing].roomid].dungeonEvents = new List<DungeonEvent>();
		if(IsQuestDungeon)
		{
			if(_questEndEvents[floor.floorIndex]!= null)
			{
				if(floor.floorIndex!=floorCount-1)
				{
					floor.rooms[roomDist[randomThing].roomid].dungeonEvents.Add(_questEndEvents[floor.floorIndex]);
				}
				else
				{
					floor.rooms[roomDist[randomThing].roomid].dungeonEvents.Add(_questEndEvents[floor.floorIndex]);
				}
			}
		}
		else
		{
			// Non-quest floors use endEvents[floorIndex] when present, setting its source and
			// DECID so the save can locate it by floor index.
			if(endEvents != null && endEvents.Count > floor.floorIndex && endEvents[floor.floorIndex] != null)
			{
				floor.rooms[roomDist[randomThing].roomid].dungeonEvents.Add(endEvents[floor.floorIndex]);
				endEvents[floor.floorIndex].source = DRESource.EndEvents;
				endEvents[floor.floorIndex].DECID = floor.floorIndex;
			}
		}
		// Every floor but the last gets a one-cell ladder room beside the end room, with a
		// Generated ChangeFloor event and DECID -1; its roomId is the next free index, making it
		// the floor's last room.
		if(floor.floorIndex<floorCount-1)
		{
			DungeonRoom nextFloorEntranceRoom = new DungeonRoom();
			nextFloorEntranceRoom.roomId =floor.rooms.Count;
			nextFloorEntranceRoom.nearbyRooms = new List<DungeonRoom>();
			nextFloorEntranceRoom.background = backgrounds.GetRandomItem();
			nextFloorEntranceRoom.openNearbyNeigbours = new List<SaveData.Cell>();
			nextFloorEntranceRoom.ownCells = new List<SaveData.Cell>();
			nextFloorEntranceRoom.roomSize = 2;
			nextFloorEntranceRoom.dungeonEvents = new List<DungeonEvent>();
			CreateSmallRoom(nextFloorEntranceRoom, floor.rooms[roomDist[randomThing].roomid], floor);
			DungeonEvent changeFloorEvent = new DungeonEvent();
			changeFloorEvent.source = DRESource.Generated;
			changeFloorEvent.DECID = -1;
			changeFloorEvent.dungeonEventType = DungeonEventType.ChangeFloor;
			nextFloorEntranceRoom.dungeonEvents.Add(changeFloorEvent);
			nextFloorEntranceRoom.nearbyRooms.Add(floor.rooms[roomDist[randomThing].roomid]);
			floor.rooms[roomDist[randomThing].roomid].nearbyRooms.Add(nextFloorEntranceRoom);
			floor.rooms.Add(nextFloorEntranceRoom);
		}
		// The id lets CreateRooms leave the end room out of random events and battle stacking.
		return roomDist[randomThing].roomid;
	}
	/// <summary>
	/// Pairs a room id with its FindPathList count for sorting.
	/// </summary>
	class DHC
	{
		public int distance;
		public int roomid;
	}
	List<int> _roomChecked = new List<int>();
	List<int> _path = new List<int>();
	/// <summary>
	/// Builds a route backwards from dest to orig, one room per FindPath call. Each call appends
	/// the first room found depth-first that touches the current target, and the next call targets
	/// that room, so the route need not be the shortest. For a chain 0-1-2-3 with orig 3 and dest
	/// 0, _path grows [1], [1,2], [1,2,3], and the result is 4, counting dest. Equal ids return 1;
	/// after more than 100 rounds the loop stops with what it has.
	/// </summary>
	int FindPathList(int orig, int dest, DungeonFloor floor)
	{
		if(orig == dest)
			return 1;
		_path.Clear();
		_roomChecked.Clear();
		int checkerFail = 0; // we have checker to damn, if no real path, lets function call end and send straigh line.
		while(!_path.Contains(orig))
		{
			_roomChecked.Clear();
			if(checkerFail>100)
			{
				Debug.Log("No real path found fallback to straight line");
				break;
			}
			if(_path.Count == 0)
			{
				FindPath(orig, dest, floor);
			}
			else
			{
				FindPath(orig, _path[_path.Count-1], floor);
			}
			checkerFail++;
		}
		List<int> allPath = new List<int>();
		allPath.Add(dest);
		allPath.AddRange(_path);
		return allPath.Count;
	}
	void FindPath(int originID, int destinationID, DungeonFloor floor)
	{
		// Depth-first over nearbyRooms, with _roomChecked preventing revisits; it appends only the
		// room adjacent to destinationID.
		_roomChecked.Add(originID);
		if(floor.rooms[originID].nearbyRooms.Exists(X=>X.roomId == destinationID))
		{
			_path.Add(originID);
			return;
		}
		else
		{
			for(int i = 0; i < floor.rooms[originID].nearbyRooms.Count; i++)
			{
				if(_roomChecked.Contains(floor.rooms[originID].nearbyRooms[i].roomId))
					continue;
				// FindPath returns nothing, so a grown _path is how success is seen, and the
				// remaining siblings are skipped.
				int counterCheck = _path.Count;
				FindPath(floor.rooms[originID].nearbyRooms[i].roomId, destinationID, floor);
				if(counterCheck != _path.Count)
				{
					break;
				}
			}
		}
	}
	/// <summary>
	/// Returns the first non-entrance room with a ChangeFloor event on floors[floorIndex], or -1;
	/// the ChangeFloor handler lowers floorIndex first, so this finds the ladder of the floor being
	/// entered.
	/// </summary>
	public int GetLadder(DungeonFloor floor)
	{
		foreach(DungeonRoom currentRoom in floors[floorIndex].rooms)
		{
			foreach(DungeonEvent currentEvent in currentRoom.dungeonEvents)
			{
				if(currentEvent.dungeonEventType == DungeonEventType.ChangeFloor && currentRoom.isEntrance == false)
				{
					return currentRoom.roomId;
				}
			}
		}
		return -1;
	}
	
	
	/// <summary>
	/// Rolls 0-99 per slot against cumulative bands: at 20 each, 0-19 trap, 20-39 battle, 40-59
	/// generic event, 60-79 treasure, 80-99 nothing. With an empty pool the roll falls to the next
	/// band it is under whose pool has items, e.g. 10 with no traps gives a battle.
	/// </summary>
	List<DungeonEvent> GetRandomEvents(int roomcount, ref List<DungeonEvent> dontRepeatForThisFloor)
	{
		List<DungeonEvent> list = new List<DungeonEvent>();
		for(int e = 0; e < roomcount; e++)
		{
			int rnd = UnityEngine.Random.Range(0, 100);
			if(rnd < trapsProbability && DungeonEventsContainer.Instance.traps.Count > 0)
			{
				list.Add(DungeonEventsContainer.Instance.traps.GetRandomItem().Clone());
			}
			else if (rnd < trapsProbability + battlesProbability && DungeonEventsContainer.Instance.battles.Count > 0)
			{
				list.Add(DungeonEventsContainer.Instance.battles.GetRandomItem().Clone());
			}
			else if (rnd < trapsProbability + battlesProbability + eventsProbability && DungeonEventsContainer.Instance.events.Count > 0)
			{
				// An empty per-floor copy makes rolls in this band add nothing.
				if(dontRepeatForThisFloor.Count>0)
				{
					int index = dontRepeatForThisFloor.GetRandomIndex();
					DungeonEvent tempEvent = dontRepeatForThisFloor[index].Clone();
					list.Add(tempEvent);
					dontRepeatForThisFloor.RemoveAt(index);
				}
			}
			else if (rnd < trapsProbability + battlesProbability + eventsProbability+ treasuresProbability && DungeonEventsContainer.Instance.treasures.Count > 0)
			{
				list.Add(DungeonEventsContainer.Instance.treasures.GetRandomItem().Clone());
			}
		}
		return list;
	}
	
	/// <summary>
	/// Checks the neighbour's free adjacent cells for space: small needs any, big needs the cell
	/// plus those at x+1, y+1 and both free, and medium needs the cell and those at x+1 and y+1
	/// free, though CreateMediumRoom uses only one of the two.
	/// </summary>
	bool CheckThatNeibourHasRoom(DungeonRoom neighbour, int size, DungeonFloor floor)
	{
		if(neighbour.openNearbyNeigbours.Count == 0)
		{
			return false;
		}
		else if(neighbour.openNearbyNeigbours.Count>0&& size == 2)
		{
			return true;
		}
		else if(size == 0)
		{
			foreach(SaveData.Cell cell in neighbour.openNearbyNeigbours)
			{
				if(cell.x+1<=floor._cells.GetUpperBound(0)&&cell.y+1<=floor._cells.GetUpperBound(1))
				{
					if(floor._cells[cell.x,cell.y] == -1 &&
					   floor._cells[cell.x+1,cell.y] == -1&&
					   floor._cells[cell.x,cell.y+1] == -1&&
					   floor._cells[cell.x+1,cell.y+1] == -1)
					{
						return true;
					}
				}
			}
		}
		else if(size == 1)
		{
			foreach(SaveData.Cell cell in neighbour.openNearbyNeigbours)
			{
				if(cell.x+1<=floor._cells.GetUpperBound(0)&&cell.y+1<=floor._cells.GetUpperBound(1))
				{
					if(floor._cells[cell.x,cell.y] == -1 &&
					   floor._cells[cell.x+1,cell.y] == -1&&
					   floor._cells[cell.x,cell.y+1] == -1)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
	/*Sets all available sizes for current game of rooms
		* Max 3 sizes */
	void UpdateAvailableSizes()
	{
		// Lists sizes with rooms left, 0 big, 1 medium, 2 small; an empty list ends the loop in
		// CreateRooms.
		_availabeSizes.Clear();
		if(_bigrooms > 0)
		{
			_availabeSizes.Add(0);
		}
		if(_mediumrooms > 0)
		{
			_availabeSizes.Add(1);
		}
		if(_smallrooms > 0)
		{
			_availabeSizes.Add(2);
		}
	}
	/// <summary>
	/// Adds a room of a random remaining size beside neighbour, or returns without effect when no
	/// space fits; a placed room consumes one count of its size and both rooms list each other as
	/// neighbours.
	/// </summary>
	void CreateRoom (DungeonRoom neighbour, DungeonFloor floor)
	{
		DungeonRoom room = new DungeonRoom();
		room.roomId = floor.rooms.Count;
		room.nearbyRooms = new List<DungeonRoom>();
		room.background = backgrounds.GetRandomItem();
		room.openNearbyNeigbours = new List<SaveData.Cell>();
		room.ownCells = new List<SaveData.Cell>();
		room.roomSize = _availabeSizes.GetRandomItem();
		room.dungeonEvents = new List<DungeonEvent>();
		if(!CheckThatNeibourHasRoom(neighbour,room.roomSize, floor))
		{
			return;
		}
		if(room.roomSize == 0)
		{
			//create big and subtract
			CreateBigRoom(room, neighbour, floor);
			_bigrooms--;
		}
		else if(room.roomSize == 1)
		{
			//create medium and subtract 
			CreateMediumRoom(room, neighbour, floor);
			_mediumrooms--;
		}
		else if(room.roomSize == 2)
		{
			//create small and subtract 
			CreateSmallRoom(room, neighbour, floor);
			_smallrooms--;	
		}
		room.nearbyRooms.Add(neighbour);
		neighbour.nearbyRooms.Add(room);
		floor.rooms.Add(room);
	}
	/// <summary>
	/// Sprites follow graphicsSetName and size: big _2x2, small _1x1, and medium _2x1 when laid
	/// along x (rotateIcon) or _1x2 otherwise.
	/// </summary>
	void SetRoomGraphics(DungeonRoom room)
	{
		if(room.roomSize == 0)
		{
			room.spritename = graphicsSetName+"_2x2";
			room.childspritename = "dungeon_darken_2x2";
		}
		else if(room.roomSize == 1)
		{
			if(room.rotateIcon)
			{
				room.spritename = graphicsSetName+"_2x1";
				room.childspritename = "dungeon_darken_2x1";
			}
			else
			{
				room.spritename = graphicsSetName+"_1x2";
				room.childspritename = "dungeon_darken_1x2";
			}
		}
		else
		{
			room.spritename = graphicsSetName+"_1x1";
			room.childspritename = "dungeon_darken_1x1";
		}
	}
	/// <summary>
	/// Appends each free orthogonal neighbour of every owned cell after a bounds check; a free cell
	/// beside two owned cells is appended twice.
	/// </summary>
	void CheckNearbyCells(DungeonRoom room, DungeonFloor floor)
	{
		foreach(SaveData.Cell cell in  room.ownCells)
		{
			if(cell.x-1 >= 0 && floor._cells[cell.x-1,cell.y] == -1)
			{
				room.openNearbyNeigbours.Add(new SaveData.Cell(cell.x-1, cell.y));//left
			}
			if(cell.x+1 <= floor._cells.GetUpperBound(0) && floor._cells[cell.x+1,cell.y] == -1)
			{
				room.openNearbyNeigbours.Add(new SaveData.Cell(cell.x+1, cell.y));//right
			}
			if(cell.y+1 <= floor._cells.GetUpperBound(1) && floor._cells[cell.x,cell.y+1] == -1)
			{
				room.openNearbyNeigbours.Add(new SaveData.Cell(cell.x, cell.y+1));//down
			}
			if(cell.y-1 >= 0 && floor._cells[cell.x,cell.y-1] == -1)
			{
				room.openNearbyNeigbours.Add(new SaveData.Cell(cell.x, cell.y-1));//up
			}
		}
	}
	/*Bigroom is 2x2 grid size room*/
	void CreateBigRoom(DungeonRoom room, DungeonRoom neigbour, DungeonFloor floor)
	{
		
		// Places a 2x2 room at the grid centre when there is no neighbour, or at a random free
		// cell the neighbour offers, recursing with another random cell until the block fits;
		// CreateRoom checks space first with CheckThatNeibourHasRoom.
		int cx = 0, cy = 0;
		int roomid = 0;
		
		if(neigbour == null)
		{
			Debug.Log("neigbour == null");
			// For a 30-cell side, GetUpperBound is 29 and 29/2f = 14.5, which Mathf.RoundToInt
			// rounds to the even 14, so the first room starts at (14, 14).
			cx = Mathf.RoundToInt(floor._cells.GetUpperBound(0)/2f);
			cy=	Mathf.RoundToInt(floor._cells.GetUpperBound(1)/2f);
		}
		else
		{
			roomid = neigbour.openNearbyNeigbours.GetRandomIndex();
			cx = neigbour.openNearbyNeigbours[roomid].x;
			cy = neigbour.openNearbyNeigbours[roomid].y;
		}
		
		if( floor._cells[cx,cy] == -1 &&
		   floor._cells[cx+1,cy] == -1&&
		   floor._cells[cx+1,cy+1] == -1&&
		   floor._cells[cx,cy+1] == -1
		   )
		{
			// The id marks all four cells, then those cells are dropped from every existing room's
			// free list so no later room is placed on them.
			floor._cells[cx, cy] = room.roomId;
			floor._cells[cx+1,cy] = room.roomId;
			floor._cells[cx+1,cy+1] = room.roomId;
			floor._cells[cx,cy+1] = room.roomId;
			
			room.ownCells.Add(new SaveData.Cell(cx, cy));
			room.ownCells.Add(new SaveData.Cell(cx+1, cy));
			room.ownCells.Add(new SaveData.Cell(cx+1, cy+1));
			room.ownCells.Add(new SaveData.Cell(cx, cy+1));
			
			RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
		}
		else
		{
			CreateBigRoom(room, neigbour, floor);
			return;
		}
		//Check nearby cells for found room
		CheckNearbyCells(room, floor);
		
		//Setup icon.
		//floor cells, these values work for roomicons, doors added to room children.
		
		room.iconPos = new Vector2(34+33*cx,34+33*cy);
		// Icons use 33 pixels per cell with a cell centre at 17+33*x; the big icon at 34+33*cx
		// sits about half a cell further, at the centre of the 2x2 block.
		SetRoomGraphics(room);
		
		if(neigbour!=null)
		{
			room.showdoor = true;
			// The door joins the neighbour's cell nearest this room's first cell and this room's
			// cell nearest that one.
			SaveData.Cell ownCell = GetNearestCellInCollection(neigbour.ownCells,room.ownCells[0]);
			SaveData.Cell neighbourCell = GetNearestCellInCollection(room.ownCells, ownCell);
			Vector2 ownpos, neighbourCellPos;
			ownpos = new Vector2(17+33*ownCell.x, 17+33*ownCell.y);// check cell relative poss to position
			neighbourCellPos = new Vector2(17+33*neighbourCell.x, 17+33*neighbourCell.y);
			// SetDoorPos gets this room's cell centre first and moves it toward the neighbour's:
			// new cell (4,5) at (149,182) beside neighbour (3,5) at (116,182) gets x offset -16, a
			// door at (133,182). rotateDoor is set when the door stays on the neighbour's row,
			// i.e. rooms side by side along x.
			room.doorIcon = SetDoorPos(neighbourCellPos, ownpos);
			if(room.doorIcon.y == ownpos.y)
			{
				room.rotateDoor = true;
			}
		}
	}
	void CreateMediumRoom(DungeonRoom room, DungeonRoom neigbour, DungeonFloor floor)
	{
		int cx = 0, cy = 0;
		int roomid = 0;
		// The axis is rolled on every call, including each retry, so a room that cannot fit one
		// way may be placed the other way.
		bool dir = UnityEngine.Random.Range(0, 2)==0?true:false; // true = x false = y
		
		if(neigbour == null)
		{
			cx = Mathf.RoundToInt(floor._cells.GetUpperBound(0)/2f);
			cy=	Mathf.RoundToInt(floor._cells.GetUpperBound(1)/2f);
		}
		else
		{
			roomid = neigbour.openNearbyNeigbours.GetRandomIndex();
			cx = neigbour.openNearbyNeigbours[roomid].x;
			cy = neigbour.openNearbyNeigbours[roomid].y;
		}
		if(dir ==true)
		{
			if(floor._cells[cx, cy] == -1 &&
			   floor._cells[cx+1,cy] == -1)
			{
				floor._cells[cx, cy] = room.roomId;
				floor._cells[cx+1,cy] = room.roomId;
				
				room.ownCells.Add(new SaveData.Cell(cx, cy));
				room.ownCells.Add(new SaveData.Cell(cx+1, cy));
				RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
			}
			else
			{
				CreateMediumRoom(room, neigbour, floor);
				return;
			}
		}
		else
		{
			if(floor._cells[cx,cy] == -1 &&
			   floor._cells[cx,cy+1] == -1)
			{
				floor._cells[cx, cy] = room.roomId;
				floor._cells[cx,cy+1] = room.roomId;
				
				room.ownCells.Add(new SaveData.Cell(cx, cy));
				room.ownCells.Add(new SaveData.Cell(cx, cy+1));
				RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
			}
			else
			{
				CreateMediumRoom(room, neigbour, floor);
				return;
			}
		}
		//Check nearby cells for found room
		CheckNearbyCells(room, floor);
		if(dir == true)
		{
			room.rotateIcon = true;
			// A room along x is centred between its cells at 33+33*cx across and 17+33*cy down;
			// one along y uses 17+33*cx and 34+33*cy.
			room.iconPos = new Vector2(33+33*cx,17+33*cy);
		}
		else
		{
			room.iconPos = new Vector2(17+33*cx,34+33*cy);
		}
		SetRoomGraphics(room);
		if(neigbour!=null)
		{
			room.showdoor = true;
			SaveData.Cell ownCell = GetNearestCellInCollection(neigbour.ownCells,room.ownCells[0]);
			SaveData.Cell neighbourCell = GetNearestCellInCollection(room.ownCells, ownCell);
			Vector2 ownpos, neighbourCellPos;
			ownpos = new Vector2(17+33*ownCell.x, 17+33*ownCell.y);
			neighbourCellPos = new Vector2(17+33*neighbourCell.x, 17+33*neighbourCell.y);
			room.doorIcon = SetDoorPos(neighbourCellPos, ownpos);
			if(room.doorIcon.y == ownpos.y)
			{
				room.rotateDoor = true;
			}
		}
	}
	void CreateSmallRoom(DungeonRoom room, DungeonRoom neigbour, DungeonFloor floor)
	{
		// Same scheme with a single cell; it also builds the entrance room at the centre and
		// ladder rooms beside the end room.
		int cx = 0, cy = 0;
		int roomid = 0;
		
		if(neigbour == null)
		{
			cx = Mathf.RoundToInt(floor._cells.GetUpperBound(0)/2f);
			cy=	Mathf.RoundToInt(floor._cells.GetUpperBound(1)/2f);
		}
		else
		{
			roomid = neigbour.openNearbyNeigbours.GetRandomIndex();
			cx = neigbour.openNearbyNeigbours[roomid].x;
			cy = neigbour.openNearbyNeigbours[roomid].y;
		}
		if(floor._cells[cx, cy] == -1)
		{
			floor._cells[cx, cy] = room.roomId;
			
			room.ownCells.Add(new SaveData.Cell(cx, cy));
			RemoveFromCellsFromOpenNearbyNeighbourList(room, floor);
		}
		else
		{
			CreateSmallRoom(room, neigbour, floor);
			return;
		}
		CheckNearbyCells(room, floor);
		
		room.iconPos = new Vector2(17+33*cx, 17+33*cy);
		SetRoomGraphics(room);
		if(neigbour!=null)
		{
			room.showdoor = true;
			// A one-cell room's icon position is already its cell centre, so it serves as the
			// door's starting point.
			SaveData.Cell ownCell = GetNearestCellInCollection(neigbour.ownCells, room.ownCells[0]);
			Vector2 ownpos, neighbourCellPos;
			ownpos = new Vector2(17+33*ownCell.x, 17+33*ownCell.y);
			neighbourCellPos = room.iconPos;
			
			room.doorIcon = SetDoorPos(neighbourCellPos, ownpos);
			if(room.doorIcon.y == ownpos.y)
			{
				room.rotateDoor = true;
			}
		}
	}
	
	/// <summary>
	/// List.Remove drops one matching entry per room for each newly owned cell; the new room is not
	/// yet in floor.rooms, so only earlier rooms change.
	/// </summary>
	void RemoveFromCellsFromOpenNearbyNeighbourList(DungeonRoom room, DungeonFloor floor)
	{
		foreach(SaveData.Cell ownCell in room.ownCells)
		{
			foreach(DungeonRoom innerroom in floor.rooms)
			{
				innerroom.openNearbyNeigbours.Remove(ownCell);
			}
		}
	}
	/// <summary>
	/// Moves ownpos toward neighbourCellPos by +17 or -16 on x and +16 or -17 on y, leaving an axis
	/// alone when equal, so the point lands on the shared edge of two 33-pixel cells.
	/// </summary>
	Vector2 SetDoorPos(Vector2 ownpos, Vector2 neighbourCellPos)
	{
		int xmod = 0;
		int ymod = 0;
		if(ownpos.x < neighbourCellPos.x)
		{
			xmod = 17;
		}
		else if( ownpos.x > neighbourCellPos.x)
		{
			xmod = -16;
		}
		if(ownpos.y < neighbourCellPos.y)
		{
			ymod = 16;
		}
		else if( ownpos.y > neighbourCellPos.y)
		{
			ymod = -17;
		}
		
		return new Vector2(ownpos.x + xmod, ownpos.y + ymod);
	}
	/// <summary>
	/// Returns the cell at the smallest Manhattan distance, keeping the first on ties; an empty
	/// list, or cells 100 or more away, gives null.
	/// </summary>
	public static SaveData.Cell GetNearestCellInCollection(List<SaveData.Cell> cells, SaveData.Cell compare)
	{
		SaveData.Cell returnValue = null;
		int nearestDistance = 100;
		foreach(SaveData.Cell cell in cells)
		{
			int distance = Mathf.Abs(cell.x - compare.x)+Mathf.Abs(cell.y - compare.y);
			if(distance < nearestDistance)
			{
				returnValue = cell;
				nearestDistance = distance;
			}
		}
		return returnValue;
	}
	#endregion
	
	public void GoToRoom(int index)
	{
		// Cleared on every room change, so the ChangeFloor guard lasts only until the next move;
		// the floor-change code sets it again after its own GoToRoom.
		_justChangedFloor = false;
		if(!floors[floorIndex].visitedRooms.Contains(index))
		{
			StatsCenter.ExploredDungeonRoom();
			floors[floorIndex].visitedRooms.Add(index);
		}
		previousRoom = roomIndex;
		roomIndex = index;
		// Entering runs as a coroutine so the intro pause and chats do not block the frame.
		StartCoroutine(EnterRoom());
	}
	bool _justChangedFloor;
	bool _exit;
	/// <summary>
	/// Leaves by the first road in ConnectedByRoad; the saved dungeon is dropped only when the new
	/// place has no Dungeon component.
	/// </summary>
	public void Exit(bool succeeded)
	{
		
		// _exit is set before coroutines stop so a resuming ChatEnded re-enables the master menu
		// and ends instead of moving to the next event.
		_exit = true;
		StopAllCoroutines();
		GameManager.Instance.ChangePlace(ConnectedByRoad[0], true, false);
		if(GameManager.Instance.placeGO.GetComponent<Dungeon>() == null)
		{
			SaveManager.Instance.CampaignSave.CurrentDungeon = null;
			SaveManager.Instance.SaveCampaignToDisk(false);
		}
		ScreenHelper.Instance.GetScreen("Panel-Dungeon").GetComponent<DungeonScreen>().ClearDungeonInformations();
		StatsCenter.EndedDungeon(succeeded);
	}
	List<BattleCondition> _battleEffects;
	/// <summary>
	/// One trap's outcome: condition name, level and a per-player flag list from the dice screen;
	/// HaveBattle turns entries into conditions, and EnterRoom clears the list on every room entry.
	/// </summary>
	class BattleCondition
	{
		public string battleEffect;
		public int battleEffectLevel;
		public List<bool> battleEffectTargets;
	}
	List<Chat> _emptyRoomChat;
	List<Chat> _nextEventChat;
	void Travel(string placename)
	{
	}
	void Stay()
	{
	}
	void ChatUpdated()
	{
	}
	DungeonSubEvent _currentTempEvent;
	/// <summary>
	/// Dice callback; the Roll case reads _rollsuccesses right after RollPartyDices finishes.
	/// </summary>
	void SetSuccess (int successes)
	{
		_rollsuccesses = successes;
	}
	int _rollsuccesses = -1;
	/// <summary>
	/// Trap roll callback writing into the newest BattleCondition, which HasTrap adds before
	/// starting the roll.
	/// </summary>
	void SetPlayersList (List<bool> list)
	{
		_battleEffects[_battleEffects.Count-1].battleEffectTargets = new List<bool>(list);
	}
	/// <summary>
	/// roomType is the next event's index and 5 means cleared; generation leaves at most four
	/// events per room, so 5 lies past all of them. Events run while such an index remains; a
	/// non-entrance room at index 0 with no events gets an empty-room chat and is marked cleared;
	/// any other room just saves.
	/// </summary>
	IEnumerator EnterRoom()
	{
		Debug.Log("Enter room fid: " + floorIndex + " rid: " + roomIndex);
		AllowMasterMenu = false;
		backgroundImage = currentRoom.background;
		DrawBackground.Instance.ForceBackgroundRefresh();
		_battleEffects.Clear();
		#region Intro
		// One-second pause so the new background shows before any event chat.
		yield return new	WaitForSeconds(1f);
		
		// HANDLE Room entering
		currentRoom.currentEventIndex = currentRoom.roomType;
		if(currentRoom.roomType < 5 && currentRoom.dungeonEvents.Count > currentRoom.roomType)
		{
			ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").Close();
			yield return StartCoroutine(MoveToNextEvent());
		}
		else if(currentRoom.roomType == 0 && !currentRoom.isEntrance)
		{
			ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").Close();
			yield return StartCoroutine(ShowChat(_emptyRoomChat.GetRandomItem()));
			currentRoom.roomType = 5; // cleared
			AllowMasterMenu = true;
			CheckIfAllRoomsVisited();
			Debug.Log("Empty room! DungeonRoom Cleared saving progression");
			SaveManager.Instance.SaveCurrentDungeon();
		}
		else
		{
			CheckIfAllRoomsVisited();
			Debug.Log("Room visited! DungeonRoom Cleared saving progression");
			SaveManager.Instance.SaveCurrentDungeon();
			ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").cannotChangeRoom = false;
			AllowMasterMenu = true;
		}
		#endregion
	}
	
	private IEnumerator ShowChat(Chat chat)
	{
		List<Chat> tempChat = new List<Chat>();
		tempChat.Add(chat);
		ChatManager.Instance.AddChat(tempChat, null);
		while(ChatManager.Instance.IsInChat || ChatManager.Instance.HasChat(tempChat))
		{
			yield return new WaitForSeconds(0.1f);
		}
	}
	private IEnumerator ShowChat(List<Chat> chat, GameObject go = null)
	{
		ChatManager.Instance.AddChat(chat, go);
		while(ChatManager.Instance.IsInChat || ChatManager.Instance.HasChat(chat))
		{
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	
	/// <summary>
	/// Repeats EnterRoom's check because ChatEnded calls this again after raising roomType; with a
	/// chat, the chat manager later calls ChatEnded, and without one ChatEnded starts at once.
	/// </summary>
	private IEnumerator MoveToNextEvent()
	{
		Debug.Log("MoveToNextEvent fid: " + floorIndex + " rid: " + roomIndex + " rtype: " + currentRoom.roomType + " eid: " + currentRoom.currentEventIndex);
		if(ScreenHelper.Instance.CurrentPanelState == PanelStates.DungeonMasterMenu)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Background);
		}
		// Waits a frame after switching away from the master menu panel.
		yield return new WaitForEndOfFrame();
		currentRoom.currentEventIndex = currentRoom.roomType;
		if(currentRoom.roomType < 5 && currentRoom.dungeonEvents.Count > currentRoom.roomType)
		{
			if(currentRoom.HasEvents)
			{
				currentRoom.currentEvent = currentRoom.dungeonEvents[currentRoom.currentEventIndex];
				if(currentRoom.currentEvent.HasChat)
				{
					// A random group from randomizedEventChats is inserted at the front of
					// eventChats each time the event is shown.
					if(currentRoom.currentEvent.randomizedEventChats != null && currentRoom.currentEvent.randomizedEventChats.Count>0)
					{
						currentRoom.currentEvent.eventChats.InsertRange(0, currentRoom.currentEvent.randomizedEventChats.GetRandomItem());
					}
					yield return StartCoroutine(ShowChat(currentRoom.currentEvent.eventChats,gameObject));
				}
				else
				{
					StartCoroutine(ChatEnded());
				}
			}
			else
			{
				CheckIfAllRoomsVisited();
				Debug.Log("Setting mastermenu active just to be sure.");
				AllowMasterMenu = true;
			}
		}
		else
		{
			CheckIfAllRoomsVisited();
			AllowMasterMenu = true;
			ScreenHelper.Instance.GetScreen<DungeonScreen>("Panel-Dungeon").cannotChangeRoom = false;
		}
	}
	
	AttributeRollType GetRollType(DungeonSubEvent evt)
	{
		// Sub-event roll types come from a substring of eventAttribute1, e.g.
		// "[trap][Senses][poison][3]" gives Senses; without Body, Mind or Senses the roll is
		// GenericOneDie.
		if(evt.eventAttribute1.Contains("Body"))
		{
			return AttributeRollType.Body;
		}
		else if(evt.eventAttribute1.Contains("Mind"))
		{
			return AttributeRollType.Mind;
		}
		else if(evt.eventAttribute1.Contains("Senses"))
		{
			return AttributeRollType.Senses;
		}
		return AttributeRollType.GenericOneDie;
	}
	AttributeRollType GetRollType(DungeonEvent evt)
	{
		// Events compare eventOptions[0] exactly; the Roll case reads needed successes from
		// eventOptions[1].
		if(evt.eventOptions[0] == "Body")
		{
			return AttributeRollType.Body;
		}
		else if(evt.eventOptions[0] == "Mind")
		{
			return AttributeRollType.Mind;
		}
		else if(evt.eventOptions[0] == "Senses")
		{
			return AttributeRollType.Senses;
		}
		return AttributeRollType.GenericOneDie;
	}
	GameObject trapeffect;
	Effect fxEffect;
	
	void CreateDungeonEffect(string fxname)
	{
		// Loads "Effects/dungeon-fx/trap-" plus the lowercased name, labels it with localized
		// "Trap_"+name, parents it to the combat effects panel and tweens path segment 0, adding
		// its time to Lifetime. RemoveDungeonEffect plays segment 1 and destroys it after
		// Lifetime, sharing trapeffect and fxEffect.
		trapeffect = Instantiate((Resources.Load("Effects/dungeon-fx/trap-"+fxname.ToLower()))) as GameObject;
		fxEffect = trapeffect.GetComponent<Effect>();
		trapeffect.transform.FindChild("traptext").GetComponent<UILabel>().text = Language.Get("Trap_"+fxname, "DynamicDescriptions");
		trapeffect.transform.parent = CombatEffectsPanel.Instance.transform;
		trapeffect.transform.localScale = Vector3.one;
		if(fxEffect.HasPath)
		{
			float globalDelay = 0;
			for(int i =0; i<1; i++)
			{
				Vector3 pnt;
				Vector3 trg;
				pnt = fxEffect.points[i];
				trg = fxEffect.targets[i];
				Vector3 p=pnt; 
				Vector3 t=trg;
				float time = fxEffect.times[i];
				iTween.EaseType e = fxEffect.easings[i];
				if(i == 0)
				{
					trapeffect.transform.localPosition = p;
				}
				iTween.MoveTo(trapeffect, iTween.Hash("position",t,"time",time,"easetype",e,"islocal",true,"delay",globalDelay));
				globalDelay+=time;
			}
			fxEffect.Lifetime += globalDelay;
		}
	}
	void RemoveDungeonEffect()
	{
		if(fxEffect.HasPath)
		{
			float globalDelay = 0;
			for(int i =1; i<2; i++)
			{
				Vector3 pnt;
				Vector3 trg;
				pnt = fxEffect.points[i];
				trg = fxEffect.targets[i];
				Vector3 p=pnt; 
				Vector3 t=trg;
				float time = fxEffect.times[i];
				iTween.EaseType e = fxEffect.easings[i];
				if(i == 0)
				{
					trapeffect.transform.localPosition = p;
				}
				iTween.MoveTo(trapeffect, iTween.Hash("position",t,"time",time,"easetype",e,"islocal",true,"delay",globalDelay));
				globalDelay+=time;
			}
			fxEffect.Lifetime += globalDelay;
		}
		Destroy(trapeffect,fxEffect.Lifetime);
	}
	
	public IEnumerator ChatEnded()// called by chatmanger on specific case
	{
		// Runs twice per event. With _currentTempEvent null the current event picks a sub-event by
		// option, dice or chance and shows its chats, after which the chat manager calls back.
		// With it set, the sub-event and its reward resolve, then the room moves to its next event
		// or is cleared and saved.
		if(_currentTempEvent!=null)
		{
			switch(_currentTempEvent.dungeonEventType)
			{
			case DungeonSubEventType.EndRoom:
			{
				if(IsQuestDungeon)
				{
					GameManager.Instance.CurrentQuest.questState = QuestState.MidQuest;
					GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
				}
				break;
			}
			case DungeonSubEventType.Battle:
			{
				
				yield return StartCoroutine(HaveBattle());
				break;
			}
			case DungeonSubEventType.Treasure:
			{
				yield return StartCoroutine(GiveTreasure());
				break;
			}
			case DungeonSubEventType.Trap:
			{
				yield return StartCoroutine(HasTrap());
				break;
			}
			case DungeonSubEventType.Item:
			{
				// The item id is the second bracket: "[Item][id]" splits into "Item" and "id", and
				// the item whose ItemNameId is "id" is added.
				GameManager.Instance.AddItemToInventory(
					GameLibrary.Instance.items.Find(X=>X.ItemNameId() == _currentTempEvent.eventAttribute1.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[1])
					);
				break;
			}
			default:
			{
				break;
			}
			}
			if(_currentTempEvent.HasReward)
			{	
				yield return StartCoroutine(GiveReward());
			}
			
			if(_exit == true)
			{
				AllowMasterMenu = true;
				yield break;
			}
			_currentTempEvent = null;
			// With events left a "next event" chat plays, roomType advances and the next event
			// starts; otherwise the room is set to 5, saved, and the master menu returns.
			if(currentRoom.dungeonEvents.Count > currentRoom.currentEventIndex + 1)
			{
				Debug.Log("Line 1504: Go to next chat");
				yield return StartCoroutine(ShowChat(_nextEventChat.GetRandomItem()));
				currentRoom.roomType++;
				StartCoroutine(MoveToNextEvent());
			}
			else
			{
				currentRoom.roomType = 5;
				AllowMasterMenu = true;
				Debug.Log("Chat ended events over! DungeonRoom Cleared saving progression");
				CheckIfAllRoomsVisited();
				SaveManager.Instance.SaveCurrentDungeon();
			}
		}
		else
		{
			// if empty room
			if(currentRoom.currentEvent == null)
			{
				// No current event: advance the index and try the next.
				currentRoom.roomType++;
				StartCoroutine(MoveToNextEvent());
				yield break;
			}
			switch(currentRoom.currentEvent.dungeonEventType)
			{
			case DungeonEventType.Option:
			{
				List<string> texts = new List<string>();
				
				foreach(string che in currentRoom.currentEvent.eventOptions)
				{
					texts.Add(Language.Get(che, "Dungeons"));
				}
				ChatBalloonOption ob = ChatBalloonOption.Create(texts, true, false);
				
				// Waits a frame, then polls _selection, which stays -1 until the player picks.
				yield return new WaitForSeconds(Time.deltaTime);
				while(ob._selection == -1)
				{
					yield return null;
				}
				// subEventCounts splits sub-events into groups: with [2,3], choice 0 picks index 0
				// or 1 and any other choice picks 2, 3 or 4.
				if(ob._selection == 0)
				{
					// rand first
					_currentTempEvent = currentRoom.currentEvent.dungeonEvents[UnityEngine.Random.Range(0, currentRoom.currentEvent.subEventCounts[0])];
					Destroy(ob.gameObject);
				}
				else
				{
					_currentTempEvent = currentRoom.currentEvent.dungeonEvents[UnityEngine.Random.Range(currentRoom.currentEvent.subEventCounts[0], currentRoom.currentEvent.subEventCounts[0]+currentRoom.currentEvent.subEventCounts[1])];
					Destroy(ob.gameObject);
				}
				break;
			}
			case DungeonEventType.MultilineOption:
			{
				
				List<string> texts = new List<string>();
				
				foreach(string che in currentRoom.currentEvent.eventOptions)
				{
					texts.Add(Language.Get(che, "Dungeons"));
				}
				ChatBalloonOption ob = ChatBalloonOption.Create(texts, true, false);
				
				yield return new WaitForSeconds(Time.deltaTime);
				while(ob._selection == -1)
				{
					yield return null;
				}
				if(ob._selection == 0)
				{
					// rand first
					_currentTempEvent = currentRoom.currentEvent.dungeonEvents[UnityEngine.Random.Range(0, currentRoom.currentEvent.subEventCounts[0])];
					Destroy(ob.gameObject);
				}
				else
				{
					_currentTempEvent = currentRoom.currentEvent.dungeonEvents[UnityEngine.Random.Range(currentRoom.currentEvent.subEventCounts[0], currentRoom.currentEvent.subEventCounts[0]+currentRoom.currentEvent.subEventCounts[1])];
					Destroy(ob.gameObject);
				}
				break;
			}
			case DungeonEventType.Roll:
			{
				AttributeRollType roll = GetRollType(currentRoom.currentEvent);
				RollPartyDicesScreen testScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>(PanelStates.RollPartyDices.ToPanelNameString());
				testScreen.SetColliderActive();
				testScreen.SetNumber(SetSuccess, roll, -1);
				yield return StartCoroutine(testScreen.RollPartyDices(null,0.4f));
				int succ = _rollsuccesses;
				// Successes at or above eventOptions[1] pick from the first group, e.g. needed "3"
				// with 3 successes; otherwise from subEventCounts[0] up to but excluding
				// subEventCounts[1].
				int needed = int.Parse(currentRoom.currentEvent.eventOptions[1]);
				if(succ >= needed)
				{
					_currentTempEvent = currentRoom.currentEvent.dungeonEvents[UnityEngine.Random.Range(0, currentRoom.currentEvent.subEventCounts[0])];
				}
				else
				{
					_currentTempEvent = currentRoom.currentEvent.dungeonEvents[UnityEngine.Random.Range(currentRoom.currentEvent.subEventCounts[0], currentRoom.currentEvent.subEventCounts[1])];
				}
				break;
			}
			case DungeonEventType.ChangeFloor:
			{
				// Ends without asking right after a floor change, or when the room has more than
				// one neighbour; entrance and ladder rooms are linked to a single room, so they
				// prompt.
				if(_justChangedFloor)
				{
					yield break;
				}
				if(currentRoom.nearbyRooms.Count > 1)
				{
					yield break;
				}
				PopupQuestion question = PopupQuestion.Show(
					new Popup.QuestionOptions()
					.Title(Language.Get("Dungeon_ChangeFloor_Title", "Interface"))
					.Message(Language.Get(currentRoom.isEntrance?"Dungeon_ChangeFloor_Down":"Dungeon_ChangeFloor_Up", "Interface"))
					);
				yield return StartCoroutine(question.Result.Wait);
				if(question.Result.Value.data.yes)
				{
					DungeonScreen ds = ScreenHelper.Instance.GetScreen("Panel-Dungeon").GetComponent<DungeonScreen>();
					ds.Close();
					List<Chat> chat = new List<Chat>();
					chat.Add(currentRoom.isEntrance?DungeonEventsContainer.Instance.moveUpChats[0]:DungeonEventsContainer.Instance.moveDownChats[0]);
					
					yield return StartCoroutine(ShowChat(chat));
					
					// From an entrance the party goes to floorIndex - 1 beside that floor's
					// ladder; from a ladder to floorIndex + 1 beside its entrance. The ladder or
					// entrance is marked visited so the all-visited check can succeed.
					if(currentRoom.isEntrance)
					{
						floorIndex--;
						if(!currentFloor.visitedRooms.Contains(GetLadder(currentFloor)))
						{
							currentFloor.visitedRooms.Add(GetLadder(currentFloor));
						}
						GoToRoom(currentFloor.rooms[GetLadder(currentFloor)].nearbyRooms[0].roomId);
					}
					else
					{
						floorIndex++;
						if(!currentFloor.visitedRooms.Contains(0))
						{
							currentFloor.visitedRooms.Add(0);
						}
						GoToRoom(currentFloor.rooms[0].nearbyRooms[0].roomId);
					}
					LocationNameAnimation.ShowPlaceName(FloorText);
					// Set after GoToRoom, which clears it, so it holds on the new floor until the
					// next room change.
					_justChangedFloor = true;
					ds.CreateDungeonVisuals();
				}
				else
				{
					AllowMasterMenu = true;
				}
				yield break;
			}
			default:
			{
				// Generic events pick a random sub-event; one without sub-events ends here, and if
				// it is the quest's last-floor end event the quest moves to MidQuest and the room
				// is cleared.
				if(currentRoom.HasSubEvents)
				{
					_currentTempEvent = currentRoom.currentEvent.dungeonEvents[UnityEngine.Random.Range(0, currentRoom.currentEvent.dungeonEvents.Count)];
				}
				else
				{
					
					if(IsQuestDungeon && currentRoom.currentEvent == _questEndEvents[_questEndEvents.Count-1])
					{
						GameManager.Instance.CurrentQuest.questState = QuestState.MidQuest;
						GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
						currentRoom.roomType = 5; // cleared
					}
					AllowMasterMenu = true;
					yield break;
				}
				break;
			}
			}
			// With chats, the chat manager resumes through ChatEnded; without them ChatEnded
			// starts directly.
			if(_currentTempEvent.chats!= null && _currentTempEvent.chats.Count>0)
			{
				yield return StartCoroutine(ShowChat(_currentTempEvent.chats, gameObject));
			}
			else
			{
				StartCoroutine(ChatEnded());
			}
		}
	}
	private IEnumerator GiveReward()
	{
		Debug.Log("GiveReward");
		List<Item> itemsDropped = new List<Item>();
		int xp;
		int gold;
		switch(_currentTempEvent.dungeonRewardType)
		{
		case DungeonRewardType.Gold:
		case DungeonRewardType.XP:
		case DungeonRewardType.Item:
		{
			// eventAttribute1 holds the main value and eventAttribute2 an optional second one.
			xp = _currentTempEvent.dungeonRewardType == DungeonRewardType.XP? int.Parse(_currentTempEvent.eventAttribute1):0;
			int gold2 = 0;
			gold = 0;
			if(_currentTempEvent.dungeonRewardType == DungeonRewardType.Gold)
			{
				gold = int.Parse(_currentTempEvent.eventAttribute1);
				// eventAttribute1 "10" with eventAttribute2 "20" gives Random.Range(10, 21), 10 to
				// 20 gold inclusive; without a second number it is exactly 10.
				if(!string.IsNullOrEmpty(_currentTempEvent.eventAttribute2)&&int.TryParse(_currentTempEvent.eventAttribute2, out gold2))
				{
					gold = UnityEngine.Random.Range(gold, gold2+1);
				}
			}
			if(_currentTempEvent.dungeonRewardType ==DungeonRewardType.Item)
			{
				int howMany = 0;
				// A numeric eventAttribute2 means that many copies of eventAttribute1's item; any
				// other non-empty value is itself an item id.
				if(int.TryParse(_currentTempEvent.eventAttribute2, out howMany))
				{
					for(int i = 0; i < howMany; i++)
					{
						itemsDropped.Add(GameLibrary.Instance.GetItem(_currentTempEvent.eventAttribute1));
					}
				}
				else if(_currentTempEvent.eventAttribute2 != string.Empty)
				{
					itemsDropped.Add(GameLibrary.Instance.GetItem(_currentTempEvent.eventAttribute2));
				}
			}
			
			// Gold is scaled by Helper.GoldPct and rounded; the item gold bonus computed from it
			// is added on top when gold is granted.
			gold = Mathf.RoundToInt(gold * Helper.GoldPct);
			int totalGoldItemBonusAmount;
			Helper.CalculateCharacterGoldBonuses(gold, out totalGoldItemBonusAmount);
			var goldBonuses = new List<VictoryScreen.Bonus>();
			goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));
			int playerCharacterBonus = Mathf.FloorToInt(xp * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus));
			var listBonusXp = new List<VictoryScreen.Bonus>();
			listBonusXp.Add(new VictoryScreen.Bonus("Victory_PartyGroupBonus", playerCharacterBonus));
			// The victory screen finishes before XP, gold and items are applied.
			yield return StartCoroutine(ShowVictoryScreen(xp,listBonusXp, gold, goldBonuses, itemsDropped));
			GameManager.Instance.DistributeExp(xp);
			GameManager.Instance.GainGold(gold + totalGoldItemBonusAmount);
			foreach(Item item in itemsDropped)
			{
				GameManager.Instance.AddItemToInventory(item);
				StatsCenter.PartyGainedNewItem(item, 1);
			}
			break;
		}
		case DungeonRewardType.Heal:
		case DungeonRewardType.HealEnergy:
		case DungeonRewardType.Damage:
		case DungeonRewardType.DamageEnergy:
		{
			// eventAttribute1 is a flat amount applied to each alive player.
			int value = int.Parse(_currentTempEvent.eventAttribute1);
			foreach(Character character in GameManager.Instance.GetAlivePlayers())
			{
				if(_currentTempEvent.dungeonRewardType == DungeonRewardType.Heal)
				{
					character.Heal(value);
				}
				else if(_currentTempEvent.dungeonRewardType == DungeonRewardType.HealEnergy)
				{
					character.RecoverMana(value);
				}
				else if(_currentTempEvent.dungeonRewardType == DungeonRewardType.Damage)
				{
					character.ApplyDamage(value, string.Empty);
				}
				else if(_currentTempEvent.dungeonRewardType == DungeonRewardType.DamageEnergy)
				{
					character.DamageMP(value);
				}
			}
			break;
		}
		case DungeonRewardType.ShowMap:
		{
			showMap = true;
			break;
		}
		case DungeonRewardType.RemoveTraps:
		{
			trapsRemoved = true;
			break;
		}
		case DungeonRewardType.Battle:
		{
			yield return StartCoroutine(HaveBattle());
			break;
		}
		case DungeonRewardType.ExitDungeon:
		{
			Exit(true);
			break;
		}
		}
	}
	IEnumerator HaveBattle()
	{
		// Stored trap conditions go to each player whose flag is false; effectIndex counts only
		// occupied slots 0-4, so flags follow slot order.
		if(_battleEffects.Count >0)
		{
			foreach(BattleCondition bs in _battleEffects)
			{
				int effectIndex = 0;
				for(int i = 0; i<5; i++)
				{
					if(GameManager.Instance.players.ContainsKey(i))
					{
						if(!bs.battleEffectTargets[effectIndex])
						{
							Condition con = Instantiate(GameLibrary.Instance.conditions.Find(X=>X.name==bs.battleEffect)) as Condition;
							con.name = con.name.Replace("(Clone)", string.Empty);
							con.Activate(GameManager.Instance.players[i], bs.battleEffectLevel);
						}
						effectIndex ++;
					}
				}
			}
		}
		if(_currentTempEvent.eventAttribute1.Contains("RandomBattle"))
		{
			// eventAttribute2 holds the difficulty from battle stacking, e.g. "45" becomes 0.45.
			yield return StartCoroutine(BattleManager.Instance.RandomEncounter(string.Empty, int.Parse(_currentTempEvent.eventAttribute2)/100f));
		}
		else
		{
			GameManager.Instance.monsterManager.Reset();
			// After removing "[Battle]", the text splits on '[': "[A][B]" gives "", "A]", "B]",
			// and each non-empty piece becomes a monster once brackets are stripped. Only text
			// with no '[' left reaches the else branch, spawning that name eventAttribute2 times,
			// or once when not a number.
			string enemyname = _currentTempEvent.eventAttribute1.Replace("[Battle]", string.Empty);
			string[] substrings = enemyname.Split("[".ToCharArray());
			if(substrings.Length>1)
			{
				foreach(string ss in substrings)
				{
					if(ss == string.Empty)
					{
						continue;
					}
					string monstername = (string)ss.Clone();
					monstername=monstername.Replace("[", string.Empty);
					monstername=monstername.Replace("]", string.Empty);
					GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster(monstername));
				}
			}
			else
			{
				enemyname=enemyname.Replace("[", string.Empty);
				enemyname=enemyname.Replace("]", string.Empty);
				int count = 0;
				if(!int.TryParse(_currentTempEvent.eventAttribute2, out count))
				{
					count = 1;
				}
				for(int i = 0; i < count; i++)
				{
					GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster(enemyname));
				}
			}
			GameManager.Instance.monsterManager.UpdateAllPositions(true);
			yield return StartCoroutine(BattleManager.Instance.BattleMode(IsQuestDungeon));
		}
		
		// A fled or wiped battle undoes the visit and returns to previousRoom; roomType was not
		// advanced, so the battle is still there on return.
		if(MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() == 0)
		{
			
			AllowMasterMenu = true;
			//Push event back by one so we see we have event left
			currentFloor.visitedRooms.Remove(roomIndex);
			GoToRoom(previousRoom);

		}
		else
		{
			// A battle naming the quest's "what" moves the quest to MidQuest.
			if(IsQuestDungeon && _currentTempEvent.eventAttribute1.Contains(GameManager.Instance.CurrentQuest.what) && !string.IsNullOrEmpty(GameManager.Instance.CurrentQuest.what))
			{
				GameManager.Instance.CurrentQuest.questState = QuestState.MidQuest;
				GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
			}
		}
	}
	private IEnumerator GiveTreasure()
	{
		List<Item> generatedItems = new List<Item>();
		// "[a][Gold][50]" becomes "a", "Gold", "50", giving 50 gold.
		string[] substrings = _currentTempEvent.eventAttribute1.Split("[".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
		int gold = 0;
		//0go 1imm 2[Item]guaranteed&item/[Item]&item+rarity 2
		int amount = 0;
		
		for(int i =0; i<substrings.Length; i++)
		{
			substrings[i] = substrings[i].Replace("[", string.Empty);
			substrings[i] = substrings[i].Replace("]", string.Empty);
		}
		
		if(_currentTempEvent.eventAttribute1.Contains("[Item]"))
		{
			if(int.TryParse(substrings[2], out amount))
			{
				// A number in the third part means random loot: count eventAttribute2 + 1 at level
				// Level + eventAttribute2, so treasure stacked from two (bonus "1") gives two
				// items at Level + 1. Otherwise the third part is an item id and the fourth its
				// count.
				amount = int.Parse(_currentTempEvent.eventAttribute2)+1;
				List<Item> list = GameLibrary.Instance.items.FindAll(X=>X.CanBeLoot(null,Level+int.Parse(_currentTempEvent.eventAttribute2)));
				int rarity = Level+int.Parse(_currentTempEvent.eventAttribute2);
				
				// If nothing is loot at that level, items with ItemLevel equal to rarity are
				// tried, lowering rarity until some match.
				while(list.Count < 1)
				{
					list = GameLibrary.Instance.items.FindAll(X=>X.ItemLevel == rarity);
					rarity --;
				}
				
				for(int i = 0; i < amount; i++)
				{
					generatedItems.Add(list.GetRandomItem());
				}
			}
			else if(substrings.Length > 3 && int.TryParse(substrings[3], out amount))
			{
				Item item = GameLibrary.Instance.GetItem(substrings[2]);
				for(int i = 0; i < amount; i++)
				{
					generatedItems.Add(item);
				}
			}
			else
			{
				Debug.Log("Item attribute invalid: " + _currentTempEvent.eventAttribute1);
			}
		}
		else if(_currentTempEvent.eventAttribute1.Contains("[Gold]"))
		{
			gold = int.Parse(substrings[2]);
		}
		else
		{
			Debug.Log("Treasure type not implemented: " + _currentTempEvent.eventAttribute1);
		}
		gold = Mathf.RoundToInt(gold * Helper.GoldPct);
		int totalGoldItemBonusAmount;
		Helper.CalculateCharacterGoldBonuses(gold, out totalGoldItemBonusAmount);
		var goldBonuses = new List<VictoryScreen.Bonus>();
		goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));
		yield return StartCoroutine(ShowVictoryScreen(0, null, gold,goldBonuses , generatedItems));
		foreach(Item item in generatedItems)
		{
			GameManager.Instance.AddItemToInventory(item);
			StatsCenter.PartyGainedNewItem(item, 1);
		}
		if(gold>0)
		{
			GameManager.Instance.GainGold(gold + totalGoldItemBonusAmount);
		}
	}
	private IEnumerator HasTrap()
	{
		// Unless trapsRemoved, the party rolls while the effect plays, storing per-player flags in
		// a new BattleCondition.
		if(!trapsRemoved)
		{
			RollPartyDicesScreen testScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>(PanelStates.RollPartyDices.ToPanelNameString());
			_battleEffects.Add(new BattleCondition());
			testScreen.SetColliderActive();
			testScreen.SetNumberReturnList(SetPlayersList, GetRollType(_currentTempEvent), -1);
			List<string> trapsplit = new List<string>(_currentTempEvent.eventAttribute1.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			//0trap 1Mind 2mentalproblem 3number 1-5
			//0trap 1Senses 2noxious 3number 1-5
			//0trap 1Senses 2poison 3number 3-6
			//0trap 1Senses 2Invisible 3number 5-7
			//0trap 1Body 2maimed 3number 5-7
			//0trap 1Senses 2scared 3number 3-5
			testScreen.transform.parent.gameObject.SetActive(true);
			CreateDungeonEffect(trapsplit[2]);
			yield return StartCoroutine(testScreen.RollPartyDices(null,0.4f, true));
			RemoveDungeonEffect();
			
			// Index 2 names the prefab and the condition, index 3 the optional level, 1 by
			// default.
			_battleEffects[_battleEffects.Count-1].battleEffect = GameLibrary.Instance.conditions.Find(X=>X.name == trapsplit[2]).name;

			if(trapsplit.Count>3)
			{
				_battleEffects[_battleEffects.Count-1].battleEffectLevel = int.Parse(trapsplit[3]);
			}
			else
			{
				_battleEffects[_battleEffects.Count-1].battleEffectLevel = 1;
			}
			int effectIndex = 0;
			for(int i = 0; i<5; i++)
			{
				if(GameManager.Instance.players.ContainsKey(i) && !GameManager.Instance.players[i].isDead)
				{
					if(!_battleEffects[_battleEffects.Count-1].battleEffectTargets[effectIndex])
					{
						// Living players whose flag is false take trap level plus Level, passing
						// the condition's effect; level 3 at Level 2 deals 5.
						GameManager.Instance.players[i].ApplyDamage(_battleEffects[_battleEffects.Count-1].battleEffectLevel+Level, GameLibrary.Instance.conditions.Find(X=>X.name==trapsplit[2]).effect);
					}
					effectIndex ++;
				}
			}
			// Only the first two entries are compared: with the same condition, newer flags are
			// OR-ed into the older entry and the newer one dropped.
			if(_battleEffects.Count > 1 && _battleEffects[0].battleEffect == _battleEffects[1].battleEffect)
			{
				for(int i = 0; i < _battleEffects[1].battleEffectTargets.Count; i++)
				{
					if(_battleEffects[1].battleEffectTargets[i])
					{
						_battleEffects[0].battleEffectTargets[i] = true;
					}
				}
				_battleEffects.RemoveAt(_battleEffects.Count-1);
			}
			yield return new WaitForSeconds(1.5f);
			// After 1.5 seconds a wiped party gets a failure chat and leaves, counted as failed.
			if(GameManager.Instance.PlayersAlive()==0)
			{
				ChatManager.Instance.RandomChat(ChatCategory.DungeonFailure);
				Exit(false); // fail
				yield break;
			}
		}
		else
		{
			// With traps removed, a fixed master chat replaces the roll.
			Chat tempChat = new Chat();
			tempChat.key = "TrapRemoved_1";
			tempChat.sheet = "Dungeons";
			tempChat.speaker = Speaker.Master;
			yield return StartCoroutine(ShowChat(tempChat));
		}
	}
	private IEnumerator ShowVictoryScreen(int xp, List<VictoryScreen.Bonus> xpbonuses, int gold,  List<VictoryScreen.Bonus> goldbonuses, List<Item> items)
	{
		// Victory screen in treasure mode, then the place's music resumes.
		yield return StartCoroutine(VictoryScreen.ShowAsync(xp, xpbonuses, gold, goldbonuses, items, VictoryType.Treasure, VictoryJingle.Treasure));
		MediaLibrary.Instance.PlayMusicFromPlace(false);
	}
}
