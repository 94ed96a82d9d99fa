#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SaveData;
using UnityEngine;

#endregion

public class GameManager : MonoBehaviour
{
    #region variables

    private static GameManager _instance;

    private BillingListener billingListener;

    // Game State
    public Place placeGO;

    public int PlaceTravelCost = 5;
    public int PlaceVariationVisitRequirement = 5;
    public Campaign currentCampaign;
    public SecretEncounter currentSecretEncounter;

    // Party
    public Dictionary<Item, int> itemInventory = new Dictionary<Item, int>();
    public Dictionary<Item, int> itemStash = new Dictionary<Item, int>();

    // Battle
    public MonsterManager monsterManager = new MonsterManager();

    public float dmgRange;
    public float experienceOnQuests;
    public Dictionary<int, Character> players;
    public List<Character> tavernPlayers;
    [SerializeField] private List<Transform> _chairs;
    private IEnumerator _cutScene;
    private GameObject _panelMenu;
    private string _place;
    private Quest currentQuest;
    private int _screenWidth;
    private int _screenHeight;

    private Coroutine startRecordingCoroutine;

    public bool isEveryplaySupported { get; private set; }

    public bool isEveryplayRecording { get; private set; }

    public int androidOSVersion { get; private set; }

    private GameObject haFxgo;
    private GameObject hcFxgo;
    private GameObject heFxgo;

    #endregion variables

    public static event Action<Place> PlaceChanged = delegate { };

    public static event Action<int> GoldChanged = delegate { };

    public static event Action PartyChanged = delegate { };

    public static bool InputEnabled { get; private set; }

    public static void EnableInput(bool enabled)
    {
        if (!enabled && ScreenHelper.Instance.CurrentPanelState == PanelStates.TravelMode)
        {
            return;
        }

        InputEnabled = enabled;
        if (UICamera.list.size > 0)
        {
            UICamera.list[0].SetInputEnabled(enabled);
        }
    }

    private void GetSDKLevel()
    {
        var clazz = AndroidJNI.FindClass("android.os.Build$VERSION");
        var fieldID = AndroidJNI.GetStaticFieldID(clazz, "SDK_INT", "I");
        var sdkLevel = AndroidJNI.GetStaticIntField(clazz, fieldID);
        androidOSVersion = sdkLevel;
    }

    #region Utils

    public Character GetRandomTarget()
    {
        var players = this.players.Count + monsterManager.MonstersAlive;
        Character result = null;
        var rand = UnityEngine.Random.Range(0, players);

        if (rand < this.players.Count)
        {
            result = GetAlivePlayers().GetRandomItem();
        }
        else
        {
            do
            {
                result = monsterManager.GetRandomAliveMonster();
            }
            while (!monsterManager.IsOpenToAttack(result.Position));
        }

        return result;
    }

    public bool FormingInitialParty
    {
        get { return !isInitialQuestCompleted() && CurrentQuest == null; }
    }

    public float GetMonsterPowerLevel()
    {
        return GetPowerLevelFor(Instance.monsterManager.GetAllMonsters());
    }

    public float GetPartyPowerLevel()
    {
        return GetPowerLevelFor(Instance.GetAlivePlayers());
    }

    private float GetPowerLevelFor(List<Character> characters)
    {
        var powerLevel = 0f;
        foreach (var m in characters)
        {
            powerLevel += m.PowerLevel;
        }

        return powerLevel;
    }

    public float GetBattleDifficulty()
    {
        var monstersAlive = monsterManager.MonstersAlive;
        if (monstersAlive == 0)
        {
            return 0f;
        }

        var monsterPower = GetMonsterPowerLevel();
        var partyPower = GetPartyPowerLevel();
        return GetBattleDifficulty(monsterPower, partyPower, monstersAlive);
    }

    public float GetBattleDifficulty(float monsterPower, float partyPower, int monsters)
    {
        while (monsterPower > 10000 || partyPower > 10000)
        {
            monsterPower *= 0.1f;
            partyPower *= 0.1f;
        }

        return Mathf.Clamp((monsterPower * monsterPower) / (partyPower * partyPower), 0.05f * monsters, 2f) * 0.5f;
    }

    public bool IsMasterEnabled
    {
        get
        {
            return
                ScreenHelper.Instance.GetScreen("Panel-Scene").GetComponent<SceneSubPanels>().masterPanel.gameObject.
                    activeSelf;
        }
        set
        {
            ScreenHelper.Instance.GetScreen("Panel-Scene").GetComponent<SceneSubPanels>().masterPanel.gameObject.
                SetActive(value);
        }
    }

    public int MaxShopItemLevel
    {
        get
        {
            var maxLvl = topLevel + 5;
            foreach (var p in allPlayers)
            {
                maxLvl += p.ShopLevelBonus;
            }

            return maxLvl;
        }
    }

    public int BestiaryXpBonus
    {
        get
        {
            var result = 0f;
            foreach (var p in players.Values)
            {
                result += p.BestiaryXpBonus;
            }

            return (int)result;
        }
    }

    public bool IsInCutScene
    {
        get { return _cutScene != null; }
    }

    public bool IsInStartCutScene
    {
        get { return _cutScene != null && currentQuest == null; }
    }

    public bool IsReallyInTutorial
    {
        get { return currentQuest != null && currentQuest.name == "C1MQ00_Slay"; }
    }

    public bool IsInTutorial
    {
        get { return currentQuest != null && !currentQuest.AllowQuestProceed && currentQuest.name == "C1MQ00_Slay"; }
    }

    public bool IsInQuestCutscene
    {
        get { return currentQuest != null && !currentQuest.AllowQuestProceed; }
    }

    public bool IsCampaignLoaded
    {
        get { return SaveManager.Instance.CampaignSave != null; }
    }

    public bool IsEpicMountUnlocked
    {
        get { return true; }
    }

    public bool IsDDELocationUnlocked
    {
        get { return true; }
    }

    #endregion Utils

    #region Properties

    public static GameManager Instance
    {
        get { return _instance; }
    }

    public int levelAvg
    {
        get
        {
            var count = 0;
            foreach (PlayerCharacter p in players.Values)
            {
                count += p.Level;
            }

            count = players.Count > 0 ? count / players.Count : 1;
            return count;
        }
    }

    public int topLevel
    {
        get
        {
            var top = 1;
            foreach (var p in players.Values)
            {
                if (p.Level > top)
                {
                    top = p.Level;
                }
            }

            return top;
        }
    }

    #endregion properties

    public void ChangePlace(string place, bool changeMusic = true, bool forceChange = false)
    {
        AddPlaceVisited(place);

        var savedPlace = _place != place;
        if (!(savedPlace || forceChange))
        {
            return;
        }

        _place = place;

        if (placeGO != null)
        {
            Destroy(placeGO.gameObject);
        }

        placeGO = (Instantiate(GameLibrary.Instance.GetPlace(_place).gameObject) as GameObject).GetComponent<Place>();
        placeGO.name = _place;

        if (SaveManager.Instance.CampaignSave != null)
        {
            if (placeGO.GetComponent<Dungeon>() == null)
            {
                SaveManager.Instance.CampaignSave.CurrentDungeon = null;
            }

            SaveManager.Instance.CampaignSave.Place = _place;
            SaveManager.Instance.SaveCampaignToDisk(false);
        }

        if (Instance.IsCampaignLoaded)
        {
            if (changeMusic)
            {
                MediaLibrary.Instance.PlayMusicFromPlace();
            }
        }

        PlaceChanged(placeGO);
    }

    public void AddCharacterToGroup(int chairIndex, int tavernIndex)
    {
        if (tavernPlayers.Count <= tavernIndex)
        {
            return;
        }

        if (players.Count >= 5)
        {
            var popup = new Popup.AlertOptions();
            PopupAlert.Show(popup.Title(Language.Get("Tavern_Max_Title", "Interface")).Message(Language.Get("Tavern_Max", "Interface")));
            return;
        }

        if (chairIndex < 0)
        {
            chairIndex = Helper.GetFirstEmptyChair();
        }

        if (chairIndex < 0 || players.ContainsKey(chairIndex))
        {
            return;
        }

        var character = tavernPlayers[tavernIndex] as PlayerCharacter;
        tavernPlayers.RemoveAt(tavernIndex);
        character.gameObject.SetActive(true);
        character.Position = chairIndex;
        character.UpdateSprites();

        players.Add(chairIndex, character);

        PartyChanged();
    }
    public void RemoveCharacterFromGroup(int chairIndex, int tavernIndex)
    {
        var character = players[chairIndex];
        character.gameObject.SetActive(false);
        tavernPlayers.Insert(tavernIndex, character);
        players.Remove(chairIndex);

        PartyChanged();
    }

    public string Place
    {
        get { return _place; }
    }

    public Quest CurrentQuest
    {
        get { return currentQuest; }
        set
        {
            if (currentQuest != null && value != null)
            {
                Destroy(currentQuest.gameObject);
            }

            currentQuest = value;
        }
    }

    public bool FirstVisit { get; set; }

    public List<Character> allPlayers
    {
        get
        {
            var result = new List<Character>(players.Values);
            result.AddRange(tavernPlayers);
            return result;
        }
    }

    public List<Character> GetPlayersByThreat()
    {
        var result = new List<Character>();
        result = GetAlivePlayers();
        result.Sort((Character c1, Character c2) => c2.aggro - c1.aggro);
        return result;
    }

    public List<Character> GetPlayersByInitiative()
    {
        var result = new List<Character>();
        result = GetAlivePlayers();
        result.Sort((Character c1, Character c2) => c2.initiative - c1.initiative);
        return result;
    }

    public Character GetPlayerWithHighestHP()
    {
        var result = new List<Character>();
        result = GetAlivePlayers();
        result.Sort((Character c1, Character c2) => c2.hp - c1.hp);
        return result[0];
    }

    public List<Transform> Chairs
    {
        get
        {
            if (_chairs.Count == 0)
            {
                var panel = ScreenHelper.Instance.GetScreen("Panel-Scene").transform;
                foreach (Transform child in panel)
                {
                    if (child.name.ToLower().Contains("chair"))
                    {
                        _chairs.Add(child);
                    }
                }
            }

            return _chairs;
        }
    }

    public Transform GetCharacterChair(Character character)
    {
        foreach (var player in players)
        {
            if (player.Value == character)
            {
                return Chairs[player.Key];
            }
        }

        return null;
    }

    public void EnableAvailableChairs(bool animate = false)
    {
        var charsPerRow = MasterManager.Instance.canHave5Players ? 5 : 2;
        StartCoroutine(EnableChairs(charsPerRow, animate));
    }

