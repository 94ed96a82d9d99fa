/*
 * Builds the game's dungeon event data from the "Dungeons" localization sheet by walking numbered
 * keys until one comes back empty or contains the "#!#" marker. Awake fills the general event
 * list, then the trap, battle and treasure lists, then five narrator chat lists, and publishes the
 * component through the static Instance. A general event's type comes from a tag in one of its
 * rows ([Option], [Roll], [Random]), and that row is handed to a matching Populate*Event helper.
 * The helper reads the option, success/failure or outcome rows under it and turns their "_Reward"
 * cells into DungeonSubEvents through GetEventType. GetEndEvent builds one event on demand from
 * any sheet and key and marks it as a quest source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DungeonEventsContainer : MonoBehaviour
{
    /// <summary>
    /// General events read from DungeonEvent_N keys by PopulateContainer; each event's DECID equals
    /// its index in this list.
    /// </summary>
    private List<DungeonEvent> _events;
    public List<DungeonEvent> events { get { return _events; } }

    /// <summary>
    /// Filled by PopulateHelper from Trap_N keys; the battle and treasure lists below are filled
    /// the same way from Battle_N and Treasure_N.
    /// </summary>
    private List<DungeonEvent> _traps;
    public List<DungeonEvent> traps { get { return _traps; } }
    private List<DungeonEvent> _battles;
    public List<DungeonEvent> battles { get { return _battles; } }
    private List<DungeonEvent> _treasures;
    public List<DungeonEvent> treasures { get { return _treasures; } }

    /// <summary>
    /// Narrator lines, each list holding Chat entries that point at Prefix_1, Prefix_2 … in the
    /// Dungeons sheet; all are rebuilt in Awake.
    /// </summary>
    public List<Chat> emptyRoomChats;
    public List<Chat> nextEventChats;
    public List<Chat> moveUpChats;
    public List<Chat> moveDownChats;
    public List<Chat> bossbattleChats;

    /// <summary>
    /// When true, Awake still reads the whole sheet but then empties the four event lists; the five
    /// chat lists are kept.
    /// </summary>
    public bool UseEmpty = false;

    /// <summary>
    /// Set unconditionally in Awake, so it refers to whichever component ran Awake last and stays
    /// null until one has.
    /// </summary>
    private static DungeonEventsContainer instance;
    public static DungeonEventsContainer Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        instance = this;

        // Every populate call assigns a fresh list to its field, so the UseEmpty clearing below
        // must come after all of them or it would be undone.
        PopulateContainer();
        PopulateTraps();
        PopulateBattles();
        PopulateTreasures();
        PopulateRoomChats();
        PopulateNextEventChats();
        PopulateMoveUpChats();
        PopulateMoveDownChats();
        PopulateBossRoomChats();

        if (UseEmpty)
        {
            _events.Clear();
            _traps.Clear();
            _battles.Clear();
            _treasures.Clear();
        }
    }

    private void PopulateTraps()
    {
        PopulateHelper(ref _traps, "Trap_", DungeonEventType.Trap, DungeonSubEventType.Trap);
    }
    
    /// <summary>
    /// Reads Prefix1, Prefix2 … as events and, under each, PrefixN_1, PrefixN_2 … as sub events,
    /// each carrying one narrator chat keyed to its own row. For example with "Trap_", rows Trap_1,
    /// Trap_1_1, Trap_1_2, Trap_2 and Trap_2_1 give two events with two and one sub events. The
    /// list is passed by ref so the caller's field receives the newly created list.
    /// </summary>
    private void PopulateHelper(ref List<DungeonEvent> eventList, string keyPrefix, DungeonEventType evtType, DungeonSubEventType subEvtType)
    {
        eventList = new List<DungeonEvent>();

        int index1 = 1;
        int index2 = 1;
        // The head row's text only decides whether event N exists; it isn't stored anywhere.
        string keystring = Language.Get(keyPrefix + index1, "Dungeons");

        string subKeyString;
        string eventString;
        while (keystring != string.Empty)
        {
            if (keystring.Contains("#!#"))
            {
                break;
            }

            // Reset so each event's sub rows start again at _1.
            index2 = 1;

            DungeonEvent newEvent = new DungeonEvent();
            newEvent.dungeonEventType = evtType;

            subKeyString = keyPrefix + index1 + "_" + index2;
            eventString = Language.Get(subKeyString, "Dungeons");

            while (eventString != string.Empty)
            {
                if (eventString.Contains("#!#"))
                {
                    break;
                }

                DungeonSubEvent newSubEvent = new DungeonSubEvent();
                newSubEvent.dungeonEventType = subEvtType;
                // Every sub event of the same event reads the same PrefixN_Attributes cell, e.g.
                // Trap_2_Attributes for both Trap_2_1 and Trap_2_2.
                newSubEvent.eventAttribute1 = Language.Get(keyPrefix + index1 +
                    "_Attributes", "Dungeons");

                newSubEvent.chats = new List<Chat>();

                Chat newChat = new Chat();
                newChat.speaker = Speaker.Master;
                newChat.key = subKeyString;
                newChat.sheet = "Dungeons";
                newSubEvent.chats.Add(newChat);

                newEvent.dungeonEvents.Add(newSubEvent);

                index2++;
                subKeyString = keyPrefix + index1 + "_" + index2;
                eventString = Language.Get(subKeyString, "Dungeons");
            }

            // Taken before the Add, so DECID is the index the event is about to occupy and
            // eventList[DECID] returns it.
            newEvent.DECID = eventList.Count;
            newEvent.source = DRESource.DEC;

            eventList.Add(newEvent);

            index1++;
            keystring = Language.Get(keyPrefix + index1, "Dungeons");
        }
    }

    private void PopulateBattles()
    {
        PopulateHelper(ref _battles, "Battle_", DungeonEventType.Battle, 
                       DungeonSubEventType.Battle);
    }

    private void PopulateTreasures()
    {
        PopulateHelper(ref _treasures, "Treasure_",
                             DungeonEventType.Treasure, DungeonSubEventType.Treasure);
    }

    /// <summary>
    /// Rebuilds _events from DungeonEvent_N rows. Each row DungeonEvent_N_M either carries a tag
    /// that sets the event type and makes a helper read further keys under that row, or is plain
    /// text that becomes a narrator chat in eventChats. Being public, it can be called again; that
    /// replaces _events and restarts DECIDs at zero.
    /// </summary>
    public void PopulateContainer()
    {
        _events = new List<DungeonEvent>();

        int index1 = 1;
        int index2 = 1;
        string keystring = Language.Get("DungeonEvent_" + index1, "Dungeons");

        string subKeyString;
        string eventString;
        while (keystring != string.Empty)
        {
            if (keystring.Contains("#!#"))
            {
                break;
            }

            DungeonEvent newEvent = new DungeonEvent();
            List<Chat> newEventChats = new List<Chat>();

            index2 = 1;

            subKeyString = "DungeonEvent_" + index1 + "_" + index2;
            eventString = Language.Get(subKeyString, "Dungeons");
            // Only the first row (_1) is checked here; when it holds [RandomChat], variants
            // DungeonEvent_N_1_1, DungeonEvent_N_1_2 … each become a one-chat list in
            // randomizedEventChats, so three variants give three lists of one chat each.
            if (eventString.Contains("[RandomChat]"))
            {
                int randIndex = 1;
                string randKeyString = "DungeonEvent_" + index1 + "_" + index2 +
                               "_" + randIndex;
                string newString = Language.Get(randKeyString, "Dungeons");
                while (newString != string.Empty)
                {
                    if (newString.Contains("#!#"))
                    {
                        break;
                    }

                    List<Chat> chatList = new List<Chat>();
                    Chat newEventChat = new Chat();
                    newEventChat.speaker = Speaker.Master;
                    newEventChat.key = "DungeonEvent_" + index1 + "_" + 
                                       index2 + "_" + randIndex;
                    newEventChat.sheet = "Dungeons";
                    chatList.Add(newEventChat);
                    newEvent.randomizedEventChats.Add(chatList);
                    randIndex++;
                    randKeyString = "DungeonEvent_" + index1 + "_" + index2 +
                                   "_" + randIndex;
                    newString = Language.Get(randKeyString, "Dungeons");
                }
            }

            // The loop keeps going past tag rows, so an event can mix narrator chats with a typed
            // part; if several tag rows appear, the helpers append to the same lists and the last
            // tag decides dungeonEventType.
            while (eventString != string.Empty)
            {
                if (eventString.Contains("#!#"))
                {
                    break;
                }

                // Tags are matched with Contains in this order, so a row holding both [Option] and
                // [Roll] is treated as an option.
                if (eventString.Contains("[Option]"))
                {
                    // The helper gets the row key itself, so its child keys look like
                    // DungeonEvent_N_M_Option_1.
                    newEvent.dungeonEventType = DungeonEventType.Option;
                    //Populate the event based on option subevents.
                    PopulateOptionEvent(newEvent, subKeyString);
                }
                else if (eventString.Contains("[Roll]"))
                {
                    newEvent.dungeonEventType = DungeonEventType.Roll;
                    PopulateRollEvent(newEvent, subKeyString);
                    //Populate the event based on roll subevents
                }
                else if (eventString.Contains("[Random]"))
                {
                    newEvent.dungeonEventType = DungeonEventType.RandomRoll;
                    PopulateRandomRollEvent(newEvent, subKeyString);
                }
                else if (eventString.Contains("[RandomChat]"))
                {
                    // A [RandomChat] row is not turned into a chat; the index has to advance here
                    // because continue skips the advance at the end of the loop.
                    index2++;
                    subKeyString = "DungeonEvent_" + index1 + "_" + index2;
                    eventString = Language.Get(subKeyString, "Dungeons");
                    continue;
                }
                else
                {
                    // Plain rows become narrator chats keyed to the row, kept in sheet order.
                    Chat newChat = new Chat();
                    newChat.speaker = Speaker.Master;
                    newChat.key = "DungeonEvent_" + index1 + "_" + index2;
                    newChat.sheet = "Dungeons";
                    newEventChats.Add(newChat);
                }

                index2++;
                subKeyString = "DungeonEvent_" + index1 + "_" + index2;
                eventString = Language.Get(subKeyString, "Dungeons");
            }

            newEvent.eventChats = newEventChats;
            // Same indexing rule as in PopulateHelper, counted within _events.
            newEvent.DECID = _events.Count;
            newEvent.source = DRESource.DEC;
            _events.Add(newEvent);
            index1++;
            keystring = Language.Get("DungeonEvent_" + index1, "Dungeons");
        }
    }

    /// <summary>
    /// Builds a single event from eventId in sheetTitle instead of reading the prebuilt lists,
    /// returning null when eventId's own text is empty or holds "#!#". Rows eventId_1, eventId_2 …
    /// are parsed like PopulateContainer's rows, with [MultilineOption] and [Battle] tags added.
    /// The result has source Quest, and its DECID is not set here.
    /// </summary>
    public DungeonEvent GetEndEvent(string eventId, string sheetTitle, bool isQuestChat = false)
    {
        int index1 = 1;
        string keystring = Language.Get(eventId, sheetTitle);

        if (keystring == string.Empty || keystring.Contains("#!#"))
        {
            return null;
        }

        DungeonEvent newEvent = new DungeonEvent();
        newEvent.source = DRESource.Quest;

        List<Chat> newEventChats = new List<Chat>();

        string subKeyString = eventId + "_" + index1;
        string eventString = Language.Get(subKeyString, sheetTitle);

        while (eventString != string.Empty)
        {
            if (eventString.Contains("#!#"))
            {
                break;
            }

            if (eventString.Contains("[Option]"))
            {
                newEvent.dungeonEventType = DungeonEventType.Option;
                //Populate the event based on option subevents.
                PopulateOptionEvent(newEvent, subKeyString, sheetTitle);
            }
            else if (eventString.Contains("[MultilineOption]"))
            {
                newEvent.dungeonEventType = DungeonEventType.MultilineOption;
                //Populate the event based on option subevents.
                PopulateMultilineOptionEvent(newEvent, subKeyString, sheetTitle);
            }
            else if (eventString.Contains("[Roll]"))
            {
                newEvent.dungeonEventType = DungeonEventType.Roll;
                PopulateRollEvent(newEvent, subKeyString, sheetTitle);
                //Populate the event based on roll subevents
            }
            else if (eventString.Contains("[Random]"))
            {
                newEvent.dungeonEventType = DungeonEventType.RandomRoll;
                PopulateRandomRollEvent(newEvent, subKeyString, sheetTitle);
            }
            else if (eventString.Contains("[Battle]"))
            {
                newEvent.dungeonEventType = DungeonEventType.Battle;
                DungeonSubEvent battleSubEvent = new DungeonSubEvent();
                battleSubEvent.dungeonEventType = DungeonSubEventType.Battle;
                // The whole row text, tag included, is stored as the attribute; it is not split
                // into parts like a reward cell.
                battleSubEvent.eventAttribute1 = eventString;
                newEvent.dungeonEvents.Add(battleSubEvent);
            }
            else
            {
                Chat newChat = new Chat();
                // Without isQuestChat every plain row is the narrator's; with it, speaker and
                // portrait come from the row's cached LanguageCode.AB and LanguageCode.AA values.
                if (!isQuestChat)
                {
                    newChat.speaker = Speaker.Master;
                }
                else
                {
                    string portraitName = Language.GetFromCache(LanguageCode.AA, subKeyString, sheetTitle);
                    string characterPosition = Language.GetFromCache(LanguageCode.AB, subKeyString, sheetTitle);

                    // A position value other than "0" to "4" leaves speaker at Chat's default,
                    // while the portrait name is stored in every case.
                    switch (characterPosition)
                    {
                        case "0":
                            newChat.speaker = Speaker.Master;
                            break;
                        case "1":
                            newChat.speaker = Speaker.Player;
                            break;
                        case "2":
                            newChat.speaker = Speaker.Monster;
                            newChat.index = -1;
                            break;
                        case "3":
                            newChat.speaker = Speaker.NPCLeft;
                            break;
                        case "4":
                            newChat.speaker = Speaker.NPCRight;
                            break;
                    }
                    newChat.NPCSprite = portraitName;
                }

                newChat.sheet = sheetTitle;
                newChat.key = eventId + "_" + index1;
                newEventChats.Add(newChat);
            }

            index1++;
            subKeyString = eventId + "_" + index1;
            eventString = Language.Get(subKeyString, sheetTitle);
        }

        newEvent.eventChats = newEventChats;
        return newEvent;
    }

    /// <summary>
    /// Collects EmptyRoom_1, EmptyRoom_2 … as narrator chats; the text is read only to find where
    /// the list ends, and just key and sheet are kept. NextEvent_, MoveUp_ and MoveDown_ keys are
    /// walked the same way by the next three methods.
    /// </summary>
    private void PopulateRoomChats()
    {
        emptyRoomChats = new List<Chat>();
        int index1 = 1;
        string keystring = Language.Get("EmptyRoom_" + index1, "Dungeons");

        while (keystring != string.Empty)
        {
            if (keystring.Contains("#!#"))
            {
                break;
            }

            Chat newChat = new Chat();
            newChat.speaker = Speaker.Master;
            newChat.key = "EmptyRoom_" + index1;
            newChat.sheet = "Dungeons";
            emptyRoomChats.Add(newChat);
            index1++;
            keystring = Language.Get("EmptyRoom_" + index1, "Dungeons");
        }
    }

    private void PopulateNextEventChats()
    {
        nextEventChats = new List<Chat>();
        int index1 = 1;
        string keystring = Language.Get("NextEvent_" + index1, "Dungeons");

        while (keystring != string.Empty)
        {
            if (keystring.Contains("#!#"))
            {
                break;
            }

            Chat newChat = new Chat();
            newChat.speaker = Speaker.Master;
            newChat.key = "NextEvent_" + index1;
            newChat.sheet = "Dungeons";
            nextEventChats.Add(newChat);
            index1++;
            keystring = Language.Get("NextEvent_" + index1, "Dungeons");
        }
    }

    private void PopulateMoveUpChats()
    {
        moveUpChats = new List<Chat>();
        int index1 = 1;
        string keystring = Language.Get("MoveUp_" + index1, "Dungeons");

        while (keystring != string.Empty)
        {
            if (keystring.Contains("#!#"))
            {
                break;
            }

            Chat newChat = new Chat();
            newChat.speaker = Speaker.Master;
            newChat.key = "MoveUp_" + index1;
            newChat.sheet = "Dungeons";
            moveUpChats.Add(newChat);
            index1++;
            keystring = Language.Get("MoveUp_" + index1, "Dungeons");
        }
    }

    private void PopulateMoveDownChats()
    {
        moveDownChats = new List<Chat>();
        int index1 = 1;
        string keystring = Language.Get("MoveDown_" + index1, "Dungeons");

        while (keystring != string.Empty)
        {
            if (keystring.Contains("#!#"))
            {
                break;
            }

            Chat newChat = new Chat();
            newChat.speaker = Speaker.Master;
            newChat.key = "MoveDown_" + index1;
            newChat.sheet = "Dungeons";
            moveDownChats.Add(newChat);
            index1++;
            keystring = Language.Get("MoveDown_" + index1, "Dungeons");
        }
    }

    /// <summary>
    /// Same walk over BossRoom_ keys; a missing BossRoom_1 leaves an empty list rather than null.
    /// </summary>
    private void PopulateBossRoomChats()
    {
        bossbattleChats = new List<Chat>();
        int index1 = 1;
        string keystring = Language.Get("BossRoom_" + index1, "Dungeons");

        while (keystring != string.Empty)
        {
            if (keystring.Contains("#!#"))
            {
                break;
            }

            Chat newChat = new Chat();
            newChat.speaker = Speaker.Master;
            newChat.key = "BossRoom_" + index1;
            newChat.sheet = "Dungeons";
            bossbattleChats.Add(newChat);
            index1++;
            keystring = Language.Get("BossRoom_" + index1, "Dungeons");
        }
    }

    /// <summary>
    /// Returns the reward type of the first tag, in this fixed order, that appears anywhere in the
    /// string, so "[Damage][3]" gives Damage and a string with no known tag, including an empty
    /// one, gives None. [Treasure] also maps to Item. The closing bracket is part of each tag, so
    /// "[HealEnergy]" does not match "[Heal]".
    /// </summary>
    private DungeonRewardType GetEventType(string eventstring)
    {
        if (eventstring.Contains("[Heal]"))
        {
            return DungeonRewardType.Heal;
        }

        if (eventstring.Contains("[HealEnergy]"))
        {
            return DungeonRewardType.HealEnergy;
        }

        if (eventstring.Contains("[Damage]"))
        {
            return DungeonRewardType.Damage;
        }

        if (eventstring.Contains("[DamageEnergy]"))
        {
            return DungeonRewardType.DamageEnergy;
        }

        if (eventstring.Contains("[XP]"))
        {
            return DungeonRewardType.XP;
        }

        if (eventstring.Contains("[Gold]"))
        {
            return DungeonRewardType.Gold;
        }

        if (eventstring.Contains("[Item]"))
        {
            return DungeonRewardType.Item;
        }

        if (eventstring.Contains("[ShowMap]"))
        {
            return DungeonRewardType.ShowMap;
        }

        if (eventstring.Contains("[Battle]"))
        {
            return DungeonRewardType.Battle;
        }

        if (eventstring.Contains("[Treasure]"))
        {
            return DungeonRewardType.Item;
        }

        if (eventstring.Contains("[RemoveTraps]"))
        {
            return DungeonRewardType.RemoveTraps;
        }

        if (eventstring.Contains("[ExitDungeon]"))
        {
            return DungeonRewardType.ExitDungeon;
        }
        
        return DungeonRewardType.None;
    }

    /// <summary>
    /// Reads options keystring_Option_1, keystring_Option_2 … and, for each, result rows
    /// keystring_Option_I_J; each result becomes a sub event with one narrator chat and a reward
    /// from keystring_Option_I_J_Reward. All results go into one flat dungeonEvents list, and
    /// subEventCounts records how many each option added. For example, two results for option 1 and
    /// one for option 2 give counts [2, 1] and dungeonEvents indices 0–1 and then 2.
    /// </summary>
    private void PopulateOptionEvent(DungeonEvent tempEvent, string keystring, string sheetTitle = "Dungeons")
    {
        //set local variables to "walk the line" of the sheet
        int index1 = 1;
        string subKeyString = keystring + "_Option_" + index1;
        string sheetString = Language.Get(subKeyString, sheetTitle);

        while (sheetString != string.Empty)
        {
            if (sheetString.Contains("#!#"))
            {
                break;
            }

            // Stores the option's key, not its text.
            tempEvent.eventOptions.Add(keystring + "_Option_" + index1);

            //reset local variables
            int index2 = 1;
            string subKeyString2 = keystring + "_Option_" + index1 +
                                   "_" + index2;
            string eventString = Language.Get(subKeyString2, sheetTitle);

            while (eventString != string.Empty)
            {
                if (eventString.Contains("#!#"))
                {
                    break;
                }

                string rewardString = Language.Get(keystring + "_Option_" + index1 +
                                                   "_" + index2 +
                                                   "_Reward", sheetTitle);
                // Splitting on both bracket characters and dropping empty entries turns
                // "[Damage][5]" into ["Damage", "5"]; part 0 is the tag, which GetEventType reads
                // from the whole string, and parts 1 and 2 become the attributes when present.
                List<string> rewardParams = new List<string>(rewardString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                DungeonSubEvent rewardEvent = new DungeonSubEvent();

                rewardEvent.chats = new List<Chat>();
                Chat chat = new Chat();
                chat.sheet = sheetTitle;
                chat.key = keystring + "_Option_" + index1 + "_" + index2;
                chat.speaker = Speaker.Master;

                rewardEvent.chats.Add(chat);

                rewardEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
                rewardEvent.dungeonRewardType = GetEventType(rewardString);
                // Missing parts leave the attributes at their defaults; an empty reward cell
                // yields no parts and reward type None.
                if (rewardParams.Count >= 2)
                {
                    rewardEvent.eventAttribute1 = rewardParams[1];
                }
                if (rewardParams.Count >= 3)
                {
                    rewardEvent.eventAttribute2 = rewardParams[2];
                }

                tempEvent.dungeonEvents.Add(rewardEvent);
                index2++;
                subKeyString2 = keystring + "_Option_" + index1 +
                                "_" + index2;
                eventString = Language.Get(subKeyString2, sheetTitle);
            }

            // After the loop index2 is one past the last result row, so index2 - 1 is the count;
            // an option without result rows records 0.
            tempEvent.subEventCounts.Add(index2 - 1);
            index1++;
            subKeyString = keystring + "_Option_" + index1;
            sheetString = Language.Get(subKeyString, sheetTitle);
        }
    }

    /// <summary>
    /// Works like PopulateOptionEvent, except that each option gets exactly one sub event. All of
    /// option I's rows keystring_Option_I_J become chats of that sub event, each with speaker and
    /// portrait taken from its cached LanguageCode.AB and LanguageCode.AA values. One reward is
    /// read from keystring_Option_I_Reward. subEventCounts therefore gains 1 per option, and option
    /// I's sub event sits at dungeonEvents[I-1] for a fresh event.
    /// </summary>
    private void PopulateMultilineOptionEvent(DungeonEvent tempEvent, string keystring, string sheetTitle = "Dungeons")
    {
        int index1 = 1;
        string subKeyString = keystring + "_Option_" + index1;
        string sheetString = Language.Get(subKeyString, sheetTitle);

        while (sheetString != string.Empty)
        {
            if (sheetString.Contains("#!#"))
            {
                break;
            }

            tempEvent.eventOptions.Add(keystring + "_Option_" + index1);
            DungeonSubEvent rewardEvent = new DungeonSubEvent();
            rewardEvent.chats = new List<Chat>();

            //reset local variables
            int index2 = 1;
            string subKeyString2 = keystring + "_Option_" + index1 +
                                   "_" + index2;
            string eventString = Language.Get(subKeyString2, sheetTitle);
            while (eventString != string.Empty)
            {
                if (eventString.Contains("#!#"))
                {
                    break;
                }

                Chat chat = new Chat();
                chat.key = keystring + "_Option_" + index1 + "_" + index2;
                chat.sheet = sheetTitle;


                string portraitName = Language.GetFromCache(LanguageCode.AA, keystring + "_Option_" + index1 +
                                                   "_" + index2, sheetTitle);
                string characterPosition = Language.GetFromCache(LanguageCode.AB, keystring + "_Option_" + index1 +
                                                   "_" + index2, sheetTitle);
                // A value outside "0" to "4" leaves the speaker at Chat's default.
                switch (characterPosition)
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
                }
                chat.NPCSprite = portraitName;
                rewardEvent.chats.Add(chat);
                index2++;
                subKeyString2 = keystring + "_Option_" + index1 + "_" + index2;
                eventString = Language.Get(subKeyString2, sheetTitle);
            }

            string rewardString = Language.Get(keystring + "_Option_" + index1 + "_Reward", 
                                               sheetTitle);
            List<string> rewardParams = new List<string>(rewardString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            

            rewardEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
            rewardEvent.dungeonRewardType = GetEventType(rewardString);
            if (rewardParams.Count >= 2)
            {
                rewardEvent.eventAttribute1 = rewardParams[1];
            }
            if (rewardParams.Count >= 3)
            {
                rewardEvent.eventAttribute2 = rewardParams[2];
            }

            // Added even when the option has no chat rows, which keeps the
            // one-sub-event-per-option indexing intact.
            tempEvent.dungeonEvents.Add(rewardEvent);
            index1++;
            subKeyString = keystring + "_Option_" + index1;
            sheetString = Language.Get(subKeyString, sheetTitle);
            tempEvent.subEventCounts.Add(1);
        }
    }

    /// <summary>
    /// Expects the tag row's text to split into at least three bracketed parts, such as
    /// "[Roll][A][B]"; parts 1 and 2 become the two eventOptions, and with fewer parts the indexing
    /// throws. Rows keystring_Roll_Success_1 … and then keystring_Roll_Failed_1 … each become a
    /// narrator sub event with its own _Reward cell, successes first.
    /// </summary>
    private void PopulateRollEvent(DungeonEvent tempEvent, string keystring, string sheetTitle = "Dungeons")
    {
        string rollParams = Language.Get(keystring, sheetTitle);
        List<string> paramList = new List<string>(rollParams.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

        tempEvent.eventOptions.Add(paramList[1]);
        tempEvent.eventOptions.Add(paramList[2]);

        int index = 1;
        string subKeyString = keystring + "_Roll_Success_" + index;
        string sheetString = Language.Get(subKeyString, sheetTitle);

        while (sheetString != string.Empty)
        {
            if (sheetString.Contains("#!#"))
            {
                break;
            }

            string rewardString = Language.Get(keystring + "_Roll_Success_" +
                                               index + "_Reward", sheetTitle);
            paramList = new List<string>(rewardString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

            DungeonSubEvent rewardEvent = new DungeonSubEvent();
            rewardEvent.chats = new List<Chat>();
            Chat chat = new Chat();
            chat.key = keystring + "_Roll_Success_" + index;
            chat.sheet = sheetTitle;
            chat.speaker = Speaker.Master;
            rewardEvent.chats.Add(chat);

            rewardEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
            rewardEvent.dungeonRewardType = GetEventType(rewardString);
            if (paramList.Count >= 2)
            {
                rewardEvent.eventAttribute1 = paramList[1];
            }
            if (paramList.Count >= 3)
            {
                rewardEvent.eventAttribute2 = paramList[2];
            }

            tempEvent.dungeonEvents.Add(rewardEvent);
            index++;
            subKeyString = keystring + "_Roll_Success_" + index;
            sheetString = Language.Get(subKeyString, sheetTitle);
        }

        // The first count is the number of success sub events.
        tempEvent.subEventCounts.Add(index - 1);

        index = 1;
        subKeyString = keystring + "_Roll_Failed_" + index;
        sheetString = Language.Get(subKeyString, sheetTitle);

        while (sheetString != string.Empty)
        {
            if (sheetString.Contains("#!#"))
            {
                break;
            }

            string rewardString = Language.Get(keystring + "_Roll_Failed_" +
                                               index + "_Reward", sheetTitle);
            paramList = new List<string>(rewardString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

            DungeonSubEvent rewardEvent = new DungeonSubEvent();

            rewardEvent.chats = new List<Chat>();
            Chat chat = new Chat();
            chat.sheet = sheetTitle;
            chat.key = keystring + "_Roll_Failed_" + index;
            chat.speaker = Speaker.Master;
            rewardEvent.chats.Add(chat);

            rewardEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
            rewardEvent.dungeonRewardType = GetEventType(rewardString);
            if (paramList.Count >= 2)
            {
                rewardEvent.eventAttribute1 = paramList[1];
            }
            if (paramList.Count >= 3)
            {
                rewardEvent.eventAttribute2 = paramList[2];
            }

            tempEvent.dungeonEvents.Add(rewardEvent);
            index++;
            subKeyString = keystring + "_Roll_Failed_" + index;
            sheetString = Language.Get(subKeyString, sheetTitle);
        }

        // The second count is cumulative: with 2 successes and 3 failures subEventCounts gets [2,
        // 5], so on a fresh event successes fill dungeonEvents 0–1 and failures fill 2–4. It reads
        // the last entry, so it depends on the success count having been added just before.
        tempEvent.subEventCounts.Add((tempEvent.subEventCounts[tempEvent.subEventCounts.Count - 1] + 
                                      (index - 1)));
    }

    /// <summary>
    /// Reads outcome rows keystring_1, keystring_2 … directly under the tag row, with no _Option_
    /// or _Roll_ part in the key, and turns each into a narrator sub event with its
    /// keystring_I_Reward cell. No eventOptions or subEventCounts are recorded, so each
    /// dungeonEvents entry added here is one outcome.
    /// </summary>
    private void PopulateRandomRollEvent(DungeonEvent tempEvent, string keystring, string sheetTitle = "Dungeons")
    {
        int index = 1;
        string subKeyString = keystring + "_" + index;
        string sheetString = Language.Get(subKeyString, sheetTitle);

        while (sheetString != string.Empty)
        {
            if (sheetString.Contains("#!#"))
            {
                break;
            }

            string rewardString = Language.Get(keystring + "_" + index +
                "_Reward", sheetTitle);
            
            List<string> paramList = new List<string>(rewardString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            
            DungeonSubEvent rewardEvent = new DungeonSubEvent();

            rewardEvent.chats = new List<Chat>();
            Chat chat = new Chat();
            chat.key = keystring + "_" + index;
            chat.sheet = sheetTitle;
            chat.speaker = Speaker.Master;
            rewardEvent.chats.Add(chat);

            rewardEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
            rewardEvent.dungeonRewardType = GetEventType(rewardString);
            if (paramList.Count >= 2)
            {
               rewardEvent.eventAttribute1 = paramList[1];
            }
            if (paramList.Count >= 3)
            {
                rewardEvent.eventAttribute2 = paramList[2];
            }

            tempEvent.dungeonEvents.Add(rewardEvent);
            index++;
            subKeyString = keystring + "_" + index;
            sheetString = Language.Get(subKeyString, sheetTitle);
        }
    }
}
