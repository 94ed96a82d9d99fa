/*
 * Queues, selects and shows localized chat lines in speech balloons, either as scripted sequences
 * that wait for a Next press or as timed one-off remarks. Start builds chatMap by probing numbered
 * keys per category; RandomChat and ShowRandomChat pick from it and go through
 * InstantiateBaloonPub, while AddChat fills _chatQueue and runs ShowChat, which drains the queue
 * one balloon at a time. Both paths end in ShowChatBalloon, which either runs a bracketed command
 * or places a balloon through GetChatBalloonOptions. The shared state is the single current
 * balloon, the IsInChat flag and a countdown of callback chats that decides when the callback
 * object is told the sequence ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Chat
{
    public string key;
    public string sheet;
    public ChatCategory category;
    public Speaker speaker;
    public string NPCSprite;
    /// <summary>
    /// Player slot or monster chat index the balloon should point at; -1 means none is fixed, so
    /// GetChatBalloonOptions picks one at random.
    /// </summary>
    public int index;
    /// <summary>
    /// True for chats queued through AddChat: the balloon shows a Next button, waits for
    /// GoToNextChat and counts toward _callbackTime.
    /// </summary>
    public bool callbackType;
    /// <summary>
    /// When set during battle mode, index is an initiative slot that is converted to a player
    /// position before use.
    /// </summary>
    public bool indexFromInitiative;
    /// <summary>
    /// Lets the random player pick include dead players instead of only living ones.
    /// </summary>
    public bool sayEvenIfDead;
    public DungeonMasterAnimationController.DmMood? mood;

    /// <summary>
    /// Looked up again on every read, so comparisons on Text use the current language's string
    /// rather than the key.
    /// </summary>
    public string Text
    {
        get { return Language.Get(key, sheet); }
    }

    /// <summary>
    /// Shallow copy; mood and strings are copied as values or shared references, no nested object
    /// is duplicated.
    /// </summary>
    public Chat Clone()
    {
        return (Chat)this.MemberwiseClone();
    }
}

public class ChatManager : MonoBehaviour {
    private static ChatManager _instance;
    public Dictionary<ChatCategory, List<Chat>> chatMap;
    private ChatBalloon _currentChatBalloon;
    /// <summary>
    /// Shared by every ShowChat run: a run already draining it also shows chats enqueued by a later
    /// AddChat.
    /// </summary>
    private Queue<Chat> _chatQueue;
    private GameObject _callbackObj;
    /// <summary>
    /// Set by GoToNextChat and polled every frame by ShowChatBalloon while a callback chat is on
    /// screen.
    /// </summary>
    private bool _goToNextChat;
    private bool _inChat;
    /// <summary>
    /// Position of the player who spoke the last randomly placed player balloon, used to avoid the
    /// same speaker twice in a row.
    /// </summary>
    private int _lastPlayerThatTalked;
    /// <summary>
    /// Callback chats still to be shown before the callback object is notified; counts down in
    /// ShowChatBalloon and is refilled from the queue size once it hits zero.
    /// </summary>
    private int _callbackTime;
    /// <summary>
    /// Localized texts already shown by RandomChat, so the same line is not picked twice until this
    /// list is emptied.
    /// </summary>
    public List<string> usedChatsInCurrentScene;

    /// <summary>
    /// Starts with an empty handler so raising it never hits a null delegate.
    /// </summary>
    public event Action<int> ChatUpdated = delegate { };
    
    /// <summary>
    /// Chat has no Equals override, so this matches the exact instances passed in, not chats with
    /// the same key or text.
    /// </summary>
    public bool HasChat(List<Chat> temp)
    {
        foreach (Chat c in temp)
            if(_chatQueue.Contains(c))
                return true;

        return false;
    }

    public static ChatManager Instance
    {
        get { return _instance; }
    }

    public bool IsInChat
    {
        get { return _inChat; }
        // Keeps MasterManager unavailable for exactly as long as a scripted sequence runs.
        private set { _inChat = value; MasterManager.Instance.IsAvailable = !value; }
    }

    /// <summary>
    /// Instance is null until this runs, so other objects must not read it in their own Awake.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }

    void AddNewChatMap(ChatCategory category)
    {
        chatMap.Add(category, new List<Chat>());
    }

    private void Start()
    {
        CreateChatMap();
    }

    void CreateChatMap()
    {
        // The queue is created here rather than in Awake, so AddChat or ClearChats before Start
        // would find it null.
        _chatQueue = new Queue<Chat>();
        chatMap = new Dictionary<ChatCategory, List<Chat>>();

        AddNewChatMap(ChatCategory.BattleEnded);
        AddNewChatMap(ChatCategory.BattleIsHard);
        AddNewChatMap(ChatCategory.BattlePeaceOfCake);
        AddNewChatMap(ChatCategory.Critical);
        AddNewChatMap(ChatCategory.HPLow);
        AddNewChatMap(ChatCategory.LevelUp);
        AddNewChatMap(ChatCategory.NewPlace);
        AddNewChatMap(ChatCategory.OldPlace);
        AddNewChatMap(ChatCategory.TooRested);
        AddNewChatMap(ChatCategory.TooTired);
        // for Dungeons
        AddNewChatMap(ChatCategory.DungeonTrap);
        AddNewChatMap(ChatCategory.DungeonTrapFire);
        AddNewChatMap(ChatCategory.DungeonTrapPoison);
        AddNewChatMap(ChatCategory.DungeonTrapDisarm);
        AddNewChatMap(ChatCategory.DungeonTreasure);
        AddNewChatMap(ChatCategory.DungeonMonster);
        AddNewChatMap(ChatCategory.DungeonMonsterElite);
        AddNewChatMap(ChatCategory.DungeonBoss);
        AddNewChatMap(ChatCategory.DungeonKey);
        AddNewChatMap(ChatCategory.DungeonVendor);
        AddNewChatMap(ChatCategory.DungeonHeal);
        AddNewChatMap(ChatCategory.DungeonSuccess);
        AddNewChatMap(ChatCategory.DungeonFailure);
        // others
        AddNewChatMap(ChatCategory.BuyGold);
        AddNewChatMap(ChatCategory.DeletePlayer);
        AddNewChatMap(ChatCategory.TableChangedPosition);
        AddNewChatMap(ChatCategory.TablePlayersModified);
        AddNewChatMap(ChatCategory.ExitEnchanterAfterBuying);
        AddNewChatMap(ChatCategory.Master_Cientist);
        AddNewChatMap(ChatCategory.Master_ComicsGuy);
        AddNewChatMap(ChatCategory.Master_Dungeon);
        AddNewChatMap(ChatCategory.Master_KarateRat);
        AddNewChatMap(ChatCategory.Master_Yoga);
        AddNewChatMap(ChatCategory.IncreaseMusic);
        AddNewChatMap(ChatCategory.DecreaseMusic);
        AddNewChatMap(ChatCategory.OffMusic);
        AddNewChatMap(ChatCategory.IncreaseAudio);
        AddNewChatMap(ChatCategory.DecreaseAudio);
        AddNewChatMap(ChatCategory.OffAudio);
        AddNewChatMap(ChatCategory.NotPlayingForLongTime);
        AddNewChatMap(ChatCategory.RunFromBattleSuccess);
        AddNewChatMap(ChatCategory.RunFromBattleFailure);
        AddNewChatMap(ChatCategory.MiningSuccess);
        AddNewChatMap(ChatCategory.MiningFailure);
        AddNewChatMap(ChatCategory.GameOver);
        AddNewChatMap(ChatCategory.Player_Bookworm);
        AddNewChatMap(ChatCategory.Player_Cheerleader);
        AddNewChatMap(ChatCategory.Player_Exchangestudent);
        AddNewChatMap(ChatCategory.Player_Goth);
        AddNewChatMap(ChatCategory.Player_Hipster);
        AddNewChatMap(ChatCategory.Player_Jock);
        AddNewChatMap(ChatCategory.Player_Labrat);
        AddNewChatMap(ChatCategory.Player_Richkid);
        AddNewChatMap(ChatCategory.Player_Rocker);
        AddNewChatMap(ChatCategory.Player_Surfer);
        AddNewChatMap(ChatCategory.Barbarian_FrenziedStrike);
        AddNewChatMap(ChatCategory.Psion_RageInduction);
        AddNewChatMap(ChatCategory.Taunt);
        AddNewChatMap(ChatCategory.AntiRageQuit);
        AddNewChatMap(ChatCategory.Thief_GrapplingHook);

        // Only the lists inside the dictionary change in this loop, never its keys, so iterating
        // chatMap while adding is allowed.
        foreach (var map in chatMap)
        {
            int index = 1;
            string key = "Chat_" + map.Key + "_" + index;
            string text = Language.Get(key, "Chat");
            // Probes "Chat_<category>_1", "_2" and so on until a lookup returns text holding the
            // marker; for example if keys 1 and 2 exist and 3 returns the marker, that category
            // gets two chats.
            while (!text.Contains("#!#")) //End of text indicator
            {
                var myChat = new Chat();

                myChat.key = key;
                myChat.sheet = "Chat";
                myChat.category = map.Key;
                // -1 leaves the target player to be chosen when the balloon is shown.
                myChat.index = -1;

                // The speaker name is stored as the same key's entry in the AA language column,
                // then mapped to the enum.
                var text_speaker = Language.GetFromCache(LanguageCode.AA, "Chat_" + map.Key + "_" + index, "Chat", false);
                myChat.speaker = StringToSpeaker(text_speaker);
                chatMap[map.Key].Add(myChat);

                index++;
                key = "Chat_" + map.Key + "_" + index;
                text = Language.Get(key, "Chat");
            }
        }

        usedChatsInCurrentScene = new List<string>();
    }

    /// <summary>
    /// Stops every coroutine on this component, including running ShowChat and balloon waits,
    /// before resetting the queue and the chat flag.
    /// </summary>
    public void ClearAll()
    {
        StopAllCoroutines();
        ClearChats();
        IsInChat = false;
    }

    public void ClearChats()
    {
        _chatQueue.Clear();
    }

    /// <summary>
    /// Overwrites any previous callback object and countdown, so a batch added while another is
    /// pending takes over its callback.
    /// </summary>
    public void AddChat(List<Chat> chats, GameObject callbackObj = null)
    {
        chats.ForEach(obj => { 
            _chatQueue.Enqueue(obj);
            // Marks the caller's own Chat objects, so the flag stays on them if they are reused
            // later.
            obj.callbackType = true;
        });

        _callbackObj = callbackObj;
        _callbackTime = chats.Count;

        StartCoroutine(ShowChat(_chatQueue));
    }

    /// <summary>
    /// Returns an empty string when the category is unknown or has no lines; otherwise a random
    /// line's text without showing it.
    /// </summary>
    public string GetRandomChatString(ChatCategory category)
    {
        if (!chatMap.ContainsKey(category) || chatMap[category].Count == 0)
            return string.Empty;

        Chat c = chatMap[category][chatMap[category].GetRandomIndex()];

        return c.Text;
    }

    /// <summary>
    /// Master and Player yield -1; the ten character speakers are checked by character name and
    /// every other speaker by class name, both through GameManager.
    /// </summary>
    public int CheckIfPlayer(Speaker speaker)
    {
        switch (speaker)
        {
            case Speaker.Master:
            case Speaker.Player:
                return -1;
            case Speaker.Bookworm:
            case Speaker.Cheerleader:
            case Speaker.Exchangestudent:
            case Speaker.Goth:
            case Speaker.Hipster:
            case Speaker.Jock:
            case Speaker.Labrat:
            case Speaker.Richkid:
            case Speaker.Rocker:
            case Speaker.Surfer:
                return GameManager.Instance.PlayersHasCharacter(speaker.ToString());
            default: // classes
                return GameManager.Instance.PlayersHasClass(speaker.ToString());
        }
    }

    public Speaker StringToSpeaker(string speakername)
    {
        foreach (Speaker item in (Speaker[])Enum.GetValues(typeof(Speaker)))
        {
            if (speakername == item.ToString())
                return item;
        }

        // Any name that matches no enum member, including null, falls back to the Master speaker.
        return Speaker.Master;
    }

    public void RandomChat(ChatCategory category, float probability = 1f)
    {
        RandomChat(category, probability, -1);
    }

    /// <summary>
    /// Does nothing while a balloon is on screen, so remarks never interrupt or stack behind a
    /// visible one.
    /// </summary>
    public void RandomChat(ChatCategory category, float probability, int index)
    {
        if (_currentChatBalloon != null || !chatMap.ContainsKey(category) || chatMap[category].Count == 0)
            return;

        // The roll lies in 0..1, so probability 0.3 goes on for rolls below 0.3, and probability 0
        // never goes on.
        if (UnityEngine.Random.Range(0.0f, 1.0f) >= probability)
            return;

        Chat newChat = null;

        var possibilities = new List<Chat>(chatMap[category]);

        // Filters by localized text, so two keys with the same wording both count as used once
        // either is shown.
        usedChatsInCurrentScene.ForEach(X => possibilities.RemoveAll(Y => Y.Text == X));
        if (possibilities.Count < 1)
            return;

        newChat = possibilities.GetRandomItem();

        // A Master line is dropped while the Master is disabled and is not marked as used, so it
        // can still come up later.
        if (newChat.speaker == Speaker.Master && !GameManager.Instance.IsMasterEnabled)
            return;

        // This sets the flag on the instance stored in chatMap, so it stays set for later picks of
        // that chat.
        if (category == ChatCategory.TooTired)
            newChat.sayEvenIfDead = true;

        // Also written into the stored instance, so a later pick without an index keeps this
        // position.
        if (newChat.speaker == Speaker.Player && index > -1)
            newChat.index = index;

        // Skips a line whose text is already waiting in the scripted queue to avoid saying it
        // twice.
        if (!_chatQueue.Any(X => X.Text == newChat.Text))
        {
            usedChatsInCurrentScene.Add(newChat.Text);
            StartCoroutine(InstantiateBaloonPub(newChat));
        }
    }

    /// <summary>
    /// Unlike RandomChat this ignores probability, used lines and the Master setting; an unknown
    /// category is silently ignored and an empty one is logged.
    /// </summary>
    public void ShowRandomChat(ChatCategory category)
    {
        if (chatMap.ContainsKey(category))
        {
            var possibilities = chatMap[category];
            if (possibilities.Count == 0)
            {
                UnityEngine.Debug.LogError("No chats for " + category);
                return;
            }
            var newChat = possibilities.GetRandomItem();
            StartCoroutine(InstantiateBaloonPub(newChat));
        }
    }

    /// <summary>
    /// Called by the Next button to release the current callback chat in ShowChatBalloon.
    /// </summary>
    public void GoToNextChat()
    {
        _goToNextChat = true;
    }

    /// <summary>
    /// Refuses to run during a scripted sequence, otherwise polls every 0.1 s until the current
    /// balloon is gone; IsInChat is not checked again after that wait.
    /// </summary>
    public IEnumerator InstantiateBaloonPub(Chat chat)
    {
        if (IsInChat)
        {
            UnityEngine.Debug.Log("Cancelled Instante Balloon because of visible chat");
            yield break;
        }

        while (_currentChatBalloon != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        UnityEngine.Debug.Log("Instantiating balloon: " + chat.category);
        yield return StartCoroutine(ShowChatBalloon(chat));
    }

    /// <summary>
    /// The parameter is the same queue as _chatQueue; waits for any balloon and any running
    /// sequence, then shows queued chats one by one.
    /// </summary>
    private IEnumerator ShowChat(Queue<Chat> chat)
    {
        while (_currentChatBalloon != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        while (IsInChat)
        {
            yield return new WaitForSeconds(0.1f);
        }

        IsInChat = true;

        while (_chatQueue.Count > 0)
        {
            while (_currentChatBalloon != null)
            {
                yield return new WaitForSeconds(0.1f);
            }

            yield return StartCoroutine(ShowChatBalloon(chat.Dequeue()));
            // Set again after each balloon because a callback chat sets MasterManager available
            // when it ends, and this re-locks it for the rest of the queue.
            IsInChat = true;
        }

        IsInChat = false;

        // Runs after the queue is empty, closing the NPC view opened by NPC speakers in the
        // sequence.
        NPCscreen.Instance.Close();
        
        // BattleManager callbacks are notified here after the whole queue, while Quest,
        // SecretEncounter and Dungeon are notified in ShowChatBalloon when the countdown ends.
        if(_callbackObj != null && _callbackObj.GetComponent<BattleManager>() != null)
        {
            StartCoroutine(_callbackObj.GetComponent<BattleManager>().ChatEnded());
        }
    }

    /// <summary>
    /// Texts in brackets are commands that change the scene instead of showing a balloon; any other
    /// text becomes a balloon that waits for Next or a timer before being destroyed.
    /// </summary>
    private IEnumerator ShowChatBalloon(Chat chat)
    {
        // For hide/show action in chat
        if (chat.Text == "[Hide]")
        {
            if (chat.speaker == Speaker.Master)            
                GameManager.Instance.IsMasterEnabled = false;            
            else
                NPCscreen.Instance.HideNpc(chat.speaker == Speaker.NPCLeft);
        }
        else if (chat.Text == "[Show]")
        {
            // The last argument is true unless the sprite name contains "npc".
            if (chat.speaker == Speaker.Master)            
                GameManager.Instance.IsMasterEnabled = true;            
            else
                NPCscreen.Instance.ActivateNPC(chat.speaker == Speaker.NPCLeft, chat.NPCSprite, !chat.NPCSprite.Contains("npc"));
        }
        else if (chat.Text == "[highlight-handbook]")
        {
            // Highlight coroutines are started without waiting, so the next chat follows at once.
            StartCoroutine(StatusBar.Instance.HighlightPHB());
        }
        else if (chat.Text == "[highlight-attack]")
        {
            StartCoroutine(GameManager.Instance.HighlightAttack());
        }
        else if (chat.Text == "[highlight-escape]")
        {
            StartCoroutine(GameManager.Instance.HighlightEscape());
        }
        else if (chat.Text == "[highlight-consumable]")
        {
            StartCoroutine(GameManager.Instance.HighlightConsumable());
        }
        else if (chat.Text == "[hlEnchanterBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").enchanterBtn.Highlight = true;
        }
        else if (chat.Text == "[hlMapBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").mapBtn.Highlight = true;
        }
        else if (chat.Text == "[hlSearchBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").searchBtn.Highlight = true;
        }
        else if (chat.Text == "[hlStashBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").stashBtn.Highlight = true;
        }
        else if (chat.Text == "[ResurrectAll]")
        {
            // Starts a resurrection at 100 for every player in parallel and does not wait for
            // them.
            GameManager.Instance.allPlayers.ForEach(X => StartCoroutine(X.Resurrect(100)));
        }
        else if (chat.Text == "[ClashOfEditions]")
        {
            // Unlike the other commands, this one holds the sequence until the coroutine finishes.
            yield return StartCoroutine(GameManager.Instance.ClashOfEditions());
        }
        else
        {
            // _currentChatBalloon is never assigned null in this class; the 0.1 s wait loops end
            // only once it compares equal to null after its object is destroyed below.
            _currentChatBalloon = ChatBalloon.Create(GetChatBalloonOptions(chat));

            DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

            if (chat.speaker == Speaker.Master)
            {
                // The mood animation finishes before the talking animation starts.
                if (chat.mood != null)
                    yield return StartCoroutine(DungeonMasterAnimationController.Instance.ShowMood(chat.mood.Value));

                DungeonMasterAnimationController.Instance.ChangeMoodToTalking();
            }

            if (chat.callbackType)
            {
                _goToNextChat = false;
                // Polls every frame; GoToNextChat must be called after the flag is cleared above
                // or this waits forever.
                while (!_goToNextChat) //waiting for player to push Next button
                {
                    yield return null;
                }
                ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActive(false);
            }
            else
            {
                float waitTime = 0;
                // Reading time is length / 20 clamped to 1.5..4: 50 characters give 2.5 s, 10 give
                // 0.5 raised to 1.5 s, 120 give 6 lowered to 4 s.
                waitTime = (Mathf.Clamp(chat.Text.Length / 20f, 1.5f, 4f));
                yield return new WaitForSeconds(waitTime);
            }
        }

        DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

        if (_currentChatBalloon != null && _currentChatBalloon.gameObject != null)
            Destroy(_currentChatBalloon.gameObject);

        // With three callback chats, ChatUpdated receives 3, 2 and 1 in turn, and the countdown
        // reaches 0 after the third.
        if (chat.callbackType)
        {
            if (_callbackObj != null && ChatUpdated.Target != null)
                ChatUpdated(_callbackTime);

            _callbackTime--;
            MasterManager.Instance.IsAvailable = true;
        }

        // Only the first matching component among Quest, SecretEncounter and Dungeon is notified.
        if (chat.callbackType && _callbackTime == 0)
        {
            if (_callbackObj != null)
            {
                if (_callbackObj.GetComponent<Quest>() != null)
                {
                    StartCoroutine(_callbackObj.GetComponent<Quest>().UpdateQuestState());
                }
                else if (_callbackObj.GetComponent<SecretEncounter>() != null)
                    StartCoroutine(_callbackObj.GetComponent<SecretEncounter>().ChatEnded());
                else if (_callbackObj.GetComponent<Dungeon>() != null)
                    StartCoroutine(_callbackObj.GetComponent<Dungeon>().ChatEnded());
            }
            // Refills the countdown with what is still queued so chats left behind keep counting.
            _callbackTime = _chatQueue.Count;
        }
    }

    /// <summary>
    /// Builds the balloon text, Next button and target position from the speaker; the checks run in
    /// order, so NPC speakers win over the Master check.
    /// </summary>
    ChatBalloon.Options GetChatBalloonOptions(Chat chat)
    {
        var options = new ChatBalloon.Options();
        options.text = chat.Text;
        options.showNextButton = chat.callbackType;

        // The NPC screen returns the position the balloon points at; the last argument is false
        // for sprite names containing "npc" or "ending".
        if (chat.speaker == Speaker.NPCLeft || chat.speaker == Speaker.NPCRight)
        {
            options.npcSprite = chat.NPCSprite;

            options.target = NPCscreen.Instance.ShowNpc
            (
                chat.speaker == Speaker.NPCLeft, 
                options.npcSprite, 
                !(chat.NPCSprite.Contains("npc") || chat.NPCSprite.Contains("ending"))
            );
        }
        else if (chat.speaker == Speaker.Master || !GameManager.Instance.IsCampaignLoaded)
        {
            // Also used for every non-NPC speaker while no campaign is loaded.
            options.target = MasterManager.Instance.MasterSpriteWorldPos + new Vector3(0f, 0.15f, 0f);
        }
        else if (chat.speaker == Speaker.Player)
        {
            int index = chat.index;

            // The converted index is used below, but the check for a missing index still reads the
            // stored chat.index.
            if (chat.indexFromInitiative && MasterManager.Instance.IsInBattleMode)
            {
                index = BattleManager.Instance.Initiative.GetInitiativePosition(index);
            }

            if (chat.index == -1 || !GameManager.Instance.players.ContainsKey(index))
            {
                List<int> temp = new List<int>();

                if (chat.sayEvenIfDead)
                {
                    foreach (Character c in GameManager.Instance.players.Values)
                        temp.Add(c.Position);
                }
                else
                {
                    foreach (Character c in GameManager.Instance.GetAlivePlayers())
                        temp.Add(c.Position);
                }

                // Picks from positions of all players or only living ones, depending on
                // sayEvenIfDead.
                index = temp.GetRandomItem();

                // Steps to the next player until the pick differs from the last speaker, skipped
                // in cutscenes or with a single player.
                if (!GameManager.Instance.IsInCutScene && GameManager.Instance.allPlayers.Count > 1)
                    while(index == _lastPlayerThatTalked)
                        index = Helper.GetNextPlayer(index, true);

                _lastPlayerThatTalked = index;
            }

            options.target = GameManager.Instance.players[index].transform.position + new Vector3(0f, 0.45f, 0f);
        }
        else
        {
            switch (chat.speaker)
            {
                case Speaker.Monster:

                    options.npcSprite = chat.NPCSprite;

                    // Outside battle chat the monster appears as an enemy portrait on the NPC
                    // screen, on the left when its index is 0.
                    if (!MasterManager.Instance.inBattleChat)
                    {
                        options.isEnemy = true;

                        options.target = NPCscreen.Instance.ShowNpc
                        (
                            chat.index == 0,
                            options.npcSprite,
                            true
                        );
                    }
                    else
                    {
                        int index = 0;
                        var availableChatIndexes = new List<int>();
                        // Collects the chat index of every current monster; a stored index is used
                        // only if a monster has it, otherwise one is picked at random.
                        GameManager.Instance.monsterManager.GetAllMonsters().ForEach(X => availableChatIndexes.Add((X as MonsterCharacter).ChatIndex));

                        if (chat.index > -1 && availableChatIndexes.Contains(chat.index))
                            index = chat.index;
                        else
                            index = availableChatIndexes.GetRandomItem();

                        options.target = GameManager.Instance.monsterManager.GetMonsterChatPos(index, true) + new Vector3(0f, 0.325f, 0f);
                    }
                    break;
                case Speaker.Monster1:
                case Speaker.Monster2:
                case Speaker.Monster3:
                case Speaker.Monster4:
                case Speaker.Monster5:
                case Speaker.Monster6:
                case Speaker.Monster7:
                    // The number after "Monster" gives a zero-based slot: Monster3 parses to 3 and
                    // becomes slot 2.
                    int n = int.Parse(chat.speaker.ToString().Replace("Monster", string.Empty)) - 1;
                    options.target = GameManager.Instance.monsterManager.GetMonsterPos(n, true) + new Vector3(0f, 0.325f, 0f);
                    break;
            }
        }

        return options;
    }
}
