/*
 * Maps the four currency pack product IDs to the gold they grant and the sprite that shows them;
 * any other ID gets 0 gold and Helper.EmptySprite.
 */
using System.Linq;
using Steamworks;

public class InAppDetails
{
	public static AppId_t	EpicMountId = new AppId_t(0);
	public static AppId_t	DDELocationId = new AppId_t(0);

	/// <summary>
	/// The pack IDs here must match the cases in HowMuchGoldFor and SpriteFor, or a recognized gold
	/// purchase would grant 0 gold.
	/// </summary>
	static string[] goldPackIds =
	{
		"CurrencyPack001",
		"CurrencyPack002",
		"CurrencyPack003",
		"CurrencyPack004",
	};
	public static bool	IsGoldPurchase(string unibill_id)
	{
		return goldPackIds.Contains(unibill_id);
	}

	public static int HowMuchGoldFor(string unibill_id)
	{
		switch(unibill_id)
		{
			case "CurrencyPack001":
				return 300;
			case "CurrencyPack002":
				return 800;
			case "CurrencyPack003":
				return 1500;
			case "CurrencyPack004":
				return 10000;
		}
		return 0;
	}

	public static string	SpriteFor(string unibill_id)
	{
		switch(unibill_id)
		{
			case "CurrencyPack001":
				return "buygold_somegold";
			case "CurrencyPack002":
				return "buygold_moregold";
			case "CurrencyPack003":
				return "buygold_muchgold";
			case "CurrencyPack004":
				return "buygold_mostgold";
		}
		return Helper.EmptySprite;
	}
}
