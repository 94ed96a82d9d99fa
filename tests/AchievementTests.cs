/*
 * With nobody signed in, the main menu lacks achievement and leaderboard buttons, yet redeeming
 * the achievements code in Settings still gets the usual cheat reply.
 */
using Xunit;

public class AchievementTests
{
	[Fact]
	public void NobodyIsSignedInSoTheMenuHidesAchievementsAndLeaderboardsAndTheirCodeIsOnlyAnswered()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("show", "click Settings", "type CodeField achievements=show", "click Redeem", "wait 0.1", "show", "quit");
			Assert.Contains("[LoadGame] Load Game", screen);
			Assert.DoesNotContain("[Achievements]", screen);
			Assert.DoesNotContain("[Leaderboards]", screen);
			Assert.Contains("Your cheat has been used, enjoy.", screen);
		}
	}
}
