/*
 * Offers quests from the current place in a list box and starts the chosen one. Until the
 * campaign's initial quest is completed, opening the panel instead starts that quest and closes
 * again. Quests are sorted with campaign quests first, then by the level from GetLevel, and cut to
 * four. Selecting an item updates the type icon, the description and the start button. Create or a
 * double-click copies the quest, makes it current, starts it, saves it and hides the panel.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// Manages the Quest panel in the DM's panel

public class QuestCreateScreen : MonoBehaviour
{

    public bool QuestMode = false;
    public UILabel descriptionLabel;
    public UISprite questTypeIcon;
    public UISpriteAnimation questTypeIconAnim;
    public GameObject questPanelHelperPrefab;
    public List<ListBoxButton> availableQuests;
    public GameObject listBoxPrefab;
    public Vector3 listBoxPosition;

    [SerializeField]
    JalririaSimpleButton _createButton;

    ListBox listBox;
    ChatBalloon chatBalloon;
    List<Quest> chooseFrom;
    List<Quest> quests;

    void Awake()
    {
        // Events are wired once, in Awake. The handlers index into quests, which OnEnable fills.
        listBox = listBoxPrefab.Instantiate<ListBox>(transform, listBoxPosition);
        listBox.Initialize(Language.Get("Quest_AvailableQuests"));
        listBox.ItemSelectionChangedEvent += UpdateSelectedIndex;
        listBox.ItemDoubleClickedEvent += HelperDoubleClick;
    }

    void OnEnable()
    {
        questTypeIconAnim = questTypeIcon.gameObject.GetComponent<UISpriteAnimation>();
        questTypeIcon.gameObject.SetActive(false);

        if (!GameManager.Instance.isInitialQuestCompleted()) {
			//Create the initial Quest
			Quest initialQuest = Instantiate(GameManager.Instance.currentCampaign.initialQuest.gameObject).GetComponent<Quest>();
			initialQuest.name = GameManager.Instance.currentCampaign.initialQuest.gameObject.name;
            GameManager.Instance.CurrentQuest = initialQuest;
            initialQuest.Startup ();

            SaveManager.Instance.SaveCurrentQuest();
            // The panel closes right after starting the initial quest, so the list is never shown.
            gameObject.SetActive(false);
		}
        else
        {
            quests =  new List<Quest>(GameManager.Instance.placeGO.GetQuests());

            // Campaign quests go ahead of side quests; within each group, quests run from lowest
            // to highest GetLevel.
            quests.Sort((Quest x, Quest y) =>
            {
                if (x.isCampaignQuest && !y.isCampaignQuest)
                    return -1;
                else if (!x.isCampaignQuest && y.isCampaignQuest)
                    return 1;
                else
                    return GetLevel(x).CompareTo(GetLevel(y));
            });

            // Trimming after sorting keeps the campaign quests and the lowest-level side quests.
            if (quests.Count > 4) {
                quests.RemoveRange(4, quests.Count - 4);
                Debug.Log("Removed some Quests");
            }

            listBox.SetItems(quests.ConvertAll<ListBox.IListBoxItem>(QuestListItemAdapter.Converter));

            if(quests.Count > 0) {
                listBox.UpdateSelectedIndex(0);
            }
            else
            {
                descriptionLabel.text = string.Empty;
            }
        }
    }

    // A way to sort quests by level (not just selecting the first quest and sorting by first quest level)
    static int GetLevel(Quest quest)
    {
        int level = 0;

        if (quest.ManualLevel > 0)
        {
            level = quest.ManualLevel;
            return level;
        }
        
        if (quest.hasMonster)
        {
            level = GameLibrary.Instance.dicMonster[quest.what].Level;
        }
        else if (quest.hasBattle)
        {
            level = quest.battle[0].Level;
        }

        else if (quest.hasWaves) {
            if(quest.ManualLevel == 0) {
                // Let's calculate this :P
                level = 0;
                int c = 0;
                foreach (Battle battle in quest.waves) {
                    c += battle.battle.Count;
                    battle.battle.ForEach(X => level += X.Level);
                }
                level /= c;
                level = Mathf.FloorToInt(level * (1.0f + quest.waves.Count * 0.3f));
            } else {
                level = quest.ManualLevel;
            }
        }
        else if(quest.questType == QuestType.Collect)
        {
            List<Character> monstersThatDrop = new List<Character>();
            quest.monstersThatDrop.ForEach(delegate(string obj) {
                monstersThatDrop.Add(GameLibrary.Instance.GetMonster(obj));
            });

            monstersThatDrop.Sort((Character x, Character y) =>
            {
                return x.Level-y.Level;

            });
            level = monstersThatDrop[0].Level;
        }
        else if(quest.questType == QuestType.Travel)
        {
            level = GameLibrary.Instance.GetPlace(quest.wherePlaceName).Level;
        }
        else if(quest.hasWhat)
        {
            level = GameLibrary.Instance.GetPlace(quest.wherePlaceName).GetHigherLevelOfMonster();
        }
        else if(quest.questType == QuestType.Dungeon)
        {
            level = GameLibrary.Instance.GetPlace (quest.wherePlaceName).Level;	
        }

        return level;
    }

    /// <summary>
    /// Indices outside 0 to Count-1, other than -1, leave the text and button unchanged. Only -1
    /// clears them.
    /// </summary>
    void UpdateSelectedIndex(int questIndex)
    {
        if(questIndex > -1 && questIndex < quests.Count)
        {
            // This is an amateur way to set a branched quest icon. I'm sure there are better ways of doing this...
            if(quests[questIndex].questType == QuestType.Travel && quests[questIndex].followUpOptions != null && quests[questIndex].followUpOptions.Count > 0 || quests[questIndex].questType == QuestType.Option)
            {
                questTypeIcon.spriteName = "quest_branched-1";
                questTypeIcon.MakePixelPerfect();
                questTypeIconAnim.namePrefix = "quest_branched-";
            }
                // This is also an amateur way to set a certain icon. Again, there must be a better way. I was lazy.
            else if (quests[questIndex].questType == QuestType.Waves || quests[questIndex].questType == QuestType.Dungeon  || quests[questIndex].questType == QuestType.CutScene || quests[questIndex].questType == QuestType.Deliver || quests[questIndex].questType == QuestType.Bribe)
            {
                questTypeIcon.spriteName = "quest_slay-1";
                questTypeIcon.MakePixelPerfect();
                questTypeIconAnim.namePrefix = "quest_slay-";
            }
                // Like this one! Oops.
            else if (quests[questIndex].questType == QuestType.Craft)
            {
                questTypeIcon.spriteName = "quest_collect-1";
                questTypeIcon.MakePixelPerfect();
                questTypeIconAnim.namePrefix = "quest_collect-";
            }
            else
            {
                // Other types build the sprite name from the lowercased type, such as
                // "quest_travel-1", with the animation prefix to match.
                questTypeIcon.spriteName = "quest_" + quests[questIndex].questType.ToString().ToLower() + "-1";
                questTypeIcon.MakePixelPerfect();
                questTypeIconAnim.namePrefix = "quest_" + quests[questIndex].questType.ToString().ToLower() + "-";
            }

            // be sure that if it's a cutscene, only display the 'cutscene' message (not the battle) 
            // that was causing some confusion to the player...
            string description;
            if(quests[questIndex].questType == QuestType.CutScene)
            {
                // Cutscene quests are labelled with the Battle type text instead of their own.
                description = Language.Get("Quest_Type_" + QuestType.Battle, "Interface") + ": " + quests[questIndex].typeDescription;
            }
            else
            {
                description = Language.Get("Quest_Type_" + quests[questIndex].questType, "Interface") + ": " + quests[questIndex].typeDescription;
            }
            descriptionLabel.text = description;
            
            
            // Only allows starting a quest if there is no current quest

			if (GameManager.Instance.CurrentQuest == null) {
                _createButton.IsEnabled = true;
                _createButton.Text = Language.Get("CreateQuest_Start_Button", "Interface");
			} else {
                _createButton.IsEnabled = false;
			}

        }
        else if(questIndex == -1)
        {
            descriptionLabel.text = string.Empty;
            _createButton.IsEnabled = false;
        }

        questTypeIcon.gameObject.SetActive(questIndex >= 0);
    }
	
	/// <summary>
	/// A double-click starts the quest under the same no-current-quest rule as the button.
	/// </summary>
	private void HelperDoubleClick(int value) {
		if (GameManager.Instance.CurrentQuest == null)
			Create();
	}
	
	public void Close() {
        ScreenHelper.Instance.Trigger( PanelStates.DungeonMasterMenu );
	}

    public void Create()
    {
        Quest selectedQuest = null;

        if (quests.Count > 0)
        {
            // Uses the list box's selected index into quests, which share the list box's order.
            selectedQuest = quests[listBox.SelectedIndex];
        } else
        {
            Debug.Log("QUEST NOT FOUND");
            return;
        }

        Quest nextQuest = Instantiate(selectedQuest.gameObject).GetComponent<Quest>();
        // The source name is kept, replacing the name Unity gives the clone.
        nextQuest.name = selectedQuest.name;
        GameManager.Instance.CurrentQuest = nextQuest;
        nextQuest.Startup();
        SaveManager.Instance.SaveCurrentQuest();

        gameObject.SetActive(false);
    }   

    /// <summary>
    /// Restores the default dungeon master mood and destroys any chat balloon.
    /// </summary>
    void OnDisable()
    {
        DungeonMasterAnimationController.Instance.ChangeMoodToDefault();
        if(chatBalloon != null)
        {
            chatBalloon.Destroy();
            chatBalloon = null;
        }
    }

    /// <summary>
    /// Wraps a Quest for the list box. Its text reads like "Name (Lv. 5)", and campaign quests get
    /// the main-quest sprite while the rest get the side-quest sprite.
    /// </summary>
    public class QuestListItemAdapter : ListBox.IListBoxItem {
        private Quest quest;

        public QuestListItemAdapter(Quest quest) {
            this.quest = quest;
        }

        public static ListBox.IListBoxItem Converter(Quest quest) {
            return new QuestListItemAdapter(quest);
        }
        
        public string Text {
            get {
                return quest.questName+ " (" + GetLevelText(quest) + ")";
            }
        }

        public string Progress {
            get {
                return string.Empty;
            }
        }


        string GetLevelText(Quest quest) {
            return "Lv. " + GetLevel(quest).ToString();
        }
        public string SpriteName {
            get {
                if (quest.isCampaignQuest)
                    return "quest_mainquest-1";
                else
                    return "quest_sidequest-1";
            }
        }

        public string SpriteAnimPrefix {
            get {
                if (quest.isCampaignQuest)
                    return "quest_mainquest-";
                else
                    return "quest_sidequest-";
            }
        }
    }

}
