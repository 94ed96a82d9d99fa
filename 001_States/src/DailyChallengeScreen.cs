/*
 * Shows the player's active daily challenges in a list, previews the selected challenge's reward
 * and description, and lets a completed challenge be claimed while a campaign is open. Progress
 * counting does not depend on the screen being visible. Handlers subscribed to the static
 * StatsCenter events in Awake advance matching challenges in the shared save and write it to disk
 * on every event, until OnDestroy removes them. OnEnable refreshes the list through HandOut, and
 * each selection change sets the reward preview, the claim button state and the description text.
 * Claiming removes the challenge and starts a coroutine that grants the reward once its popup is
 * dismissed.
 */
using System.Collections.Generic;
using UnityEngine;
using SaveData;
using System.Collections;

public class DailyChallengeScreen : MonoBehaviour
{
	#region Fields

	public GameObject listBoxPrefab;
	public Vector3 listBoxPosition;

	public GameObject itemStatsDisplayPrefab;
	public Vector3 itemStatsDisplayPosition;

	public GameObject descriptionParent;
	public UILabel descriptionLine1;
	public UILabel descriptionLine2;
	public JalririaSimpleButton claimButton;
	public UILabel claimLabel;

	private ListBox listBox;
	private ItemStatsDisplay itemStatsDisplay;

	/// <summary>
	/// Upper bound passed to HandOut for how many challenges may be active at once.
	/// </summary>
	private const int MaxChallenges = 4;

	#endregion

	#region Unity Calls

	private void Awake()
	{
		// Awake runs before OnEnable, so the list box exists by the time OnEnable first calls
		// UpdateChallenges.
		listBox = listBoxPrefab.Instantiate<ListBox>(transform, listBoxPosition);
		listBox.Initialize(Language.Get("DailyChallenge_ActiveChallenges"));
		listBox.ItemSelectionChangedEvent += UpdateSelectedIndex;
		listBox.ItemDoubleClickedEvent += ItemDoubleClick;

		itemStatsDisplay = itemStatsDisplayPrefab.Instantiate<ItemStatsDisplay>(transform, itemStatsDisplayPosition);

		// These are static events, so the subscriptions stay live while the screen is disabled and
		// progress keeps counting. OnDestroy must remove each one, or the static events would keep
		// calling a destroyed screen.
		StatsCenter.CraftItemSucceededEvent += CraftedItem;
		StatsCenter.ExploredDungeonRoomEvent += ExploredDungeonRoom;
		StatsCenter.KilledMonsterEvent += KilledMonster;
		StatsCenter.SoldItemEvent += SoldItem;
		StatsCenter.TravelledRouteEvent += TravelledRoute;
		StatsCenter.UsedConsumableEvent += UsedConsumable;
		StatsCenter.UsedSkillEvent += UsedSkill;
	}

	private void OnEnable()
	{
		// Refreshed on each activation so that challenges handed out since the screen was last
		// shown appear.
		UpdateChallenges();
	}

	private void OnDestroy()
	{
		StatsCenter.CraftItemSucceededEvent -= CraftedItem;
		StatsCenter.ExploredDungeonRoomEvent -= ExploredDungeonRoom;
		StatsCenter.KilledMonsterEvent -= KilledMonster;
		StatsCenter.SoldItemEvent -= SoldItem;
		StatsCenter.TravelledRouteEvent -= TravelledRoute;
		StatsCenter.UsedConsumableEvent -= UsedConsumable;
		StatsCenter.UsedSkillEvent -= UsedSkill;
	}

	#endregion

	#region Methods

	private void UpdateChallenges()
	{
		List<DailyChallenge> challenges = DailyChallengeExtensions.HandOut(SaveManager.Instance.SharedSave, MaxChallenges);
		listBox.SetItems(challenges.ConvertAll(DailyChallengeListItemAdapter.Converter));
		// Keeps the selection inside the new list. With SelectedIndex 3 and two challenges, Min(3,
		// 1) gives 1. With no challenges, Min gives -1 and Max raises it to 0.
		listBox.UpdateSelectedIndex(Mathf.Max(0, Mathf.Min(listBox.SelectedIndex, challenges.Count - 1)));
	}

	private void ItemDoubleClick(int index)
	{
		// The clicked index is ignored; Claim works from the list box's current selection and
		// repeats its own completion and campaign checks.
		Claim();
	}

