using System.Linq;
using Xunit;

public class EndingTests
{
	// A new game with two players, the tutorial skipped, the last campaign quest marked done by the game's cheat,
	// then the finale picked from the quest menu: it takes the party to the ending.
	static string[] ToTheEnding(params string[] then)
	{
		return new[] {
			"click NewGame", "click Load#1", "wait 8", "click SkipIntro", "wait 3",
			"click Chair2", "wait 1", "click Add", "wait 1", "click Ok", "wait 3",
			"click Chair4", "wait 1", "click Add", "wait 1", "click Ok", "wait 3",
			"click DungeonMaster", "wait 1", "click Quest", "wait 1", "click Button", "wait 3", "click Button", "wait 3", "click Button", "wait 3",
			"click Button", "wait 3", "click Option(Clone)#2", "wait 2", "click Button", "wait 2", "click Continue", "wait 2",
			"click Settings", "type CodeField done=goblins", "click Redeem", "wait 0.1", "click Ok", "click Close", "wait 1",
			"click DungeonMaster", "wait 1", "click Quest", "wait 1", "show", "click ListBoxButton1", "click Create", "wait 6", "show" }.Concat(then).ToArray();
	}

	[Fact]
	public void TheEndingPlaysItsDialogueRollsTheCreditsAndReturnsToTheMainMenu()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(ToTheEnding("wait 5", "show", "wait 40", "show", "click Button", "wait 2", "show", "click LoadGame", "wait 1", "show"));
			Assert.Contains("[ListBoxButton1] The End", screen);
			Assert.Contains("And so the heroes rested, for now.", screen);
			Assert.Contains("Same time next week?", screen);
			string end = screen.Substring(screen.LastIndexOf("Thanks for playing!"));
			Assert.Contains("Made by", screen);
			Assert.Contains("The whole table", screen);
			Assert.DoesNotContain("[Panel-Master]", screen.Substring(screen.IndexOf("And so the heroes")));
			// the tap after the roll leaves for the main menu; the slot is back at the campaign's start
			Assert.Contains("[NewGame] New Game", end);
			Assert.Contains("[Load] Throne Room", end);
		}
	}

	[Fact]
	public void TheEndingSkippedLeavesTheSaveForANewGamePlusWithTheParty()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(ToTheEnding("click Skip", "wait 2", "show", "click LoadGame", "wait 1", "click Load#1", "wait 8", "show", "click DungeonMaster", "wait 1", "click Quest", "wait 1", "show"));
			int skipped = screen.LastIndexOf("And so the heroes rested, for now.");
			Assert.True(skipped > 0);
			string after = screen.Substring(skipped);
			Assert.DoesNotContain("Thanks for playing!", after);
			Assert.Contains("[NewGame] New Game", after);
			// the new game plus: the campaign from its first quest, with the same party at a table of five chairs
			// (five players come with a new game plus; the quests that unlocked them are cleared)
			string plus = after.Substring(after.LastIndexOf("[Table]"));
			Assert.Contains("[Chair5]", plus);
			Assert.Equal(2, plus.Split("[ClassSprite]").Length - 1);
			Assert.Contains("Paper gangsters are up to no good in the throne room!", after);
		}
	}
}
