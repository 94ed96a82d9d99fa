/*
 * Describes a map location as a Unity component, holding its art, music, level, monsters and
 * secrets, and the places it links to by road, air or teleport. Connections are filtered by unlock
 * state and exposed as names, as typed Connection records or as Place objects resolved through
 * GameLibrary. Quests are found by matching this GameObject's name against each quest's origin,
 * where and delivery place names. Those matches feed the completion percentage and the list of
 * quests that can be started now. Battle monsters combine the configured list with targets of the
 * current Battle or Collect quest here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalririaTools;
using FullInspector;

public class Place : MonoBehaviour
{
    public bool showOnMap = true;
    public bool showOnlyAfterVisit;

    public Quest showOnlyAfterQuestDone;
    public bool showDuringQuest;
    public PlaceMusic placeMusic;
    public PlaceElements elements;
    public string icon;
    public int level;
    public Quest teleportUnlockQuest;

    public Vector2 position;
    public List<string> monsters;
    public string backgroundImage;
    public string frontImage;
    public bool isSurroundedByWater;
    public List<Secret> secrets;
    public QuestRequiredEffect questRequiredBackgroundEffect;

    [SerializeField] private List<ConnectionData> _connectedByRoad = new List<ConnectionData>();
    [SerializeField] private List<ConnectionData> _connectedByTeleport = new List<ConnectionData>();
    [SerializeField] private List<ConnectionData> _connectedByAirTravel = new List<ConnectionData>();

    public List<TerrainEffect> TerrainEffects = new List<TerrainEffect>();

    public bool CanFightAllEnemiesInEnemiesList;

    [ContextMenu("UpgradeFromOldSystem")]
    public void UpgradeFromOldSystem()
    {
    }

    /// <summary>
    /// True only for a Dungeon whose current room's event is a Battle containing at least one
    /// sub-event whose eventAttribute1 lacks "RandomBattle".
    /// </summary>
    public bool IsDungeonBossRoom
    {
        get
        {
            if (!(this is Dungeon)) return false;
            if ((this as Dungeon).currentRoom != null)
            {
                DungeonEvent dungeonEvent = GetComponent<Dungeon>().currentRoom.currentEvent;
                if (dungeonEvent != null && dungeonEvent.dungeonEventType == DungeonEventType.Battle) 
                {
                    return dungeonEvent.dungeonEvents.Find(X=> !X.eventAttribute1.Contains("RandomBattle")) != null;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The GameObject name is the localization key in the "Places" sheet; the description uses the
    /// same name plus "_Description".
    /// </summary>
    public string placeName
    {
        get 
        {
            return Language.Get(name, "Places");
        }
    }

    public string description
    {
        get
        {
            return Language.Get(name + "_Description", "Places");
        }
    }

    public int Level
    {
        get 
        { 
            // Each New Game Plus cycle adds 30, so level 5 with NewGamePlus 2 gives 65.
            return level + (30 * SaveManager.Instance.CampaignSave.NewGamePlus); 
        }
    }

    public List<string> ConnectedByRoad
    {
        get { return GetAllUnlockedConnections(_connectedByRoad); }
    }

    public List<string> ConnectedByTeleport
    {
        get { return GetAllUnlockedConnections(_connectedByTeleport); }
    }

    public List<string> ConnectedByAirTravel
    {
        get { return GetAllUnlockedConnections(_connectedByAirTravel); }
    }

    private List<string> GetAllUnlockedConnections(List<ConnectionData> connections)
    {
        var list = new List<string>(connections.Where(c => c.Unlocked).Select(c => c.Destination));
        return list;
    }

    public class Connection
    {
        public string placeName;
        public TravelMethod travelMethod;
    }
    
    /// <summary>
    /// Lists road links first, then air, then teleport; a place reachable several ways appears once
    /// per method.
    /// </summary>
    public IEnumerable<Connection> ConnectedTo
    {
        get
        {
            var byRoad = GetWithTravelMethod(ConnectedByRoad, TravelMethod.ByRoad);
            var byAir = GetWithTravelMethod(ConnectedByAirTravel, TravelMethod.ByAir);
            var byTeleport = GetWithTravelMethod(ConnectedByTeleport, TravelMethod.ByTeleport);
            return byRoad.Concat(byAir).Concat(byTeleport);
        }
    }

    private IEnumerable<Connection> GetWithTravelMethod(List<string> list, TravelMethod method)
    {
        return list.Select(c => new Connection {placeName = c, travelMethod = method});
    }

    [HideInInspector]
    public LocationVariationContainer BackgroundVariationsContainer;
    [HideInInspector]
    public DijkstraHelper dijkstraHelper;

    /// <summary>
    /// Per-place scratch values for a route search: a distance and the name of the previous place.
    /// </summary>
    public struct DijkstraHelper
    {
        public int distance;
        public string previous;
    }

    public IEnumerable<Quest> Quests
    {
        get
        {
            // Lazily filtered, so each enumeration re-queries GameLibrary and reflects the current
            // quest set.
            IEnumerable<Quest> collection = GameLibrary.Instance.GetAllQuests().Where(q =>
                q != null &&
                (
                    q.originPlaceName == name ||
                    q.wherePlaceName == name ||
                    q.deliveryPlaceName == name
                )
            );
            return collection;
        }
    }

    public float QuestCompletedPercentage
    {
        get
        {
            // Weights are 3 per campaign quest, 2 per other quest and 1 per secret; hidden,
            // uncounted and magazine-locked quests are skipped. One finished campaign quest, one
            // open side quest and two secrets with one found give 4/7, about 0.57. With nothing
            // counted the result is 1.
            if (Quests.Count() > 0 || (secrets != null && secrets.Count > 0))
            {
                int totalWeight = 0;
                int completedWeight = 0;
                foreach (Quest q in Quests)
                {
                    if (q.hideInQuestMenu || q.DoNotCountToCompleted || (!string.IsNullOrEmpty(q.magazineArticlePreRequisite) && !GameManager.Instance.IsMagazineContentUnlocked(q.magazineArticlePreRequisite)))
                        continue;

                    if (q.isCampaignQuest)
                    {
                        totalWeight += 3;
                        if (GameManager.Instance.IsQuestCompleted(q.name))
                        {
                            completedWeight += 3;
                        }
                    }
                    else
                    {
                        totalWeight += 2;
                        if (GameManager.Instance.IsQuestCompleted(q.name))
                        {
                            completedWeight += 2;
                        }
                    }
                }
                foreach (Secret secret in secrets)
                {
                    totalWeight++;
                    if (secret.Found)
                        completedWeight++;
                }
                if (totalWeight == 0f)
                {
                    return 1f;
                }
                else
                {
                    return (float)completedWeight / (float)totalWeight;
                }
            }
            else
            {
                return 1f;
            }
        }
    }

    private void OnEnable()
    {
        // Entering a place resets the record of chats already used in this scene.
        ChatManager.Instance.usedChatsInCurrentScene.Clear();

        if (secrets.Count > 0)
        {
            elements.canSearch = true;
        }

        // When set, the configured monster list is replaced by every monster key in the library.
        if (CanFightAllEnemiesInEnemiesList)
        {
            monsters = new List<string>();
            foreach (var p in GameLibrary.Instance.dicMonster) {
                monsters.Add(p.Key);
            }
        }
    }

    public List<Character> GetMonsters()
    {
        List<Character> list = new List<Character>();
        // Names the library cannot resolve are skipped.
        foreach (string name in monsters)
        {
            Character monster = GameLibrary.Instance.GetMonster(name);
            if (monster != null)
            {
                list.Add(monster);
            }
        }

        // A Battle quest set at this place adds its target monster, and a Collect quest here adds
        // each monster that drops its item, on top of the regular list.
        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questType == QuestType.Battle && GameManager.Instance.CurrentQuest.where.name == name)
        {
            Character monsterReward = GameLibrary.Instance.GetMonster(GameManager.Instance.CurrentQuest.what);
            list.Add(monsterReward);
        }

        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questType == QuestType.Collect && GameManager.Instance.CurrentQuest.where.name == name)
        {
            for (int i = 0; i < GameManager.Instance.CurrentQuest.monstersThatDrop.Count; i++)
            {
                Character monsterReward = GameLibrary.Instance.GetMonster(GameManager.Instance.CurrentQuest.monstersThatDrop[i]);
                list.Add(monsterReward);
            }
        }

        return list;
    }

    public IEnumerable<Quest> GetQuests()
    {
        // Offers only unfinished, visible quests that start here and pass the prerequisite check.
        IEnumerable<Quest> quests = Quests.Where(q => !GameManager.Instance.IsQuestCompleted(q.name) && q.originPlaceName == name && q.hideInQuestMenu == false && CheckQuestPrequisites(q));
        return quests;
    }

    private bool CheckQuestPrequisites (Quest quest)
    {
        // A locked magazine article blocks the quest before any other prerequisite is checked.
        if (!string.IsNullOrEmpty(quest.magazineArticlePreRequisite) && !GameManager.Instance.IsMagazineContentUnlocked(quest.magazineArticlePreRequisite)) {
            return false;
        }
        
        // With no quest and no secret-encounter prerequisites the quest is available.
        if (quest.preRequisites == null || quest.preRequisites.Count == 0) {
            if (quest.sePreRequisites == null || quest.sePreRequisites.Count == 0)
                return true;
        }

        // In OR mode one completed prerequisite quest is enough and secret-encounter prerequisites
        // are not checked; with an empty quest list this returns false. Null entries are logged
        // and skipped in both modes.
        if (quest.OrCheck) {
            foreach (Quest q in quest.preRequisites) {
                if (q == null) {
                    Debug.Log("Quest name has missing pre quisite: " + quest.name);
                }
                else if (GameManager.Instance.IsQuestCompleted(q.name)) {
                    return true;
                }
            }
            return false;
        }
        else {
            // In AND mode every listed quest and every secret encounter must be completed.
            foreach (Quest q in quest.preRequisites) {
                if (q == null) {
                    Debug.Log("Quest name has missing pre quisite: " + quest.name);
                }
                else if (!GameManager.Instance.IsQuestCompleted(q.name)) {
                    return false;
                }
            }
            foreach (SecretEncounter se in quest.sePreRequisites) {
                if (!GameManager.Instance.IsSecretEncounterCompleted(se.name))
                    return false;
            }
            return true;   
        }
    }

    public int GetHigherLevelOfMonster()
    {
        List<Character> list = GetMonsters();
        // Sorts descending by Level so the first entry holds the highest level; with no monsters
        // the place's own scaled Level is returned.
        list.Sort(delegate (Character x, Character y)
        {
            return y.Level - x.Level;
        });
        if (list.Count > 0)
        {
            return list[0].Level;
        }
        else
        {
            return Level;
        }
    }

    public List<Place> GetNearbyPlaces(TravelMethod travelType)
    {
        List<Place> list = new List<Place>();
        // Any travel method other than road or air falls through to the teleport list.
        var places = travelType == TravelMethod.ByRoad ? ConnectedByRoad :
                        travelType == TravelMethod.ByAir ? ConnectedByAirTravel : ConnectedByTeleport;

        foreach (string name in places)
        {
            Place place = GameLibrary.Instance.GetPlace(name);
            if (place != null)
            {
                list.Add(place);
            }
        }

        return list;
    }

    public void EnableQuestDependedBgAnimation(string questname)
    {
        // Reads the effect settings from GameManager's current place rather than from this
        // instance, and acts only when both names are set and the quest name matches.
        if (GameManager.Instance.placeGO.questRequiredBackgroundEffect.questName != string.Empty && GameManager.Instance.placeGO.questRequiredBackgroundEffect.bgEffectName != string.Empty
            && GameManager.Instance.placeGO.questRequiredBackgroundEffect.questName == questname)
        {
            Transform placement = ScreenHelper.Instance.GetScreen("Panel-Background").transform;
            // The background is looked up as the instantiated clone of backgroundImage under the
            // "Panel-Background" screen, and its child named bgEffectName is switched on.
            var background = placement.FindChild(backgroundImage + "(Clone)");

            var animation = background.transform.FindChild(GameManager.Instance.placeGO.questRequiredBackgroundEffect.bgEffectName);
            animation.gameObject.SetActive(true);
        }
    }
}