	private void UpdateSelectedIndex(int index)
	{
		List<DailyChallenge> challenges = SaveManager.Instance.SharedSave.ActiveDailyChallenges;
		DailyChallenge selectedChallenge = null;
		// An index past the end, such as 0 on an empty list, leaves selectedChallenge null and
		// leads to the placeholder branch.
		if (challenges.Count > index)
		{
			selectedChallenge = challenges[index];
		}

		if (selectedChallenge != null)
		{
			selectedChallenge = challenges[index];
			Item reward = selectedChallenge.RewardItem();
			
			// When the challenge has no reward item, its reward sprite, title and text are shown
			// instead of item stats.
			if (reward == null)
			{
				itemStatsDisplay.ShowSpecialInfo(selectedChallenge.RewardSpriteName(), selectedChallenge.RewardTitle(), selectedChallenge.RewardText());
			}
			else
			{
				itemStatsDisplay.ShowItem(reward);
			}

			var campaignOpen = GameManager.Instance.currentCampaign != null;
			// The button is enabled only for a completed challenge while a campaign is loaded, the
			// same two conditions Claim checks again.
			claimButton.IsEnabled = selectedChallenge.Completed() && campaignOpen;
		}
		else
		{
			itemStatsDisplay.ShowSpecialInfo("crafting_unknownresult", null, null);
			claimButton.IsEnabled = false;
		}
		
		// Shows the description panel again after ShowRewardDescription has hidden it.
		descriptionParent.SetActive(true);
		SetDescription(selectedChallenge);
	}
	
	public void Claim()
	{
		List<DailyChallenge> challenges = SaveManager.Instance.SharedSave.ActiveDailyChallenges;
		// Indexes ActiveDailyChallenges with the list box selection, so it relies on both lists
		// having the same order.
		DailyChallenge challenge = challenges[listBox.SelectedIndex];
		if (challenge.Completed() && GameManager.Instance.currentCampaign != null)
		{
			// StartCoroutine runs GiveReward up to its first yield, the popup, and then returns
			// here. The challenge is removed and the list rebuilt while the popup is still open;
			// gold and items are granted only after it is dismissed.
			StartCoroutine(GiveReward(challenge));
			
			// Removing the claimed challenge frees its slot before UpdateChallenges refreshes the
			// list and clamps the selection again.
			challenges.RemoveAt(listBox.SelectedIndex);
			UpdateChallenges();
		}
	}

	/// <summary>
	/// Shows one popup for the reward type and waits until it is dismissed. Gold and items are
	/// added only after that wait, while a recipe is unlocked before its popup appears.
	/// </summary>
	private IEnumerator GiveReward(DailyChallenge challenge)
	{
		switch (challenge.rewardType)
		{
			case DailyChallenge.RewardType.Gold:
			{
				var options = new Popup.AlertOptions();
				var popup = PopupAlert.Show(options
					.Title(Language.Get("GetGold_GoldReceived_Title"))
					.Message(Language.GetWithParams("Victory_GoldForParty", challenge.RewardGold())));
				yield return StartCoroutine(popup.Result.Wait);
				GameManager.Instance.GainGold(challenge.RewardGold(), false);
				break;
			}
			case DailyChallenge.RewardType.Item:
			{
				string title = Language.Get("TravelResult_FoundItem_DialogTitle");
				string msg = Language.Get("TravelResult_FoundItem_DialogMsg") + "\n" + "[22AA22]" + challenge.RewardItem().ItemName(1);
				var options = new Popup.AlertOptions();
				var popup = PopupAlert.Show(options
					.Title(title)
					.Message(msg)
					.ItemSpriteName(challenge.RewardItem().SpriteName));
				yield return StartCoroutine(popup.Result.Wait);
				Item rewardItem = challenge.RewardItem();
				GameManager.Instance.AddItemToInventory(rewardItem, 1);
				StatsCenter.PartyGainedNewItem(rewardItem, 1);
				break;
			}
			case DailyChallenge.RewardType.Recipe:
			{
				var recipe = challenge.RewardRecipe();
				if (recipe != null)
				{
					GameManager.Instance.AddRecipeUnlocked(recipe);
					ICraftRecipe iRecipe = CraftRecipeStorage.Instance.GetRecipeWithId(recipe);
	
					var options = new Popup.AlertOptions();
					var popup = PopupAlert.Show(options
						.Title(Language.Get("Crafting_RecipeUnlocked_Title"))
						.Message(Language.GetWithParams("Crafting_RecipeUnlocked", iRecipe.ResultingItem.ItemName(1)))
						.ItemSpriteName(iRecipe.ResultingItem.SpriteName));
					yield return StartCoroutine(popup.Result.Wait);
				}
				else 
				{
					// A null recipe reward turns the challenge into a gold reward and handles it
					// again in a nested run, so the player receives gold instead. The changed
					// rewardType stays on the challenge object.
					challenge.rewardType = DailyChallenge.RewardType.Gold;
					yield return StartCoroutine(GiveReward(challenge));
				}
				break;
			}
		}
	}

