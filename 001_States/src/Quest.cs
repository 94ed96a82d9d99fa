/*
 * Drives one quest on a Unity object: it builds the quest's dialogue from localization keys,
 * tracks its state and progress, and starts the battles, cutscenes, teleports and rewards that
 * each quest type needs. Startup or Restartup fills the chat lists through PopulateChatType and
 * resolves places; setting questState then saves progress and, for Started, queues the initial
 * chat. ChatManager reports progress through ChatUpdated into TeleportParty, and UpdateQuestState,
 * reached directly when a stage has no chat lines, chooses the next step. Arrivals go through
 * ArrivingAt or PlaceHasBattle, whose QuestBattle coroutines move the state to MidQuest, Completed
 * or Failed, while Update promotes count-based quests once their target is met.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Quest : MonoBehaviour
{
    public int prizeItemCount = 1;
    /// <summary>
    /// Becomes true when UpdateQuestState first runs, and is reset to false whenever the state is
    /// set to Started; ShowChatAndUpdateQuestState uses it to choose between replaying the initial
    /// chat and advancing.
    /// </summary>
    public bool initialChatOver = false;
    
    /// <summary>
    /// Filled by PopulateChat from the BattleHalfHP and BattleQuarterHP keys; hidden from the
    /// inspector since PopulateChat rebuilds them from localization.
    /// </summary>
    [HideInInspector]
    public List<Chat> chatBattleQuarterHP = new List<Chat>();
    [HideInInspector]
    public List<Chat> chatBattleHalfHP = new List<Chat>();
    
    /// <summary>
    /// Chat lines per quest stage, rebuilt by PopulateChat; an empty list makes ShowChat skip
    /// straight to UpdateQuestState.
    /// </summary>
    private List<Chat> _chatBattleStart = new List<Chat>();
    private List<Chat> _chatInitial = new List<Chat>();
    private List<Chat> _chatFailed = new List<Chat>();
    private List<Chat> _chatMiddle = new List<Chat>();
    private List<Chat> _chatEnd = new List<Chat>();
    /// <summary>
    /// Speaker paired with each stage's story text; stays "Master" unless the story key exists, in
    /// which case PopulateChatType overwrites it.
    /// </summary>
    private string _storyInitialSpeaker = "Master";
    private string _storyFailedSpeaker = "Master";
    private string _storyMiddleSpeaker = "Master";
    private string _storyEndSpeaker = "Master";

    public Quest()
    {
    }

    /// <summary>
    /// Set once the collected count first reaches howMany in UpdateCollectibleCount; nothing in
    /// this class sets it back to false, and Update only completes a count quest at the delivery
    /// place while it is true.
    /// </summary>
    public bool justgot
    {
        get;
        set;
    }

    /// <summary>
    /// Unsubscribes first so re-enabling never registers TeleportParty twice with ChatManager;
    /// startTime is reset on every enable.
    /// </summary>
    private void OnEnable()
    {
        OnDisable();

        startTime = DateTime.UtcNow;

        ChatManager.Instance.ChatUpdated += TeleportParty;
    }

    private void OnDisable()
    {
        ChatManager.Instance.ChatUpdated -= TeleportParty;
    }

    public void OnDestroy()
    {
        Debug.Log("Quest Destroyed");
    }

    public QuestType questType;
    public Quest previousQuest;
    public bool isCampaignQuest;
    public bool doNotMakeTravelRolls;
    public string what;
    public int howMany = 0;
    public QuestPlaces _originPlaceName;
    public QuestPlaces _wherePlaceName;
    public QuestPlaces _deliveryPlaceName;
    public List<AdditionalDialogue> additionalDialogues;
    public List<Character> battle;
    /// <summary>
    /// When set and battle has entries, UpdateQuestState starts QuestBattle right after the initial
    /// chat finishes.
    /// </summary>
    [SerializeField]
    bool _forceBattleAfterInitialChat = false;
    public List<Battle> waves;
    public bool OrCheck;
    public List<Quest> preRequisites;
    public List<SecretEncounter> sePreRequisites;
    public string magazineArticlePreRequisite;
    public Quest followUp;
    public List<Quest> followUpOptions;
    public Item prizeItem;
    public string UnlockRecipe;
    public bool keepCollectedItems;
    public List<string> monstersThatDrop;
    public GameObject cinematicsPrefab;
    public Quest markAlsoAsDone;
    public bool CantWinFight;
    public bool hideInQuestMenu;
    public bool DoNotCountToCompleted;
    public int ManualLevel;

    [HideInInspector]
    public QuestState _questState;
    [HideInInspector]
    public Place deliveryPlace;
    [HideInInspector]
    public Place where;
    /// <summary>
    /// Cached Slay target, filled lazily by the monster getter.
    /// </summary>
    private Character _monster;
    /// <summary>
    /// True while a battle-start dialogue runs; the next UpdateQuestState call only clears it
    /// instead of advancing the quest.
    /// </summary>
    private bool _inChat;
    private bool _questAlert;
    /// <summary>
    /// Zero-based line within the failed chat at which _teleportLose fires.
    /// </summary>
    private int _teleportLoseIndex;
    /// <summary>
    /// Progress toward howMany; changed only through CurrentHowMany, which clamps it.
    /// </summary>
    private int _currentHowMany;
    public bool EndChatShown;

    [Tooltip("This quest takes place after the main campaign has been completed (NewGame+-ish)")]
    public bool afterCampaign;

    /// <summary>
    /// Pending teleports for the initial and end chats, paired by position with the index lists
    /// below; TeleportParty consumes them from the front.
    /// </summary>
    private List<string> _teleportInitial = new List<string>();
    private string _teleportLose = string.Empty;
    private List<string> _teleportWin = new List<string>();

    /// <summary>
    /// Story text per stage; stays empty unless the matching key exists.
    /// </summary>
    private string _storyInitial = string.Empty;
    private string _storyFailed = string.Empty;
    private string _storyMiddle = string.Empty;
    private string _storyEnd = string.Empty;

    /// <summary>
    /// Zero-based chat line numbers, parallel to _teleportInitial and _teleportWin.
    /// </summary>
    private List<int> _teleportInitialIndex = new List<int>();
    private List<int> _teleportWinIndex = new List<int>();

    public System.DateTime startTime;

    [HideInInspector]
    public int numPartyDeaths;

    /// <summary>
    /// Each true assignment starts a new QuestUpdateAlert, even when the flag is already true, so
    /// repeated alerts each play a sound once the background panel shows.
    /// </summary>
    public bool questAlert
    {
        get
        {
            return _questAlert;
        }

        set
        {
            if (value)
            {
                StartCoroutine(QuestUpdateAlert());
            }

            _questAlert = value;
        }
    }

    /// <summary>
    /// On PC the "_Title_PC" text wins when it exists; a result containing "#!#" is how every
    /// lookup in this class detects a missing localization key. Otherwise "_Title" is returned even
    /// if it is missing too.
    /// </summary>
    public string questName
    {
        get
        {
            string currentCampaign = GameManager.Instance.currentCampaign.name;

            if (GameManager.Instance.IsPC && !Language.Get(QuestNameId() + "_Title_PC", currentCampaign).Contains("#!#"))
            {
                return Language.Get(QuestNameId() + "_Title_PC", currentCampaign);
            }
            else 
            {
                return Language.Get(QuestNameId() + "_Title", currentCampaign);
            }
        }
    }

    /// <summary>
    /// Same PC-first fallback as questName, using the "_Description" keys.
    /// </summary>
    public string questDescription
    {
        get
        {
            string currentCampaign = GameManager.Instance.currentCampaign.name;

            if (GameManager.Instance.IsPC && !Language.Get(QuestNameId() + "_Description_PC", currentCampaign).Contains("#!#"))
            {
                return Language.Get(QuestNameId() + "_Description_PC", currentCampaign);
            }
            else 
            {
                return Language.Get(QuestNameId() + "_Description", currentCampaign);
            }
        }
    }

    /// <summary>
    /// Resolves what in order: its DynamicDescriptions text, a monster or item name in the form for
    /// howMany, the quest's own "_What" text, and finally the raw what string. A Slay quest whose
    /// what names a monster, with howMany 3 and no DynamicDescriptions entry, gets that monster's
    /// CharacterName(3).
    /// </summary>
    public string WhatTranslated
    {
        get
        {
            string result = Language.Get(what, "DynamicDescriptions");
            if (!result.Contains("#!#"))
            {
                return result;
            }

            var dynamicMonster = GameLibrary.Instance.GetMonster(what);
            if (dynamicMonster != null)
            {
                return dynamicMonster.CharacterName(howMany);
            }
            var dynamicItem = GameLibrary.Instance.GetItem(what, true);
            if (dynamicItem != null)
            {
                return dynamicItem.ItemName(howMany);
            }

            result = Language.Get(QuestNameId() + "_What", GameManager.Instance.currentCampaign.name);
            return !result.Contains("#!#") ? result : what;
        }
    }

    public string originPlaceName
    {
        get
        {
            return _originPlaceName.ToString();
        }
    }

    public string wherePlaceName
    {
        get
        {
            return _wherePlaceName.ToString();
        }
    }

    public string deliveryPlaceName
    {
        get
        {
            return _deliveryPlaceName.ToString();
        }
    }

    /// <summary>
    /// True when the campaign sheet has an "_Option" key for this quest; UpdateQuestState then
    /// offers the numbered options.
    /// </summary>
    public bool hasOption
    {
        get
        {
            string currentCampaign = GameManager.Instance.currentCampaign.name;
            string s = Language.Get(QuestNameId() + "_Option", currentCampaign);
            return !s.Contains("#!#");
        }
    }

    /// <summary>
    /// Looked up only for Slay quests with a non-empty what; a null lookup isn't cached, so it is
    /// retried on the next read.
    /// </summary>
    public Character monster
    {
        get
        {
            if (_monster == null && what.Length > 0 && hasMonster)
            {
                _monster = GameLibrary.Instance.GetMonster(what);
            }

            return _monster;
        }
        set
        {
                    _monster = value;
        }
    }

    /// <summary>
    /// Looked up on every read, not cached; UpdateCollectibleCount and QuestCompleteAndDelivered
    /// both use it.
    /// </summary>
    public Item item
    {
        get
        {
            return GameLibrary.Instance.GetItem(what, false);
        }
    }

    /// <summary>
    /// Every assignment, even of the same state, raises questAlert and saves; assigning Started
    /// also clears initialChatOver and immediately queues the initial chat through
    /// ShowChatAndUpdateQuestState.
    /// </summary>
    public QuestState questState
    {
        get
        {
            return _questState;
        }

        set
        {
            _questState = value;
            questAlert = true;
            if (_questState == QuestState.Started)
            {
                initialChatOver = false;
                ShowChatAndUpdateQuestState();
            }
            SaveManager.Instance.SaveCurrentQuest();
        }
    }

    /// <summary>
    /// False only for a CutScene quest that isn't completed while a chat is running and the initial
    /// chat hasn't finished; this keeps the Started branch below from stacking a new chat onto a
    /// running one.
    /// </summary>
    public bool AllowQuestProceed
    {
        get
        {
            return questType != QuestType.CutScene || questState == QuestState.Completed || !ChatManager.Instance.IsInChat || initialChatOver;
        }
    }

    /// <summary>
    /// Started either replays the initial chat, teleporting to the origin first, or, once
    /// initialChatOver is set, goes straight to UpdateQuestState. Other stages show their chat;
    /// states outside the four listed advance directly.
    /// </summary>
    public void ShowChatAndUpdateQuestState()
    {
        switch (_questState)
        { 
            case QuestState.Started:
                if (!AllowQuestProceed)
                {
                    return;
                }
                if (initialChatOver)
                {
                    StartCoroutine(UpdateQuestState());
                }
                else
                {
                    Teleport(originPlaceName);
                    ShowChat(_chatInitial);
                }
                break;
            case QuestState.MidQuest:
                ShowChat(_chatMiddle);
                break;
            case QuestState.Completed:
                // Marked before the chat is queued, so it is set even when _chatEnd is empty.
                EndChatShown = true;
                ShowChat(_chatEnd);
                break;
            case QuestState.Failed:
                ShowChat(_chatFailed);
                break;
            default:
                StartCoroutine(UpdateQuestState());
                break;
        }
    }

    /// <summary>
    /// Null or empty lists go straight to UpdateQuestState so a stage without dialogue still
    /// advances.
    /// </summary>
    private void ShowChat(List<Chat> chat)
    {
        if (chat != null && chat.Count > 0)
        {
            ChatManager.Instance.AddChat(chat, this.gameObject);
        }
        else
        {
            StartCoroutine(UpdateQuestState());
        }
    }

    /// <summary>
    /// MidQuest falls back to the initial story when no middle story was found; Failed and every
    /// other state give the failed story.
    /// </summary>
    public string Story
    {
        get
        {
            switch (questState)
            {
                case QuestState.Started:
                    return _storyInitial;
                case QuestState.MidQuest:
                    return _storyMiddle.Length > 0 ? _storyMiddle : _storyInitial;
                case QuestState.Completed:
                    return _storyEnd;
                default:
                    return _storyFailed;
            }
        }
    }

    /// <summary>
    /// Mirrors Story's choices so text and speaker always come from the same stage.
    /// </summary>
    public string StorySpeaker
    {
        get
        {
            switch (questState)
            {
                case QuestState.Started:
                    return _storyInitialSpeaker;
                case QuestState.MidQuest:
                    return _storyMiddle.Length > 0 ? _storyMiddleSpeaker : _storyInitialSpeaker;
                case QuestState.Completed:
                    return _storyEndSpeaker;
                default:
                    return _storyFailedSpeaker;
            }
        }
    }

    /// <summary>
    /// Only the first battle entry decides, and it is read as a MonsterCharacter, so a boss check
    /// expects that type there.
    /// </summary>
    public bool HasBossBattle
    {
        get
        {
            return battle.Count > 0 && battle[0] != null && ((battle[0] as MonsterCharacter).isKopp2Boss || battle[0].isElite);
        }
    }

    public Character BossMonster
    {
        get
        {
            return !HasBossBattle ? null : battle[0];
        }
    }

    /// <summary>
    /// Bonus fractions by quest type: Collect adds 0.5 gold, Slay 0.5 experience, Rescue and
    /// Deliver 1 item chance, Escort 1 equipment chance; every other type gives 0.
    /// </summary>
    public float increaseGold
    {
        get
        {
            return questType != QuestType.Collect ? 0f : .5f;
        }
    }

    public float increaseExperience
    {
        get
        {
            return questType != QuestType.Slay ? 0f : .5f;
        }
    }

    public float increaseChanceItem
    {
        get
        {
            return questType != QuestType.Rescue && questType != QuestType.Deliver ? 0f : 1f;
        }
    }

    public float increaseChanceEquip
    {
        get
        {
            return questType != QuestType.Escort ? 0f : 1f;
        }
    }

    /// <summary>
    /// CutScene quests count as battle quests here, matching typeDescription, which also shows the
    /// Battle text for them.
    /// </summary>
    public bool hasBattle
    { 
        get
        {
            return questType == QuestType.Battle || questType == QuestType.CutScene;
        }
    }

    public bool hasWaves
    { 
        get
        {
            return questType == QuestType.Waves;
        }
    }

    public bool hasWhat
    { 
        get
        {
            return questType == QuestType.Deliver || questType == QuestType.Escort || questType == QuestType.Rescue;
        }
    }

    public bool hasMonster
    {
        get
        {
            return questType == QuestType.Slay;
        }
    }

    public bool hasItem
    {
        get
        {
            return questType == QuestType.Collect || questType == QuestType.Craft;
        }
    }

    /// <summary>
    /// Types whose howMany is a target count; Bribe instead uses howMany as a gold price in
    /// ArrivingAt.
    /// </summary>
    public bool hasHowMany
    {
        get
        {
            return questType == QuestType.Collect || questType == QuestType.Slay || questType == QuestType.Craft;
        }
    }

    /// <summary>
    /// Clamped to howMany and saved on every assignment, so += in a loop saves once per step. With
    /// howMany 3, adding 5 to 0 stores 3.
    /// </summary>
    public int CurrentHowMany
    {
        get
        {
            return _currentHowMany;
        }
        set
        {
            _currentHowMany = Mathf.Min(value, howMany);
            SaveManager.Instance.SaveCurrentQuest();
        }
    }

    public string typeDescription
    { 
        get
        {
            if (questType == QuestType.CutScene)
            {
                return Language.Get("Quest_Description_" + QuestType.Battle.ToString(), "Interface");
            }
            return Language.Get("Quest_Description_" + questType.ToString(), "Interface");
        }
    }

    /// <summary>
    /// Grows with the square of the party's average level: with levelAvg 4, no quest experience
    /// bonus and modifier 1, the result is 60 + 4*4*15 = 300.
    /// </summary>
    public int experienceGained
    { 
        get
        {
            return Mathf.RoundToInt((60 + GameManager.Instance.levelAvg * GameManager.Instance.levelAvg * 15) * (1f + GameManager.Instance.experienceOnQuests) * MasterManager.Instance._questXpModifier);
        }
    }

    /// <summary>
    /// levelAvg 4 gives RoundToInt(6.0) = 6 gold.
    /// </summary>
    public int goldGained
    { 
        get
        {
            return Mathf.RoundToInt(GameManager.Instance.levelAvg * 1.5f);
        }
    }

    /// <summary>
    /// Credits quests always move the party at start; Dungeon quests do so only when the current
    /// place object has a Dungeon component.
    /// </summary>
    public bool TeleportToWhereAtStart
    {
        get
        {
            switch (questType)
            {
                case QuestType.Credits:
                    return true;
                case QuestType.Dungeon:
                    return GameManager.Instance.placeGO.GetComponent<Dungeon>() != null;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Order matters: chats are populated before questState is set to Started, because that
    /// assignment queues _chatInitial at once, and the count is reset first so the save triggered
    /// by the state change stores zero progress. The previousQuest/followUp check only logs.
    /// </summary>
    public void Startup()
    {
        if (previousQuest != null && previousQuest == followUp)
        {
            Debug.LogError("PreviousQuest same as FollowUpQuest");
        }

        PopulateChat();

        where = GameLibrary.Instance.GetPlace(wherePlaceName);
        deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);

        CurrentHowMany = 0;
        questState = QuestState.Started;

        if (!string.IsNullOrEmpty(UnlockRecipe))
        {
            GameManager.Instance.AddRecipeUnlocked(UnlockRecipe);
        }

        // Counts items already held, so a Collect quest whose items are owned reaches its target
        // on the next Update.
        UpdateCollectibleCount();

        StatsCenter.StartedQuest(this);

        // The third ChangePlace argument is true only for Dungeon quests.
        if (TeleportToWhereAtStart)
        {
            GameManager.Instance.ChangePlace(where.name, true, questType == QuestType.Dungeon);
        }
    }

    /// <summary>
    /// Rebuilds chats and places without touching CurrentHowMany or, except for Option quests, the
    /// state; Option quests go back to Started, which requeues their initial chat, and a Started
    /// outro cutscene is restarted directly.
    /// </summary>
    public void Restartup()
    {
        PopulateChat();

        where = GameLibrary.Instance.GetPlace(wherePlaceName);
        deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);

        if (questType == QuestType.Option)
        {
            questState = QuestState.Started;
            // Runs after the setter, so even if an empty initial chat already made
            // UpdateQuestState set initialChatOver synchronously, the flag ends false here.
            initialChatOver = false;
        }
        else if (questType == QuestType.CutScene && what == "outro" && questState == QuestState.Started)
        {
            GameManager.Instance.StartCutScene(GameManager.Instance.Outro());
        }
    }

    /// <summary>
    /// Recounts from scratch by summing every inventory entry whose key equals item; only Collect
    /// and Craft quests count.
    /// </summary>
    public void UpdateCollectibleCount()
    {
        if (!hasItem)
        {
            return;
        }

        CurrentHowMany = 0;

        foreach (KeyValuePair<Item, int> item in GameManager.Instance.itemInventory)
        {
            if (item.Key == this.item)
            {
                CurrentHowMany += item.Value;
            }
        }

        if (!justgot && CurrentHowMany >= howMany)
        {
            justgot = true;
        }
    }

    private void TeleportParty(int i)
    {
        if (questState == QuestState.Started)
        {
            if (_teleportInitial.Count > 0 && GameLibrary.Instance.PlaceIsValid(_teleportInitial[0])
                && i == _chatInitial.Count - _teleportInitialIndex[0])
            {
                Teleport(_teleportInitial[0]);
                _teleportInitial.RemoveAt(0);
                _teleportInitialIndex.RemoveAt(0);
            }
        }
        else if (questState == QuestState.Completed)
        {
            if (_teleportWin.Count > 0 && GameLibrary.Instance.PlaceIsValid(_teleportWin[0])
                && i == _chatEnd.Count - _teleportWinIndex[0])
            {
                Teleport(_teleportWin[0]);
                _teleportWin.RemoveAt(0);
                _teleportWinIndex.RemoveAt(0);
            }
        }
        else if (questState == QuestState.Failed)
        {
            // The failed teleport isn't removed, so it fires again whenever a later update
            // matches.
            if (_teleportLose.Length > 0 && GameLibrary.Instance.PlaceIsValid(_teleportLose)
                && i == _chatFailed.Count - _teleportLoseIndex)
            {
                Teleport(_teleportLose);
            }
        }
    }

    /// <summary>
    /// Decides what follows a finished chat stage; branches are tried in order, so an Option prompt
    /// beats a forced battle, which beats the CantWinFight shortcut, and the quest panel opens
    /// otherwise.
    /// </summary>
    public IEnumerator UpdateQuestState()
    {
        // A battle-start dialogue set _inChat, so this call only clears it and leaves the quest
        // where it is.
        if (_inChat)
        {
            EndChat();
            yield break;
        }

        questAlert = false;
        // Captured before setting the flag so the forced-battle branch runs only after the initial
        // chat, not later stages.
        bool wasInitialChat = !initialChatOver;
        initialChatOver = true;

        SaveManager.Instance.SaveCurrentQuest();

        // A completed quest with a cinematics prefab plays it to the end before any further step.
        if (questState == QuestState.Completed && cinematicsPrefab != null)
        {
            GameObject go = ScreenHelper.Instance.GetScreen("Panel-Cinematics");
            go.SetActive(true);
            yield return StartCoroutine(go.GetComponent<CinematicsScreen>().StartCinematics(cinematicsPrefab));
        }

        // Collects the texts of "_Option_1", "_Option_2" and so on until a missing or empty entry;
        // whether the base "_Option" text contains "[fakeoption]" is passed on as a flag to
        // ChatBalloonOption.Create.
        if (hasOption && followUp == null && questState == QuestState.MidQuest)
        {
            string sheet = GameManager.Instance.currentCampaign.name;
            int index = 1;
            string s = Language.Get(QuestNameId() + "_Option_" + index, sheet);
            bool fakeoptions = Language.Get(QuestNameId() + "_Option", sheet).Contains("[fakeoption]");
            var balloonOptions = new List<string>();
            while (!s.Contains("#!#"))
            {
                if (s == string.Empty)
                {
                    // Empty, assuming not able to find any more strings
                    break;
                }

                balloonOptions.Add(s);
                index++;
                s = Language.Get(QuestNameId() + "_Option_" + index, sheet);
            }

            ChatBalloonOption.Create(balloonOptions, false, fakeoptions);
            yield break;
        }
        else if (!hasOption && followUp == null && questState == QuestState.MidQuest && questType == QuestType.Option)
        {
            QuestCompleteAndDelivered();
            ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
        }
        else if (wasInitialChat && _forceBattleAfterInitialChat && battle.Count > 0)
        {
            yield return StartCoroutine(QuestBattle(wherePlaceName));
        }
        else if (MasterManager.Instance.IsInBattleMode && CantWinFight && questState == QuestState.MidQuest)
        {
            GameManager.Instance.monsterManager.Reset();
            QuestCompleteAndDelivered();
            ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
        }
        else
        {
            ScreenHelper.Instance.GetScreen("Panel-Quest").SetActive(true);
        }
    }

    private void Teleport(string place)
    {
        GameManager.Instance.ChangePlace(place, true, false);
    }

    /// <summary>
    /// Compares place names with GameManager's current Place, taking no argument.
    /// </summary>
    public bool IsAtDestination
    {
        get
        {
            return PlaceEqualsCurrentPlace(wherePlaceName);
        }
    }

    public bool IsAtDeliveryPlace
    {
        get
        {
            return PlaceEqualsCurrentPlace(deliveryPlaceName);
        }
    }

    public bool IsAtOrigin
    {
        get
        {
            return PlaceEqualsCurrentPlace(originPlaceName);
        }
    }

    private bool PlaceEqualsCurrentPlace(string place)
    {
        return place == GameManager.Instance.Place;
    }

    /// <summary>
    /// Started quests travel toward where, MidQuest quests toward the delivery place; other states
    /// never travel.
    /// </summary>
    public bool ShouldTravel
    {
        get
        {
            switch (_questState)
            {
                case QuestState.Started:
                    return !IsAtDestination;
                case QuestState.MidQuest:
                    return !IsAtDeliveryPlace;
                default:
                    return false;
            }
        }
    }

    public bool NeedsMoreSlaying
    {
        get
        {
            return questType == QuestType.Slay && _currentHowMany < howMany;
        }
    }

    /// <summary>
    /// Zero once the target is met, since CurrentHowMany never stores more than howMany.
    /// </summary>
    public int RemainingObjectives
    {
        get
        {
            return howMany - _currentHowMany;
        }
    }

    /// <summary>
    /// Acts only while Started. The destination test uses the party's current place, and place is
    /// only passed on to QuestBattle. Escort and Deliver start a battle anywhere; Battle, Waves and
    /// Rescue only at the destination. The return value says whether a battle was started.
    /// </summary>
    public bool PlaceHasBattle(string place)
    {
        if (questState != QuestState.Started)
        {
            return false;
        }

        bool placeIsDestination = IsAtDestination;

        switch (questType)
        {
            case QuestType.Battle:
            case QuestType.Waves:
                if (placeIsDestination)
                {
                    // Battle and Waves clear leftover monsters first; the battle coroutines reset
                    // again themselves.
                    GameManager.Instance.monsterManager.Reset();
                    StartCoroutine(QuestBattle(place));
                }
                return placeIsDestination;
            case QuestType.Escort:
            case QuestType.Deliver:
                StartCoroutine(QuestBattle(place));
                return true;
            case QuestType.Rescue:
                if (placeIsDestination)
                {
                    StartCoroutine(QuestBattle(place));
                }
                return placeIsDestination;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns true when the arrival was fully handled here (a battle, a completion, a cutscene or
    /// the Travel stage change), false otherwise. As in PlaceHasBattle, the destination check uses
    /// the current place while the delivery check compares place itself.
    /// </summary>
    public bool ArrivingAt(string place)
    {
        if (questState != QuestState.Started)
        {
            return false;
        }

        bool placeIsDestination = IsAtDestination;
        bool placeIsDelivery = place == deliveryPlaceName;

        // Reaching the destination moves to MidQuest unless it is also the delivery place and a
        // follow-up exists, in which case nothing changes; reaching only the delivery place with a
        // follow-up completes the quest.
        if (questType == QuestType.Travel)
        {
            if (placeIsDestination)
            {
                if (placeIsDelivery && followUp != null)
                {
                }
                else
                {
                    questState = QuestState.MidQuest;
                }
                return true;
            }
            else if (placeIsDelivery && followUp != null)
            {
                QuestCompleteAndDelivered();
                return true;
            }
        }
        if (questType == QuestType.Battle || questType == QuestType.Waves || questType == QuestType.Rescue)
        {
            if (placeIsDestination)
            {
                StartCoroutine(QuestBattle(place));
                return true;
            }
        }
        else if (questType == QuestType.Deliver || questType == QuestType.Escort)
        {
            StartCoroutine(QuestBattle(place));
            return true;
        }
        else if (questType == QuestType.Slay || questType == QuestType.Collect || questType == QuestType.Craft)
        {
            if (placeIsDestination)
            {
                questAlert = true;
            }
        }
        else if (questType == QuestType.Bribe)
        {
            if (placeIsDestination)
            {
                if (GameManager.Instance.CanAfford(howMany))
                {
                    GameManager.Instance.SpendGold(howMany);
                    QuestCompleteAndDelivered();
                    return true;
                }
                else
                {
                    Popup.AlertOptions alertOptions = new Popup.AlertOptions();
                    PopupAlert.Show(alertOptions
                            .Title(Language.Get("Quest_Bribe_NotEnoughGold_Title", "Interface"))
                            .Message(Language.Get("Quest_Bribe_NotEnoughGold", "Interface")));

                    questState = QuestState.Failed;
                    questAlert = true;
                }
            }
        }
        else if (questType == QuestType.CutScene)
        {
            if (placeIsDestination)
            {
                if (what == "tutorial")
                {
                    GameManager.Instance.StartCutScene(GameManager.Instance.TutorialFight());
                }
                else if (what == "pkfight")
                {
                    GameManager.Instance.StartCutScene(GameManager.Instance.PKFight());
                }
                else if (what == "outro")
                {
                    GameManager.Instance.StartCutScene(GameManager.Instance.Outro());
                }
                else if (what == "paradoxlogin")
                {
                    GameManager.Instance.StartCutScene(GameManager.Instance.ParadoxLogIn());
                }
                else
                {
                    Debug.LogError("Cutscene quest prefab error. Check prefab " + name + " or implement cutscene script.");
                }
                
                return true;
            }
        }
        else if (questType == QuestType.Option)
        {
            questState = QuestState.MidQuest;
            ShowChatAndUpdateQuestState();
        }
        return false;
    }

    public void EndChat()
    {
        _inChat = false;
    }

    /// <summary>
    /// MasterManager stays unavailable for the whole sequence and is made available again at the
    /// end or in the default case. Each type shows an attack popup and waits for it to close before
    /// fighting.
    /// </summary>
    public IEnumerator QuestBattle(string arrivingAt)
    {
        MasterManager.Instance.IsAvailable = false;

        switch (questType)
        {
            case QuestType.Battle:
                Popup.AlertOptions alertOptions = new Popup.AlertOptions();
                PopupAlert popup = PopupAlert.Show(alertOptions
                            .Title(Language.Get("Quest_BeingAttacked_Title", "Interface"))
                            .Message(Language.Get("Quest_BeingAttacked", "Interface")));
                yield return StartCoroutine(popup.Result.Wait);

                yield return StartCoroutine(NormalQuestBattle());

                break;
            case QuestType.Escort:
            case QuestType.Deliver:
                Popup.AlertOptions alertOptions2 = new Popup.AlertOptions();
                PopupAlert popup2 = PopupAlert.Show(alertOptions2
                            .Title(Language.Get("Quest_BeingAttacked_Title", "Interface"))
                            .Message(Language.Get("Quest_BeingAttacked_Escort", "Interface").Replace("[item]", WhatTranslated)));
                yield return StartCoroutine(popup2.Result.Wait);

                yield return StartCoroutine(BattleManager.Instance.RandomEncounter("", .6f));
                break;

            case QuestType.Rescue:
                // Rescue fights only when arriving at where; elsewhere no battle runs.
                if (arrivingAt == wherePlaceName)
                {
                    string alertText = Language.Get("Quest_BeingAttacked_Rescue", "Interface");
                    alertText = alertText.Replace("[X]", GameLibrary.Instance.GetPlace(arrivingAt).GetMonsters().Count.ToString());
                    alertText = alertText.Replace("[item]", WhatTranslated);

                    Popup.AlertOptions alertOptions3 = new Popup.AlertOptions();
                    PopupAlert popup3 = PopupAlert.Show(alertOptions3
                            .Title(Language.Get("Quest_BeingAttacked_Title", "Interface"))
                            .Message(alertText));
                    yield return StartCoroutine(popup3.Result.Wait);

                    yield return StartCoroutine(RescueQuestBattle(arrivingAt));
                }
                break;

            case QuestType.Waves:
                // Fights the waves in order, one popup each, stopping after the first wave the
                // party flees or loses.
                foreach (var b in waves)
                {
                    Popup.AlertOptions alertOptions3 = new Popup.AlertOptions();
                    popup = PopupAlert.Show(alertOptions3
                            .Title(Language.Get("Quest_BeingAttacked_Title", "Interface"))
                            .Message(Language.Get("Quest_BeingAttacked", "Interface")));
                    yield return StartCoroutine(popup.Result.Wait);

                    yield return StartCoroutine(BattleWaves(b));

                    if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() < 1)
                    {
                        break;
                    }
                }
                break;

            default:
                MasterManager.Instance.IsAvailable = true;
                yield break;
        }

        // Judged from the flags left by the last fight: no flight and at least one living player.
        // For a Rescue away from where no fight ran, so the current flags decide.
        bool battleWon = !MasterManager.Instance.runFromBattle && GameManager.Instance.PlayersAlive() > 0;

        // Waits for any background change to finish before the state change below triggers chats
        // or saves.
        while (DrawBackground.ChangingBackground)
        {
            yield return null;
        }

        if (battleWon)
        {
            // Only an arrival at where changes the state; a won Rescue was already completed by
            // RescueQuestBattle, and the Completed check keeps it from being set back to MidQuest.
            if (arrivingAt == wherePlaceName && questState != QuestState.Completed)
            {
                if (arrivingAt == deliveryPlaceName && followUp != null)
                {
                    QuestCompleteAndDelivered();
                }
                else
                {
                    questState = QuestState.MidQuest;
                }
            }
        }
        else
        {
            // Any loss or flight fails the quest, even for arrivals away from where.
            questState = QuestState.Failed;
        }

        MasterManager.Instance.IsAvailable = true;
    }

    /// <summary>
    /// Loads every battle entry into the monster manager and shows the background panel, then plays
    /// the current quest's battle-start chat if it has one, polling every 0.1 s until ChatManager
    /// leaves chat, before entering battle mode.
    /// </summary>
    private IEnumerator NormalQuestBattle()
    {
        GameManager.Instance.monsterManager.Reset();

        int i = 0;
        foreach (Character monster in battle)
        {
            GameManager.Instance.monsterManager.AddMonster(monster);
            i++;
        }
        GameManager.Instance.monsterManager.UpdateAllPositions(true);

        ScreenHelper.Instance.Trigger(PanelStates.Background);

        bool questHasBattleStartDialog = false;
        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest._chatBattleStart.Count > 0)
        {
            questHasBattleStartDialog = true;
        }

        if (questHasBattleStartDialog)
        {
            MasterManager.Instance.inBattleChat = true;
            ChatManager.Instance.AddChat(GameManager.Instance.CurrentQuest._chatBattleStart, this.gameObject);
            // Set so the next UpdateQuestState call only clears the flag instead of advancing the
            // quest.
            _inChat = true;

            while (ChatManager.Instance.IsInChat)
            {
                yield return new WaitForSeconds(.1f);
            }
            MasterManager.Instance.inBattleChat = false;
        }

        yield return StartCoroutine(BattleManager.Instance.BattleMode(true));        
    }

    /// <summary>
    /// Fights each monster of the place in turn as its own battle: regular monsters come in groups
    /// of 2 or 3 (Random.Range's integer upper bound is exclusive), elites and bosses alone. Flight
    /// or a wiped party ends the sequence without completing; surviving every fight completes and
    /// delivers the quest.
    /// </summary>
    public IEnumerator RescueQuestBattle(string arrivingAt)
    {
        MasterManager.Instance.IsAvailable = true;
        GameManager.Instance.monsterManager.Reset();

        Place battlePlace = GameLibrary.Instance.GetPlace(arrivingAt);
        foreach (Character monster in battlePlace.GetMonsters())
        {
            GameManager.Instance.monsterManager.Reset();
            int auxAmount = !monster.isElite && !(monster as MonsterCharacter).isKopp2Boss ? UnityEngine.Random.Range(2, 4) : 1;
            for (int i = 0; i < auxAmount; i++)
            {
                GameManager.Instance.monsterManager.AddMonster(monster);
            }
            yield return StartCoroutine(BattleManager.Instance.BattleMode(true));
            if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() < 1)
            {
                yield break;
            }
        }

        QuestCompleteAndDelivered();
    }

    /// <summary>
    /// Same setup as NormalQuestBattle for one wave, so the battle-start chat plays again before
    /// each wave.
    /// </summary>
    private IEnumerator BattleWaves(Battle b)
    {
        GameManager.Instance.monsterManager.Reset();

        bool questHasBattleStartDialog = false;
        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest._chatBattleStart.Count > 0)
        {            
            questHasBattleStartDialog = true;
        }

        int i = 0;
        foreach (Character monster in b.battle)
        {
            GameManager.Instance.monsterManager.AddMonster(monster);
            i++;
        }
        GameManager.Instance.monsterManager.UpdateAllPositions(true);

        ScreenHelper.Instance.Trigger(PanelStates.Background);
        
        if (questHasBattleStartDialog)
        {
            MasterManager.Instance.inBattleChat = true;
            ChatManager.Instance.AddChat(GameManager.Instance.CurrentQuest._chatBattleStart, this.gameObject);
            _inChat = true;

            while (ChatManager.Instance.IsInChat)
            {
                yield return new WaitForSeconds(.1f);
            }
            MasterManager.Instance.inBattleChat = false;
            questHasBattleStartDialog = false;
        }

        yield return StartCoroutine(BattleManager.Instance.BattleMode(true));
    }

    /// <summary>
    /// Each frame, a Started count quest that has met its target either completes at once (at the
    /// delivery place, with a follow-up, after justgot) or moves to MidQuest; both leave Started,
    /// so this fires once.
    /// </summary>
    private void Update()
    {
        if (questType == QuestType.Slay || questType == QuestType.Collect || questType == QuestType.Craft)
        {
            if (questState == QuestState.Started)
            {
                if (CurrentHowMany >= howMany)
                {
                    if (deliveryPlace.placeName == GameManager.Instance.Place && followUp != null && justgot)
                    {
                        QuestCompleteAndDelivered();
                    }
                    else
                    {
                        questState = QuestState.MidQuest;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets Completed first, which raises the alert and saves, then removes howMany copies of the
    /// item for Collect and Craft unless keepCollectedItems is set. The background animation hook
    /// gets the object's full name, not QuestNameId.
    /// </summary>
    public void QuestCompleteAndDelivered()
    {
        questState = QuestState.Completed;

        if (questType == QuestType.Collect || questType == QuestType.Craft)
        {
            if (!keepCollectedItems)
            {
                for (int i = 0; i < howMany; ++i)
                {
                    GameManager.Instance.RemoveItemFromInventory(item);
                }
            }
        }

        GameManager.Instance.placeGO.EnableQuestDependedBgAnimation(this.name);
    }

    /// <summary>
    /// Waits frame by frame until the background panel is active, then plays the gain-gold sound.
    /// </summary>
    private IEnumerator QuestUpdateAlert()
    {
        while (ScreenHelper.Instance.CurrentPanelState != PanelStates.Background)
        {
            yield return 1;
        }

        MediaLibrary.Instance.PlayGainGoldSound();
    }

    /// <summary>
    /// Rebuilds every stage: main lines first, then, for Initial, Middle and End, enabled
    /// additional dialogues from GameManager's CurrentQuest whose key contains this quest's stage
    /// key are appended. Only Initial and End queue teleport lists; Failed stores a single
    /// teleport.
    /// </summary>
    public void PopulateChat()
    {
        Debug.Log("Populate Chat for : " + QuestNameId());
        string currentCampaign = GameManager.Instance.currentCampaign.name;

        string s = string.Empty;
        int i = 0;

        // Prepares this quest's own additional dialogues before any are appended below.
        foreach (AdditionalDialogue additionalDialogue in additionalDialogues)
        {
            additionalDialogue.PopulateChatType();
        }

        PopulateChatType(_chatInitial, "Initial", currentCampaign, ref _storyInitial, ref _storyInitialSpeaker, ref s, ref i);

        foreach (AdditionalDialogue additionalDialogue in GameManager.Instance.CurrentQuest.additionalDialogues)
        {
            if (additionalDialogue.UseAdditionalDialogue && additionalDialogue.localizationKey.Contains(QuestNameId() + "_Initial"))
            {
                additionalDialogue.AddAdditionalDialogue(_chatInitial);
            }
        }

        PopulateChatType(_chatMiddle, "Middle", currentCampaign, ref _storyMiddle, ref _storyMiddleSpeaker);

        foreach (AdditionalDialogue additionalDialogue in GameManager.Instance.CurrentQuest.additionalDialogues)
        {
            if (additionalDialogue.UseAdditionalDialogue && additionalDialogue.localizationKey.Contains(QuestNameId() + "_Middle"))
            {
                additionalDialogue.AddAdditionalDialogue(_chatMiddle);
            }
        }

        PopulateChatType(_chatEnd, "End", currentCampaign, ref _storyEnd, ref _storyEndSpeaker, ref s, ref i);

        foreach (AdditionalDialogue additionalDialogue in GameManager.Instance.CurrentQuest.additionalDialogues)
        {
            if (additionalDialogue.UseAdditionalDialogue && additionalDialogue.localizationKey.Contains(QuestNameId() + "_End"))
            {
                additionalDialogue.AddAdditionalDialogue(_chatEnd);
            }
        }

        PopulateChatType(_chatFailed, "Failed", currentCampaign, ref _storyFailed, ref _storyFailedSpeaker, ref _teleportLose, ref _teleportLoseIndex);

        // These reuse the failed-stage teleport fields, so a place on a battle chat line replaces
        // _teleportLose and its index.
        PopulateChatType(_chatBattleStart, "BattleStart", ref _teleportLose, ref _teleportLoseIndex);
        PopulateChatType(chatBattleHalfHP, "BattleHalfHP", ref _teleportLose, ref _teleportLoseIndex);
        PopulateChatType(chatBattleQuarterHP, "BattleQuarterHP", ref _teleportLose, ref _teleportLoseIndex);
    }

    /// <summary>
    /// Builds a list without story text, discarding any single teleport found.
    /// </summary>
    public void PopulateChatType(List<Chat> list, string chatType, int index = 1)
    {
        int s = 0;
        string s_ = string.Empty;
        PopulateChatType(list, chatType, ref s_, ref s, index);
    }

    /// <summary>
    /// Variant without a teleport target; a single teleport found is discarded.
    /// </summary>
    public void PopulateChatType(List<Chat> chatList, string chatType, string sheet, ref string storyString, ref string storySpeaker)    
    {
        int s = 0;
        string s_ = string.Empty;
        PopulateChatType(chatList, chatType, sheet, ref storyString, ref storySpeaker, ref s_, ref s);
    }

    /// <summary>
    /// Fills the list, then reads the stage story from "_" + chatType, PC variant preferred; story
    /// and speaker stay unchanged when the base key is missing.
    /// </summary>
    public void PopulateChatType(List<Chat> chatList, string chatType, string sheet, ref string storyString, ref string storySpeaker, ref string teleportPlace, ref int teleportIndex)
    {
        PopulateChatType(chatList, chatType, ref teleportPlace, ref teleportIndex);

        string storyKey = "_" + chatType;
        string storyKeyPC = storyKey + "_PC";
        string genericStory = Language.Get(QuestNameId() + storyKey, sheet);
        if (!genericStory.Contains("#!#"))
        {
            if (GameManager.Instance.IsPC && !Language.Get(QuestNameId() + storyKeyPC, sheet).Contains("#!#"))
            {
                genericStory = Language.Get(QuestNameId() + storyKeyPC, sheet);
            }

            storyString = genericStory;
            // The speaker comes from the AA column of the base story key, even when the PC text
            // was chosen.
            storySpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + storyKey, sheet);
        }
    }

    /// <summary>
    /// Runs only when the stage's base key exists; it then clears the list and reads numbered lines
    /// from index onward, stopping at the first number with neither a base nor a PC key. On PC a
    /// present "_PC" key replaces the base key for every column read.
    /// </summary>
    public void PopulateChatType(List<Chat> list, string chatType, ref string teleportPlace, ref int teleportIndex, int index = 1)
    {
        string sheet = GameManager.Instance.currentCampaign.name;
        string prefix = QuestNameId() + "_" + chatType;

        if (!Language.Get(prefix, sheet).Contains("#!#"))
        {
            list.Clear();

            // 1 based indexes from other sources
            int currIndex = index;

            while (true)
            {
                bool foundCampaign = true;
                bool foundPC = GameManager.Instance.IsPC;

                string key = prefix + "_" + currIndex;
                if (Language.Get(key, sheet).Contains("#!#"))
                {
                    foundCampaign = false;
                }

                string pcKey = null;
                if (GameManager.Instance.IsPC)
                {
                    pcKey = prefix + "_" + currIndex + "_PC";
                    if (Language.Get(pcKey, sheet).Contains("#!#"))
                    {
                        foundPC = false;
                    }
                    else
                    {
                        key = pcKey;
                    }
                }

                if (!foundCampaign && !foundPC)
                {
                    // All the following chats not found as well, return
                    break;
                }

                string art = Language.GetFromCache(LanguageCode.AA, key, sheet);
                string speakName = Language.GetFromCache(LanguageCode.AB, key, sheet);
                string place = Language.GetFromCache(LanguageCode.AS, key, sheet);

                if (!place.Contains("#!#") && place.Length > 0)
                {
                    if (chatType == "Initial")
                    {
                        _teleportInitial.Add(place);
                        _teleportInitialIndex.Add(currIndex - 1);
                    }
                    else if (chatType == "End")
                    {
                        _teleportWin.Add(place);
                        _teleportWinIndex.Add(currIndex - 1);
                    }
                    else
                    {
                        teleportPlace = place;
                        teleportIndex = currIndex - 1;
                    }
                }

                string moodString = Language.GetFromCache(LanguageCode.AY, key, sheet);

                // Setting default key to optional 
                string keyToSend = string.Empty;
                int monsterIndex = -1;
                // For player lines, each party member whose lowercased name has its own variant
                // key is a candidate; one is picked at random and its party key becomes the chat
                // index. With no match the plain key is used and the index stays -1.
                if (speakName == "1")
                {
                    List<string> foundPlayerChats = new List<string>();
                    List<int> foundPlayerChatsPartyIndex = new List<int>();
                    foreach (KeyValuePair<int, Character> playerItem in GameManager.Instance.players)
                    {
                        var foundKey = key + "_" + playerItem.Value.CharacterName(1).ToLower();
                        if (!Language.Get(foundKey, sheet).Contains("#!#"))
                        {
                            foundPlayerChats.Add(foundKey);
                            foundPlayerChatsPartyIndex.Add(playerItem.Key);
                        }
                    }

                    if (foundPlayerChats.Count >= 1)
                    {
                        // Choose random result of found
                        int foundRandomIndex = foundPlayerChats.GetRandomIndex();
                        keyToSend = foundPlayerChats[foundRandomIndex];
                        monsterIndex = foundPlayerChatsPartyIndex[foundRandomIndex];
                    }
                    else
                    {
                        keyToSend = key;
                    }
                }
                else
                {
                    keyToSend = key;
                }

                Chat chat = new Chat();
                chat.key = keyToSend;
                chat.sheet = sheet;

                // Codes 0 to 4 pick a speaker role; 5 to 11 are monster lines with monster indexes
                // 0 to 6. Any other code leaves speaker at its default.
                if (speakName != null)
                {
                    switch (speakName)
                    {
                        case "0":
                            chat.speaker = Speaker.Master;
                            break;
                        case "1":
                            chat.speaker = Speaker.Player;
                            break;
                        case "2":
                            chat.speaker = Speaker.Monster;
                            break;
                        case "3":
                            chat.speaker = Speaker.NPCLeft;
                            break;
                        case "4":
                            chat.speaker = Speaker.NPCRight;
                            break;
                        case "5":
                            monsterIndex = 0;
                            chat.speaker = Speaker.Monster;
                            break;
                        case "6":
                            monsterIndex = 1;
                            chat.speaker = Speaker.Monster;
                            break;
                        case "7":
                            monsterIndex = 2;
                            chat.speaker = Speaker.Monster;
                            break;
                        case "8":
                            monsterIndex = 3;
                            chat.speaker = Speaker.Monster;
                            break;
                        case "9":
                            monsterIndex = 4;
                            chat.speaker = Speaker.Monster;
                            break;
                        case "10":
                            monsterIndex = 5;
                            chat.speaker = Speaker.Monster;
                            break;
                        case "11":
                            monsterIndex = 6;
                            chat.speaker = Speaker.Monster;
                            break;
                    }
                }

                chat.NPCSprite = art;

                chat.index = monsterIndex;

                // A missing or empty mood leaves the chat without one.
                if (!moodString.Contains("#!#") && moodString.Length > 0)
                {
                    chat.mood = DungeonMasterAnimationController.Instance.StringToMood(moodString);
                }
                else
                {
                    chat.mood = null;
                }

                list.Add(chat);

                currIndex++;
            }
        }
    }

    /// <summary>
    /// Fills rollData from the "_CreditRoll_" + index keys: a title and names numbered from 1 until
    /// neither a base nor a PC key exists, with the same PC preference as chat lines. If the
    /// block's base key is missing, rollData is left untouched.
    /// </summary>
    public void GetCreditRoll(EndingScreen.CreditRollData rollData, int index)
    {
        string sheet = GameManager.Instance.currentCampaign.name;
        string prefix = QuestNameId() + "_CreditRoll_" + index.ToString();

        if (!Language.Get(prefix, sheet).Contains("#!#"))
        {
            // Titles and names
            rollData.Title = Language.Get(prefix + "_Title", sheet);
            rollData.Names = new List<string>();

            int currIndex = 1;

            while (true)
            {
                bool foundCampaign = true;
                bool foundPC = GameManager.Instance.IsPC;

                string key = prefix + "_Name_" + currIndex.ToString();
                if (Language.Get(key, sheet).Contains("#!#"))
                {
                    foundCampaign = false;
                }

                string pcKey = null;
                if (GameManager.Instance.IsPC)
                {
                    pcKey = prefix + "_Name_" + currIndex.ToString() + "_PC";
                    if (Language.Get(pcKey, sheet).Contains("#!#"))
                    {
                        foundPC = false;
                    }
                    else
                    {
                        key = pcKey;
                    }
                }

                if (!foundCampaign && !foundPC)
                {
                    // All the following names not found as well, return
                    break;
                }

                rollData.Names.Add(Language.Get(key, sheet));

                currIndex++;
            }
        }
    }

    /// <summary>
    /// Unity names instantiated copies with a "(Clone)" suffix; it is cut off case-insensitively (7
    /// characters) so copies share the prefab's localization keys, turning "Quest_A(Clone)" into
    /// "Quest_A".
    /// </summary>
    public string QuestNameId()
    {
        return !gameObject.name.EndsWith("(clone)", StringComparison.OrdinalIgnoreCase) ? gameObject.name : gameObject.name.Substring(0, gameObject.name.Length - 7);
    }
}
