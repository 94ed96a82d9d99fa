using System;
using System.Collections.Generic;
using UnityEngine;
using SaveData;
using RewardType = SaveData.DailyChallenge.RewardType;

// What the daily challenge screen reads from a saved challenge: progress, and the reward it pays.
// A recipe reward that no longer exists or is already unlocked pays gold instead, as the screen does.
public static class DailyChallengeExtensions
{
	// How many of each kind of action a challenge asks for, and the kind of reward it pays, in the order of DailyChallenge.ChallengeType.
	static readonly int[] Required = { 3, 2, 2, 5, 2, 1, 5 };
	static readonly RewardType[] Rewards = { RewardType.Recipe, RewardType.Gold, RewardType.Item, RewardType.Gold, RewardType.Recipe, RewardType.Item, RewardType.Gold };
	// The recipe and the item that those rewards pay, in the order of RewardType.
	static readonly string[] RewardItems = { null, "Recipe_FurCloak", "Light Healing Potion" };
	const int GoldPerAction = 50;

	// Hands out one challenge for each day since the last check (a full set on the first), up to max,
	// the kinds taking turns day after day; returns the active challenges.
	public static List<DailyChallenge> HandOut(General save, int max)
	{
		if (save.ActiveDailyChallenges == null)
			save.ActiveDailyChallenges = new List<DailyChallenge>();
		DateTime today = DateTime.Now.Date;
		if (save.FirstDailyChallengeCheck == DateTime.MinValue)
			save.FirstDailyChallengeCheck = today;
		int missed = save.LastDailyChallengeCheck == DateTime.MinValue ? max : Math.Min((today - save.LastDailyChallengeCheck.Date).Days, max);
		if (missed <= 0)
			return save.ActiveDailyChallenges;
		int day = (today - save.FirstDailyChallengeCheck.Date).Days;
		for (int i = missed - 1; i >= 0 && save.ActiveDailyChallenges.Count < max; i--)
		{
			int id = day + max - 1 - i;
			var type = (DailyChallenge.ChallengeType)(id % Required.Length);
			var reward = Rewards[(int)type];
			save.ActiveDailyChallenges.Add(new DailyChallenge { id = id, type = type, totalRequired = Required[(int)type],
				rewardType = reward, rewardItem = RewardItems[(int)reward], rewardBonus = GoldPerAction * Required[(int)type] });
		}
		save.LastDailyChallengeCheck = today;
		SaveManager.Instance.SaveSharedToDisk(false);
		return save.ActiveDailyChallenges;
	}

	public static bool Completed(this DailyChallenge challenge)
	{
		return challenge.completedSoFar >= challenge.totalRequired;
	}

	public static int StillRequired(this DailyChallenge challenge)
	{
		return Mathf.Max(0, challenge.totalRequired - challenge.completedSoFar);
	}

	public static string Description(this DailyChallenge challenge)
	{
		return Language.Get("DailyChallenge_" + challenge.type);
	}

	public static int RewardGold(this DailyChallenge challenge)
	{
		return challenge.rewardBonus;
	}

	public static Item RewardItem(this DailyChallenge challenge)
	{
		return challenge.rewardType == DailyChallenge.RewardType.Item ? GameLibrary.Instance.GetItem(challenge.rewardItem, true) : null;
	}

	public static string RewardRecipe(this DailyChallenge challenge)
	{
		if (challenge.rewardType != DailyChallenge.RewardType.Recipe || CraftRecipeStorage.Instance.GetRecipeWithId(challenge.rewardItem) == null)
		{
			return null;
		}
		return GameManager.Instance.IsCampaignLoaded && SaveManager.Instance.CampaignSave.UnlockedRecipes.Contains(challenge.rewardItem) ? null : challenge.rewardItem;
	}

	public static string RewardSpriteName(this DailyChallenge challenge)
	{
		Item item = RecipeItem(challenge);
		return item != null ? item.SpriteName : "buygold_somegold";
	}

	public static string RewardTitle(this DailyChallenge challenge)
	{
		return Language.Get(RecipeItem(challenge) != null ? "Crafting_RecipeUnlocked_Title" : "GetGold_GoldReceived_Title");
	}

	public static string RewardText(this DailyChallenge challenge)
	{
		Item item = RecipeItem(challenge);
		return item != null ? Language.GetWithParams("Crafting_RecipeUnlocked", item.ItemName(1)) : Language.GetWithParams("Victory_GoldForParty", challenge.RewardGold());
	}

	private static Item RecipeItem(DailyChallenge challenge)
	{
		string recipe = challenge.RewardRecipe();
		return recipe != null ? CraftRecipeStorage.Instance.GetRecipeWithId(recipe).ResultingItem : null;
	}
}
