using UnityEngine;
using SaveData;

// What the daily challenge screen reads from a saved challenge: progress, and the reward it pays.
// A recipe reward that no longer exists or is already unlocked pays gold instead, as the screen does.
public static class DailyChallengeExtensions
{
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