    private IEnumerator EnableChairs(int count, bool animate)
    {
        for (var i = 0; i < Chairs.Count; i++)
        {
            var chairIndex = i != 0 ? i : 2;
            var enabled = ((chairIndex % count) != 0);

            var chair = Chairs[i].gameObject;
            if (chair.activeSelf == enabled)
            {
                continue;
            }

            NGUITools.SetActive(chair, enabled);

            if (enabled)
            {
                if (animate)
                {
                    yield return StartCoroutine(chair.GetComponent<ChairHelper>().Reveal());
                }
            }
        }

        SetChairColliders(true);
    }

    public bool IsPC
    {
        get
        {
            bool result;
#if UNITY_WP8 || UNITY_IOS || UNITY_ANDROID
            result = false;
#else
            result = true;
#endif
            return result;
        }
    }

    #region MonoBehaviour

    private void Awake()
    {
        GetSDKLevel();

        isEveryplayRecording = false;
        isEveryplaySupported = false;

        _instance = this;
        EnableInput(true);

        KoPP2Achievements.Init();
        monsterManager.Initialize();
        monsterManager.Reset();

        Camera.main.GetComponent<UICamera>().allowMultiTouch = false;

        JalririaResolutionChange.ResolutionChanged.Listen(() => { });

        billingListener = new BillingListener();
        Unibiller.Initialise(null);
        GooglePlayGames.PlayGamesPlatform.Activate();

        // Flurry
        FlurryWrapper.startSession("YOUR_FLURRY_API_KEY");

        // Upsight
        InitUpsight();

        SetChairColliders(false);
    }

    private static void InitUpsight()
    {
        Upsight.init("YOUR_UPSIGHT_APP_TOKEN", "YOUR_UPSIGHT_APP_SECRET", "YOUR_GCM_PROJECT_NUMBER");
        Upsight.registerForPushNotifications();
    }

    public void InitEveryplay()
    {
        if (isEveryplaySupported)
        {
            if (!Everyplay.IsRecording())
            {
                Everyplay.StartRecording();
            }

            return;
        }

        Everyplay.SetDisableSingleCoreDevices(true);
        Everyplay.SetMaxRecordingMinutesLength(5);
        Everyplay.SetTargetFPS(30);

        Everyplay.ReadyForRecording += ReadyToRecord;
        Everyplay.WasClosed += RecordingStopped;
        Everyplay.RecordingStarted += Recording;
        Everyplay.RecordingStopped += Stopped;
        Everyplay.Initialize();

        isEveryplaySupported = true;

        if (!Everyplay.IsRecording())
        {
            Everyplay.StartRecording();
        }

        StartCoroutine(TryToStartRecording());
    }

    private IEnumerator TryToStartRecording()
    {
        while (!Everyplay.IsRecording())
        {
            Everyplay.StartRecording();

            yield return null;
        }
    }

    private void Recording()
    {
        isEveryplayRecording = true;
    }

    private void Stopped()
    {
        isEveryplayRecording = false;
    }

    private void ReadyToRecord(bool enabled)
    {
        Debug.Log("ReadyForRecording()=" + enabled);
        if (enabled && !Everyplay.IsRecording() && SaveManager.Instance.SharedSave.UseEveryPlay)
        {
            Everyplay.StartRecording();
        }
    }

    private void RecordingStopped()
    {
        Debug.Log("RecordingStopped()");

        if (startRecordingCoroutine != null)
        {
            StopCoroutine(startRecordingCoroutine);
            startRecordingCoroutine = null;
        }

        startRecordingCoroutine = this.DelayedAction(() =>
        {
            if (!Everyplay.IsRecording() && SaveManager.Instance.SharedSave.UseEveryPlay)
            {
                Everyplay.StartRecording();
            }
        }, 1f);
    }

    private void Start()
    {
        players = new Dictionary<int, Character>();
        tavernPlayers = new List<Character>();

        MediaLibrary.Instance.PlayMenuMusic();
        ScreenHelper.Instance.Trigger(PanelStates.MainMenu);

        ChangePlace("Place_ThroneRoom", true, false);
        var dailyQuests = ScreenHelper.Instance.GetScreen("Panel-DailyChallenge");
        dailyQuests.SetActive(true);
        dailyQuests.SetActive(false);
    }

    #endregion

    #region Cutscenes

    public void StartCutScene(IEnumerator cutSceneCoroutine)
    {
        StartCoroutine(CutScene(cutSceneCoroutine));
    }

    private IEnumerator CutScene(IEnumerator cutScene)
    {
        _cutScene = cutScene;
        yield return StartCoroutine(_cutScene);
        _cutScene = null;

        DestroyTutorialButtonHighlights();
    }

    public void StopCutScene()
    {
        if (_cutScene != null)
        {
            StopCoroutine(_cutScene);
        }

        _cutScene = null;
    }

    #endregion

    #region Player

    public void GainGold(int amount, bool isCheat = false)
    {
        var sharedSave = SaveManager.Instance.SharedSave;
        var result = sharedSave.Gold;
        result += amount;

        if (result < 0)
        {
            result = 0;
        }

        MediaLibrary.Instance.PlayGainGoldSound();
        if (amount != 0)
        {
            var vp = StatusBar.Instance.goldLabel.transform.position;
            vp += new Vector3(-0.19f, -0.3f);
            var offset = new Vector3(0f, 0.5f);
            Helper.LabelEffect("+[icon_gold]" + amount, vp, 0f, offset, new Color(1f, 0.9f, 0.4f), 1f, false);
        }

        sharedSave.Gold = result;
        SaveManager.Instance.SaveSharedToDisk(false);

        GoldChanged(amount);
        if (isCheat)
        {
            return;
        }
    }

    public bool CanAfford(int cost)
    {
        return SaveManager.Instance.SharedSave.Gold >= cost;
    }

    public bool SpendGold(int amount)
    {
        if (amount == 0)
        {
            return true;
        }

        var sharedSave = SaveManager.Instance.SharedSave;
        var result = sharedSave.Gold;
        if (result >= amount)
        {
            result -= amount;
            MediaLibrary.Instance.PlaySpendGoldSound();

            var vp = (Vector3.left * 0.19f) + StatusBar.Instance.goldLabel.transform.position;
            if (amount != 0)
            {
                Helper.LabelEffect("-[icon_gold]" + amount, vp, 1.5f, new Vector3(0f, -0.5f, 0f), new Color(0.8f, 0.7f, 0.2f), 1f, false);
            }

            sharedSave.Gold = result;

            SaveManager.Instance.SaveSharedToDisk(false);

            GoldChanged(-amount);

            StatsCenter.SpentGold(amount);
            return true;
        }

        return false;
    }

    public int ResurectCost(int level)
    {
        var cost = Mathf.Max(((level * 2) - 5), 0);
        return cost;
    }

    public bool HaveEnoughGoldToResurect()
    {
        var haveGold = false;
        foreach (var pc in players.Values)
        {
            if (SaveManager.Instance.SharedSave.Gold >= ResurectCost(pc.Level) || pc.PassiveLessResurectCost() > 0f)
            {
                haveGold = true;
            }
        }

        return haveGold;
    }

    public void IncreaseCampaignDuration(int amount)
    {
        SaveManager.Instance.CampaignSave.CampaingDuration += amount;
    }

    public int PlayersAlive()
    {
        var count = 0;
        foreach (PlayerCharacter pc in players.Values)
        {
            if (!pc.isDead)
            {
                count++;
            }
        }

        return count;
    }

    public bool EveryoneUnderCover()
    {
        var result = true;
        foreach (var pc in players.Values)
        {
            if (!pc.underCover)
            {
                result = false;
                break;
            }
        }

        return result;
    }

    public void DistributeExp(int amount)
    {
        foreach (var p in players.Values)
        {
            if (!p.isDead)
            {
                p.GainExp(amount / PlayersAlive());
            }
        }

        SaveManager.Instance.SaveCharacters();
    }

    public bool PartyHasItem(Item item)
    {
        return itemInventory.ContainsKey(item) || itemStash.ContainsKey(item);
    }

    public bool CanAddItemToInventory(Item item)
    {
        if (itemInventory.ContainsKey(item))
        {
            return true;
        }

        return !InventoryFull;
    }

    public void AddItemToInventory(Item item, int count = 1)
    {
        var alert = GameObject.Find("Panel-Alert(Clone)");
        if (itemInventory.ContainsKey(item))
        {
            itemInventory[item] = itemInventory[item] + count;
        }
        else
        {
            if (!InventoryFull)
            {
                itemInventory.Add(item, count);
            }
            else
            {
                AddItemToStash(item, count);
                if (alert == null)
                {
                    var lang = count >= 2 ? "Inventory_Full_SentToStashPlural_Text" : "Inventory_Full_SentToStash_Text";
                    var popup = new Popup.AlertOptions();
                    PopupAlert.Show(popup.Title(Language.Get("Inventory_Full_SentToStash_Title", "Interface")).Message(Language.Get(lang, "Interface")));
                }
                else
                {
                    var popup = alert.GetComponent<PopupAlert>();
                    if (popup != null && popup._titleLabel.text == Language.Get("Inventory_Full_SentToStash_Title", "Interface"))
                    {
                        popup._textLabel.text = Language.Get("Inventory_Full_SentToStashPlural_Text", "Interface");
                    }
                }
            }
        }

        if (CurrentQuest != null)
        {
            CurrentQuest.UpdateCollectibleCount();
        }

        SaveManager.Instance.SaveItems();
    }

    public void RemoveItemFromInventory(Item item)
    {
        if (itemInventory.ContainsKey(item))
        {
            itemInventory[item] = itemInventory[item] - 1;
            if (itemInventory[item] == 0)
            {
                itemInventory.Remove(item);
            }
        }

        SaveManager.Instance.SaveItems();
    }

    public bool InventoryFull
    {
        get { return itemInventory.Count >= 18; }
    }

    public int FreeInventorySlots
    {
        get { return 18 - itemInventory.Count; }
    }

    public void AddItemToStash(Item item, int count = 1)
    {
        if (itemStash.ContainsKey(item))
        {
            itemStash[item] = itemStash[item] + count;
        }
        else
        {
            itemStash.Add(item, count);
        }

        SaveManager.Instance.SaveItems();
    }

    public void RemoveItemFromStash(Item item)
    {
        if (itemStash.ContainsKey(item))
        {
            itemStash[item] = itemStash[item] - 1;
            if (itemStash[item] == 0)
            {
                itemStash.Remove(item);
            }
        }

        SaveManager.Instance.SaveItems();
    }

