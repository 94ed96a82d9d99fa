using System.Collections.Generic;
using Xunit;
using static GameRun;

public class BattleTests
{
	// A new game with two players; the game's own codes give three potions and take the party to the Steam Flats,
	// where battles can be set up; the first player, a human, learns his first active skill with his skill point.
	static readonly string[] PartyAtTheSteamFlats = Steps(NewGame, new[] {
		"click Chair2", "wait 1", "click ChooseRace", "wait 0.5", "click NewPlayerDropdownButton(Clone)#2", "wait 0.5", "click Add", "wait 1", "click Ok", "wait 3",
		"click Chair4", "wait 1", "click Add", "wait 1", "click Ok", "wait 3" }, Codes("item=Light Healing Potion=3", "place=Place_SteamFlats"), new[] {
		"click ClassSprite", "wait 1", "click Skill3", "wait 0.5", "click Upgrade", "wait 0.5", "click Ok", "wait 0.5",
		"click Next", "wait 0.5", "click Skill3", "wait 0.5", "click Upgrade", "wait 0.5", "click Ok", "wait 0.5",
		"click Panel-PlayerSheet/Close", "wait 1" });

	// Whatever turn it is: a player's turn attacks (or taps) the first monster alive.
	static IEnumerable<string> Fight(int rounds)
	{
		return Round(rounds, "click Attack button", "click MonsterSlot1", "click MonsterSlot2", "click MonsterSlot3", "wait 4");
	}

	// A goblin and a wolf are added, the goblin is taken off again and a second wolf added (goblins drop the iron ore
	// that calls the hermit's secret encounter, which would hold the table after the battle).
	static readonly string[] SetUpTwoWolves = {
		"click DungeonMaster", "wait 1", "click Battle", "wait 1",
		"click AddMonster", "wait 0.5", "click NextMonster", "click AddMonster", "wait 0.5", "show",
		"click MonsterSlot1", "wait 0.5", "show", "click AddMonster", "wait 0.5", "show", "click StartBattle", "wait 3" };

