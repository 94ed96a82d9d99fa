/*
 * Runs a secret encounter as a chat-driven state machine. Startup loads localized dialogue into
 * Chat lists, and each state change then goes through UpdateQuestState, which queues the matching
 * chat with ChatManager or, when that chat is empty, calls ChatEnded directly. ChatEnded is the
 * step function: it moves questState from initialChat through ongoingChat and middleChat to
 * endChat. Inside ongoingChat it walks each sub-encounter through initialChat, gameplay,
 * chatSuccess or chatFailed, and end, then advances subIndex. Every questState assignment saves
 * through SaveManager, and completion records QuestNameId in the campaign save before the object
 * destroys itself.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Condition attached to the encounter. Only the ItemInInventory kind is read here: a solved riddle
/// removes `amount` copies of the item keyed by What from the inventory.
/// </summary>
[System.Serializable]
public class TriggerSe
{
	public SecretEncounterTriggerType seTriggerType;
	public string What;
	public int amount;
}

public class SecretEncounter : MonoBehaviour 
{
	public List<SubSecretEncounter> subEncounters;
	public Item prizeItem;
	/// <summary>
	/// Written by SetSuccess, the callback handed to the dice screen, and read once the roll
	/// coroutine finishes.
	/// </summary>
	int rollsuccesses;
	public TriggerSe secretTrigger;
	/// <summary>
	/// Set once the initial chat has been queued, so a later UpdateQuestState in initialChat does
	/// not queue it a second time.
	/// </summary>
	[HideInInspector]
	public bool done;
	public string place;
	[HideInInspector]
	public bool initialChatOver;
	public string secretEncounterName;
	[SerializeField]
	private int _minLevel;
	[SerializeField]
	private Quest _requiredQuest;

	/// <summary>
	/// The story strings are filled by PopulateChat from the SecretEncounters sheet; each speaker
	/// stays "Master" unless a localized value replaces it.
	/// </summary>
	[HideInInspector]
	public string storyInitial;
	string storyInitialSpeaker = "Master";
	[HideInInspector]
	public string storyMiddle;
	string storyMiddleSpeaker = "Master";
	[HideInInspector]
	public string storyEnd;
	string storyEndSpeaker = "Master";
	[HideInInspector]
	public string storyFailed;
	string storyFailedSpeaker = "Master";
	[HideInInspector]
	public SecretEncounterState _questState;
	/// <summary>
	/// Ranges from 0 to subEncounters.Count; reaching Count is how ongoingChat detects that every
	/// stage is finished.
	/// </summary>
	public int subIndex { get; set; }
	[HideInInspector]
	public bool completed;
	public bool CanFail;
	[HideInInspector]
	public bool itemDropped;

	/// <summary>
	/// Filled by PopulateChatType and queued to ChatManager by UpdateQuestStateCo for the matching
	/// questState.
	/// </summary>
	List<Chat> chatInitial = new List<Chat>();
	List<Chat> chatMiddle = new List<Chat>();
	List<Chat> chatEnd = new List<Chat>();
	List<Chat> chatFailed = new List<Chat>();
	
	[System.Serializable]
	public class SubSecretEncounter
	{
		public SecretEncounterType secretEncounterType;
		
		public bool initialChatOver;

		/// <summary>
		/// Read by GiveReward as "[XP]n", "[Gold]n", an item key, or empty for no reward. A wrong
		/// riddle or option answer clears it.
		/// </summary>
		public string prizeItem;
		
		public List<Character> monsters;
		
		public AttributeRollType rollType;
		
		[HideInInspector]
		public List<Chat> chatOngoing;
		[HideInInspector]
		public List<Chat> chatOptions;
		[HideInInspector]
		public List<Chat> chatSuccess;
		[HideInInspector]
		public List<Chat> chatFailed;
		/// <summary>
		/// One chat list per option, in the same order as chatOptions, so the player's selection
		/// indexes it directly.
		/// </summary>
		[HideInInspector]
		public List<List<Chat>> chatOptionSuccesses;
		public Penalty penalty;
		public int amount;
		public bool CanTryAgain;
		
		public SubEncounterState encounterState;
	}
	public SubSecretEncounter currentSubEncounter
	{
		// Throws when subIndex equals the list count, so callers check subIndex <
		// subEncounters.Count first.
		get { return subEncounters[subIndex]; }
	}
	
	public bool RequirementsOK
	{
		get
		{
			// A null required quest means no quest is needed; otherwise its asset name must be in
			// the campaign's CompletedQuests.
			return GameManager.Instance.topLevel >= _minLevel && (_requiredQuest == null || SaveManager.Instance.CampaignSave.CompletedQuests.Contains(_requiredQuest.name));
		}
	}

	/// <summary>
	/// Moves to the configured place if one is set, loads every chat, and restarts at the first
	/// stage. Assigning initialChat saves and starts the first chat through the setter.
	/// </summary>
	public void Startup()
	{
		if (!string.IsNullOrEmpty(place))
		{
			GameManager.Instance.ChangePlace(place);
		}
		PopulateChat();
		subIndex = 0;
		questState = SecretEncounterState.Started;
	}

	/// <summary>
	/// Reloads only the localized chat, keeping subIndex and all stage states, so a restored
	/// encounter continues where it was.
	/// </summary>
	public void ReStartUp()
	{
		PopulateChat();
	}

	/// <summary>
	/// Every assignment saves the encounter. Only initialChat triggers UpdateQuestState here; the
	/// other transitions call it explicitly afterwards.
	/// </summary>
	public SecretEncounterState questState
	{
		get { return _questState; }
		set { 
			_questState = value;
			if (_questState == SecretEncounterState.Started)
				UpdateQuestState();
			SaveManager.Instance.SaveSecretEncounter();
		}
	}
	
	public string Story
	{
		get 
		{ 
			// In middleChat, the text falls back to the initial story when no middle story was
			// loaded.
			if (questState == SecretEncounterState.Started)
				return storyInitial;
			else if (questState == SecretEncounterState.Completed)
				return storyMiddle.Length > 0 ? storyMiddle : storyInitial;
			else if (questState == SecretEncounterState.Delivered)
				return storyEnd;
			else 
				return storyFailed;
		}
	}
	
	/// <summary>
	/// Uses the same fallback as Story, so the speaker always matches the text shown.
	/// </summary>
	public string StorySpeaker
	{
		get 
		{
			if (questState == SecretEncounterState.Started)
				return storyInitialSpeaker;
			else if (questState == SecretEncounterState.Completed)
				return storyMiddle.Length > 0 ? storyMiddleSpeaker : storyInitialSpeaker;
			else if (questState == SecretEncounterState.Delivered)
				return storyEndSpeaker;
			else 
				return storyFailedSpeaker;
		}
	}
	
	void SetSuccess(int successes){
		rollsuccesses = successes;
	}
	
	/// <summary>
	/// Refreshes the screen when it is already the active panel; otherwise it opens it.
	/// </summary>
	void ActivateSecretEncounterScreen()
	{		
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.SecretEncounter)
			ScreenHelper.Instance.GetScreen<SecretEncounterScreen>(PanelStates.SecretEncounter.ToPanelNameString()).UpdateState();
		else	
			ScreenHelper.Instance.Trigger(PanelStates.SecretEncounter);
	}
	
	/// <summary>
	/// Advances the state machine by one step. It waits while UpdateQuestStateCo is running,
	/// because UpdateQuestState ignores calls while _updateQuestate is set, and a step started
	/// meanwhile would lose its follow-up update.
	/// </summary>
	public IEnumerator ChatEnded()
	{
		while (_updateQuestate != null)// wait the updateQuest to finish.
			yield return new WaitForSeconds(0.1f);

		if (questState == SecretEncounterState.Started)
		{			
			initialChatOver = true;
			// The ongoingChat assignment does not trigger an update in the setter, hence the
			// explicit call after it.
			questState = SecretEncounterState.OnGoing;
			UpdateQuestState();
		}
		else if (questState == SecretEncounterState.OnGoing)
		{
			// When subIndex has passed the last stage, the else branch moves the encounter on to
			// middleChat.
			if (subIndex < subEncounters.Count)
			{	
				if (currentSubEncounter.encounterState == SubEncounterState.Started)
				{
					currentSubEncounter.encounterState = SubEncounterState.Ongoing;
					UpdateQuestState();
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.Ongoing)
				{
					if (currentSubEncounter.secretEncounterType == SecretEncounterType.Battle)
					{			
						// The monster manager is reset before and after the battle, so the fight
						// holds only this stage's monsters.
						GameManager.Instance.monsterManager.Reset();
						foreach (Character c in currentSubEncounter.monsters)
							GameManager.Instance.monsterManager.AddMonster(c);
						GameManager.Instance.monsterManager.UpdateAllPositions(true);
						yield return StartCoroutine(BattleManager.Instance.BattleMode(true));
						GameManager.Instance.monsterManager.Reset();
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.AttributeRoll)
					{
						RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>(PanelStates.RollPartyDices.ToPanelNameString());
						rollScreen.SetColliderActive();
						// SetSuccess is passed as the callback, so the roll's success count lands
						// in rollsuccesses before the coroutine below returns.
						rollScreen.SetNumber(SetSuccess, currentSubEncounter.rollType);
						yield return StartCoroutine(rollScreen.RollPartyDices(null, 0.4f, false, true));
						
						int rand = rollsuccesses;
						
						// Zero successes lead to chatFailed; one or more lead to chatSuccess.
						if (rand > 0)
							currentSubEncounter.encounterState = SubEncounterState.Success;
						else
							currentSubEncounter.encounterState = SubEncounterState.Failed;
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Treasure)
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Riddle)
					{
						List<string> balloonOptions = new List<string>();
						foreach(Chat s in currentSubEncounter.chatOptions)
							balloonOptions.Add(s.Text);
						
						ChatBalloonOption chatballoon = ChatBalloonOption.Create(balloonOptions, true, false);
						
						// Waits about one frame, then polls until the balloon's selection leaves
						// -1, meaning the player picked an option.
						yield return new WaitForSeconds(Time.deltaTime);
						
						while (chatballoon._selection == -1)
							yield return 0;
						
						// `amount` is the zero-based index of the right answer; for example, 2
						// means the third option.
						if (chatballoon._selection == currentSubEncounter.amount)
						{
							chatballoon.Destroy();

							if (secretTrigger.seTriggerType == SecretEncounterTriggerType.ItemInInventory)
							{
								for(int i =0; i < secretTrigger.amount; i++)
									GameManager.Instance.RemoveItemFromInventory(GameLibrary.Instance.GetItem(secretTrigger.What));
							}

							currentSubEncounter.encounterState = SubEncounterState.Success;
						}
						else
						{
							// The cleared prize stays empty for the rest of the run, so a retry of
							// this stage that later succeeds grants nothing.
							currentSubEncounter.prizeItem = string.Empty;
							chatballoon.Destroy();
							currentSubEncounter.encounterState = SubEncounterState.Failed;
						}
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.TravelTime)
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Dungeon)
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}
					else if (currentSubEncounter.secretEncounterType == SecretEncounterType.Options)
					{
						List<string> balloonOptions = new List<string>();

						foreach(Chat s in currentSubEncounter.chatOptions)
							balloonOptions.Add(s.Text);

						ChatBalloonOption chatballoon = ChatBalloonOption.Create(balloonOptions, true, false);
						
						yield return new WaitForSeconds(Time.deltaTime);
						
						while (chatballoon._selection == -1)
							yield return 0;

						if (chatballoon._selection != -1)
						{
							// Any option other than `amount` still counts as success and plays
							// that option's own chat, but without the prize.
							if (chatballoon._selection != currentSubEncounter.amount) 
								currentSubEncounter.prizeItem = string.Empty;

							currentSubEncounter.chatSuccess = currentSubEncounter.chatOptionSuccesses[chatballoon._selection];
							// Choosing the fourth option in an encounter whose GameObject name
							// contains "SE04_Genie" also sets a campaign flag.
							if (name.Contains("SE04_Genie") && chatballoon._selection == 3)
								SaveManager.Instance.CampaignSave.PinkTroglodytes = true;

							chatballoon.Destroy();
							currentSubEncounter.encounterState = SubEncounterState.Success;
						}
					}
					else
					{
						currentSubEncounter.encounterState = SubEncounterState.Success;
					}

					// With the new stage state set, this queues the success or failure chat, or
					// steps on directly when that chat is empty.
					UpdateQuestState();
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.Success)
				{
					// Give Reward
					yield return StartCoroutine(GiveReward());

					// The stage is marked end and saved immediately after the reward coroutine
					// finishes.
					currentSubEncounter.encounterState = SubEncounterState.Done;
					SaveManager.Instance.SaveSecretEncounter();
					UpdateQuestState();
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.Failed)
				{
					if (subIndex < subEncounters.Count)
					{
						// Damage hits every alive player for `amount`, DamageMP drains `amount` MP
						// from each, and LoseGold spends `amount` gold once.
						if (currentSubEncounter.penalty == Penalty.Damage)
							GameManager.Instance.GetAlivePlayers().ForEach(X=> X.ApplyDamage(currentSubEncounter.amount, string.Empty,false));
						else if (currentSubEncounter.penalty == Penalty.DamageMP)
							GameManager.Instance.GetAlivePlayers().ForEach(X=> X.DamageMP(currentSubEncounter.amount));
						else if (currentSubEncounter.penalty == Penalty.LoseGold)
							GameManager.Instance.SpendGold(currentSubEncounter.amount);

						// Without a retry, the stage ends and the encounter moves on. With a
						// retry, the stage resets to initialChat, which replays its ongoing chat
						// and then the gameplay.
						if (!currentSubEncounter.CanTryAgain)
						{
							currentSubEncounter.encounterState = SubEncounterState.Done;
							SaveManager.Instance.SaveSecretEncounter();
						}
						else
						{
							currentSubEncounter.encounterState = SubEncounterState.Started;
							currentSubEncounter.initialChatOver = false;
						}
					}
					
					UpdateQuestState(); 
				}
				else if (currentSubEncounter.encounterState == SubEncounterState.Done)
				{
					// Moving past the last stage makes subIndex equal Count, which the next step
					// turns into middleChat.
					subIndex += 1;
					UpdateQuestState();
				}
			}
			else
			{
				questState = SecretEncounterState.Completed;
				UpdateQuestState();
			}
		}
		else if (questState == SecretEncounterState.Completed)
		{
			questState = SecretEncounterState.Delivered;
			UpdateQuestState();
		}
		else if (questState == SecretEncounterState.Delivered && !completed)
		{
			QuestCompleteAndDelivered();
		}
		else if (questState == SecretEncounterState.Failed)
		{
			// Without a retry, the encounter clears the global flags and destroys itself. With a
			// retry, it resets the current stage and returns to initialChat; because
			// initialChatOver stays true, the update skips the opening chat and resumes
			// ongoingChat.
			if (!currentSubEncounter.CanTryAgain)
			{
				MasterManager.Instance.inSecretEncounter = false;
				GameManager.Instance.currentSecretEncounter = null;
				Destroy(gameObject);
				SaveManager.Instance.SaveSecretEncounter();
			}
			else
			{
				currentSubEncounter.initialChatOver = false;
				currentSubEncounter.encounterState = SubEncounterState.Started;
				questState = SecretEncounterState.Started;
				ScreenHelper.Instance.Trigger(PanelStates.Background);
			}
		}
		yield return 0;
	}

	/// <summary>
	/// Turns the stage's prizeItem string into a reward. The "[XP]" tag is checked before "[Gold]";
	/// any other non-empty string is treated as an item key.
	/// </summary>
	IEnumerator GiveReward()
	{
		if (currentSubEncounter.prizeItem.Contains("[XP]"))
		{
			// The tag is stripped, then any remaining brackets. For example, "[XP]150" parses to
			// 150, and a group bonus of 0.1 adds floor(15), so 165 experience is distributed.
			int amount = int.Parse(currentSubEncounter.prizeItem.Replace("[XP]", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty));

			int playerCharacterBonus = Mathf.FloorToInt(amount * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus));
			
			List<VictoryScreen.Bonus> listBonusXp = new List<VictoryScreen.Bonus>();
			listBonusXp.Add(new VictoryScreen.Bonus("Victory_PartyGroupBonus", playerCharacterBonus));

			yield return StartCoroutine(VictoryScreen.ShowAsync(amount, listBonusXp, 0, null, null, VictoryType.Battle, VictoryJingle.Quest));

			GameManager.Instance.DistributeExp(amount + playerCharacterBonus);
		}
		else if (currentSubEncounter.prizeItem.Contains("[Gold]"))
		{
			int amount = int.Parse(currentSubEncounter.prizeItem.Replace("[Gold]", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty));
			// Gold is scaled before bonuses: "[Gold]100" with a GoldPct of 1.5 becomes 150, and
			// the item bonus computed from that 150 is added on top.
			amount = Mathf.RoundToInt(amount * Helper.GoldPct);
			
			int totalGoldItemBonusAmount;
			Helper.CalculateCharacterGoldBonuses(amount, out totalGoldItemBonusAmount);			
			
			List<VictoryScreen.Bonus> goldBonuses = new List<VictoryScreen.Bonus>();
			goldBonuses.Add(new VictoryScreen.Bonus("Victory_GoldItemBonus", totalGoldItemBonusAmount));
			
			yield return StartCoroutine(VictoryScreen.ShowAsync(0, null, amount, goldBonuses, null, VictoryType.Treasure, VictoryJingle.Quest));
			GameManager.Instance.GainGold(amount + totalGoldItemBonusAmount, false);
		}
		else if (string.IsNullOrEmpty(currentSubEncounter.prizeItem))
		{
			yield return null;
		}
		else
		{
			// The found-item popup is shown and awaited before the item enters the inventory.
			Item dropItem = GameLibrary.Instance.GetItem(currentSubEncounter.prizeItem);
			yield return StartCoroutine(DropItem(dropItem));
			GameManager.Instance.AddItemToInventory(dropItem);
			StatsCenter.PartyGainedNewItem(dropItem);
		}

		yield return null;
	}
	/// <summary>
	/// Shows the found-item alert and blocks the calling coroutine until the popup's result
	/// completes.
	/// </summary>
	public IEnumerator DropItem(Item dropItem)
	{
		itemDropped = false;
		Popup.AlertOptions a = new Popup.AlertOptions();
		PopupAlert popup = PopupAlert.Show(a.Title(Language.Get("TravelResult_FoundItem", "Interface")).Message(Language.Get("TravelResult_FoundItem_DialogMsg") + " " + dropItem.ItemName()).ItemSpriteName(dropItem.SpriteName));

		yield return StartCoroutine(popup.Result.Wait);
	}

	/// <summary>
	/// Marks completion, stores the id in SecretEncountersCompleted, and clears the
	/// current-encounter flags before saving. The delivery screen then runs as a separate
	/// coroutine.
	/// </summary>
	public void QuestCompleteAndDelivered()
	{
		completed = true;

		SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Add(QuestNameId());
		
		GameManager.Instance.currentSecretEncounter = null;
		MasterManager.Instance.inSecretEncounter = false;
		SaveManager.Instance.SaveSecretEncounter();

		StartCoroutine(HandleQuestDelivery());
	}

	/// <summary>
	/// Grants the encounter-level prize first, so the victory screen lists it. Destroy takes effect
	/// at the end of the frame in Unity, so the panel trigger after it still runs.
	/// </summary>
	private IEnumerator HandleQuestDelivery()
	{
		List<Item> dropItems = new List<Item>();
		
		if (prizeItem != null)
		{
			dropItems.Add(prizeItem);
			GameManager.Instance.AddItemToInventory(prizeItem);
			StatsCenter.PartyGainedNewItem(prizeItem);
		}

		yield return StartCoroutine(VictoryScreen.ShowAsync(0, null, 0, null, dropItems, VictoryType.SecretEncounter, VictoryJingle.Quest));

		MediaLibrary.Instance.PlayMusicFromPlace();

		Destroy(gameObject);

		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}

	/// <summary>
	/// Non-null while UpdateQuestStateCo is running. It is the guard that makes UpdateQuestState a
	/// no-op during that time.
	/// </summary>
	IEnumerator _updateQuestate;
	public void UpdateQuestState()
	{
		if (_updateQuestate == null)
		{
			_updateQuestate = UpdateQuestStateCo();
			StartCoroutine(_updateQuestate);
		}
	}
	
	/// <summary>
	/// Contains no yield other than yield break, so it runs to completion inside StartCoroutine.
	/// Any ChatEnded started here sees _updateQuestate still set, waits 0.1 s, and resumes only
	/// after the guard is cleared at the end.
	/// </summary>
	IEnumerator UpdateQuestStateCo()
	{
		if (questState == SecretEncounterState.Started)
		{
			if (initialChatOver)
			{
				StartCoroutine(ChatEnded());
			}
			else if (chatInitial.Count > 0)
			{
				// The done flag keeps the initial chat from being queued again when the state is
				// re-entered.
				if (!done)
				{
					ChatManager.Instance.AddChat(chatInitial, gameObject);
				}
				done = true;
			}
			else 
			{
				StartCoroutine(ChatEnded());
			}
		}
		else if (questState == SecretEncounterState.OnGoing)
		{			
			if (subEncounters.Count <= subIndex)
			{
				StartCoroutine(ChatEnded());
				// The guard must be cleared before yield break, or every later UpdateQuestState
				// would be ignored.
				_updateQuestate = null;
				yield break;
			}

			if (currentSubEncounter.encounterState == SubEncounterState.Started)
			{
				if (currentSubEncounter.chatOngoing.Count > 0)
				{
					ChatManager.Instance.AddChat(currentSubEncounter.chatOngoing, gameObject);
				}
				else
				{
					StartCoroutine(ChatEnded());
				}
			}
			else if (currentSubEncounter.encounterState == SubEncounterState.Ongoing) 
			{
				StartCoroutine(ChatEnded());
			}
			else if (currentSubEncounter.encounterState == SubEncounterState.Success)
			{
				if (currentSubEncounter.chatSuccess.Count > 0)
				{
					ChatManager.Instance.AddChat(currentSubEncounter.chatSuccess, gameObject);
				}
				else
				{
					StartCoroutine(ChatEnded());
				}
			}
			else if (currentSubEncounter.encounterState == SubEncounterState.Failed)
			{
				if (currentSubEncounter.chatFailed.Count > 0)
				{
					ChatManager.Instance.AddChat(currentSubEncounter.chatFailed, gameObject);
				}
				else
				{
					StartCoroutine(ChatEnded());
				}
			}
			else 
			{
				StartCoroutine(ChatEnded());
			}
		}
		else if (questState == SecretEncounterState.Completed)
		{
			if (chatMiddle.Count > 0)
			{
				ChatManager.Instance.AddChat(chatMiddle, gameObject);
			}
			else
			{
				StartCoroutine(ChatEnded());
			}
		}
		else if (questState == SecretEncounterState.Delivered)
		{
			if (chatEnd.Count > 0)
			{
				ChatManager.Instance.AddChat(chatEnd, gameObject);
			}
			else 
			{
				StartCoroutine(ChatEnded());
			}
		}
		else if (questState == SecretEncounterState.Failed)
		{
			if (chatFailed.Count > 0)
			{
				ChatManager.Instance.AddChat(chatFailed, gameObject);
			}
			else 
			{
				StartCoroutine(ChatEnded());
			}
		}
		_updateQuestate = null;
	}

	/// <summary>
	/// Looks up keys of the form QuestNameId plus a suffix in the SecretEncounters sheet. Any value
	/// containing "#!#" counts as missing and leaves the current field unchanged.
	/// </summary>
	public void PopulateChat()
	{	
		Debug.Log ("Populate Chat for : " + QuestNameId());
		string sheetName = "SecretEncounters";

		var val1 = Language.Get(QuestNameId() + "_Title", sheetName);
		if (!val1.Contains("#!#")) secretEncounterName = val1;

		PopulateChatType(chatInitial, "Initial");

		var val2 = Language.Get(QuestNameId() + "_Initial", sheetName);
		if (!val2.Contains("#!#"))
		{
			storyInitial = val2;
			// The speaker for a story text is read with LanguageCode.AA under the same key.
			storyInitialSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_Initial", sheetName);
		}
		
		//Ongoing Battle
		int i2 = 1;
		// Stage numbers in keys start at 1; for example, the second stage's success lines are
		// "<id>_Ongoing_2_Success_1", "_2", and so on.
		foreach (SubSecretEncounter se in subEncounters)
		{
			PopulateChatType(se.chatOngoing, "Ongoing_" + i2);

			PopulateChatType(se.chatOptions, "Ongoing_" + i2 + "_Option");

			PopulateChatType(se.chatSuccess, "Ongoing_" + i2 + "_Success");
			PopulateChatType(se.chatFailed, "Ongoing_" + i2 + "_Failed");
			
			if (se.secretEncounterType == SecretEncounterType.Options)
			{
				PopulateOptionsSuccesses(ref se.chatOptionSuccesses, "Ongoing_" + i2 + "_Option");
			}
			
			i2 ++;
		}

		PopulateChatType(chatMiddle, "Middle");
		
		var val3 = Language.Get(QuestNameId() + "_Middle", sheetName);
		if (!val3.Contains("#!#"))
		{
			storyMiddle = val3;
			storyMiddleSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_Middle", sheetName);
		}

		PopulateChatType(chatEnd, "End");
		
		var val4 = Language.Get(QuestNameId() + "_End", sheetName);
		if (!val4.Contains("#!#"))
		{
			storyEnd = val4;
			storyEndSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_End", sheetName);
		}

		PopulateChatType(chatFailed, "Failed");

		var val5 = Language.Get(QuestNameId() + "_Failed", sheetName);
		if (!val5.Contains("#!#"))
		{
			storyFailed = val5;
			storyFailedSpeaker = Language.GetFromCache(LanguageCode.AA, QuestNameId() + "_Failed", sheetName);
		}
	}
	
	/// <summary>
	/// Builds one chat list per option, numbering from 1 until "&lt;id&gt;_&lt;chatType&gt;_i" is
	/// missing. That key is also the option's own text line, so each option that exists gates its
	/// own success chat, read from "&lt;id&gt;_&lt;chatType&gt;_i_1" onwards.
	/// </summary>
	public void PopulateOptionsSuccesses(ref List<List<Chat>> optionChats, string chatType)
	{
		optionChats = new List<List<Chat>>();
		string sheetName = "SecretEncounters";
		int i = 1;
		while(!Language.Get(QuestNameId() + "_" + chatType + "_" + i, sheetName).Contains("#!#"))
		{
			List<Chat> options = new List<Chat>();
			PopulateChatType(options, chatType + "_" + i);
			optionChats.Add(options);
			
			i ++;
		}
	}
	
	/// <summary>
	/// Convenience overload that discards the teleport place and index.
	/// </summary>
	public void PopulateChatType(List<Chat> list, string chatType)
	{
		int teleportIndex = 0;
		string teleportPlace = string.Empty;
		
		PopulateChatType(list, chatType, ref teleportPlace, ref teleportIndex);
	}
	
	public void ChatUpdated(int i)
	{
		
	}
	
	public void PopulateChatType(List<Chat> list, string chatType, ref string teleportPlace, ref int teleportIndex)
	{
		string sheetName = "SecretEncounters";

		if (!Language.Get(QuestNameId() + "_" + chatType + "_1", sheetName).Contains("#!#"))
		{
			list.Clear();

			int i = 1;
			while(true)
			{
				string chatNameId = QuestNameId() + "_" + chatType + "_" + i;

				if (Language.Get(chatNameId, sheetName).Contains("#!#"))
					break;
				
				string chatName = Language.GetFromCache(LanguageCode.AA, chatNameId, sheetName);
				string speakerType = Language.GetFromCache(LanguageCode.AB, chatNameId, sheetName);
				string mapLocation = Language.GetFromCache(LanguageCode.AS, chatNameId, sheetName);
				
				// When several lines name a map location, the last one wins; teleportIndex is that
				// line's zero-based position.
				if (!mapLocation.Contains("#!#") && mapLocation.Length > 0)
				{	
					teleportPlace = mapLocation;
					teleportIndex = i-1;
				}
				
				string x = Language.GetFromCache(LanguageCode.AY, chatNameId, sheetName);
				// Speaker 1 with Name variation
				string ChatId = string.Empty;
				
				
				int characterIndexInParty = -1;
				// For a player speaker, one party member is picked at random among those with a
				// variant key "<line>_<lowercase name>", and their party key is recorded. With no
				// variant, the base line is used and the index stays -1.
				if (speakerType == "1")
				{
					List<string> ids = new List<string>();
					List<int> indexes = new List<int>();
					foreach (var player in GameManager.Instance.players)
					{
						var idToFind = chatNameId + "_" + player.Value.CharacterName().ToLower();
						if (!Language.Get(idToFind, sheetName).Contains("#!#"))
						{
							ids.Add(idToFind);
							indexes.Add(player.Key);
						}
					}
					
					if (ids.Count >= 1)
					{
						var variationIndex = ids.GetRandomIndex();
						
						ChatId = ids[variationIndex];
						characterIndexInParty = indexes[variationIndex];
					}
					else
						ChatId = chatNameId;
				}
				else
				{
					ChatId = chatNameId;
				}
				
				Chat tempChat = new Chat();
				tempChat.sheet = sheetName;
				tempChat.key = ChatId;

				// Codes 6 to 12 show the Monster speaker with party indexes 0 to 6. An unlisted
				// code leaves the speaker at the Chat default.
				switch(speakerType)
				{
				case "0":		tempChat.speaker = Speaker.Master; break;
				case "1":		tempChat.speaker = Speaker.Player; break;
				case "2":		tempChat.speaker = Speaker.Monster; break;
				case "3":		tempChat.speaker = Speaker.NPCLeft; break;
				case "4":		tempChat.speaker = Speaker.NPCRight; break;

					// give monster images indexes for the 7 heroes
				case "6":		characterIndexInParty = 0;		tempChat.speaker = Speaker.Monster; break;
				case "7":		characterIndexInParty = 1;		tempChat.speaker = Speaker.Monster; break;
				case "8":		characterIndexInParty = 2;		tempChat.speaker = Speaker.Monster; break;
				case "9":		characterIndexInParty = 3;		tempChat.speaker = Speaker.Monster; break;
				case "10":		characterIndexInParty = 4;		tempChat.speaker = Speaker.Monster; break;
				case "11":		characterIndexInParty = 5;		tempChat.speaker = Speaker.Monster; break;
				case "12":		characterIndexInParty = 6;		tempChat.speaker = Speaker.Monster; break;
				case "5":		tempChat.speaker = Speaker.NPCRight; break;
				}
				
				tempChat.NPCSprite = chatName;
				tempChat.index = characterIndexInParty;
				// A mood is set only when the LanguageCode.AY value is present and non-empty;
				// otherwise it is null.
				if (!x.Contains("#!#") && x.Length > 0) 
				{	
					tempChat.mood = DungeonMasterAnimationController.Instance.StringToMood(x);
				}
				else
				{
					tempChat.mood = null;	
				}
				
				list.Add(tempChat);
				
				
				i ++;
			}
		}
		else
		{
			Debug.Log (QuestNameId() + "_" + chatType + "_1");
		}	
	}
	
	public string QuestNameId()
    {
		// Strips the 7-character "(Clone)" suffix, so "SE01(Clone)" and "SE01" map to the same
		// sheet keys.
		return gameObject.name.EndsWith("(Clone)") ? gameObject.name.Substring(0, gameObject.name.Length -7) : gameObject.name;
	}
}