    public int NumberOfUsableItems()
    {
        var sum = 0;
        foreach (var item in itemInventory.Keys)
        {
            if (item.ItemType != ItemType.Usable || item.name == "Grindstone")
            {
                continue;
            }

            sum++;
        }

        return sum;
    }

    public int NumberOfUsableItemsOutsideBattle()
    {
        var sum = 0;
        foreach (var item in itemInventory.Keys)
        {
            if (!item.UsableOutsideBattle)
            {
                continue;
            }

            sum++;
        }

        return sum;
    }

    public Item GetRandomRewardItem(DropType type, int maxItemLevel, bool includeUnique = false)
    {
        Item result = null;
        var validItemTypes = new List<ItemType>();
        if (DropTypeEnumHelper.HasFlag(type, DropType.Equipment))
        {
            validItemTypes.Add(ItemType.Weapon);
            validItemTypes.Add(ItemType.Armor);
            validItemTypes.Add(ItemType.Shield);
        }

        if (DropTypeEnumHelper.HasFlag(type, DropType.Trinket))
        {
            validItemTypes.Add(ItemType.Trinket);
        }

        if (DropTypeEnumHelper.HasFlag(type, DropType.Usable))
        {
            validItemTypes.Add(ItemType.Usable);
        }

        var searchOffset = 0;
        var valids = new List<Item>();

        // Try to find items at the current item level, raising it until some are found.
        while (valids.Count < 1)
        {
            valids = GameLibrary.Instance.items.FindAll(x => x.CanBeLoot(validItemTypes, maxItemLevel + searchOffset, includeUnique));
            searchOffset += 1;
        }

        if (valids.Count > 0)
        {
            result = valids.GetRandomItem();
        }

        return result;
    }

    public Item GiveRandomRewardItem(DropType type, int maxItemLevel, bool includeUnique = false)
    {
        var result = GetRandomRewardItem(type, maxItemLevel, includeUnique);
        if (result == (Item)null) return null;

        AddItemToInventory(result);
        StatsCenter.PartyGainedNewItem(result, 1);

        return result;
    }

    public List<Character> GetAlivePlayers()
    {
        var result = new List<Character>();
        foreach (var pc in players.Values)
        {
            if (!pc.isDead)
            {
                result.Add(pc);
            }
        }

        return result;
    }

    public int DeadPlayers()
    {
        var count = 0;
        foreach (var pc in players.Values)
        {
            if (pc.isDead)
            {
                count++;
            }
        }

        return count;
    }

    #endregion

    #region Bonuses

    public int GetBetterItemDropBonus()
    {
        return GetBonusesFromPlayersAndGoodies(X => X.BetterItemDropBonus, ItemAttributeType.BetterItemDropBonus);
    }

    public int GetIncreasedSecretEncounterChance()
    {
        return GetBonusesFromPlayersAndGoodies(X => X.IncreasedSecretEncounterChance, ItemAttributeType.IncreasedSecretEncounterChance);
    }

    public int GetExtraEnemyCount()
    {
        return GetBonusesFromPlayersAndGoodies(X => X.ExtraEnemyCount, ItemAttributeType.ExtraEnemyCount);
    }

    public int GetBonusToTravelRoll()
    {
        return GetBonusesFromPlayersAndGoodies(X => X.BonusToTravelRoll, ItemAttributeType.BonusToTravelRoll);
    }

    public int[] GetBonusToInvestigateRoll()
    {
        return GetBonusesToRoll(X => X.BonusToInvestigateRoll);
    }

    public int[] GetBonusToRestRoll()
    {
        return GetBonusesToRoll(X => X.BonusToRestRoll);
    }

    public int[] GetBonusesToEscapeRoll()
    {
        return GetBonusesToRoll(X => X.BonusToEscapeRoll);
    }

    private int GetBonusesFromPlayersAndGoodies(Func<Character, int> playerBonusFunc, ItemAttributeType attrType)
    {
        var sum = 0;

        foreach (var p in players.Values)
        {
            sum += playerBonusFunc(p);
        }

        sum += Mathf.RoundToInt(GoodieManager.Instance.GetPassiveBonus(attrType, true));

        return sum;
    }

    private int[] GetBonusesToRoll(Func<Character, int> playerBonus)
    {
        var bonuses = new int[5];
        for (var pos = 0; pos < 5; pos++)
        {
            Character player;
            var has = players.TryGetValue(pos, out player);
            if (has)
            {
                var bonus = playerBonus(player);
                bonuses[pos] = bonus;
            }
        }

        return bonuses;
    }

    #endregion

    #region Quests

    public void AddPlaceVisited(string placeName)
    {
        if (!IsCampaignLoaded) return;

        var camp = SaveManager.Instance.CampaignSave;
        if (camp == null)
        {
            return;
        }

        var pv = camp.PlacesVisited;
        if (!IsPlaceVisited(placeName))
        {
            pv.Add(placeName, 0);
            FirstVisit = true;
        }
        else
        {
            FirstVisit = false;
        }

        StatsCenter.FirstVisitToPlace(pv.Count);

        pv[placeName]++;
    }

    public void UpdateCluesFound(Place place, int count)
    {
        var cluesFound = SaveManager.Instance.CampaignSave.CluesFound;
        if (cluesFound.ContainsKey(place.name))
        {
            cluesFound[place.name] = count;
        }
        else
        {
            cluesFound.Add(place.name, count);
        }
    }

    public int GetCluesFound(Place place)
    {
        var cluesFound = SaveManager.Instance.CampaignSave.CluesFound;
        if (cluesFound.ContainsKey(place.name))
        {
            return cluesFound[place.name];
        }
        return 0;
    }

    public void AddSecretFound(string secretName)
    {
        if (!IsCampaignLoaded) return;

        var secrets = SaveManager.Instance.CampaignSave.SecretsFound;
        if (!secrets.Contains(secretName))
        {
            secrets.Add(secretName);
        }
    }

    public void AddRecipeUnlocked(string recipeId)
    {
        if (!IsCampaignLoaded || string.IsNullOrEmpty(recipeId)) return;

        var recipe = SaveManager.Instance.CampaignSave.UnlockedRecipes;
        if (!recipe.Contains(recipeId))
        {
            recipe.Add(recipeId);
        }
    }

    public void AddMagazineContentUnlocked(string id)
    {
        var magazines = SaveManager.Instance.SharedSave.MagazineContentUnlocked;
        if (!string.IsNullOrEmpty(id) && !magazines.Contains(id))
        {
            magazines.Add(id);
        }
    }

    public bool IsPlaceVisited(string placeName)
    {
        return SaveManager.Instance.CampaignSave.PlacesVisited.ContainsKey(placeName);
    }

    public bool IsSecretFound(string secretName)
    {
        return SaveManager.Instance.CampaignSave.SecretsFound.Contains(secretName);
    }

    public bool IsMagazineContentUnlocked(string id)
    {
        return SaveManager.Instance.SharedSave.MagazineContentUnlocked.Contains(id);
    }

    public void RemoveQuestCompleted(string questName)
    {
        SaveManager.Instance.CampaignSave.CompletedQuests.Remove(questName);
    }

    public void AddQuestCompleted(string questName)
    {
        var completedQuests = SaveManager.Instance.CampaignSave.CompletedQuests;
        if (completedQuests.Contains(questName))
        {
            Debug.LogError("Quest already completed");
        }
        else
        {
            completedQuests.Add(questName);
            var all_times = SaveManager.Instance.SharedSave.AllTimeCompletedQuests;
            if (!all_times.Contains(questName))
            {
                all_times.Add(questName);
            }
        }

        if (questName == currentCampaign.initialQuest.name)
        {
            SaveManager.Instance.CampaignSave.InitialQuestCompleted = true;
        }

        if (MasterManager.Instance.IsQuestPartyUnlockQuest(questName))
        {
            Instance.EnableAvailableChairs(true);
        }

        SaveManager.Instance.SaveCampaignToDisk();
    }

    public bool isInitialQuestCompleted()
    {
        return SaveManager.Instance.CampaignSave.InitialQuestCompleted;
    }

    public bool IsQuestCompleted(string questName)
    {
        return SaveManager.Instance.CampaignSave.CompletedQuests.Contains(questName);

    }

    public bool IsSecretEncounterCompleted(string questName)
    {
        return SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Contains(questName);
    }

    public bool HasQuestEverBeenCompleted(string questName)
    {
        return SaveManager.Instance.SharedSave.AllTimeCompletedQuests.Contains(questName);
    }

    #endregion

    #region Intro

    public void CreateNewGame(int index)
    {
        StartCutScene(CreateNewGameRoutine(index));
    }

    private IEnumerator CreateNewGameRoutine(int index)
    {
        // Save
        var ok = SaveManager.Instance.CreateNewSave(index);
        if (!ok)
        {
            yield break;
        }

        ScreenHelper.Instance.Trigger(PanelStates.Background);
        currentCampaign = GameLibrary.Instance.campaigns[0];
        SaveManager.Instance.CampaignSave.CampaingName = currentCampaign.name;
        ChangePlace(currentCampaign.initialPlace, true, false);
        SaveManager.Instance.CampaignSave.UnlockedRecipes = CraftRecipeStorage.Instance.GetDefaultUnlocks();

        itemInventory = new Dictionary<Item, int>();
        itemStash = new Dictionary<Item, int>();
        CurrentQuest = null;
        currentSecretEncounter = null;
        MasterManager.Instance.inSecretEncounter = false;

        MonsterManual.Load();
        MonsterManual.Instance.ResetRecords();

        SaveManager.Instance.SaveCurrentQuest();
        SaveManager.Instance.SaveSecretEncounter();
        SaveManager.Instance.SaveItems();
        SaveManager.Instance.SaveCharacters();

        MasterManager.Instance.IsAvailable = true;

        MediaLibrary.Instance.PlayMusicFromPlace();

        DMM_PurchaseHandler.RestorePurchases();

        SaveManager.Instance.SaveCampaignToDisk();

        yield return StartCoroutine(Intro());
    }

