using System.Linq;
using Xunit;

public class EndingTests
{
	// A new game with two players, the tutorial skipped by its option, then the given steps.
	static string[] Play(params string[][] steps)
	{
		return new[] {
			"click NewGame", "click Load#1", "wait 8", "click SkipIntro", "wait 3",
			"click Chair2", "wait 1", "click Add", "wait 1", "click Ok", "wait 3", "click Chair4", "wait 1", "click Add", "wait 1", "click Ok", "wait 3",
			"click DungeonMaster", "wait 1", "click Quest", "wait 1", "click Button", "wait 3", "click Button", "wait 3", "click Button", "wait 3",
			"click Button", "wait 3", "click Option(Clone)#2", "wait 2", "click Button", "wait 2", "click Button", "wait 2", "click Continue", "wait 2" }.Concat(steps.SelectMany(X => X)).ToArray();
	}

	static string[] Code(string code) { return new[] { "click Settings", "type CodeField " + code, "click Redeem", "wait 0.1", "click Ok", "click Close", "wait 1" }; }

	// The last campaign quest marked done by the game's code; the finale, picked from the quest menu, takes the party to the ending.
	static readonly string[] ToTheEnding = Code("done=goblins").Concat(new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "show", "click ListBoxButton1", "click Create", "wait 6", "show" }).ToArray();

	static readonly string[] LoadSlot1 = { "click LoadGame", "wait 1", "show", "click Load#1", "wait 8" };

	[Fact]
	public void TheLastQuestDeliveredCompletesTheCampaignRollsTheCreditsAndTheSaveOffersANewGamePlus()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Play(Code("gold=50"), Code("dice=20"), new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "click ListBoxButton1", "click Create", "wait 1",
				"click Button", "wait 2", "click Accept", "wait 1", "click Place_SteamFlats", "click Travel", "wait 4", "click Quest", "wait 2",
				"click Accept", "wait 1", "click AddMonster", "wait 0.5", "click AddMonster", "wait 0.5", "click StartBattle", "wait 3",
				"click Attack", "click MonsterSlot1", "click MonsterSlot2", "wait 4", "click Attack", "click MonsterSlot1", "click MonsterSlot2", "wait 4",
				"click Attack", "click MonsterSlot1", "click MonsterSlot2", "wait 4", "click Panel-Victory/Continue", "wait 3", "click DungeonMaster", "wait 1", "click Quest", "wait 2", "click Button", "wait 2", "click Accept", "wait 1", "click Place_ThroneRoom", "click Travel", "wait 4",
				"click Quest", "wait 2", "click Button", "wait 2", "click Continue", "wait 3", "show", "click Panel-CampaignComplete", "wait 1", "show", "wait 100", "show" }, LoadSlot1, new[] { "show", "click Ok", "wait 8", "show" }));
			string[] shows = screen.Split("[Panel-CampaignComplete]");
			Assert.Contains("Campaign complete!", shows[1]);
			Assert.Contains("[Thanks]\n  Thanks for playing!", shows[1].Replace("\r", ""));
			string menu = shows[1].Substring(shows[1].IndexOf("[Panel-Menu]"));
			Assert.Contains("Start this campaign anew with your party, one level of challenge higher?", menu);
			// yes: the party at a table of five chairs, which a new game plus brings
			string plus = menu.Substring(menu.LastIndexOf("[Table]"));
			Assert.Contains("[Chair5]", plus);
			Assert.Equal(2, plus.Split("[ClassSprite]").Length - 1);
		}
	}

	[Fact]
	public void TheEndingPlaysItsDialogueAndCreditsThenTheSaveStartsANewGamePlusWithTheParty()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Play(ToTheEnding, new[] { "wait 5", "show", "wait 40", "show", "click Button", "wait 2", "show" }, LoadSlot1,
				new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "show" }));
			Assert.Contains("[ListBoxButton1] The End", screen);
			string ending = screen.Substring(screen.IndexOf("And so the heroes rested, for now."));
			Assert.Contains("Same time next week?", ending);
			Assert.Contains("Made by", ending);
			Assert.Contains("The whole table", ending);
			Assert.DoesNotContain("[Panel-Master]", ending.Substring(0, ending.IndexOf("Thanks for playing!")));
			string after = ending.Substring(ending.LastIndexOf("Thanks for playing!"));
			Assert.Contains("[NewGame] New Game", after);
			Assert.Contains("[Load] Throne Room", after);
			// the new game plus: the campaign from its first quest, the party at five chairs (the quest that unlocked them is undone)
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
			string screen = game.Play(Play(ToTheEnding, new[] { "click Skip", "wait 60", "show", "click LoadGame", "wait 1", "show" }));
			string after = screen.Substring(screen.LastIndexOf("And so the heroes rested, for now."));
			Assert.DoesNotContain("Thanks for playing!", after);
			Assert.Contains("[NewGame] New Game", after);
			Assert.Contains("[Load] Throne Room", after);
		}
	}
}
