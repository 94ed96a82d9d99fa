/*
 * Checks the handbook panel by playing commands through GameRun and cutting the printed output on
 * a panel header, so that each piece after the first is the screen of one show.
 */
using Xunit;

public class HandbookTests
{
	[Fact]
	public void PagesThroughChaptersAndClosesToWhereItWasOpened()
	{
		using (var game = new GameRun())
		{
			// Each of the four shows starts with a [Panel-Menu] header, so screens[1] to
			// screens[4] are those shows in order. Between the second and third show, Previous and
			// then Index are clicked, and screens[3] must list the chapter buttons. The last show
			// comes after Close and must have no handbook panel.
			string[] screens = game.Play("click Handbook", "show", "click Next", "show", "click Previous", "click Index", "show", "click Close", "show", "quit")
				.Split("[Panel-Menu]");
			Assert.Contains("1. The Table", screens[1]);
			Assert.Contains("Tap the dungeon master", screens[1]);
			Assert.Contains("2. Creating Characters", screens[2]);
			Assert.Contains("[PHBChapterButton(Clone)] 3. The Character Sheet", screens[3]);
			Assert.DoesNotContain("Panel-PlayersHandbook", screens[4]);
		}
	}

	[Fact]
	public void OpensAtThePageOfWhatIsOnScreen()
	{
		using (var game = new GameRun())
		{
			// Cut on the handbook's own header: screens[0] is everything before it first opens,
			// over the stash. screens[1] is that first opening. screens[2] is the handbook opened
			// again after both panels are closed.
			string[] screens = game.Play(PartyTests.LoadCampaign(game, "click Inventory", "wait 0.2", "click Handbook", "wait 0.5", "show",
				"click Panel-PlayersHandbook/Close", "click Panel-PlayerStash/Close", "wait 0.5", "click Handbook", "wait 0.5", "show")).Split("[Panel-PlayersHandbook]");
			Assert.Contains("[Panel-PlayerStash]", screens[0]);
			Assert.Contains("3. The Character Sheet", screens[1]);
			Assert.Contains("[Index] Index", screens[1]);
			Assert.Contains("6. The Dungeon Master", screens[2]);
			// game.Log is the game's error output from this run. It must contain no trace line
			// from the handbook code.
			Assert.DoesNotContain("at PlayersHandbook", game.Log);
		}
	}
}
