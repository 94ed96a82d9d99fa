using System.Linq;
using Xunit;
using static GameRun;

public class EndingTests
{
	// The last campaign quest marked done by the game's code; the finale, picked from the quest menu, takes the party to the ending.
	static readonly string[] ToTheEnding = Codes("done=goblins").Concat(new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "show", "click ListBoxButton1", "click Create", "wait 6", "show" }).ToArray();

	[Fact]
	public void TheLastQuestDeliveredCompletesTheCampaignRollsTheCreditsAndTheSaveOffersANewGamePlus()
	{
		using (var game = new GameRun())
		{
			// the quest's boss, the last monster of the Steam Flats, fought by a strong party: he calls goblins (slain for the quest) till every slot is full
			string screen = game.Play(Steps(TutorialSkipped, Codes("gold=50", "dice=20", "level=20", "health=100"), new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "click ListBoxButton1", "click Create", "wait 1",
				"click Button", "wait 2", "click Accept", "wait 1", "click Place_SteamFlats", "click Travel", "wait 4", "click Quest", "wait 2",
				"click Accept", "wait 1", "click PreviousMonster", "wait 0.5", "show", "click AddMonster", "wait 0.5", "click StartBattle", "wait 3" },
				Round(32, "click Attack button", "click MonsterSlot2", "click MonsterSlot3", "click MonsterSlot4", "click MonsterSlot5", "click MonsterSlot6", "click MonsterSlot7", "click MonsterSlot1", "wait 1"),
				new[] { "show", "click Panel-Victory/Continue", "wait 3", "click DungeonMaster", "wait 1", "click Quest", "wait 2", "show", "click Button", "wait 2", "click Accept", "wait 1", "click Place_ThroneRoom", "click Travel", "wait 4",
				"click Quest", "wait 2", "click Button", "wait 2", "click Continue", "wait 3", "show", "click Panel-CampaignComplete", "wait 1", "show", "wait 100", "show" }, LoadSlot1, new[] { "show", "click Ok", "wait 8", "show", "click Quest", "wait 1", "show" }));
			string boss = screen.Substring(screen.IndexOf("Goblin King"));
			Assert.Contains("[AddMonster] Add monster", boss);
			Assert.Contains("Victory!", boss);
			Assert.Contains("That should teach them. Back to the throne room!", boss.Substring(boss.IndexOf("Victory!")));
			Assert.Contains("Skill used: Call Goblins", game.Log);
			string[] shows = screen.Split("[Panel-CampaignComplete]");
			Assert.Contains("Campaign complete!", shows[1]);
			Assert.Contains("[Thanks]\n  Thanks for playing!", shows[1].Replace("\r", ""));
			string menu = shows[1].Substring(shows[1].IndexOf("[Panel-Menu]"));
			Assert.Contains("Start this campaign anew with your party, one level of challenge higher?", menu);
			// yes: the party at a table of five chairs, which a new game plus brings
			string plus = menu.Substring(menu.LastIndexOf("[Table]"));
			Assert.Contains("[Chair5]", plus);
			Assert.Equal(2, plus.Split("[ClassSprite]").Length - 1);
			// the main menu after the credits is the fresh one: its dungeon master menu works, and nothing threw
			Assert.Contains("Paper gangsters are up to no good in the throne room!", menu);
			Assert.DoesNotContain(game.Log.Split('\n'), L => L.StartsWith("exception") && !L.Contains("Could not connect"));
		}
	}

	[Fact]
	public void TheEndingPlaysItsDialogueAndCreditsThenTheSaveStartsANewGamePlusWithTheParty()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Steps(TutorialSkipped, ToTheEnding, new[] { "wait 5", "show", "wait 40", "show", "click Button", "wait 2", "show" }, LoadSlot1,
				new[] { "show", "click Ok", "wait 8", "click DungeonMaster", "wait 1", "click Quest", "wait 1", "show" }));
			Assert.Contains("[ListBoxButton1] The End", screen);
			string ending = screen.Substring(screen.IndexOf("And so the heroes rested, for now."));
			Assert.Contains("Same time next week?", ending);
			Assert.Contains("Made by", ending);
			Assert.Contains("The whole table", ending);
			Assert.DoesNotContain("[Panel-Master]", ending.Substring(0, ending.IndexOf("Thanks for playing!")));
			string after = ending.Substring(ending.LastIndexOf("Thanks for playing!"));
			Assert.Contains("[NewGame] New Game", after);
			Assert.Contains("[Load] The End", after);
			Assert.Contains("Start this campaign anew with your party, one level of challenge higher?", after);
			// yes, the new game plus: the campaign from its first quest, the party at five chairs (the quest that unlocked them is undone)
			Assert.Contains("Paper gangsters are up to no good in the throne room!", after);
			string plus = after.Substring(after.LastIndexOf("[Table]"));
			Assert.Contains("[Chair5]", plus);
			Assert.Equal(2, plus.Split("[ClassSprite]").Length - 1);
		}
	}

	[Fact]
	public void TheEndingSkippedTakesTheSameExitAtOnce()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Steps(TutorialSkipped, ToTheEnding, new[] { "click Skip", "wait 60", "show", "click LoadGame", "wait 1", "show" }));
			string after = screen.Substring(screen.LastIndexOf("And so the heroes rested, for now."));
			Assert.DoesNotContain("Thanks for playing!", after);
			Assert.Contains("[NewGame] New Game", after);
			Assert.Contains("[Load] The End", after);
		}
	}
}
