using Xunit;

public class SettingsTests
{
	[Fact]
	public void LoweredMusicAndFrenchStandAfterARestart()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("click Settings", "type Music 0.3", "click French", "show", "click Ok", "wait 0.1", "show", "click Close", "quit");
			Assert.Contains("Music: [5A8956]30", screen);
			Assert.Contains("Switch the game to [559911]French[-]?", screen);
			Assert.Contains("Musique : [5A8956]30", screen);
			Assert.Contains("[NewGame] Nouvelle partie", screen);

			screen = game.Play("show", "click Settings", "show", "quit");
			Assert.Contains("[NewGame] Nouvelle partie", screen);
			Assert.Contains("Musique : [5A8956]30", screen);
			Assert.Contains("Langue : [5A8956]Français", screen);
		}
	}

	[Fact]
	public void LanguageRefusedStaysAsItWas()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("click Settings", "click French", "click Cancel", "wait 0.1", "click Close", "show", "quit");
			Assert.Contains("[NewGame] New Game", screen);
			Assert.DoesNotContain("Nouvelle partie", screen);
		}
	}

	[Fact]
	public void APromoCodeIsCheckedAndAnswered()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("click Settings", "show", "type CodeField gold=500", "show", "click Redeem", "wait 0.1", "show", "click Ok",
				"type CodeField nonsense", "click Redeem", "wait 0.1", "show", "click Ok",
				"type CodeField gold=lots", "click Redeem", "wait 0.1", "show", "click Ok",
				"type CodeField nosuchcode=3", "click Redeem", "wait 0.1", "show", "quit");
			string[] shows = screen.Split("[Panel-Menu]");
			Assert.Contains("  Redeem\n", shows[1].Replace("\r", ""));
			Assert.Contains("[Redeem] Redeem", shows[2]);
			Assert.Contains("Your purse now holds 500 gold.", shows[3]);
			Assert.Contains("[icon_gold]500", shows[3]);
			Assert.Contains("The code you entered was invalid, please try again.", shows[4]);
			Assert.Contains("The code you entered was invalid, please try again.", shows[5]);
			Assert.Contains("Cheat has incorrent parameter(s)", shows[6]);
		}
	}

	[Fact]
	public void EscapeClosesSettingsAndAsksBeforeQuittingTheGame()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("click Settings", "key Escape", "show", "key Escape", "show", "click Cancel", "wait 0.1", "show", "key Escape", "click Ok", "wait 0.1", "show");
			string[] shows = screen.Split("[Panel-Menu]");
			Assert.Equal(4, shows.Length);
			Assert.DoesNotContain("[Panel-System]", shows[1]);
			Assert.Contains("Do you want to quit the game?", shows[2]);
			Assert.DoesNotContain("[Panel-Question", shows[3]);
			Assert.Contains("[NewGame] New Game", shows[3]);
		}
	}
}
