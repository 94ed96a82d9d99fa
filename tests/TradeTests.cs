/*
 * Tests the enchanter's shop, the stash, crafting, the inn and camping, each starting from two
 * seated players given gold, items or a place and dice through promo codes. Screens are cut on a
 * panel header, so every piece after the first is one show. Tests that check saving start a second
 * run on the same folder and load slot 1.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static GameRun;

public class TradeTests
{
	// The game's own codes, then the dungeon master menu.
	static IEnumerable<string> Codes(params string[] codes)
	{
		// Inside this class, an unqualified Codes call resolves to this method rather than to the
		// one imported by using static GameRun, so the dungeon master menu is open when each
		// test's own commands start.
		return GameRun.Codes(codes).Concat(new[] { "click DungeonMaster", "wait 1" });
	}

	[Fact]
	public void TheShopSellsForGoldRefusesWhatThePartyCannotAffordAndBuysBack()
	{
		using (var game = new GameRun())
		{
			// The gold goes 50, then 20 after the Leather Armor at 30. The Greatsword at 60 is
			// refused, leaving 20. Selling the armour from the bag for 15 makes 35.
			string[] shows = game.Play(Steps(PartySeated, Codes("gold=50"), new[] { "click Enchanter", "wait 1", "click TabTrinkets", "show", "click TabEquipment",
				"click Leather Armor", "show", "click Button-Buy", "wait 0.2", "show", "click Ok", "wait 0.5", "show",
				"click Greatsword", "click Button-Buy", "wait 0.2", "show", "click Ok", "wait 0.3",
				"click Slot1/Foreground", "show", "click Button-Buy", "wait 0.2", "click Ok", "wait 0.5", "show", "quit" })).Split("[Panel-NewShop]");
			// The trinkets tab lists the Lucky Charm. The Greatsword appears only once the
			// equipment tab is open.
			Assert.Contains("[Lucky Charm] [icon_gold]40", shows[1]);
			Assert.DoesNotContain("[Greatsword]", shows[1]);
			Assert.Contains("[Greatsword] [icon_gold]60", shows[2]);
			Assert.Contains("Light armour of tanned hide.", shows[2]);
			Assert.Contains("[Button-Buy] Buy [icon_gold]30", shows[2]);
			Assert.Contains("Buy [22AA22]Leather Armor[-] for", shows[3]);
			Assert.Contains("[icon_gold]20", shows[4]);
			Assert.Contains("You need more gold.", shows[5]);
			Assert.Contains("[icon_gold]20", shows[5]);
			Assert.Contains("[Button-Buy] Sell [icon_gold]15", shows[6]);
			Assert.Contains("[icon_gold]35", shows[7]);
		}
	}

	[Fact]
	public void TheStashKeepsAnItemAcrossALoadAndGivesItBack()
	{
		using (var game = new GameRun())
		{
			// The armour comes from the item code. It is not listed when the stash opens, and it
			// is listed after Button-Buy on the first bag slot.
			string screen = game.Play(Steps(PartySeated, Codes("item=Leather Armor"), new[] { "click Stash", "wait 1", "show",
				"click Slot1/Foreground", "click Button-Buy", "wait 0.5", "show", "quit" }));
			string[] shows = screen.Split("[Panel-NewShop]");
			Assert.Contains("  Stash\n", shows[1].Replace("\r", ""));
			Assert.DoesNotContain("[Leather Armor]", shows[1]);
			Assert.Contains("[Leather Armor]", shows[2]);

			// After a load the armour is still listed. Taking it back removes the listing, and the
			// first bag slot then shows its description.
			shows = game.Play(Steps(LoadSlot1, new[] { "click DungeonMaster", "wait 1", "click Stash", "wait 1", "show", "click Leather Armor", "click Button-Buy", "wait 0.5",
				"click Slot1/Foreground", "show", "quit" })).Split("[Panel-NewShop]");
			Assert.Contains("[Leather Armor]", shows[1]);
			Assert.DoesNotContain("[Leather Armor]", shows[2]);
			Assert.Contains("Light armour of tanned hide.", shows[2]);
		}
	}

	[Fact]
	public void AnItemCraftedWithACharmStoneShowsTheCharmInTheShopAndAfterALoad()
	{
		using (var game = new GameRun())
		{
			// The bag's first slot is tapped six times, then Craft and Ok are clicked. The result
			// is checked in the enchanter's shop, where selecting the first bag slot must show the
			// charm in the item's name and a sell price.
			string screen = game.Play(Steps(PartySeated, Codes("gold=50", "item=Leather Armor", "item=Venom Charm", "item=Enchant Scroll"), new[] { "click Crafting", "wait 1",
				"click Slot1/Foreground", "click Slot1/Foreground", "click Slot1/Foreground", "click Slot1/Foreground", "click Slot1/Foreground", "click Slot1/Foreground",
				"click CraftButton", "wait 0.2", "click Ok", "wait 3", "click Close", "wait 1", "click Enchanter", "wait 1", "click Slot1/Foreground", "show", "quit" }));
			string shop = screen.Split("[Panel-NewShop]")[1];
			Assert.Contains("Venomous Leather Armor +1", shop);
			Assert.Contains("Sell [icon_gold]", shop);

			// A second start loads slot 1 and must still name the crafted armour with its charm.
			screen = game.Play(Steps(LoadSlot1, new[] { "click DungeonMaster", "wait 1", "click Enchanter", "wait 1", "click Slot1/Foreground", "show", "quit" }));
			Assert.Contains("Venomous Leather Armor +1", screen.Split("[Panel-NewShop]")[1]);
		}
	}

	[Fact]
	public void CraftingUsesUpTheIngredientsAndALockedRecipeIsListedOnlyOnceFound()
	{
		using (var game = new GameRun())
		{
			// The recipes tab lists three results before anything is crafted and four after.
			// Crafting costs 5 each time, so the gold goes from 50 to 40 over the two crafts.
			string[] shows = game.Play(Steps(PartySeated, Codes("gold=50", "item=Iron Ore=3", "item=Wolf Pelt"), new[] { "click Crafting", "wait 1",
				"click TabRecipes", "wait 0.5", "show", "click TabCrafting", "wait 0.2", "show",
				"drag Slot1/Foreground Ingredient1/Foreground", "drag Slot1/Foreground Ingredient2/Foreground", "wait 0.2", "show",
				"click CraftButton", "wait 0.2", "show", "click Ok", "wait 3",
				"click Slot2/Foreground", "click Slot2/Foreground", "click Slot1/Foreground", "click Slot1/Foreground", "click CraftButton", "wait 0.2", "click Ok", "wait 3",
				"click TabRecipes", "wait 0.5", "show", "quit" })).Split("[Panel-Crafting]");
			Assert.Equal(3, Count(shows[1], "[Result]"));
			// With no ingredients dragged in, the Craft button is not shown. Once two are in, it
			// shows the Iron Sword and its cost.
			Assert.DoesNotContain("[CraftButton]", shows[2]);
			Assert.Contains("Iron Sword", shows[3]);
			Assert.Contains("[CraftButton] Craft [icon_gold]5", shows[3]);
			Assert.Contains("Crafting costs [icon_gold]5. Craft?", shows[4]);
			Assert.Equal(4, Count(shows[5], "[Result]"));
			Assert.Contains("[icon_gold]40", shows[5]);
		}
	}

	[Fact]
	public void TheInnHealsTheParty()
	{
		using (var game = new GameRun())
		{
			// After health=30 and a rest long enough to finish, the pattern's backreference
			// requires the same number on both sides of the slash.
			string screen = game.Play(Steps(PartySeated, Codes("health=30"), new[] { "click Inn", "wait 1", "show", "wait 8", "click Chair2", "wait 1", "show", "quit" }));
			Assert.Contains("Resting at the inn...", screen);
			string sheet = screen.Split("[Panel-PlayerSheet]")[1];
			Assert.Matches(@"Health\s+(\d+) / \1\s", sheet);
		}
	}

	[Fact]
	public void ACampWhoseRollsAllFailIsAmbushed()
	{
		using (var game = new GameRun())
		{
			// The place code moves the party to the Steam Flats, and dice=1 is set before camping
			// so the party's rolls fail and the night ends in an ambush.
			string screen = game.Play(Steps(PartySeated, Codes("place=Place_SteamFlats", "dice=1"), new[] { "click Camp", "wait 3", "show", "wait 5", "show",
				"click Ok", "wait 4", "show", "quit" }));
			string[] shows = screen.Split("[Panel-Rest]");
			Assert.Contains("Camping...", shows[1]);
			Assert.Contains("[Panel-RollPartyDices]", shows[1]);
			Assert.Contains("Monsters found your camp during the night!", shows[2]);
			// The monster slot is looked for only in the text after the alert's Ok button in that
			// screen.
			Assert.Contains("[MonsterSlot1]", shows[2].Split("[Panel-Alert(Clone)]")[1].Split("[Ok]")[1]);
		}
	}
}
