/*
 * Tests the settings panel through GameRun: language and music kept across a restart, a refused
 * language change, promo codes, Save and quit, and the Escape key on each screen. Output is cut on
 * a panel header so each piece is one show. A second Play on the same instance is a restart on the
 * same save folder.
 */
using Xunit;
using static GameRun;

public class SettingsTests
{
	[Fact]
	public void LoweredMusicAndFrenchStandAfterARestart()
	{
		using (var game = new GameRun())
		{
			// The music level typed as 0.3 is shown as 30 on the slider's label.
			string screen = game.Play("click Settings", "click French", "show", "click Ok", "wait 0.1", "type Music 0.3", "show", "click Close", "wait 1", "show", "quit");
			Assert.Contains("Trop fort ? Bon, je baisse la musique épique.", screen);
			Assert.Contains("Switch the game to [559911]French[-]?", screen);
			Assert.Contains("Musique : [5A8956]30", screen);
			Assert.Contains("[NewGame] Nouvelle partie", screen);

			// The second start must come up in French, with the music at 30, before anything is
			// clicked.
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
			// Cancel on the language question must leave the menu in English.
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
			// Each show begins with the menu header. shows[1] is the panel before any code is
			// typed, where Redeem is plain text. shows[2] has a code typed and Redeem as a button.
			// shows[3] to shows[6] answer the four codes in order.
			string[] shows = screen.Split("[Panel-Menu]");
			Assert.Contains("  Redeem\n", shows[1].Replace("\r", ""));
			Assert.Contains("[Redeem] Redeem", shows[2]);
			Assert.Contains("Your purse now holds 500 gold.", shows[3]);
			Assert.Contains("[icon_gold]500", shows[3]);
			// A code with no = and one with a word for a number both get the invalid answer.
			// nosuchcode=3 gets the parameter message.
			Assert.Contains("The code you entered was invalid, please try again.", shows[4]);
			Assert.Contains("The code you entered was invalid, please try again.", shows[5]);
			Assert.Contains("Cheat has incorrent parameter(s)", shows[6]);
		}
	}

	[Fact]
	public void InAGameACodeGivesAnItemAndSaveAndQuitGoesToTheMainMenu()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(InAGame("click Settings", "show", "type CodeField item=Iron Sword", "click Redeem", "wait 0.1", "show", "click Ok", "wait 0.1",
				"click SaveAndQuit", "wait 0.1", "show", "click Ok", "wait 1", "show"));
			// Cut on the system panel header: shows[1] is the settings, shows[2] is the answer to
			// the item code, and shows[3] is the Save and quit question followed by the main menu.
			string[] shows = screen.Split("[Panel-System]");
			Assert.Contains("[SaveAndQuit] Save and quit", shows[1]);
			Assert.Contains("Your cheat has been used, enjoy.", shows[2]);
			Assert.Contains("Save and go back to the main menu?", shows[3]);
			Assert.Contains("[NewGame] New Game", shows[3]);
		}
	}

	/// <summary>
	/// The game makes a new game in slot 1, opens the dungeon master menu, then runs the given
	/// commands.
	/// </summary>
	static string[] InAGame(params string[] then)
	{
		return Steps(NewGame, new[] { "click DungeonMaster", "wait 1" }, then);
	}

	[Fact]
	public void EscapeClosesTheTavernAndSettingsAndAsksBeforeLeavingAGameOrTheStart()
	{
		using (var game = new GameRun())
		{
			const string toMenu = "Save and go back to the main menu?", quit = "Do you want to quit the game?";
			string screen = game.Play(Steps(PartySeated, new[] { "click DungeonMaster", "wait 1", "click Tavern", "wait 0.5", "show", "key Escape", "wait 0.2", "show",
				"key Escape", "show", "click Cancel", "wait 0.1", "show", "key Escape", "click Ok", "wait 1", "show" }));
			// Splitting on the question and expecting two pieces checks it was asked exactly once.
			// The first Escape only closes the tavern, the second asks, Cancel keeps the game, and
			// the third Escape with Ok goes to the main menu.
			string[] asked = screen.Split(toMenu);
			Assert.Equal(2, asked.Length);
			// The text after the tavern's last listing must show the tavern panel gone and its
			// button back on the dungeon master menu.
			string afterTavern = asked[0].Substring(asked[0].IndexOf("In the tavern"));
			Assert.DoesNotContain("[Panel-Tavern]", afterTavern);
			Assert.Contains("[Tavern] Tavern", afterTavern);
			Assert.Contains("[Panel-Master]", asked[1]);
			Assert.Contains("[NewGame] New Game", asked[1]);

			// This start opens at the main menu. Escape closes the settings, the next Escape asks
			// to quit, Cancel stays, and the last Escape with Ok ends the start.
			screen = game.Play("click Settings", "key Escape", "show", "key Escape", "show", "click Cancel", "wait 0.1", "show", "key Escape", "click Ok", "wait 0.1", "show");
			asked = screen.Split(quit);
			Assert.Equal(2, asked.Length);
			Assert.DoesNotContain("[Panel-System]", asked[0]);
			Assert.Contains("[NewGame] New Game", asked[1]);
			Assert.DoesNotContain("[Panel-Question", asked[1]);
			// yes ended the start: the last show printed nothing
			Assert.Equal(3, screen.Split("[Panel-Menu]").Length - 1);
		}
	}
}
