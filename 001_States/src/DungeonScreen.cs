/*
 * Draws the map of the current dungeon floor and lets the player move between rooms by clicking
 * room icons. CreateDungeonVisuals builds the icons, doors, stairs and a pool of eight arrows for
 * the floor. OnEnable then decides which icons are visible, places the current-room marker and the
 * arrows, and reads currPlace and iconPositions. So CreateDungeonVisuals must have run for the
 * floor before the screen is enabled. ChooseRoom moves to an adjacent room, and cannotChangeRoom
 * blocks further moves until the next OnEnable. Disabling the screen, through Close or Exit,
 * switches the panel state back to Background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DungeonScreen : MonoBehaviour
{
  public UILabel dungeonName;

  public Transform nest;
  public Transform currRoomArrow;
  public GameObject foundKeyGo;
  public UISprite dungeonMap;
  public GameObject mapIconPrefab;
  public UISprite bg;

  public List<DungeonRoomsHelper> dungeons = new List<DungeonRoomsHelper>();

  public Dungeon currPlace;
  private Dictionary<int, GameObject> iconPositions = new Dictionary<int, GameObject>();
  private List<UISprite> arrows = new List<UISprite>();

  public GameObject scrollable;
  public UIScrollView scrollPanel;

  public GameObject stairsDownPrefab;
  public GameObject stairsUpPrefab;
  private UISprite entrance;
  private UISprite exit;

  public bool cannotChangeRoom;

  void Awake()
  {
    // Stretches the frame with the main camera, inset by fixed offsets on each side.
    bg.SetAnchor(Camera.main.gameObject, 10, 40, -10, -45);
  }

  public void CreateDungeonVisuals()
  {
    currPlace = GameManager.Instance.placeGO.GetComponent<Dungeon>();
    dungeonMap.spriteName = currPlace.dungeonMap;
    dungeonMap.MakePixelPerfect();
    dungeonMap.transform.localScale = Vector3.one;
    // The map is sized from the room count at 33 units per cell and two cells per room. For
    // example, 5 rooms give 5 * 2 * 33 = 330, so the map is 330 by 330.
    dungeonMap.SetDimensions(currPlace.currentFloor.rooms.Count * 2 * 33, currPlace.currentFloor.rooms.Count * 2 * 33);

    // Icons from the previous floor are destroyed before the rebuild. Their keys run from 0 to
    // Count - 1 because the loop below adds them that way.
    for (int i = iconPositions.Count - 1; i > -1; i--)
    {
      Destroy(iconPositions[i].gameObject);
      iconPositions[i] = null;
    }
    iconPositions.Clear();

    // Arrows are created once and reused for every floor. Eight matches the most neighbours a room
    // can have, per the comment below.
    if (arrows.Count == 0)
    {
      for (int i = 0; i < 8; i++) //8 Is max nr of neighbouring rooms
      {
        UISprite thisArrow = (Instantiate(Resources.Load("DungeonArrow")) as GameObject).GetComponent<UISprite>();
        thisArrow.transform.parent = nest.transform;
        thisArrow.transform.localScale = Vector3.one;
        thisArrow.gameObject.SetActive(false);
        arrows.Add(thisArrow);
      }
    }

    for (int i = 0; i < currPlace.currentFloor.rooms.Count; i++)
    {
      DungeonRoom thisRoom = currPlace.currentFloor.rooms[i];
      GameObject mapIcon = (GameObject)Instantiate(mapIconPrefab, Vector3.zero, Quaternion.identity);
      mapIcon.transform.parent = nest;
      // Icons are placed from the bottom-left corner of the map bounds plus the room's iconPos. z
      // = -1 puts them in front of the map.
      mapIcon.transform.localPosition = new Vector3(dungeonMap.CalculateBounds(dungeonMap.transform.parent).min.x + thisRoom.iconPos.x, dungeonMap.CalculateBounds(dungeonMap.transform.parent).min.y + thisRoom.iconPos.y, -1);
      mapIcon.transform.localScale = Vector3.one;
      iconPositions.Add(i, mapIcon);
      iconPositions[i].SetActive(true);
      // A click calls ChooseRoom with this room's list index.
      mapIcon.GetComponent<KyySimpleButton>().SetClickDelegate("ChooseRoom", this, i);

      mapIcon.GetComponent<UISprite>().spriteName = thisRoom.spritename;
      mapIcon.transform.GetChild(0).GetComponent<UISprite>().spriteName = thisRoom.childspritename;
      mapIcon.GetComponent<UISprite>().MakePixelPerfect();
      mapIcon.transform.GetChild(0).GetComponent<UISprite>().MakePixelPerfect();
      if (thisRoom.showdoor)
      {
        GameObject door = (Instantiate(Resources.Load("DungeonConnectionMarker")) as GameObject);
        door.transform.parent = nest;
        door.transform.localPosition = new Vector3(dungeonMap.CalculateBounds(dungeonMap.transform.parent).min.x + thisRoom.doorIcon.x, dungeonMap.CalculateBounds(dungeonMap.transform.parent).min.y + thisRoom.doorIcon.y, -1);
        door.transform.localScale = Vector3.one;
        // The door is positioned under nest first and then reparented to its icon, so it shows and
        // hides together with that icon.
        door.transform.parent = mapIcon.transform;
        door.GetComponent<UISprite>().spriteName = currPlace.graphicsSetName + "_doorway";
        if (thisRoom.rotateDoor)
        {
          door.transform.Rotate(0, 0, 90);
        }
      }
    }

    if (entrance == null)
    {
      entrance = (Instantiate(stairsDownPrefab) as GameObject).GetComponent<UISprite>();
      entrance.transform.parent = nest.transform;
      entrance.transform.localScale = Vector3.one;
    }
    // The down stairs always sit on room index 0. The up stairs are moved only when GetLadder
    // returns a room index of 0 or more.
    entrance.transform.position = iconPositions[0].transform.position;
    entrance.spriteName = currPlace.graphicsSetName + "_stairsdown";

    if (exit == null)
    {
      exit = (Instantiate(stairsUpPrefab) as GameObject).GetComponent<UISprite>();
      exit.transform.parent = nest.transform;
      exit.transform.localScale = Vector3.one;
    }
    if (currPlace.GetLadder(currPlace.currentFloor) > -1)
    {
      exit.transform.position = iconPositions[currPlace.GetLadder(currPlace.currentFloor)].transform.position;
      exit.spriteName = currPlace.graphicsSetName + "_stairsup";
    }
  }

  void OnEnable()
  {

    // The first child of an icon stays visible until the room is visited.
    for (int i = 0; i < currPlace.currentFloor.rooms.Count; i++)
    {
      if (currPlace.currentFloor.visitedRooms.Contains(i))
      {
        iconPositions[i].transform.GetChild(0).gameObject.SetActive(false);
      }
      else
      {
        iconPositions[i].transform.GetChild(0).gameObject.SetActive(true);
      }
      // Without showMap every icon starts hidden. The next loop then reveals the visited rooms.
      if (!currPlace.showMap)
      {
        iconPositions[i].SetActive(false);
      }
      else
      {
        iconPositions[i].SetActive(true);
      }
    }

    // Visited rooms and all of their neighbours are shown even when the map is off, looked up by
    // roomId.
    for (int i = 0; i < currPlace.currentFloor.visitedRooms.Count; i++)
    {
      iconPositions[currPlace.currentFloor.rooms[currPlace.currentFloor.visitedRooms[i]].roomId].SetActive(true);
      currPlace.currentFloor.rooms[currPlace.currentFloor.visitedRooms[i]].nearbyRooms.ForEach(X => iconPositions[X.roomId].SetActive(true));
    }

    UpdateCurrentPosMarker();
    UpdateArrows();

    // The up stairs are visible only when the ladder room's icon is.
    if (currPlace.GetLadder(currPlace.currentFloor) > -1)
    {
      exit.gameObject.SetActive(iconPositions[currPlace.GetLadder(currPlace.currentFloor)].activeSelf);
    }
    else
    {
      exit.gameObject.SetActive(false);
    }

    // Colliders are resized to match the icons after their visibility and sprites change.
    foreach (var item in nest.GetComponentsInChildren<KyySimpleButton>())
    {
      item.ButtonSprite.ResizeCollider();
    }

    if (scrollPanel.panel != null)
    {
      KyyNGUITools.CenterScrollViewOnLocalPos(scrollPanel, currRoomArrow.localPosition);
    }

    // The floor number is shown 1-based, so floorIndex 0 appears as floor 1.
    if (currPlace.floorCount > 1)
      dungeonName.text = currPlace.placeName + "\n " + Language.Get("Dungeon_Floor", "Interface") + " " + (currPlace.floorIndex + 1);
    else
      dungeonName.text = currPlace.placeName;

    // Room choice is allowed again, after a previous move left it blocked.
    cannotChangeRoom = false;
  }

  // Moves the marker to the point
  void UpdateCurrentPosMarker()
  {
    currRoomArrow.localPosition = iconPositions[currPlace.roomIndex].transform.localPosition;
  }

  void UpdateArrows()
  {
    for (int i = 0; i < arrows.Count; i++)
    {
      // Each neighbour of the current room gets one arrow, and the rest are hidden. Neighbours
      // past the eighth get no arrow.
      if (i < currPlace.currentRoom.nearbyRooms.Count) //Doors in current room
      {
        // Sorted by distance, the first element entered the room and the last the door.
        SaveData.Cell easiestExit = Dungeon.GetNearestCellInCollection(currPlace.currentRoom.nearbyRooms[i].ownCells, currPlace.currentRoom.ownCells[0]);
        SaveData.Cell exit = Dungeon.GetNearestCellInCollection(currPlace.currentRoom.ownCells, easiestExit);

        // Now I know where are the entrance and the cell, lets map the map and put the cursor
        Vector2 pointDoor = new Vector2(17 + 33 * easiestExit.x, 17 + 33 * easiestExit.y);
        Vector2 pointDoor2 = new Vector2(17 + 33 * exit.x, 17 + 33 * exit.y);

        // The arrow sits midway between the two cells and is pushed 11 units toward the neighbour.
        // For example, own cell (83,116) and neighbour cell (83,149) give a midpoint of y = 132.5.
        // That becomes 143.5 with rotation 0. A neighbour below uses rotation 180, one to the
        // right 270, one to the left 90.
        arrows[i].transform.localPosition = new Vector2(dungeonMap.CalculateBounds(dungeonMap.transform.parent).min.x, dungeonMap.CalculateBounds(dungeonMap.transform.parent).min.y) + Vector2.Lerp(pointDoor2, pointDoor, 0.5f);
        if (pointDoor.x == pointDoor2.x)
        {
          if (pointDoor.y > pointDoor2.y)
          {
            arrows[i].transform.localPosition += new Vector3(0, 11);
            arrows[i].transform.rotation = Quaternion.Euler(Vector3.zero);
          }
          else
          {
            arrows[i].transform.localPosition += new Vector3(0, -11);
            arrows[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
          }
        }
        else if (pointDoor.y == pointDoor2.y)
        {
          if (pointDoor.x > pointDoor2.x)
          {
            arrows[i].transform.localPosition += new Vector3(11, 0);
            arrows[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, 270));
          }
          else
          {
            arrows[i].transform.localPosition += new Vector3(-11, 0);
            arrows[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
          }
        }
        arrows[i].gameObject.SetActive(true);
      }
      else
      {
        arrows[i].gameObject.SetActive(false);
      }
    }
  }

  public void ClearDungeonInformations()
  {
    dungeons.Clear();
  }

  public void ChooseRoom(int id)
  {
    // Ignores clicks while a move is blocked. Clicking the current room unblocks and does nothing.
    if (!cannotChangeRoom)
    {
      cannotChangeRoom = true;
      if (id == currPlace.roomIndex)
      {
        cannotChangeRoom = false;
        return;
      }

      DungeonFloor currentRoom = currPlace.currentFloor;
      bool visited = currentRoom.visitedRooms.Contains(id);
      // Only direct neighbours of the current room can be entered. Any other click releases the
      // block.
      bool adjacent = currentRoom.rooms[currPlace.roomIndex].nearbyRooms.Contains(currentRoom.rooms[id]);
      if (adjacent)
      {
        // After a successful move cannotChangeRoom stays true, so later clicks are ignored until
        // OnEnable runs again.
        currPlace.GoToRoom(id);
        UpdateCurrentPosMarker();
        // Updating the arrows to be consistent after entering the destination room
        if (visited)
        {
          // Arrows are recomputed here only when the destination room was already visited.
          UpdateArrows();
        }
      }
      else
      {
        cannotChangeRoom = false;
      }
    }
  }


  void OnDisable()
  {
    ScreenHelper.Instance.Trigger(PanelStates.Background);
  }

  public void Close()
  {
    gameObject.SetActive(false);

  }

  public void Exit()
  {
    currPlace.Exit(false);
    gameObject.SetActive(false);
  }
}