    public void CreateNewPlayer(Character type, CharacterClass classType, CharacterRace race, int chair)
    {
        var gameObject = (GameObject)Instantiate(type.gameObject);
        gameObject.name = type.name;
        var pc = gameObject.GetComponent<PlayerCharacter>();

        pc.characterClass = classType;
        pc.characterRace = race;
        pc.isPlayer = true;
        pc.Level = 1;

        pc.skills = new List<Skill>();

        foreach (var s in pc.characterClass.skills)
        {
            var skillObject = (GameObject)Instantiate(s.gameObject);
            skillObject.transform.parent = pc.transform;

            var skill = skillObject.GetComponent<Skill>();
            pc.skills.Add(skill);
            skill.caster = pc;

            skillObject.name = s.name;

            if (skill.IsPassive && skill.condition != null)
            {
                skill.condition.skill = skill;
                pc.criticalConditions.Add(skill.condition);
            }

            if (skill.ActivatedViaCallback)
            {
                skill.ActivatedViaCallback = false;
            }
        }

        if (!players.ContainsKey(chair))
        {
            pc.Position = chair;
            pc.UpdateSprites();
            players.Add(chair, pc);
            SaveManager.Instance.CampaignSave.NumPartyChanges += 1;
        }

        pc.gameObject.SetActive(true);
        pc.FullHeal();
        pc.CreateEffect("resurrect");

        SaveManager.Instance.SaveCharacters();
        HUD.UpdatePlayerHudVisibility();

        StatsCenter.AddedNewCharacter(pc);
    }

    public void CreateResetNewPlayer(Character type, CharacterClass classType, CharacterRace race, List<Item> equipedItems, int chair, int level)
    {
        var gameObject = (GameObject)Instantiate(type.gameObject);
        gameObject.name = type.name;
        var pc = gameObject.GetComponent<PlayerCharacter>();

        pc.characterClass = classType;
        pc.characterRace = race;
        pc.Level = level;
        pc.isPlayer = true;

        pc.Initialize();

        foreach (var i in equipedItems)
        {
            pc.Equipment.EquipItem(i, -1);
        }

        if (FormingInitialParty)
        {
            pc.Position = chair;
            pc.UpdateSprites();
            players.Add(chair, pc);
            pc.gameObject.SetActive(true);
        }
        else
        {
            tavernPlayers.Insert(chair, pc);
            pc.gameObject.SetActive(false);
        }

        CreateClassSkills(pc);

        pc.UpdateSprites();
        pc.FullHeal();
        pc.CreateEffect("resurrect");
        HUD.UpdatePlayerHudVisibility();
        SaveManager.Instance.SaveCharacters();
        StatsCenter.ModifiedCharacter(pc);
    }

    // The character's own copies of its class's skills; a passive skill's condition goes on the character.
    public static void CreateClassSkills(PlayerCharacter pc)
    {
        pc.skills = new List<Skill>();
        foreach (var s in pc.characterClass.skills)
        {
            var skillObject = (GameObject)Instantiate(s.gameObject);
            var skill = skillObject.GetComponent<Skill>();
            skillObject.transform.parent = pc.transform;
            pc.skills.Add(skill);
            skill.caster = pc;
            skillObject.name = s.name;

            if (skill.IsPassive && skill.condition != null)
            {
                skill.condition =
                    Instantiate(skillObject.GetComponent<Skill>().condition) as Condition;
                skill.condition.gameObject.transform.parent = pc.transform;
                skill.condition.skill = skill;
                pc.criticalConditions.Add(skill.condition);
            }

            if (skill.ActivatedViaCallback)
            {
                skill.ActivatedViaCallback = false;
            }
        }
    }

    #endregion

    #region Exit

    public void ExitGame(bool save = true)
    {
        if (!IsCampaignLoaded) return;

        if (save)
        {
            SaveManager.Instance.CampaignSave.IsMasterEnabled = Instance.IsMasterEnabled;
            SaveManager.Instance.SaveItems();
            SaveManager.Instance.SaveCharacters();
            SaveManager.Instance.SaveCampaignToDisk(true);
            SaveManager.Instance.SaveSharedToDisk(true);
            ParadoxAccountManager.Instance.DoCloudSync();
        }

        SaveManager.Instance.UnloadSave();
        Instance.IsMasterEnabled = true;
        monsterManager.Reset();
        SetChairColliders(false);

        DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

        MasterManager.Instance.inBattleChat = false;
        if (MasterManager.Instance.IsInBattleMode)
        {
            BattleManager.Instance.StopAllCoroutines();
            BattleManager.Instance.ClearCharHudAndStates();
            ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
        }

        if (IsInStartCutScene)
        {
            ChangePlace("Place_ThroneRoom", true, false);
            StopCutScene();
            StopAllCoroutines();
            ChatManager.Instance.ClearAll();
            Helper.FadeToBlack(0f, 0.25f);
        }
        else if (IsInCutScene)
        {
            ChangePlace("Place_ThroneRoom", true, false);
            StopCutScene();
            if (_cutScene != null)
            {
                StopCoroutine(_cutScene);
            }

            StopAllCoroutines();
            ChatManager.Instance.ClearAll();
        }

        if (IsReallyInTutorial)
        {
            CurrentQuest.StopAllCoroutines();
            StopAllCoroutines();

            if (_cutScene != null)
            {
                StopCoroutine(_cutScene);
            }

            BattleManager.Instance.StopAllCoroutines();
            ChatManager.Instance.ClearAll();
        }

        // Reset Visual Effects
        ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform.DestroyAllChildren();

        // Hide battle HUD
        ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().HideBattleHUD();

        // Hide Beacon
        if (GameObject.Find("Panel-GoToNextChat") != null)
        {
            GameObject.Find("Panel-GoToNextChat").SetActive(false);
        }

        // Destroy balloon
        if (GameObject.Find("Panel-ChatBalloon(Clone)") != null)
        {
            Destroy(GameObject.Find("Panel-ChatBalloon(Clone)"));
            ChatManager.Instance.ClearAll();
        }

        //Destroy balloon choice
        if (GameObject.Find("Panel-ChatBalloonOption(Clone)") != null)
        {
            Destroy(GameObject.Find("Panel-ChatBalloonOption(Clone)"));
            ChatManager.Instance.ClearAll();
        }

        // Hide roll popup
        if (GameObject.Find("Panel-RollPartyDices") != null)
        {
            GameObject.Find("Panel-RollPartyDices").SetActive(false);
        }

        NPCscreen.Instance.HideNpc(true);
        NPCscreen.Instance.HideNpc(false);
        MasterManager.Instance.inSecretEncounter = false;

        if (NPCscreen.Instance.gameObject.activeSelf)
        {
            NPCscreen.Instance.gameObject.SetActive(false);
        }

        ChangePlace("Place_ThroneRoom", true, false);
        MediaLibrary.Instance.PlayMenuMusic();

        currentCampaign = null;
        if (CurrentQuest)
        {
            Destroy(CurrentQuest.gameObject);
        }

        foreach (PlayerCharacter pc in players.Values)
        {
            if (pc.HasSummonedMinion)
            {
                Destroy(pc.Summon.gameObject);
            }

            Destroy(pc.gameObject);
        }

        players.Clear();

        foreach (var p in tavernPlayers)
        {
            Destroy(p.gameObject);
        }

        tavernPlayers.Clear();

        ScreenHelper.Instance.Trigger(PanelStates.MainMenu);
        GC.Collect();
    }

    #endregion

    public void SetChairColliders(bool active)
    {
        for (var i = 0; i < Chairs.Count; i++)
        {
            foreach (var collider in Chairs[i].GetComponentsInChildren<Collider>())
            {
                collider.enabled = active;
            }
        }
    }

    private Chat GetChatEntry(string key, string sheet, Speaker speaker, bool useNpcSprite = false, bool useInitiative = false, int chatIndex = -1)
    {
        var chat = new Chat();

        chat.sheet = sheet;
        chat.key = key;
        chat.speaker = speaker;
        switch (speaker)
        {
            case Speaker.Monster1:
                chat.index = 0;
                chat.speaker = Speaker.Monster;
                break;
            case Speaker.Monster2:
                chat.index = 1;
                chat.speaker = Speaker.Monster;
                break;
            case Speaker.Monster3:
                chat.index = 2;
                chat.speaker = Speaker.Monster;
                break;
            case Speaker.Monster4:
                chat.index = 3;
                chat.speaker = Speaker.Monster;
                break;
            case Speaker.Monster5:
                chat.index = 4;
                chat.speaker = Speaker.Monster;
                break;
            case Speaker.Monster6:
                chat.index = 5;
                chat.speaker = Speaker.Monster;
                break;
            case Speaker.Monster7:
                chat.index = 6;
                chat.speaker = Speaker.Monster;
                break;
            case Speaker.Player1:
                chat.index = 0;
                chat.speaker = Speaker.Player;
                break;
            case Speaker.Player2:
                chat.index = 1;
                chat.speaker = Speaker.Player;
                break;
            case Speaker.Player3:
                chat.index = 2;
                chat.speaker = Speaker.Player;
                break;
            case Speaker.Player4:
                chat.index = 3;
                chat.speaker = Speaker.Player;
                break;
            case Speaker.Player5:
                chat.index = 4;
                chat.speaker = Speaker.Player;
                break;
        }

        if (chatIndex >= 0)
        {
            chat.index = chatIndex;
        }

        if (useNpcSprite)
        {
            chat.NPCSprite = Language.GetFromCache(LanguageCode.AA, key, sheet, false);
        }

        chat.indexFromInitiative = useInitiative;

        var chatmood = Language.GetFromCache(LanguageCode.AY, key, sheet, false);
        if (!chatmood.Contains("#!#") && chatmood.Length > 0)
        {
            chat.mood = DungeonMasterAnimationController.Instance.StringToMood(chatmood);
        }
        else
        {
            chat.mood = null;
        }

        return chat;
    }

    #region Cutscece

