using System.Collections.Generic;
using UnityEngine;

// Buys magazine articles with the party's gold. A bought article is unlocked for good (shared save);
// what it brings into a campaign (recipes, items) is handed to each campaign once.
public static class DMM_PurchaseHandler
{
	public static bool IsBought(MagazineInfo.Article article)
	{
		return GameManager.Instance.IsMagazineContentUnlocked(article.id);
	}

	public static bool Purchase(MagazineInfo.Article article)
	{
		var gm = GameManager.Instance;
		if (!IsBought(article))
		{
			if (!gm.SpendGold(article.price))
				return false;
			gm.AddMagazineContentUnlocked(article.id);
			SaveManager.Instance.SaveSharedToDisk();
			StatsCenter.BoughtMagArticle(article);
		}
		Provision(article);
		return true;
	}

	// Hands the loaded campaign what the articles bought so far bring to it.
	public static void RestorePurchases()
	{
		var save = SaveManager.Instance;
		if (save.CampaignSave == null)
			return;
		MagazineScreen magazine;
		try
		{
			magazine = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine");
		}
		catch (KeyNotFoundException)
		{
			return;
		}
		if (magazine == null)
			return;
		foreach (var id in new List<string>(save.SharedSave.MagazineContentUnlocked))
		{
			var article = magazine.GetArticle(id);
			if (article != null)
				Provision(article);
		}
	}

	private static void Provision(MagazineInfo.Article article)
	{
		var save = SaveManager.Instance;
		if (save.CampaignSave == null || save.CampaignSave.MagazineContentProvisioned.Contains(article.id))
			return;

		var gm = GameManager.Instance;
		switch (article.contentType)
		{
			case MagazineInfo.Article.ContentType.Recipes:
				foreach (var recipe in article.content)
					gm.AddRecipeUnlocked(recipe);
				break;
			case MagazineInfo.Article.ContentType.Items:
				foreach (var name in article.content)
				{
					var item = GameLibrary.Instance.GetItem(name, true);
					if (item != null)
					{
						gm.AddItemToInventory(item);
						StatsCenter.PartyGainedNewItem(item, 1);
					}
				}
				break;
		}
		save.CampaignSave.MagazineContentProvisioned.Add(article.id);
		save.SaveCampaignToDisk(false);
	}
}