	[Fact]
	public void ABattleIsSetUpAndFoughtWithAnAttackASkillAndAnItemAndTheNextOneIsRunFrom()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Steps(PartyAtTheSteamFlats, SetUpTwoWolves,
				// potions while they last, then the skill (the human's turns; the other player's tap attacks), then attacks
				Round(2, "click UseItems button", "wait 0.5", "click UseItemListItem(Clone)", "wait 0.5", "show", "click Ok", "wait 4"),
				Round(4, "wait 0.5", "click PlayerBattleSkillButton(Clone)", "wait 0.5", "show", "click MonsterSlot1", "click MonsterSlot2", "wait 4"),
				Fight(15), new[] { "show", "click Panel-Victory/Continue", "wait 3", "show",
					"click DungeonMaster", "wait 1", "click Battle", "wait 1", "click AddMonster", "wait 0.5", "click StartBattle", "wait 3",
					"click Flee button", "wait 0.5", "show", "click Ok", "wait 6", "show", "click Ok", "wait 1", "show" }));
			string setup = screen.Substring(screen.IndexOf("[Panel-Battle]"));
			Assert.Contains("Prepare a battle", setup);
			Assert.Contains("[AddMonster] Add monster", setup);
			Assert.Contains("Tap a monster to remove it", setup);
			Assert.Contains("[MonsterSlot2]", setup);
			Assert.Contains("Choose an enemy", setup);
			Assert.Matches(@"(Backstab|Frenzied Strike)\s+A (sneaky stab|wild blow)", setup);
			Assert.Contains("Use Light Healing Potion?", setup);
			Assert.Contains("Victory!", setup);
			string ran = setup.Substring(setup.LastIndexOf("Victory!"));
			Assert.Contains("[Flee button] Run", ran);
			Assert.Contains("Do you want to run from this battle?", ran);
			Assert.Contains("The party ran from the battle.", ran);
		}
	}

	[Fact]
	public void AWonBattlePaysExperienceGoldAndLootLevelsThePlayersUpAndIsSavedAndTheBestiaryCountsTheKills()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Steps(PartyAtTheSteamFlats, new[] { "click DungeonMaster", "wait 1", "click Battle", "wait 1",
					"click NextMonster", "click AddMonster", "wait 0.5", "click AddMonster", "wait 0.5", "click AddMonster", "wait 0.5", "click StartBattle", "wait 3" },
				Fight(20), new[] { "show", "click Panel-Victory/Continue", "wait 3", "show",
					"click DungeonMaster", "wait 1", "click Battle", "wait 1", "click MonsterManual", "wait 1", "click NextMonster", "wait 0.5", "show" }));
			string won = screen.Substring(screen.IndexOf("[Panel-Victory]"));
			Assert.Contains("Victory!", won);
			Assert.Matches(@"Experience: \d{3}", won);
			Assert.Contains("Group bonus +", won);
			Assert.Contains("Gold: [icon_gold]", won);
			string after = won.Substring(won.IndexOf("[Panel-MonsterManual]"));
			Assert.Contains("Lv. 2", won);
			Assert.DoesNotContain("[icon_gold]0\n", won.Replace("\r", ""));
			// the bestiary: the three wolves slain
			Assert.Contains("[Title] Wolf", after);
			Assert.Contains("Slain: 3", after);

			// the campaign, loaded again, keeps the level gained (by every player who stood to the end)
			screen = game.Play(Steps(LoadSlot1, new[] { "show" }));
			Assert.Contains("Lv. 2", screen.Substring(screen.LastIndexOf("[Panel-HUD]")));
		}
	}

	[Fact]
	public void ALostBattleGoesThroughDefeatBackToTheTableWhereTheFallenAreRaised()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Steps(PartyAtTheSteamFlats, new[] { "click DungeonMaster", "wait 1", "click Battle", "wait 1", "click NextMonster" },
				Round(5, "click AddMonster", "wait 0.5"), new[] { "click StartBattle", "wait 3" },
				Round(30, "click Cover", "wait 4"), new[] { "show", "click Panel-Defeat/Continue", "wait 2", "show",
					"click ClassSprite", "wait 1", "show", "click Ok", "wait 2", "click DungeonMaster", "wait 1", "show" }));
			string lost = screen.Substring(screen.IndexOf("[Panel-Defeat]"));
			Assert.Contains("Your party has fallen.", lost);
			string back = lost.Substring(lost.IndexOf("[Panel-Question(Clone)]"));
			Assert.Contains("Bring this player back to life for", back);
			Assert.Contains("[Panel-Master]", back);
			Assert.Contains("[Battle] Battle", back);
		}
	}

	[Fact]
	public void ALostBattleWithNoGoldToRaiseThePartyIsGameOverContinuedBackToPlayWhereGoldIsEarnedNotBought()
	{
		using (var game = new GameRun())
		{
			// at level 3 raising a player costs gold, and the purse is emptied
			string screen = game.Play(Steps(PartyAtTheSteamFlats, Codes("level=3", "gold=0"), new[] { "click DungeonMaster", "wait 1", "click Battle", "wait 1", "click NextMonster" },
				Round(5, "click AddMonster", "wait 0.5"), new[] { "click StartBattle", "wait 3" },
				Round(40, "click Cover", "wait 4"), new[] { "show", "wait 1", "show", "click Panel-GameOver/Continue", "wait 1", "show", "click Ok", "wait 0.5", "show",
					"wait 5", "click Chair2", "wait 1", "show", "click Panel-PlayerSheet/Close", "wait 1",
					"click Map", "wait 1", "click Place_ThroneRoom", "click Travel", "wait 1", "show", "click Ok", "wait 1", "show" }));
			string over = screen.Substring(screen.IndexOf("[Panel-GameOver]"));
			Assert.Contains("Your whole party has fallen", over);
			Assert.DoesNotContain("[Panel-Menu]", over);
			string wake = over.Substring(over.IndexOf("[Panel-Question(Clone)]"));
			Assert.Contains("Would you like to try this quest again?", wake);
			string back = wake.Substring(wake.IndexOf("[Panel-ChatBalloon(Clone)]"));
			Assert.Contains("Even heroes fall.", back);
			Assert.DoesNotContain("[Panel-GameOver]", back);
			// the fallen are up again: a chair opens the player's sheet, not the price of raising him
			Assert.Contains("[Panel-PlayerSheet]", back);
			Assert.DoesNotContain("Bring this player back to life", back);
			// a journey the purse cannot pay: on PC the game sells no gold, it tells to earn it, and none is added
			string refused = back.Substring(back.IndexOf("Not enough gold"));
			Assert.Contains("You need more gold. Win battles and finish quests to earn some.", refused);
			Assert.Contains("[icon_gold]0\n", refused.Substring(refused.IndexOf("[Panel-StatusBar]")).Replace("\r", ""));
			Assert.DoesNotContain("[Panel-Question(Clone)]", screen.Substring(screen.LastIndexOf("[Panel-HUD]")));
		}
	}
}