    public IEnumerator Intro()
    {
        foreach (var p in players.Values)
        {
            Destroy(p.gameObject);
        }

        players.Clear();
        StartCoroutine(EnableChairs(5, false));
        SetChairColliders(false);

        Helper.FadeToBlack(1f, 0.5f);
        var sheet = Instance.currentCampaign.name;

        yield return new WaitForSeconds(1f);

        ChangePlace("Place_ThroneRoom", true, true);
        var tempPlayer = (Instantiate(Resources.Load("Player-PaperKnight")) as GameObject).GetComponent<Character>();
        tempPlayer.name = tempPlayer.name.Replace("(Clone)", string.Empty);
        tempPlayer.Equipment.EquipItem(GameLibrary.Instance.GetItem("Greatsword"), -1);

        GameManager.Instance.CreateNewPlayer(tempPlayer, tempPlayer.characterClass, tempPlayer.characterRace, 2);
        allPlayers[0].Level = 99;
        allPlayers[0].FullHeal();
        allPlayers[0].CreateEffect("flashheal");

        allPlayers[0].transform.FindChild("ClassSprite").gameObject.SetActive(false);

        Destroy(tempPlayer.gameObject);
        HUD.UpdatePlayerHudVisibility();

        yield return new WaitForSeconds(1f);
        Helper.FadeToBlack(0f, 4f);

        yield return new WaitForSeconds(4f);

        var introchat = new List<Chat>();
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_1", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_2", sheet, Speaker.Player));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_3", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_4", sheet, Speaker.Player));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_5", sheet, Speaker.Master));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_6", sheet, Speaker.Master));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        StartCoroutine(StatusBar.Instance.HighlightPHB());
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        introchat.Clear();
        yield return new WaitForSeconds(0.5f);
        ChangePlace("Place_SteamFlats");
        yield return new WaitForSeconds(1.3f);

        var tarraskyy = (Instantiate(Resources.Load("Tarraskyy")) as GameObject).GetComponent<Character>();
        tarraskyy.name = "Tarraskyy";
        var portraitPanel = tarraskyy.gameObject.AddComponent<UIPanel>();
        portraitPanel.depth = 2;
        GameManager.Instance.monsterManager.Reset();
        GameManager.Instance.monsterManager.AddMonster(tarraskyy);
        GameManager.Instance.monsterManager.UpdateAllPositions(true);
        var hud = FindObjectOfType<HUD>();
        hud.UpdateHUD();
        Destroy(tarraskyy.gameObject);
        tarraskyy = monsterManager.GetAllMonsters(true)[0];
        var tarraskyyGraphic = tarraskyy.GetComponentInChildren<UISprite>();
        tarraskyyGraphic.transform.localPosition = Vector3.zero;
        tarraskyy.transform.position = new Vector3(0f, NGUITools.GetWorldCorners(UICamera.currentCamera)[1].y);
        tarraskyy.transform.localPosition += new Vector3(0f, -tarraskyyGraphic.height);

        yield return new WaitForSeconds(3f);

        introchat.Clear();
        MasterManager.Instance.inBattleChat = true;
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_7", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_8", sheet, Speaker.Player));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_9", sheet, Speaker.Monster));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_10", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_11", sheet, Speaker.Player));
        introchat.Add(GetChatEntry("Campaign01_Cinematic01_12", sheet, Speaker.Monster));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        StartCoroutine(BattleManager.Instance.IntroBattle());

        bool half_hp_1 = false, half_hp_2 = false;
        hud.UpdateHUD();
        while (true)
        {
            if (MasterManager.Instance.IsInBattleMode)
            {
                if (allPlayers[0].hp != allPlayers[0].maxHP && !half_hp_1)
                {
                    yield return new WaitForSeconds(1f);
                    half_hp_1 = true;
                    introchat.Clear();
                    introchat.Add(GetChatEntry("Campaign01_Cinematic01_13", sheet, Speaker.Player));
                    introchat.Add(GetChatEntry("Campaign01_Cinematic01_14", sheet, Speaker.Monster));
                    ChatManager.Instance.AddChat(introchat);
                    yield return new WaitForSeconds(0.5f);
                    while (ChatManager.Instance.IsInChat)
                    {
                        yield return 0;
                    }
                    StartCoroutine("HighlightAttack");
                }

                if (monsterManager.GetAllMonsters().Count > 0)
                {
                    if (monsterManager.GetAllMonsters()[0].hp < monsterManager.GetAllMonsters()[0].maxHP / 2f && !half_hp_2)
                    {
                        half_hp_2 = true;
                        ScreenHelper.Instance.Trigger(PanelStates.Background);
                        hud.UpdateHUD();
                        yield return new WaitForSeconds(1f);
                    }
                }
            }
            else
            {
                StopCoroutine("HighlightAttack");
                break;
            }
            yield return 0;
        }

        if (IsCampaignLoaded)
        {
            yield return new WaitForSeconds(0.5f);
            MasterManager.Instance.inBattleChat = true;
            introchat.Clear();
            introchat.Add(GetChatEntry("Campaign01_Cinematic01_15", sheet, Speaker.Monster));
            ChatManager.Instance.AddChat(introchat);

            yield return new WaitForSeconds(0.5f);
            while (ChatManager.Instance.IsInChat)
            {
                yield return 0;
            }
            ScreenHelper.Instance.Trigger(PanelStates.Background);

            var knight = monsterManager.GetRandomAliveMonster();
            if (knight != null)
            {
                var graphics = new List<UISprite>();
                graphics.AddRange(GetComponentsInChildren<UISprite>());

                for (var i = 6; i > 0; i--)
                {
                    graphics.ForEach(obj => { if (obj != null) { obj.enabled = false; } });
                    yield return new WaitForSeconds(0.05f);
                    graphics.ForEach(obj => { if (obj != null) { obj.enabled = true; } });
                    yield return new WaitForSeconds(0.05f * i);
                }

                graphics.ForEach(obj => { if (obj != null) { obj.enabled = false; } });
            }

            (GameManager.Instance.players[2] as PlayerCharacter).transform.localPosition = Vector2.zero;
            (GameManager.Instance.players[2] as PlayerCharacter).ShowBattleMenu(false);

            monsterManager.Reset();

            yield return new WaitForSeconds(1.5f);

            ChangePlace("Place_ThroneRoom");
            yield return new WaitForSeconds(1f);
            MediaLibrary.Instance.PlayMusicFromPlace(true);
            yield return new WaitForSeconds(1f);
            MasterManager.Instance.inBattleChat = false;
            introchat.Clear();
            introchat.Add(GetChatEntry("Campaign01_Cinematic01_16", sheet, Speaker.Player));
            introchat.Add(GetChatEntry("Campaign01_Cinematic01_17", sheet, Speaker.Master));
            introchat.Add(GetChatEntry("Campaign01_Cinematic01_18", sheet, Speaker.Player));
            ChatManager.Instance.AddChat(introchat);

            yield return new WaitForSeconds(0.5f);
            while (ChatManager.Instance.IsInChat)
            {
                yield return 0;
            }

            var paladin = GameManager.Instance.players[2];
            GameManager.Instance.players.Remove(2);
            hud.UpdateHUD();

            Destroy(paladin.gameObject);

            EnableAvailableChairs(false);

            yield return new WaitForSeconds(0.5f);

            introchat.Clear();
            introchat.Add(GetChatEntry("Campaign01_Cinematic01_19", sheet, Speaker.Master));
            introchat.Add(GetChatEntry("Campaign01_Cinematic01_20", sheet, Speaker.Master));
            ChatManager.Instance.AddChat(introchat);

            yield return new WaitForSeconds(0.5f);
            while (ChatManager.Instance.IsInChat)
            {
                yield return 0;
            }

            introchat.Clear();
            MasterManager.Instance.inBattleChat = false;
            SaveManager.Instance.IntroShown = true;
            SaveManager.Instance.SaveCharacters();
            SetChairColliders(true);

            ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
        }
    }

    public IEnumerator ParadoxLogIn()
    {
        var sheet = Instance.currentCampaign.name;

        // Paradox Account quest
        var option = new List<string>();
        option.Add(Language.Get("C1SQ06_Sign_Option_1", sheet));
        option.Add(Language.Get("C1SQ06_Sign_Option_2", sheet));
        var chatballoon = ChatBalloonOption.Create(option);

        yield return new WaitForSeconds(0.15f);
        while (chatballoon._selection == -1)
        {
            yield return 0;
        }

        var introchat = new List<Chat>();

        Instance.IsMasterEnabled = true;

        if (chatballoon._selection == 1) // Not Register
        {
            yield return StartCoroutine(CancelAccountAntQuest(chatballoon, introchat, sheet));
        }
        else
        {
            Destroy(chatballoon.gameObject);

            if (SaveManager.Instance.SharedSave.ParadoxAccount.AccountSet)
            {
                yield return StartCoroutine(GiveReward(introchat, sheet));
            }
            else
            {
                introchat.Clear();
                introchat.Add(GetChatEntry("C1SQ06_Sign_Option_1_Initial_1", sheet, Speaker.Master));
                ChatManager.Instance.AddChat(introchat);

                yield return new WaitForSeconds(0.5f);
                while (ChatManager.Instance.IsInChat)
                {
                    yield return 0;
                }

                option.Clear();
                option.Add(Language.Get("C1SQ06_Sign_Option_1_Option_1", sheet));
                option.Add(Language.Get("C1SQ06_Sign_Option_1_Option_2", sheet));
                chatballoon = ChatBalloonOption.Create(option);

                yield return new WaitForSeconds(0.15f);
                while (chatballoon._selection == -1)
                {
                    yield return 0;
                }

                bool loggedIn;
                if (chatballoon._selection != 1) // Login
                {
                    var popup = GameLibrary.Instance.paradoxLoginPopupPrefab.Instantiate<ParadoxLoginPopup>(ScreenHelper.Instance.transform);
                    bool? success = null;
                    popup.completeDel = (X) => success = X;

                    while (success == null)
                    {
                        yield return null;
                    }

                    loggedIn = success.Value;
                }
                else // Register
                {
                    var popup = GameLibrary.Instance.paradoxLoginPopupPrefab.Instantiate<ParadoxLoginPopup>(ScreenHelper.Instance.transform);
                    bool? success = null;
                    popup.completeDel = (X) => success = X;
                    popup.RegisterPressed();

                    while (success == null)
                    {
                        yield return null;
                    }

                    loggedIn = success.Value;
                }
                Destroy(chatballoon.gameObject);
                if (loggedIn) yield return StartCoroutine(GiveReward(introchat, sheet));
                else yield return StartCoroutine(CancelAccountAntQuest(chatballoon, introchat, sheet));
            }
        }
    }

    private IEnumerator GiveReward(List<Chat> introchat, string sheet)
    {
        introchat.Clear();
        introchat.Add(GetChatEntry("C1SQ06_Sign_Option_1_End_1", sheet, Speaker.Master));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        currentQuest.QuestCompleteAndDelivered();
        currentQuest.UpdateQuestState();
    }

    private IEnumerator CancelAccountAntQuest(ChatBalloonOption chatballoon, List<Chat> introchat, string sheet)
    {
        Destroy(chatballoon.gameObject);

        introchat.Clear();
        introchat.Add(GetChatEntry("C1SQ06_Sign_Option_2_End_1", sheet, Speaker.Master));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        currentQuest.questState = QuestState.Restart;
        currentQuest.UpdateQuestState();
    }

    public IEnumerator Outro()
    {
        var sheet = Instance.currentCampaign.name;

        ScreenHelper.Instance.Trigger(PanelStates.Background);

        ChangePlace("Place_ThroneRoom", true, false);

        yield return new WaitForSeconds(1f);

        var introchat = new List<Chat>();
        Instance.IsMasterEnabled = true;

        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_1", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_2", sheet, Speaker.Master));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        var tarraskyy = (Instantiate(Resources.Load("Tarraskyy")) as GameObject).GetComponent<Character>();
        tarraskyy.name = "Tarraskyy";
        var portraitPanel = tarraskyy.gameObject.AddComponent<UIPanel>();
        portraitPanel.depth = 2;
        Instance.monsterManager.Reset();
        Instance.monsterManager.AddMonster(tarraskyy);
        Instance.monsterManager.UpdateAllPositions(true);
        Destroy(tarraskyy.gameObject);
        tarraskyy = monsterManager.GetAllMonsters(true)[0];
        var tarraskyyGraphic = tarraskyy.GetComponentInChildren<UISprite>();
        tarraskyyGraphic.transform.localPosition = Vector3.zero;
        tarraskyy.transform.position = new Vector3(0f, NGUITools.GetWorldCorners(UICamera.currentCamera)[1].y);
        tarraskyy.transform.localPosition += new Vector3(0f, -tarraskyyGraphic.height);

        yield return new WaitForSeconds(1f);

        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_3", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_4", sheet, Speaker.Monster));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_5", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_6", sheet, Speaker.Monster));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        //Attack
        yield return StartCoroutine((tarraskyy as MonsterCharacter).PlayAttackAnimation(null, true));
        MediaLibrary.Instance.PlayCharacterHitSound();
        Helper.LabelEffect("1", Vector3.zero, 1.5f, new Vector3(0f, 0.5f, 0f), Color.red, false, null);

        introchat.Clear();
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_7", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_8", sheet, Speaker.Monster));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }

        //Half evil battle

        introchat.Clear();
        Instance.monsterManager.Reset();

        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_9", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_10", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_11", sheet, Speaker.Player));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_12", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_13", sheet, Speaker.Player));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return 0;
        }
        Instance.currentQuest.questState = QuestState.MidQuest;
        Instance.currentQuest.ShowChatAndUpdateQuestState();
    }

    #endregion

    #region Paradox Encounter

    public IEnumerator PKFight()
    {
        var sheet = Instance.currentCampaign.name;

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        while (ScreenHelper.Instance.CurrentPanelState != PanelStates.Background)
        {
            yield return null;
        }

        MediaLibrary.Instance.PlayMusic("music-battle-boss");
        GameManager.Instance.monsterManager.Reset();
        BattleManager.Instance.Initiative.Reset();

        int i;
        var firstDialogs = new List<List<Chat>>();
        for (i = 1; i < 4; i++)
        {
            var chatDialog = new List<Chat>();
            var chat = GetChatEntry("C3MQ07_Battle_Attack_Knight_" + i, sheet, Speaker.Monster1);
            chatDialog.Add(chat);
            firstDialogs.Add(chatDialog);
        }

        var playerDialogs = new List<List<Chat>>();
        for (i = 1; i < 5; i++)
        {
            var chatDialog = new List<Chat>();
            var chat = GetChatEntry("C3MQ07_Battle_Fight_Player_" + i, sheet, Speaker.Player);
            chatDialog.Add(chat);
            playerDialogs.Add(chatDialog);
        }

        var monsterDialogs = new List<List<Chat>>();
        for (i = 1; i < 5; i++)
        {
            var chatDialog = new List<Chat>();
            var chat = GetChatEntry("C3MQ07_Battle_Fight_Gangster_" + i, sheet, Speaker.Monster);
            chatDialog.Add(chat);
            monsterDialogs.Add(chatDialog);
        }

        GameManager.Instance.monsterManager.Reset();
        foreach (var battle in GameManager.Instance.currentQuest.battle)
        {
            GameManager.Instance.monsterManager.AddMonster(battle);
        }

        MasterManager.Instance.runFromBattle = false;

        GameManager.Instance.monsterManager.UpdateDepths();
        foreach (var p in GameManager.Instance.players.Values)
        {
            p.levelUpNotice = false;
            p.HasDeathMark = false;
        }
        BattleManager.Instance.Initiative.Reset();
        BattleManager.Instance.Initiative.AddCharacters(GameManager.Instance.players.Values);
        BattleManager.Instance.Initiative.AddCharacters(GameManager.Instance.monsterManager.GetAllMonsters());
        BattleManager.Instance.Initiative.Roll();
        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);

        yield return StartCoroutine(BattleManager.Instance.InitTerrainEffects());
        BattleManager.Instance.UpdateMonsterSlotDepths(true);
        GameManager.Instance.monsterManager.UpdateAllPositions(true);

        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitHUDs());
        var hud = ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>();
        var charsTurn = 0;
        var monstTurn = 0;

        while (GameManager.Instance.monsterManager.MonstersAlive > 0 && GameManager.Instance.PlayersAlive() > 0 && MasterManager.Instance.runFromBattle == false)
        {
            hud.UpdateHUD();

            if (!MasterManager.Instance.IsInBattleMode)
            {
                yield break;
            }

            UICamera.selectedObject = null;

            BattleManager.Instance.Initiative.NextTurn();
            hud.GetComponent<HUD>().UpdateBattleHUDs();
            if (BattleManager.Instance.Initiative.roundOver)
            {
                yield return StartCoroutine(BattleManager.Instance.ApplyAllTerrainEffects());
                charsTurn = 0;
                monstTurn = 0;
            }

            if (BattleManager.Instance.Initiative.CharWithTurn.name == "PaperKnight_Level99")
            {
                firstDialogs[0][0].index = (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).ChatIndex;
                yield return StartCoroutine(BattleManager.Instance.ShowBattleChat(firstDialogs[0]));
                firstDialogs.RemoveAt(0);
                if (firstDialogs.Count == 2)
                {
                    (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).cantusekill = true;
                }
                else if (firstDialogs.Count == 1)
                {
                    (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).cantusekill = false;
                    (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useskill = true;
                    (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useSkillIndex = 0;
                }
                else if (firstDialogs.Count == 0)
                {
                    (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).cantusekill = false;
                    (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useskill = true;
                    (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useSkillIndex = 1;
                    yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);
                    BattleManager.Instance.Initiative.NextCharWithTurn.PrepareAction();
                    yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.Action());
                    hud.UpdateHUD();
                    GameManager.Instance.monsterManager.ResizeColliders();
                    yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);
                    break;
                }
            }
            else if (BattleManager.Instance.Initiative.CharWithTurn.isPlayer)
            {
                if (UnityEngine.Random.Range(0, 100) > 50 && charsTurn < 2 && playerDialogs.Count > 0)
                {
                    var chatDialog = playerDialogs.GetRandomItem();
                    chatDialog.ForEach(X => { X.index = BattleManager.Instance.Initiative.CharWithTurn.Position; });
                    yield return StartCoroutine(BattleManager.Instance.ShowBattleChat(chatDialog));
                    playerDialogs.Remove(chatDialog);
                    charsTurn++;
                }
            }
            else
            {
                if (UnityEngine.Random.Range(0, 100) > 50 && monstTurn < 2 && monsterDialogs.Count > 0)
                {
                    var chatDialog = monsterDialogs.GetRandomItem();
                    chatDialog.ForEach(X => { X.index = (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).ChatIndex; });
                    yield return StartCoroutine(BattleManager.Instance.ShowBattleChat(chatDialog));
                    monsterDialogs.Remove(chatDialog);
                    monstTurn++;
                }
            }

            yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);
            BattleManager.Instance.Initiative.CharWithTurn.PrepareAction();
            yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.PlayCharacterTurn());

            hud.UpdateHUD();
            GameManager.Instance.monsterManager.ResizeColliders();
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);

            if (MasterManager.Instance.runFromBattle)
            {
                MasterManager.Instance.runFromBattle = false;
            }
        }

        var introchat = new List<Chat>();
        introchat.Add(GetChatEntry("C3MQ07_Battle_Middle_1", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C3MQ07_Battle_Middle_2", sheet, Speaker.Master));
        introchat.Add(GetChatEntry("C3MQ07_Battle_Middle_3", sheet, Speaker.NPCLeft, true));
        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.25f);
        while (ChatManager.Instance.IsInChat)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        var whiteoverlay = (Instantiate(Resources.Load("Clash Of Editions")) as GameObject);
        whiteoverlay.name = whiteoverlay.name.Replace("(Clone)", string.Empty);
        var remainder = 1.5f;
        var startTime = Time.time;

        hud.terrainEffectHud.AddEffect(whiteoverlay.GetComponent<TerrainEffect>());
        yield return StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(whiteoverlay.GetComponent<TerrainEffect>(), true));

        remainder -= Time.time - startTime;
        if (remainder > 0)
        {
            yield return new WaitForSeconds(remainder);
        }

        StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(whiteoverlay.GetComponent<TerrainEffect>(), true));
        yield return new WaitForSeconds(0.25f);

        GameManager.Instance.monsterManager.GetAllMonsters().ForEach(X =>
        {
            X.CreateEffect("skill-fx/smokebomb");
        });

        yield return new WaitForSeconds(0.25f);
        GameManager.Instance.monsterManager.Reset();
        hud.HideMonsterHUDs();
        hud.HidePlayerInitiatives();
        yield return new WaitForSeconds(1f);

        // Cleanup
        hud.terrainEffectHud.ClearAndHide();

        BattleManager.Instance.ClearCharHudAndStates();
        BattleManager.Instance.UpdateMonsterSlotDepths(false);
        ScreenHelper.Instance.Trigger(PanelStates.Background);

        hud.UpdateHUD();

        introchat.Clear();
        introchat.Add(GetChatEntry("C3MQ07_Battle_Middle_4", sheet, Speaker.NPCLeft, true));
        introchat.Add(GetChatEntry("C3MQ07_Battle_Middle_5", sheet, Speaker.NPCLeft, true));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();

        ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);

        yield return 0;
    }

    public IEnumerator ClashOfEditions()
    {
        var tempTerrainFX = Resources.Load<Effect>("Effects/terrain-fx/clashofeditions");
        Effect fx = null;
        var lifetime = 0f;
        var effectParent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;

        if (tempTerrainFX != null)
        {
            var effectGO = Instantiate(tempTerrainFX.gameObject) as GameObject;
            effectGO.transform.parent = effectParent;
            effectGO.transform.localPosition = Vector3.zero;
            effectGO.transform.localScale = Vector3.one;

            var custom = effectGO.GetInterface<ICustomAnimationEffect>();
            fx = effectGO.GetComponent<Effect>();
            lifetime = fx.DestroyViaLifetime ? fx.Lifetime : 0f;

            if (custom != null)
            {
                yield return StartCoroutine(custom.DoCustomStuff(null, fx));
            }
            else if (lifetime > 0f)
            {
                yield return new WaitForSeconds(lifetime * 0.33f);
            }
        }
    }

    #endregion Badge Invasion battle

    #region Tutorial

    public IEnumerator TutorialFight()
    {
        var sheet = Instance.currentCampaign.name;

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        var introchat = new List<Chat>();

        introchat.Add(GetChatEntry("Campaign01_Tutorial_1", sheet, Speaker.Monster1, true));
        introchat.Add(GetChatEntry("Campaign01_Tutorial_2", sheet, Speaker.Monster2, true));
        introchat.Add(GetChatEntry("Campaign01_Tutorial_3", sheet, Speaker.Player, false));
        ChatManager.Instance.AddChat(introchat, null);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        //Option
        var option = new List<string>();
        option.Add(GetChatEntry("Campaign01_Tutorial_Option_1", sheet, Speaker.Player, false).Text);
        option.Add(GetChatEntry("Campaign01_Tutorial_Option_2", sheet, Speaker.Player, false).Text);
        var chatballoon = ChatBalloonOption.Create(option, true);

        while (chatballoon._selection == -1)
        {
            yield return null;
        }

        if (chatballoon._selection == 0) // Fight
        {
            Destroy(chatballoon.gameObject);
        }
        else
        { // Skip
            Destroy(chatballoon.gameObject);

            introchat.Clear();
            introchat.Add(GetChatEntry("Campaign01_Tutorial_Skip", sheet, Speaker.Master));
            ChatManager.Instance.AddChat(introchat);

            while (ChatManager.Instance.IsInChat)
            {
                yield return null;
            }

            Instance.CurrentQuest.QuestCompleteAndDelivered();

            ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
            SaveManager.Instance.TutorialShown = true;

            yield break;
        }

        #region Battle

        MediaLibrary.Instance.PlayMusic("music-battle-easy");
        Instance.monsterManager.Reset();
        BattleManager.Instance.Initiative.Reset();
        Instance.monsterManager.Reset();

        Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster1_Tutorial"));
        Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster2_Tutorial"));
        Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster3_Tutorial"));
        Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster4_Tutorial"));
        MasterManager.Instance.runFromBattle = false;

        Instance.monsterManager.UpdateDepths();
        foreach (var p in Instance.players.Values)
        {
            p.levelUpNotice = false;
            p.HasDeathMark = false;
        }

        var hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");

        var fastPlayer = Instance.GetPlayersByInitiative()[0];
        var slowPlayer = Instance.GetPlayersByInitiative()[1];

        BattleManager.Instance.Initiative.Reset();
        BattleManager.Instance.Initiative.AddCharacter(Instance.monsterManager.GetMonster(MonsterManager.FirstSlot));
        BattleManager.Instance.Initiative.AddCharacter(fastPlayer);
        BattleManager.Instance.Initiative.AddCharacter(Instance.monsterManager.GetMonster(MonsterManager.SecondSlot));
        BattleManager.Instance.Initiative.AddCharacter(slowPlayer);
        BattleManager.Instance.Initiative.AddCharacter(Instance.monsterManager.GetMonster(MonsterManager.ThirdSlot));
        BattleManager.Instance.Initiative.AddCharacter(Instance.monsterManager.GetMonster(MonsterManager.FourthSlot));
        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);

        BattleManager.Instance.UpdateMonsterSlotDepths(true);
        Instance.monsterManager.UpdateAllPositions(false);

        var battleHUD = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").GetComponent<HUD>();

        yield return new WaitForEndOfFrame();

        hud.UpdateHUD();

        yield return StartCoroutine(hud.InitHUDs());

        BattleManager.Instance.Initiative.NextTurn();

        //1st TURN
        ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").SetActive(false);

        Instance.monsterManager.SetMonsterGraphicsDarkening(true);
        yield return new WaitForSeconds(0.4f);

        //Ganster 1 attacks player
        //-Chat
        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_4", sheet, Speaker.Monster1));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        MasterManager.Instance.inBattleChat = false;

        //-Attack
        yield return StartCoroutine(
              (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).TutorialActionAttack(
                  fastPlayer, 4, true));

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

        //2nd TURN

        //Ganster 2 attacks ganster 1 with poison
        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_5", sheet, Speaker.Monster2));
        ChatManager.Instance.AddChat(introchat);

        StartCoroutine("HighlightPoison");

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        StopCoroutine("HighlightPoison");
        MasterManager.Instance.inBattleChat = false;

        BattleManager.Instance.Initiative.NextTurn();
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeActionRolls(true));

        //-Defense
        yield return new WaitForSeconds(0.25f);
        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_6", sheet, Speaker.Player1, false, true));
        introchat.Add(GetChatEntry("Campaign01_Tutorial_7", sheet, Speaker.Monster1));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        MasterManager.Instance.inBattleChat = false;

        battleHUD.PlayInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

        StartCoroutine("HighlightAttack");
        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeAction());
        StopCoroutine("HighlightAttack");

        if (haFxgo != null)
        {
            Destroy(haFxgo);
        }

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        BattleManager.Instance.Initiative.NextTurn();
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        //3rd TURN

        //Ganster 3 - say something
        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_8", sheet, Speaker.Monster2));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        MasterManager.Instance.inBattleChat = false;

        //-Attack
        yield return new WaitForSeconds(0.25f);
        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_9", sheet, Speaker.Monster2));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        MasterManager.Instance.inBattleChat = false;

        var tutorialMonsterCharacter = BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter;
        var tutorialTargetCharacter = Instance.GetPlayersByThreat()[0];
        var tutorialDamageTaken = tutorialMonsterCharacter.GetRandomAttackValue;
        yield return
            StartCoroutine(
                tutorialMonsterCharacter.TutorialActionAttack(tutorialTargetCharacter, tutorialDamageTaken, false));

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        BattleManager.Instance.Initiative.NextTurn();
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        //4th TURN

        //Ganster 4 - say something
        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(
            GetChatEntry(
                "Campaign01_Tutorial_10",
                sheet,
                Speaker.Player,
                false,
                false,
                tutorialTargetCharacter.Position));
        introchat.Add(GetChatEntry("Campaign01_Tutorial_11", sheet, Speaker.Monster2));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        MasterManager.Instance.inBattleChat = false;

        AddItemToInventory(GameLibrary.Instance.GetItem("Carrot"));

        //-Attack
        battleHUD.PlayInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeActionRolls(true));

        StartCoroutine("HighlightConsumable");
        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeAction());
        StopCoroutine("HighlightConsumable");

        if (hcFxgo != null)
        {
            Destroy(hcFxgo);
        }

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        BattleManager.Instance.Initiative.NextTurn();
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        //5th TURN

        // Player 2 soonly will die
        battleHUD.PlayInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

        //-Attack
        yield return
            StartCoroutine(
                (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).TutorialActionAttack(
                    Instance.GetPlayerWithHighestHP(),
                    2));

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        BattleManager.Instance.Initiative.NextTurn();
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        //6rd TURN

        // Player 3 almost dies
        battleHUD.PlayInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

        //-Attack
        yield return
            StartCoroutine(
                (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).TutorialActionAttack(
                    Instance.GetPlayerWithHighestHP(),
                    2));

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        BattleManager.Instance.Initiative.NextTurn();
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        //7th TURN

        battleHUD.PlayInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

        //-Attack
        yield return
            StartCoroutine(
                (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).TutorialActionAttack(
                    Instance.GetPlayerWithHighestHP(),
                    2));

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        BattleManager.Instance.Initiative.NextTurn();
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        //8th TURN

        // Player 1 - Action
        battleHUD.PlayInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeActionRolls(true));
        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeAction());

        if (heFxgo != null)
        {
            Destroy(heFxgo);
        }

        battleHUD.HideInitiative(
            BattleManager.Instance.Initiative.CharWithTurn.Position,
            BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

        MasterManager.Instance.inBattleChat = true;
        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_12", sheet, Speaker.Monster1));
        introchat.Add(GetChatEntry("Campaign01_Tutorial_13", sheet, Speaker.Monster2));
        introchat.Add(GetChatEntry("Campaign01_Tutorial_14", sheet, Speaker.Monster3));
        introchat.Add(GetChatEntry("Campaign01_Tutorial_15", sheet, Speaker.Monster4));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        MasterManager.Instance.inBattleChat = false;

        // Add Remove Terrain Monster
        var tempTerrainFX = Instantiate(Resources.Load("Clash Of Editions")) as GameObject;
        tempTerrainFX.name = tempTerrainFX.name.Replace("(Clone)", string.Empty);
        var remainder = 1.5f;
        var startTime = Time.time;

        hud.terrainEffectHud.SetIconCollidersActive(false);
        hud.terrainEffectHud.AddEffect(tempTerrainFX.GetComponent<TerrainEffect>());
        yield return StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(tempTerrainFX.GetComponent<TerrainEffect>(), true));

        remainder -= Time.time - startTime;
        if (remainder > 0)
        {
            yield return new WaitForSeconds(remainder);
        }

        StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(tempTerrainFX.GetComponent<TerrainEffect>(), true));
        yield return new WaitForSeconds(0.5f);

        Instance.monsterManager.GetAllMonsters().ForEach(X =>
        {
            X.CreateEffect("skill-fx/smokebomb");
        });

        yield return new WaitForSeconds(0.25f);
        Instance.monsterManager.Reset();
        hud.HideMonsterHUDs();
        hud.HidePlayerInitiatives();

        yield return new WaitForSeconds(0.75f);

        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_16", sheet, Speaker.Master));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        hud.terrainEffectHud.SetIconCollidersActive(true);
        hud.terrainEffectHud.ShowDescription(tempTerrainFX.GetComponent<TerrainEffect>().EffectName, tempTerrainFX.GetComponent<TerrainEffect>().EffectDescription);

        yield return new WaitForSeconds(0.25f);

        while (hud.terrainEffectHud.isDescriptionOpen)
        {
            yield return 0;
        }

        BattleManager.Instance.ClearCharHudAndStates();
        hud.terrainEffectHud.ClearAndHide();
        ScreenHelper.Instance.Trigger(PanelStates.Background);

        introchat.Clear();
        introchat.Add(GetChatEntry("Campaign01_Tutorial_17", sheet, Speaker.Player));
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
        {
            yield return null;
        }

        BattleManager.Instance.UpdateMonsterSlotDepths(false);
        Instance.CurrentQuest.QuestCompleteAndDelivered();

        ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);

        SaveManager.Instance.TutorialShown = true;
        SaveManager.Instance.HasShownTutorial = true;

        hud.UpdateHUD();

        yield return 0;
        #endregion Battle
    }

    private void DestroyTutorialButtonHighlights()
    {
        Destroy(haFxgo);
        Destroy(hcFxgo);
        Destroy(heFxgo);
    }

    public void SkipIntro()
    {
        monsterManager.Reset();
        SetChairColliders(false);
        MasterManager.Instance.inBattleChat = false;
        if (MasterManager.Instance.IsInBattleMode)
        {
            BattleManager.Instance.StopAllCoroutines();
            ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
        }

        if (IsInStartCutScene)
        {
            ChangePlace("Place_ThroneRoom", true, false);
            StopCutScene();
            StopAllCoroutines();
            ChatManager.Instance.ClearAll();
            Helper.FadeToBlack(0f, 0.25f);
        }

        // Hide beacon
        if (GameObject.Find("Panel-GoToNextChat") != null)
        {
            GameObject.Find("Panel-GoToNextChat").SetActive(false);
        }

        // Destroy balloon
        if (GameObject.Find("Panel-ChatBalloon(Clone)") != null)
        {
            Destroy(GameObject.Find("Panel-ChatBalloon(Clone)"));
            ChatManager.Instance.ClearAll();
        }

        foreach (var p in players.Values)
        {
            Destroy(p.gameObject);
        }

        players.Clear();
        HUD.UpdatePlayerHudVisibility();

        SaveManager.Instance.IntroShown = true;
        SaveManager.Instance.SaveCharacters();

        EnableAvailableChairs();
        SetChairColliders(true);
    }

    public void ShowRandomTaunt()
    {
        MasterManager.Instance.inBattleChat = true;
        ChatManager.Instance.RandomChat(ChatCategory.Taunt, 1f);
        MasterManager.Instance.inBattleChat = false;
    }

    public void CreateSecretEncounter()
    {
        if (Instance.currentSecretEncounter != null)
        {
            if (ScreenHelper.Instance.GetScreen("Panel-SecretEncounter").activeSelf)
            {
                ScreenHelper.Instance.GetScreen<SecretEncounterScreen>("Panel-SecretEncounter").UpdateState();
                return;
            }
            ScreenHelper.Instance.Trigger(PanelStates.SecretEncounter);
        }
    }

    public int PlayersHasCharacter(string charactername)
    {
        foreach (var c in players)
        {
            if (c.Value.CharacterName(1).Contains(charactername))
            {
                return c.Key;
            }
        }

        return -2;
    }
    public int PlayersHasClass(string characterclassname)
    {
        foreach (var c in players)
        {
            if (c.Value.characterClass.className.Contains(characterclassname))
            {
                return c.Key;
            }
        }

        return -2;
    }
    public bool LevelUpNotice()
    { 
        foreach (var c in players)
        {
            if (c.Value.levelUpNotice)
            {
                return true;
            }
        }

        return false;
    }
    public bool CanSecretEncounterBeCompleted(string name)
    {

            if (IsSecretEncounterCompleted(name))
            {
                return false;
            }
            if (GameLibrary.Instance.GetSecretEncounter(name) == null)
            {
                return false;
            }
            return GameLibrary.Instance.GetSecretEncounter(name).RequirementsOK;
    }

    public string GetRandomSecretEncounter(SecretEncounterTriggerType setrigger)
    {
        var r = new List<SecretEncounter>();

        foreach (SecretEncounter se in GameLibrary.Instance.SecretEncounters)
        {
            if (!IsSecretEncounterCompleted(se.QuestNameId()) && se.RequirementsOK && se.secretTrigger.seTriggerType == setrigger)
            {
                r.Add(se);
            }
        }

        if (r.Count == 0)
        {
            return String.Empty;
        }

        return r.GetRandomItem().QuestNameId();
    }

    public void CreateSecretEncounter(string name)
    {
        var secret = Instantiate(GameLibrary.Instance.GetSecretEncounter(name)) as SecretEncounter;
        MasterManager.Instance.inSecretEncounter = true;
        if (Instance.currentSecretEncounter == null)
        {
            Instance.currentSecretEncounter = secret;
            secret.Startup();
        }
    }

    public void TogglePlayersHandbook()
    {
        var handbook = ScreenHelper.Instance.GetScreen("Panel-PlayersHandbook");
        if (handbook.activeInHierarchy == false)
        {
            ActivateHandBook();
        }
        else
        {
            DeActivateHandBook();
        }
    }

    public void ToggleDailyQuests()
    {
        var daily = ScreenHelper.Instance.GetScreen("Panel-DailyChallenge");
        if (daily.activeInHierarchy == false)
        {
            ScreenHelper.Instance.Trigger(PanelStates.DailyChallenge);
        }
        else
        {
            ScreenHelper.Instance.Trigger(PanelStates.Back);
        }
    }

    private void ActivateHandBook()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Handbook);
    }

    private void DeActivateHandBook()
    {
        ScreenHelper.Instance.GetScreen("Panel-PlayersHandbook").GetComponent<PlayersHandbook>().Close();
    }

    public IEnumerator HighlightAttack()
    {
        while (GameObject.Find("Attack button") == null)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        var count = 0;
        while (count < 3)
        {
            var attackButton = GameObject.Find("Attack button");
            if (attackButton == null)
            {
                yield break;
            }

            var sprite = attackButton.GetComponent<UISprite>();

            if (sprite.transform.FindChild("Icon").GetComponent<UISprite>().spriteName == "battle_actions_barehand")
            {
                haFxgo = Instantiate(Resources.Load("Effects/ui-fx/hl-attackbare")) as GameObject;
            }
            else
            {
                haFxgo = Instantiate(Resources.Load("Effects/ui-fx/hl-attack")) as GameObject;
            }

            haFxgo.transform.parent = sprite.transform;
            haFxgo.transform.localScale = Vector3.one;
            haFxgo.transform.localPosition = new Vector3(-19f, -15f, 0f);
            haFxgo.GetComponent<UISprite>().depth = sprite.depth + 4;

            while (haFxgo != null)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }

            count++;
        }
    }

    public IEnumerator HighlightConsumable()
    {
        while (GameObject.Find("UseItems button") == null)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        var count = 0;
        while (count < 3)
        {
            var useItemButton = GameObject.Find("UseItems button");
            if (useItemButton == null)
            {
                yield break;
            }

            var sprite = useItemButton.GetComponent<UISprite>();

            hcFxgo = Instantiate(Resources.Load("Effects/ui-fx/hl-consumable")) as GameObject;

            hcFxgo.transform.parent = sprite.transform;
            hcFxgo.transform.localScale = Vector3.one;
            hcFxgo.transform.localPosition = new Vector3(-19f, -15f, 0f);
            hcFxgo.GetComponent<UISprite>().depth = sprite.depth + 4;

            while (hcFxgo != null)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }

            count++;
        }
    }

    public IEnumerator HighlightEscape()
    {
        while (GameObject.Find("Flee button") == null)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        var count = 0;
        while (count < 3)
        {
            var fleeButton = GameObject.Find("Flee button");
            if (fleeButton == null)
            {
                yield break;
            }

            var sprite = fleeButton.GetComponent<UISprite>();

            heFxgo = Instantiate(Resources.Load("Effects/ui-fx/hl-chicken")) as GameObject;
            heFxgo.transform.parent = sprite.transform;
            heFxgo.transform.localScale = Vector3.one;
            heFxgo.transform.localPosition = new Vector3(-19f, -15f, 0f);
            heFxgo.GetComponent<UISprite>().depth = sprite.depth + 4;

            while (heFxgo != null)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }

            count++;
        }
    }

    public IEnumerator HighlightPoison()
    {
        while (GameObject.Find("Poison (Condition)") == null)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        var count = 0;
        while (count < 3)
        {
            var sprite = GameObject.Find("Poison (Condition)").GetComponent<UISprite>();

            var go = Instantiate(Resources.Load("Effects/ui-fx/hl-poison")) as GameObject;

            go.transform.parent = sprite.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(-6f, -5f, 0f);
            go.GetComponent<UISprite>().depth = sprite.depth + 4;

            while (go != null)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }

            count++;
        }
    }

    public IEnumerator HighlightIndex()
    {
        var sprite = GameObject.Find("PlayerSheet button").GetComponent<UISprite>();

        var go = Instantiate(Resources.Load("Effects/ui-fx/hl-index")) as GameObject;

        go.transform.parent = sprite.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0f, 12f, 0f);
        go.GetComponent<UISprite>().depth = sprite.depth + 10;

        while (go != null)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    public IEnumerator HighlightBeastiary()
    {
        var sprite = GameObject.Find("Button-Manual").GetComponent<UISprite>();

        var go = Instantiate(Resources.Load("Effects/ui-fx/hl-beastiary")) as GameObject;

        go.transform.parent = sprite.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0f, 2f, 0f);
        go.GetComponent<UISprite>().depth = sprite.depth + 1;

        while (go != null)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    public IEnumerator HighlightSkillPoints()
    {
        var sprite = GameObject.Find("Skill3").GetComponent<UISprite>();

        var go = Instantiate(Resources.Load("Effects/ui-fx/hl-skillpoints")) as GameObject;

        go.transform.parent = sprite.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(-16f, 4f, 0f);
        go.GetComponent<UISprite>().depth = sprite.depth + 10;

        while (go != null)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    public bool HasSecretEncounter()
    {
        if (currentQuest == null && currentSecretEncounter == null && GameLibrary.Instance.SecretEncounters != null)
        {
            var se = GameLibrary.Instance.SecretEncounters.Find(X => X.place == Place && !Instance.IsSecretEncounterCompleted(X.QuestNameId()));
            if (se != null && !Instance.IsSecretEncounterCompleted(se.QuestNameId()))
            {
                switch (se.secretTrigger.seTriggerType)
                {
                    case SecretEncounterTriggerType.ItemInInventory:
                        var item = GameLibrary.Instance.GetItem(se.secretTrigger.What);
                        if (Instance.itemInventory.ContainsKey(item) && Instance.itemInventory[item] >= se.secretTrigger.amount)
                        {
                            Instance.CreateSecretEncounter(se.QuestNameId());
                            return true;
                        }
                        break;
                    case SecretEncounterTriggerType.UseConsumables:
                        break;
                    case SecretEncounterTriggerType.HasRandomBGElement:
                        break;
                    default:
                        break;
                }
            }
        }

        return false;
    }

    #endregion Cutscece
}