	public void ShowRewardDescription()
	{
		// Hides the description panel; the next selection change shows it again.
		descriptionParent.SetActive(false);
	}

	private void SetDescription(DailyChallenge challenge)
	{
		if (challenge != null)
		{
			// Localisation keys are built from the enum name. For example, KillMonster gives
			// "DailyChallenge_KillMonster" for line one and "DailyChallenge_KillMonster_Detailed"
			// for line two, which receives StillRequired() as its parameter.
			string description = "DailyChallenge_" + challenge.type;
			descriptionLine1.text = Language.Get(string.Format(description, string.Empty));
			descriptionLine2.text = Language.GetWithParams(string.Format(description + "_Detailed"), challenge.StillRequired());
		}
		else
		{
			// With no challenge selected, both lines show the no-quests texts.
			descriptionLine1.text = Language.Get("DailyChallenge_NoQuestsTitle");
			descriptionLine2.text = Language.Get("DailyChallenge_NoQuestsText");
		}
	}

	public void Close()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}

	private void CraftedItem(Item item, bool knownRecipe, int cost)
	{
		IncrementProgressForType(DailyChallenge.ChallengeType.CraftItem);
	}

	private void UsedSkill(Skill skill)
	{
		// Only spells count; other skills are ignored.
		if (skill.isSpell)
		{
			IncrementProgressForType(DailyChallenge.ChallengeType.UseSpell);
		}
	}

	private void UsedConsumable(Item item)
	{
		// Only items of type Usable count as consumables here.
		if (item.ItemType == ItemType.Usable)
		{
			IncrementProgressForType(DailyChallenge.ChallengeType.UseConsumable);
		}
	}

	private void TravelledRoute()
	{
		IncrementProgressForType(DailyChallenge.ChallengeType.TravelRoute);
	}

	private void SoldItem(Item item)
	{
		IncrementProgressForType(DailyChallenge.ChallengeType.SellItem);
	}

	private void KilledMonster(MonsterCharacter monster)
	{
		IncrementProgressForType(DailyChallenge.ChallengeType.KillMonster);
	}

	private void ExploredDungeonRoom()
	{
		IncrementProgressForType(DailyChallenge.ChallengeType.ExploreDungeonRoom);
	}
	
	/// <summary>
	/// Advances every incomplete active challenge of the given type by one, so two challenges of
	/// the same type progress together and completed ones are left unchanged. The shared save is
	/// written after every event, even when no challenge matched.
	/// </summary>
	private void IncrementProgressForType(DailyChallenge.ChallengeType type)
	{
		List<DailyChallenge> challenges = SaveManager.Instance.SharedSave.ActiveDailyChallenges;
		foreach(var challenge in challenges)
		{
			if (challenge.type == type && !challenge.Completed())
				challenge.completedSoFar += 1;
		}
		SaveManager.Instance.SaveSharedToDisk(false);
	}

	#endregion

	#region Daily Challenge List Item Adapter

	/// <summary>
	/// Holds a reference to a DailyChallenge, so the list box reads its text, progress and icon
	/// from the live challenge object.
	/// </summary>
	public class DailyChallengeListItemAdapter : ListBox.IListBoxItem
	{
		DailyChallenge challenge;
		
		public DailyChallengeListItemAdapter(DailyChallenge challenge)
		{
			this.challenge = challenge;
		}
		
		/// <summary>
		/// Method-group target for List.ConvertAll in UpdateChallenges.
		/// </summary>
		public static ListBox.IListBoxItem Converter(DailyChallenge challenge)
		{
			return new DailyChallengeListItemAdapter(challenge);
		}
		
		public string Text
		{
			get
			{
				return challenge.Description();
			}
		}
		
		public string Progress
		{
			get
			{
				// Shows progress as done over required, for example "3/5".
				return challenge.completedSoFar + "/" + challenge.totalRequired;
			}
		}

		public string SpriteName
		{
			get
			{
				switch(challenge.type)
					{
					case DailyChallenge.ChallengeType.UseSpell:           return "daily_spell";
					case DailyChallenge.ChallengeType.SellItem:           return "daily_sell";
					case DailyChallenge.ChallengeType.UseConsumable:      return "daily_consumable";
					case DailyChallenge.ChallengeType.KillMonster:        return "daily_kill";
					case DailyChallenge.ChallengeType.TravelRoute:        return "daily_travel";
					case DailyChallenge.ChallengeType.CraftItem:          return "daily_craft";
					case DailyChallenge.ChallengeType.ExploreDungeonRoom: return "daily_dungeon";
				}
				
				// Challenge types without a case get the empty sprite.
				return Helper.EmptySprite;
			}
		}
		
		public string SpriteAnimPrefix
		{
			get
			{
				return Helper.EmptySprite;
			}
		}
	}

	#endregion
	
}
