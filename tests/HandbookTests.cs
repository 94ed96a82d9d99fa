using Xunit;

public class HandbookTests
{
	[Fact]
	public void PagesThroughChaptersAndClosesToWhereItWasOpened()
	{
		using (var game = new GameRun())
		{
			string[] screens = game.Play("click Handbook", "show", "click Next", "show", "click Previous", "click Index", "show", "click Close", "show", "quit")
				.Split("[Panel-Menu]");
			Assert.Contains("1. The Table", screens[1]);
			Assert.Contains("Tap the dungeon master", screens[1]);
			Assert.Contains("2. Battles", screens[2]);
			Assert.Contains("[PHBChapterButton(Clone)] 3. Items", screens[3]);
			Assert.DoesNotContain("Panel-PlayersHandbook", screens[4]);
		}
	}
}
