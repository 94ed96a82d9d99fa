/*
 * Drives the quest panel that opens whenever the screen is enabled. OnEnable reads the current
 * quest's state and chooses a path: it either hands off to the quest's own chat and state update,
 * or it shows a story balloon and sets the title, description and buttons for the next step.
 * Buttons are wired by method name through SetClickDelegate, so the strings passed to SetupButton
 * must match the public methods Travel, Battle, Dungeon, Crafting and Restart. Finishing a quest
 * with no follow-up runs the HandleQuestDelivery coroutine, which pays out rewards, clears the
 * current quest and closes the panel. Show toggles only the first child's visuals, so the
 * component stays active while a popup or the victory screen is up.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class QuestScreen : MonoBehaviour
{
    private enum LocKey
    {
        Continue,
        Restart,
        Travel,
        Battle
    }

	[SerializeField] private UILabel _descriptionLabel = null;
	[SerializeField] private UILabel _titleLabel = null;
	[SerializeField] private JalririaSimpleButton _closeButton = null;
	[SerializeField] private JalririaSimpleButton _acceptButton = null;
	[SerializeField] private JalririaSimpleButton _abandonButton = null;
	
	private ChatBalloon _chatBalloon = null;
    /// <summary>
    /// One-shot flag: when set, the next enable hides the panel immediately and resets the flag, so
    /// the following enable behaves normally.
    /// </summary>
    public bool handbook = false;

	void OnEnable()
    {
        if (GameManager.Instance.IsInTutorial || handbook)
        {
            if (handbook)
            {
                handbook = false;
            }
            gameObject.SetActive(false);
            return;
        }

        Show(true);

        var currQuest = GameManager.Instance.CurrentQuest;

        // A quest that has never begun is started here and the panel closes without showing
        // anything.
        if (currQuest.questState == QuestState.None)
        {
            currQuest.questState = QuestState.Started;
            currQuest.Restartup();

            Close();
            return;
        }

        // shouldInform needs an alert outside Restart; shouldDeliver needs a mid-quest at the
        // delivery place with justgot set. Example: an alerted Started quest goes to the chat
        // branch even away from its destination, because the second test only requires arrival
        // while MidQuest.
        var shouldInform = currQuest.questAlert && currQuest.questState != QuestState.Restart;
        var shouldDeliver = currQuest.questState == QuestState.MidQuest && currQuest.IsAtDeliveryPlace && currQuest.justgot;
        var hasStory = currQuest.StorySpeaker != string.Empty;
        var hasFollowUp = currQuest.followUp != null;

        _titleLabel.text = currQuest.questName;

        if (shouldInform && (currQuest.IsAtDestination || currQuest.questState != QuestState.MidQuest))
        {
            gameObject.SetActive(false);
            currQuest.ShowChatAndUpdateQuestState();
        }
		else if(shouldDeliver) {
            gameObject.SetActive(false);

            // Quests with options are not completed here; the chat that follows resolves them.
            if (!currQuest.hasOption)
            {
                currQuest.QuestCompleteAndDelivered();
            }
            
			currQuest.ShowChatAndUpdateQuestState();
		} else {
			// Buttons start hidden; each state handler below turns on the ones it needs.
			EnableButtons(false);
			
			if(hasStory) {
				ChatBalloon.Options options = new ChatBalloon.Options();
				options.text = currQuest.Story;
				options.showNextButton = false;

                // Master and Player lines anchor the balloon just above the master sprite. Any
                // other speaker is shown as an NPC sprite, treated as an enemy unless its name
                // contains "npc", and positioned by the NPC screen.
                if (currQuest.StorySpeaker == "Master" || currQuest.StorySpeaker == "Player")
                {
                    options.target = MasterManager.Instance.MasterSpriteWorldPos + new Vector3(0.0f, 0.15f);
                }
                else
                {
                    var isEnemy = !currQuest.StorySpeaker.Contains("npc");
                    options.npcSprite = currQuest.StorySpeaker;
                    options.initial = true;
                    options.isEnemy = isEnemy;
                    options.target = ScreenHelper.Instance.GetScreen("Panel-Npc").GetComponent<NPCscreen>().GetNpcOffset(currQuest.StorySpeaker, isEnemy);
                }

				_chatBalloon = ChatBalloon.Create(options);
			}

            switch (currQuest.questState)
            {
                case QuestState.Completed:
                    // A quest with options whose end chat has not been shown drops back to
                    // MidQuest so the chat can run on a later enable; nothing else is set up.
                    if (currQuest.hasOption == true && currQuest.EndChatShown == false)
                    {
                        currQuest.questState = QuestState.MidQuest;
                    }
                    else
                    {
                        // Completion is recorded by quest name, along with any quest flagged to
                        // count as done too.
                        GameManager.Instance.AddQuestCompleted(currQuest.name);
                        StatsCenter.EndedQuest(currQuest);

                        if (currQuest.markAlsoAsDone != null)
                        {
                            GameManager.Instance.AddQuestCompleted(currQuest.markAlsoAsDone.name);
                        }

                        // A follow-up replaces the current quest and is saved at once; without
                        // one, the visuals hide and rewards are paid by the delivery coroutine.
                        if (hasFollowUp)
                        {
                            HandleQuestAdvance(currQuest);
                            SaveManager.Instance.SaveCurrentQuest();
                        }
                        else
                        {
                            Show(false);
                            StartCoroutine(HandleQuestDelivery(currQuest));
                        }
                    }
                    return;

                case QuestState.Failed:
                    HandleQuestFailure(currQuest);
                    break;

                case QuestState.MidQuest:
                    HandleQuestComplete(currQuest);
                    return;

                case QuestState.Started:
                    HandleQuestInProgress(currQuest);
                    break;
                case QuestState.Restart:
                    HandleQuestRestart();
                    break;
                default:
                    currQuest.ArrivingAt(GameManager.Instance.Place);
                    Close();
                    return;
            }

            // Only Failed, Started and Restart reach this point. The abandon button is hidden for
            // the campaign's first quest, overriding what the handler set.
            var questIsFirstFromCampaign = GameManager.Instance.currentCampaign.initialQuest.name == currQuest.name;

            _abandonButton.gameObject.SetActive(!questIsFirstFromCampaign);

		}
    }
	
	/// <summary>
	/// Spawns a live copy of the follow-up prefab and makes it the current quest. The name is reset
	/// because Unity's Instantiate appends "(Clone)", and completion checks and the campaign-end
	/// test compare quests by name. The panel is hidden before Startup runs.
	/// </summary>
	void HandleQuestAdvance(Quest currQuest)
    {
        var go = (GameObject)GameObject.Instantiate(currQuest.followUp.gameObject);
        var quest = go.GetComponent<Quest>();
        quest.name = currQuest.followUp.name;
        GameManager.Instance.CurrentQuest = quest;

        gameObject.SetActive(false);
        quest.Startup();
	}

	/// <summary>
	/// Pays out a finished quest with no follow-up. XP and gold are summed over the whole
	/// previousQuest chain. The current quest is cleared and saved before the victory screen is
	/// shown, and gold and XP are granted only after it closes.
	/// </summary>
	System.Collections.IEnumerator HandleQuestDelivery(Quest currQuest)
    {
		List<Item> dropItems = new List<Item>();

		// A fixed prize adds one drop entry per unit so the victory screen lists each copy.
		if(currQuest.prizeItem) {
			int amount = currQuest.prizeItemCount;
			GameManager.Instance.AddItemToInventory(currQuest.prizeItem, amount);
            StatsCenter.PartyGainedNewItem(currQuest.prizeItem, amount);

			for (int i = 0; i < amount; i++) {
				dropItems.Add(currQuest.prizeItem);
			}
		}
        else
        {
            // One roll is tested against both chances. Example: rand 0.3 with equip chance 0.5 and
            // item chance 0.2 gives only an equipment drop; rand 0.1 gives both.
            var rand = UnityEngine.Random.Range(0.0f, 1.0f);

            if (rand < currQuest.increaseChanceEquip)
            {
                dropItems.Add(GameManager.Instance.GiveRandomRewardItem(DropType.Equipment, GameManager.Instance.levelAvg));
            }

            if (rand < currQuest.increaseChanceItem)
            {
                dropItems.Add(GameManager.Instance.GiveRandomRewardItem(DropType.Trinket | DropType.Usable, GameManager.Instance.levelAvg));
            }
        }

		int xp = currQuest.experienceGained;
		int gold = currQuest.goldGained;

        Quest followUp = currQuest.previousQuest;
		while(followUp != null) {
			xp += followUp.experienceGained;
			gold += followUp.goldGained;

			followUp = followUp.previousQuest;
		}

        // Example: 100 gold with GoldPct 1.5 becomes 150.
        gold = Mathf.RoundToInt(gold * Helper.GoldPct);

        int totalGoldItemBonusAmount;

        // The item gold bonus is computed from the scaled total; it is listed on the victory
        // screen and added to the gold granted below.
        Helper.CalculateCharacterGoldBonuses(gold, out totalGoldItemBonusAmount);

        var goldBonuses = new List<VictoryScreen.Bonus>();
        goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));

        // The XP bonus is floored, e.g. 90 XP at a 0.25 passive bonus gives 22.
        int playerCharacterBonus = Mathf.FloorToInt(xp * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus));
        List<VictoryScreen.Bonus> listBonusXp = new List<VictoryScreen.Bonus>();
        listBonusXp.Add(new VictoryScreen.Bonus("Victory_PartyGroupBonus", playerCharacterBonus));

        GameManager.Instance.CurrentQuest = null;

        SaveManager.Instance.SaveCurrentQuest();

        yield return StartCoroutine(VictoryScreen.ShowAsync(xp, listBonusXp, gold, goldBonuses, dropItems, VictoryType.Quest, VictoryJingle.Quest));

        GameManager.Instance.DistributeExp(xp);
        GameManager.Instance.GainGold(gold + totalGoldItemBonusAmount);

        MediaLibrary.Instance.PlayMusicFromPlace();

        if (currQuest.name == GameManager.Instance.currentCampaign.endQuest.name)
        {
            // campaignNumber ends as the 1-based position of the current campaign in the library
            // list.
            var campaignNumber = 0;

            foreach (var campaign in GameLibrary.Instance.campaigns)
            {
                campaignNumber++;

                if (campaign == GameManager.Instance.currentCampaign)
                {
                    break;
                }
            }

            ScreenHelper.Instance.GetScreen("Panel-CampaignComplete").SetActive(true);
        }

        // The quest object is destroyed last because the checks above still read its name.
        Destroy(currQuest.gameObject);
		Close();
	}

    private void HandleQuestFailure(Quest currQuest)
    {
        _descriptionLabel.text = Language.Get("Quest_Description_Restart", "Interface");

        _closeButton.gameObject.SetActive(true);
        _abandonButton.gameObject.SetActive(true);
        _acceptButton.gameObject.SetActive(true);

        // Both arrival cases offer Restart; away from both places the accept button opens the map
        // instead.
        if (currQuest.IsAtDeliveryPlace)
        {
            SetupButton(_acceptButton, "Restart", LocKey.Continue);
        }
        else if (currQuest.IsAtDestination)
        {
            SetupButton(_acceptButton, "Restart", LocKey.Continue);
        }
        else
        {
            SetupButton(_acceptButton, "Travel", LocKey.Travel);
        }
    }

    private void SetupButton(JalririaSimpleButton button, string funcName, LocKey locKey)
    {
        _acceptButton.GetComponentInChildren<UILabel>().text = Language.Get(GetLocKey(locKey), "Interface");
        _acceptButton.SetClickDelegate(funcName, this);
    }

	/// <summary>
	/// Reached while MidQuest: at the delivery place the quest's chat takes over; elsewhere the
	/// player is sent to travel there.
	/// </summary>
	void HandleQuestComplete(Quest currQuest) {
		if(currQuest.IsAtDeliveryPlace) {
			currQuest.ShowChatAndUpdateQuestState();
		}
		else {
			ShowTravelWindow(currQuest.deliveryPlace);
		}
	}

	private void ShowTravelWindow(Place deliveryPlace) {
		// The [00CC00] ... [-] pairs are NGUI colour markup that tint the inserted name green.
		_descriptionLabel.text = Language.Get("Quest_Description_Deliver_Details", "Interface")
			.Replace("[place]", "[00CC00]" + deliveryPlace.placeName + "[-]");

		EnableButtons(true);
		SetupButton(_acceptButton, "Travel", LocKey.Travel);

		// The delivery place is recorded as visited as soon as the travel prompt appears.
		GameManager.Instance.AddPlaceVisited(deliveryPlace.name);
	}
	
	void HandleQuestInProgress(Quest currQuest) {
		if(!currQuest.IsAtDestination) {
			ShowTravelWindow(currQuest.where);
		} else if (currQuest.questType == Enums.QuestType.Travel) {

            // Travel quests finish on arrival: they become MidQuest when follow-up options exist,
            // otherwise Completed.
            currQuest.questState = (currQuest.followUpOptions != null && currQuest.followUpOptions.Count > 0) ? QuestState.MidQuest : QuestState.Completed;
            Close();
            currQuest.ShowChatAndUpdateQuestState();

		} else if(currQuest.questType == Enums.QuestType.Dungeon) {

            string keyBase = "Quest_Description_Dungeon";
            string key = keyBase;
			string dungeon = Language.Get(key, "Interface");
			_descriptionLabel.text = dungeon;

			_closeButton.gameObject.SetActive(true);
            _abandonButton.gameObject.SetActive(true);
			_acceptButton.gameObject.SetActive(true);

			SetupButton(_acceptButton, "Dungeon", LocKey.Continue);
			
		} else if(currQuest.questType == Enums.QuestType.Craft) {

            string keyCraftBase = "Quest_Description_Craft_Details";
            string keyCraft = keyCraftBase;
			string craft = Language.Get(keyCraft, "Interface")
				.Replace("[X]", "[00CC00]" + currQuest.RemainingObjectives + "[-]");
			craft = craft.Replace("[item]", "[00CC00]" + currQuest.item.ItemName() + "[-]");
			
			_descriptionLabel.text = craft;
			
			_closeButton.gameObject.SetActive(true);
			_abandonButton.gameObject.SetActive(true);
			// Crafting is offered only at places with crafting; otherwise only close and abandon
			// show.
			if(GameManager.Instance.placeGO.elements.haveCrafting) {
				_acceptButton.gameObject.SetActive(true);
				SetupButton(_acceptButton, "Crafting", LocKey.Continue);
			}
			
		} else if(currQuest.hasMonster || currQuest.hasItem) {
            // Monster objectives take precedence when a quest has both a monster and an item.
            // RemainingObjectives fills [X] and is passed to the name lookup, e.g. 3 remaining
            // gives a count of 3.
            bool isMonster = currQuest.hasMonster;
            string details = "Quest_Description_Collect_Details";
			if (isMonster) 
			{
				details = "Quest_Description_Battle_Details";
			}
			string details_text = Language.Get(details, "Interface")
				.Replace("[X]", "[00CC00]" + currQuest.RemainingObjectives + "[-]");
			if(isMonster) 
			{
				details_text = details_text.Replace("[monster]", "[00CC00]" + currQuest.monster.CharacterName(currQuest.RemainingObjectives) + "[-]");
				
			}
			else 
			{
				details_text = details_text.Replace("[item]", "[00CC00]" + currQuest.item.ItemName(currQuest.RemainingObjectives) + "[-]");
			}
			
			
			_descriptionLabel.text = details_text;
			
			_closeButton.gameObject.SetActive(true);
			_abandonButton.gameObject.SetActive(true);
			// The battle button appears only where the place allows battles.
			if(GameManager.Instance.placeGO.elements.canBattle) {
				_acceptButton.gameObject.SetActive(true);
				SetupButton(_acceptButton, "Battle", LocKey.Battle);
			}
		} else {
			// Quests of no handled kind are passed to the quest's own arrival logic and the panel
			// closes.
			currQuest.ArrivingAt(GameManager.Instance.Place);
			Close();
		}
	}

	void HandleQuestRestart() {
		_descriptionLabel.text = Language.Get("Quest_Description_Restart", "Interface");
			
		EnableButtons(true);
		SetupButton(_acceptButton, "Restart", LocKey.Continue);
	}

    private string GetLocKey(LocKey key)
    {
        // Any value outside the four cases maps to an empty string.
        switch (key)
        {
            case LocKey.Continue:
                return "Quest_Continue_Button";
            case LocKey.Restart:
                return "Quest_Restart_Button";
            case LocKey.Travel:
                return "Quest_Travel_Button";
            case LocKey.Battle:
                return "Quest_Battle_Button";
        }

        return string.Empty;
    }

	private void EnableButtons(bool enabled) {
		_closeButton.gameObject.SetActive(enabled);
		_abandonButton.gameObject.SetActive(enabled);
		_acceptButton.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Hides the whole GameObject, not just the visuals, and returns the screen flow to the
	/// background state.
	/// </summary>
	public void Close() {
		gameObject.SetActive(false);
		ScreenHelper.Instance.Trigger(PanelStates.Background);
	}

	public void Travel() {
		ScreenHelper.Instance.Trigger(PanelStates.Map);
	}

	public void Battle() {
		ScreenHelper.Instance.Trigger(PanelStates.CreateBattleMenu);
	}
	
	public void Dungeon() {
		ScreenHelper.Instance.Trigger(PanelStates.Dungeon);
	}
	
	public void Crafting() {
		ScreenHelper.Instance.Trigger(PanelStates.Crafting);
	}
	
	/// <summary>
	/// Starts the current quest again from its beginning.
	/// </summary>
	public void Restart() {
		GameManager.Instance.CurrentQuest.Startup();
		ScreenHelper.Instance.Trigger(PanelStates.Background);
	}
	
	/// <summary>
	/// Hides the visuals while a yes/no popup asks for confirmation; AbandonQuest receives the
	/// answer.
	/// </summary>
	public void Abandon() {
		Show(false);

        string message =  Language.Get("QuestDone_Abandon_Confirm", "Interface") + " [11AA00]" + GameManager.Instance.CurrentQuest.questName + " [-]?";

        var options = new Popup.QuestionOptions();
        PopupQuestion.Show(options.Title(Language.Get("QuestDone_Abandon_Confirm_Title", "Interface")).Message(message).SetDelegate(AbandonQuest));
    }

    private void AbandonQuest(bool abandon)
    {
        // A yes hands abandonment to MasterManager; a no shows the panel again.
        if (abandon)
        {
            MasterManager.Instance.AbandonQuest();
        }
        else
        {
            Show(true);
        }
    }

	void OnDisable() {
		// A story balloon created in OnEnable is destroyed with the panel and the master's mood is
		// reset; the field is cleared so a later disable does not destroy it twice.
		if(_chatBalloon != null) {
            DungeonMasterAnimationController.Instance.ChangeMoodToDefault();
			_chatBalloon.Destroy();
			_chatBalloon = null;
		}
	}

    public void Show(bool visible)
    {
        // Only the first child holds the visible panel, so hiding it keeps this component and its
        // coroutines running.
        transform.GetChild(0).gameObject.SetActive(visible);
    }
}
