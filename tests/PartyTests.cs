/*
 * Tests seating, editing, dismissing and hiring players, the character sheet and skills, using
 * items, and deleting characters, each by playing commands through GameRun and matching the
 * printed screens. Most tests make a change in one run, then start a second run on the same save
 * folder to check the change was saved. Party builds a new game with two players seated. Tests
 * that need a hurt player with items start from the prepared campaign that LoadCampaign copies
 * into the save folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static GameRun;

public class PartyTests
{
	// At the left chair: Bookworm, a human barbarian, picked from the drop-downs.
	static readonly string[] ChosenPlayer = { "click Chair2", "click ChooseCharacter", "click NewPlayerDropdownButton(Clone)#1",
		"click ChooseRace", "click NewPlayerDropdownButton(Clone)#2", "click ChooseClass", "click NewPlayerDropdownButton(Clone)#1",
		"show", "click Add", "show", "click Ok", "wait 1" };

	// At the right chair: whatever the screen picked at random.
	static readonly string[] RandomPlayer = { "click Chair4", "show", "click Add", "click Ok", "wait 1" };

	/// <summary>
	/// The game runs NewGame, then fills the left chair with Bookworm and the right chair with a
	/// random pick, then runs the test's own commands. Every test that uses it starts from that
	/// same two-player table.
	/// </summary>
	static string[] Party(params string[] then)
	{
		return NewGame.Concat(ChosenPlayer).Concat(RandomPlayer).Concat(then).ToArray();
	}

	[Fact]
	public void TwoPlayersAreCreatedOneChosenOneAtRandomAndSitAtTheTableAfterLoad()
	{
		using (var game = new GameRun())
		{
			// The right chair's pick is matched against either of the two other players rather
			// than one fixed name.
			string screen = game.Play(Party());
			Assert.Contains("[ChooseCharacter] Player | Bookworm", screen);
			Assert.Contains("[ChooseRace] Race | Human", screen);
			Assert.Contains("[ChooseClass] Class | Barbarian", screen);
			Assert.Contains("Add [44AA44]Bookworm[-], the [44AA44]Human[-] [44AA44]Barbarian[-], to the party?", screen);
			// Bookworm sits already, so the random pick is another player.
			Assert.Matches(@"\[ChooseCharacter\] Player \| (Jock|Rocker)", screen);

			// The second start loads slot 1 and opens each chair's sheet. Close shuts the first
			// sheet before the other chair is tapped.
			screen = game.Play(Steps(LoadSlot1, new[] { "click Chair2", "wait 0.2", "show", "click Close", "click Chair4", "wait 0.2", "show" }));
			Assert.Contains("Bookworm, Human, Barbarian", screen);
			Assert.Matches("(Jock|Rocker), ", screen);
		}
	}

	[Fact]
	public void APlayerIsResetToAnotherClassAndOneIsDismissedAndHiredBackInTheTavern()
	{
		using (var game = new GameRun())
		{
			// Bookworm the barbarian becomes a ninja: the class list holds his own class and the one nobody has.
			string screen = game.Play(Party("click Chair2", "click EditCharacter", "wait 0.2", "show", "click ChooseClass",
				"click NewPlayerDropdownButton(Clone)#2", "click Add", "show", "click Ok", "wait 1", "show", "click Close",
				"click DungeonMaster", "wait 1", "click Tavern", "wait 0.5", "click Party-1/Dismiss", "wait 0.2", "show",
				"click Tavern-0/Hire", "wait 0.2", "show", "click Close", "wait 0.2", "click Chair4", "wait 0.2", "show"));
			// Once a seated player is edited, the Add button reads Reset. The new class is matched
			// as either Ninja or Thief.
			Assert.Contains("[Add] Reset", screen);
			Assert.Contains("Make [44AA44]Bookworm[-] a [44AA44]Human[-] [44AA44]", screen);
			Assert.Matches("Bookworm, Human, (Ninja|Thief)", screen);
			// Right after Dismiss on Party-1, Bookworm is in the tavern and only the other player
			// sits. After Hire on Tavern-0, Bookworm sits first and the tavern reads Nobody.
			Assert.Matches(@"At the table\s+(Jock|Rocker) - Lv. 1\s+\[Dismiss\] Dismiss\s+\[Sheet\] Sheet\s+In the tavern\s+Bookworm - Lv. 1\s+\[Hire\] Hire", screen);
			Assert.Matches(@"At the table\s+Bookworm - Lv. 1\s+\[Dismiss\] Dismiss\s+\[Sheet\] Sheet\s+(Jock|Rocker) - Lv. 1\s+\[Dismiss\] Dismiss\s+\[Sheet\] Sheet\s+In the tavern\s+Nobody", screen);
			Assert.Matches("(Jock|Rocker), ", screen);

			// After a load, the table keeps the hired-back order and Bookworm keeps his new class.
			screen = game.Play(Steps(LoadSlot1, new[] { "click DungeonMaster", "wait 1", "click Tavern", "wait 0.5", "show",
				"click Party-1/Sheet", "wait 0.2", "show" }));
			Assert.Matches(@"At the table\s+Bookworm - Lv. 1\s+\[Dismiss\] Dismiss\s+\[Sheet\] Sheet\s+(Jock|Rocker) - Lv. 1\s+\[Dismiss\] Dismiss\s+\[Sheet\] Sheet\s+In the tavern\s+Nobody", screen);
			Assert.Matches("Bookworm, Human, (Ninja|Thief)", screen);
		}
	}

	[Fact]
	public void TheSheetShowsAPlayersStatsAndASkillPointIsSpentOnASkill()
	{
		using (var game = new GameRun())
		{
			// Skill3 on the sheet goes from 0 to 1 after Upgrade and Ok. Next then moves the sheet
			// on to the other seated player.
			string screen = game.Play(Party("click Chair2", "wait 0.2", "show", "click Skill3", "show", "click Upgrade", "show",
				"click Ok", "wait 0.5", "show", "click Next", "wait 0.2", "show"));
			Assert.Contains("Bookworm, Human, Barbarian", screen);
			Assert.Contains("1 skill point", screen);
			Assert.Contains("[Skill3] 0", screen);
			// The pattern accepts the skill's name with or without a space inside it.
			Assert.Matches(@"Learn Frenzied ?Strike\?", screen);
			Assert.Contains("[Skill3] 1", screen);
			Assert.Matches("(Jock|Rocker), ", screen);

			// After a load the learned skill is still 1, and the one spare point is spent, so no
			// skill point text is shown.
			screen = game.Play(Steps(LoadSlot1, new[] { "click Chair2", "wait 0.2", "show" }));
			Assert.Contains("[Skill3] 1", screen);
			Assert.DoesNotContain("skill point", screen);
		}
	}

	// A campaign saved by the game after the tutorial: Bookworm and Jock at the table, Jock hurt (5 of 21 health), and in the
	// party's bag an iron sword, leather armour, a lucky charm and one light healing potion.
	internal static string[] LoadCampaign(GameRun game, params string[] then)
	{
		// The prepared saves are read from data/party, three folders above the test binaries.
		string data = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "data", "party");
		Directory.CreateDirectory(game.SaveFolder);
		// The files are copied only when slot 1's save is missing. A later LoadCampaign in the
		// same test therefore continues from what earlier runs saved, not from the prepared
		// campaign.
		if (!File.Exists(Path.Combine(game.SaveFolder, "campaign0.sav")))
			foreach (string file in Directory.GetFiles(data))
				File.Copy(file, Path.Combine(game.SaveFolder, Path.GetFileName(file)));
		// The result loads slot 1, opens the right chair (Jock), then runs the test's commands.
		// Take(LoadSlot1.Length) on the result keeps only the load part.
		return Steps(LoadSlot1, new[] { "click Chair4", "wait 0.2" }, then);
	}

	[Fact]
	public void AWeaponIsEquippedAndUnequippedAndAPotionIsConsumedFromTheInventory()
	{
		using (var game = new GameRun())
		{
			// The bag's first item is selected on opening; a quick second tap equips it.
			string screen = game.Play(LoadCampaign(game, "show", "click Inventory", "wait 0.2", "show", "click Slot1/Foreground", "click Slot1/Foreground",
				"wait 1", "click Sheet", "wait 0.2", "show"));
			// Before equipping, the attack reads 4-8, and with the sword it reads 8-12. Carriage
			// returns are removed so the line breaks match on any platform.
			Assert.Contains("Attack\n  4-8", screen.Replace("\r", ""));
			Assert.Contains("Iron Sword\n  A plain sword forged from ore.", screen.Replace("\r", ""));
			Assert.Contains("Attack\n  8-12", screen.Replace("\r", ""));

			// After a load the sword is still in Jock's hand; tapping it twice puts it back in the bag.
			screen = game.Play(LoadCampaign(game, "click Inventory", "wait 0.2", "click Weapon/Foreground", "show", "click Weapon/Foreground", "wait 1"));
			Assert.Contains("Iron Sword", screen);

			// The hand is empty; the potion (third in the bag) is drunk after two taps and a yes.
			screen = game.Play(LoadCampaign(game, "click Inventory", "wait 0.2", "click Weapon/Foreground", "show", "click Slot3/Foreground",
				"click Slot3/Foreground", "show", "click Ok", "wait 1", "click Sheet", "wait 0.2", "show"));
			// The third run builds on the second run's save. The hand is empty, the potion brings
			// Jock from 5 to 15 of 21 health (5 + 10), and the attack is back to 4-8.
			Assert.DoesNotContain("Iron Sword", screen);
			Assert.Contains("Use Light Healing Potion?", screen);
			Assert.Contains("15 / 21", screen);
			Assert.Contains("Attack\n  4-8", screen.Replace("\r", ""));
		}
	}

	[Fact]
	public void APotionHealsAHurtPlayerAndIsUsedUp()
	{
		using (var game = new GameRun())
		{
			// The list item offers +10 health, so confirming it moves Jock from 5 / 21 to 15 / 21.
			string screen = game.Play(LoadCampaign(game, "show", "click UseItem", "wait 0.2", "show", "click UseItem(Clone)", "wait 0.2",
				"click UseItem", "wait 0.2", "click UseItemListItem(Clone)", "show", "click Ok", "wait 2", "show"));
			Assert.Contains("5 / 21", screen);
			Assert.Contains("[UseItemListItem(Clone)] Light Healing Potion | +10 health", screen);
			Assert.Contains("Use Light Healing Potion?", screen);
			Assert.Contains("15 / 21", screen);

			// A second run on the saved folder must show the healed health kept and the only
			// potion gone from the bag.
			screen = game.Play(LoadCampaign(game, "show", "click UseItem", "wait 0.2", "show", "click Inventory", "wait 0.2", "show"));
			Assert.Contains("15 / 21", screen);
			Assert.DoesNotContain("Light Healing Potion", screen);
		}
	}

	[Fact]
	public void APotionsHealthStandsAfterSaveAndQuitAndLoading()
	{
		using (var game = new GameRun())
		{
			// Both LoadCampaign calls go into one Play, so Save and quit and the next load happen
			// in the same start. The second call is evaluated after the first has copied the
			// files, so it copies nothing.
			string screen = game.Play(Steps(LoadCampaign(game, "click Inventory", "wait 0.2", "click Slot4/Foreground", "click Slot4/Foreground",
				"click Ok", "wait 1", "click Close", "wait 0.5", "click Settings", "click SaveAndQuit", "click Ok", "wait 3"), LoadCampaign(game, "show")));
			Assert.Contains("15 / 21", screen);
		}
	}

	[Fact]
	public void ACreatedCharacterIsDeletedThenWithAllTakenNoneIsOfferedAndTheLastTwoCannotBeDeleted()
	{
		using (var game = new GameRun())
		{
			// Only the load part of LoadCampaign is kept, and then the gold=10 code is used. The
			// rest creates a third player and finds no further one to offer. It then dismisses and
			// deletes one player, and tries to delete another once only two are left.
			string screen = game.Play(Steps(LoadCampaign(game).Take(LoadSlot1.Length), Codes("gold=10"), new[] { "click Tavern", "wait 0.5",
				"click NewCharacter", "wait 0.2", "click Add", "click Ok", "wait 1", "click NewCharacter", "wait 0.2", "show", "click Ok", "wait 0.2",
				"click Party-2/Dismiss", "click Tavern-0/Reset", "wait 0.2", "click Delete", "show", "click Ok", "wait 1",
				"click Tavern", "wait 0.5", "click Party-3/Dismiss", "click Tavern-0/Reset", "wait 0.2", "click Delete", "wait 0.2", "show" }));
			Assert.Contains("Every player is already in your group.", screen);
			Assert.Contains("Delete [339933]Rocker, ", screen);
			Assert.Contains("You need at least two characters.", screen);
			// After the refused delete, Bookworm still sits and Jock is still in the tavern with
			// his Reset button.
			Assert.Matches(@"Bookworm - Lv. 1\s+\[Dismiss\] Dismiss\s+\[Sheet\] Sheet\s+In the tavern\s+Jock - Lv. 1\s+\[Hire\] Hire\s+\[Sheet\] Sheet\s+\[Reset\] Reset\s+\[NewCharacter\]", screen);
		}
	}
}
