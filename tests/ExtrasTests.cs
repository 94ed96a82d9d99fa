/*
 * Tests the game's extras: the magazine and its feed, goodies, cloud saves and daily challenges.
 * Each test drives a fresh GameRun by commands and then looks for text in what the screen showed.
 * Where the game talks to the network, the tests pace commands in real time. They start the
 * account and feed servers as a separate process. A small text file written into the save folder
 * points the game at that process's address. A second Play on the same GameRun restarts the game
 * on the same save folder, which checks that state persists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static GameRun;

public class ExtrasTests
{
	/// <summary>Plays at a player's pace: "until TEXT" ("until not TEXT") lets the game run (a frame, then a look at the screen)
	/// until TEXT shows (is gone), for up to 30 seconds of real time, so that what it sent over the network is answered first.</summary>
	static string PlayPaced(GameRun game, params string[] commands)
	{
		// Each call opens its own live game on the save folder and ends it when the commands are
		// done.
		using (var live = new LiveGame(game.SaveFolder))
			return Pace(live, commands);
	}

	/// <summary>The same on a game already running; what it showed so far.</summary>
	static string Pace(LiveGame live, params string[] commands)
	{
		foreach (string c in commands)
		{
			// "until not " also begins with "until ", so neither form is sent to the game; the
			// awaited text starts at index 10 or 6, after either prefix.
			bool absent = c.StartsWith("until not ");
			// Each pass waits 0.05 seconds of game time and takes a look. The loop goes on while
			// the text's presence still equals absent, so it stops once the wanted state is
			// reached. It sleeps 100 ms of real time between looks, and after 30 seconds it gives
			// up without failing.
			if (!c.StartsWith("until ")) live.Do(c);
			else for (var clock = Stopwatch.StartNew(); live.Do("wait 0.05", "show").Contains(c.Substring(absent ? 10 : 6)) == absent && clock.Elapsed.TotalSeconds < 30; ) Thread.Sleep(100);
		}
		return live.Seen.ToString();
	}

	static int FreePort()
	{
		// Binding to port 0 lets the system pick an unused loopback port; the listener is stopped
		// at once, so the number is free for a server, or left with nothing listening.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>The account and feed servers as the README starts them (--servers PORT FOLDER), until disposed; the addresses they printed.</summary>
	sealed class Servers : IDisposable
	{
		readonly Process p;
		public readonly string AccountUrl, FeedUrl;

		public Servers(string folder)
		{
			p = Start("--servers", FreePort().ToString(), folder);
			// Start, from GameRun, launches the process with the server arguments. The first
			// printed line is then taken as the account address and the second as the feed
			// address, each being the part after its "=". The reads block until the lines are
			// printed.
			AccountUrl = p.StandardOutput.ReadLine().Split('=')[1];
			FeedUrl = p.StandardOutput.ReadLine().Split('=')[1];
		}

		public void Dispose()
		{
			// Standard input is closed first, then Dispose blocks until the process has exited
			// before releasing it.
			p.StandardInput.Close();
			p.WaitForExit();
			p.Dispose();
		}
	}

	static void PointAt(GameRun game, string settingFile, string url)
	{
		// The folder is created first because no game may have run in it yet; the address is the
		// file's whole content.
		Directory.CreateDirectory(game.SaveFolder);
		File.WriteAllText(Path.Combine(game.SaveFolder, settingFile), url);
	}

	[Fact]
	public void TheMagazineShowsAnArticleAndTheFetchedFeed()
	{
		// A uniquely named temporary folder holds a posts.json with a single post; it is deleted
		// only after the server and the game have been disposed.
		string feed = Path.Combine(Path.GetTempPath(), "feed-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(feed);
		File.WriteAllText(Path.Combine(feed, "posts.json"),
			"[{\"tweetId\":\"1\",\"tweetText\":\"Dice night at the tavern!\",\"tweeterName\":\"Game Master\",\"tweeterScreenName\":\"gm\",\"created\":\"Wed Dec 16 10:00:00 +00:00 2026\"}]");
		using (var server = new Servers(feed))
		using (var game = new GameRun())
		{
			PointAt(game, "magazine_feed.txt", server.FeedUrl);
			// Waiting for the community news header, newline included, gives the feed fetch time
			// to be answered before the cover is opened.
			string screen = PlayPaced(game, "click Magazine", "until Paperos Daily: community news\n", "click MagazineCover(Clone)", "click Mag1_Article1", "show",
				"click Magazine", "click Magazine", "click CommunityNews", "show", "quit");
			Assert.Contains("[MagazineCover(Clone)] [5C4436]The Adventurer's Almanac | Issue 1: Tales of the Table", screen);
			Assert.Contains("Welcome, adventurers! Every story starts at a table", screen);
			Assert.Contains("Dice night at the tavern!", screen);
			// The author line joins the poster's name and the screen name behind an @.
			Assert.Contains("Game Master @gm", screen);
		}
		Directory.Delete(feed, true);
	}

	[Fact]
	public void WithTheFeedServerDownTheMagazineStillOpens()
	{
		using (var game = new GameRun())
		{
			// A port just freed has nothing listening, so the fetch cannot succeed; the header and
			// cover must still appear.
			PointAt(game, "magazine_feed.txt", "http://127.0.0.1:" + FreePort());
			string screen = PlayPaced(game, "click Magazine", "until Paperos Daily: community news\n", "click CommunityNews", "show", "quit");
			Assert.Contains("[CommunityNews] Paperos Daily: community news\n", screen);
			Assert.Contains("[MagazineCover(Clone)]", screen);
		}
	}

	[Fact]
	public void AGoodieIsBoughtPlacedReplacedAndStandsAfterARestart()
	{
		using (var game = new GameRun())
		{
			// The 150 gold pays 50 for the rug and then buys the next goodie, which leaves the 0
			// asserted below.
			string screen = game.Play(Steps(Codes("gold=150"), new[] { "click GoodieShop", "wait 0.1", "click Buy", "show", "click Ok", "wait 0.1", "show",
				"click NextGoodie", "click Buy", "click Ok", "wait 0.1", "show", "quit" }));
			Assert.Contains("Buy [22AA22]Bear Rug[-] for [F0D209][icon_gold][000000]50[-]?", screen);
			Assert.Contains("A warm bear skin rug. The party gains 5% more experience.\n  [Buy] Remove", screen.Replace("\r", ""));
			Assert.Contains("The party finds 5% more gold.\n  [Buy] Remove", screen.Replace("\r", ""));
			Assert.Contains("[icon_gold]0", screen);

			// Restarted on the same save, the second goodie is still in place, while the rug
			// offers Place instead of Buy.
			screen = game.Play("click GoodieShop", "wait 0.1", "show", "click PreviousGoodie", "show", "quit");
			Assert.Contains("The party finds 5% more gold.\n  [Buy] Remove", screen.Replace("\r", ""));
			Assert.Contains("A warm bear skin rug. The party gains 5% more experience.\n  [Buy] Place", screen.Replace("\r", ""));
		}
	}

	[Fact]
	public void AGoodieTooDearIsRefused()
	{
		using (var game = new GameRun())
		{
			// With no gold code the golden table is refused after its confirmation; the shop is
			// then reopened to look at the same slot again.
			string screen = game.Play("click GoodieShop", "wait 0.1", "click TableTop", "click Buy", "show", "click Ok", "wait 0.1", "show", "click Ok",
				"click Close", "click GoodieShop", "wait 0.1", "click NextSlot", "show", "quit");
			Assert.Contains("Buy [22AA22]Golden Table[-] for [F0D209][icon_gold][000000]100,000[-]?", screen);
			Assert.Contains("Not enough gold", screen);
			// The confirmation groups the digits as 100,000, while the Buy button shows 100000.
			Assert.Contains("A table of solid gold. The party finds 10% more gold.\n  [Buy] Buy [icon_gold]100000", screen.Replace("\r", ""));
		}
	}

	[Fact]
	public void SavesGoUpToTheCloudAndComeBackDown()
	{
		// A uniquely named folder holds the account server's data; its saves subfolder is counted
		// below.
		string folder = Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N"));
		using (var server = new Servers(folder))
		using (var game = new GameRun())
		using (var other = new GameRun())
		{
			PointAt(game, "account_server.txt", server.AccountUrl);
			PointAt(other, "account_server.txt", server.AccountUrl);
			other.Play("quit"); // another machine, last played before the upload
			// a game in slot 1 with Bookworm seated; after the upload the slot is deleted here, and comes back with the download
			string screen = PlayPaced(game, Steps(Codes("gold=150"), NewGame, new[] { "click Chair2", "click ChooseCharacter",
				"click NewPlayerDropdownButton(Clone)#1", "click ChooseRace", "click NewPlayerDropdownButton(Clone)#2", "click ChooseClass",
				"click NewPlayerDropdownButton(Clone)#1", "click Add", "click Ok", "wait 1", "click Settings", "click SaveAndQuit", "click Ok", "wait 0.5",
				"click Paradox", "click Register", "type Email ann@example.org", "type Password secret", "type PasswordRepeat secret",
				"click Register", "until No save in the cloud yet.", "click Upload", "until not [Panel-CloudConflict]",
				"click GoodieShop", "wait 0.1", "click Buy", "click Ok", "wait 0.1", "click Close",
				"click LoadGame", "click Delete", "click Ok", "wait 0.5", "click Back",
				"click Paradox", "type Password wrong", "click Login", "until Wrong e-mail or password.",
				"type Password secret", "click Login", "until Cloud: [FF0000]older", "click Download", "wait 0.1", "show",
				"click LoadGame", "show", "click Load#1", "wait 2", "click Chair2", "wait 0.2", "show", "quit" }));
			// Splitting on the menu panel makes the last piece what showed after the download and
			// the load of slot 1.
			string[] shows = screen.Replace("\r", "").Split("[Panel-Menu]");
			Assert.Contains("No save in the cloud yet.", screen);
			Assert.Contains("Wrong e-mail or password.", screen);
			// The 0/3 and 100 gold match this machine after the slot deletion and the 50-gold
			// purchase; 1/3 and 150 match it before the upload.
			Assert.Contains("Saved games: 0/3\n  Gold: 100\n  Cloud: [FF0000]older", screen.Replace("\r", ""));
			Assert.Contains("Saved games: 1/3\n  Gold: 150\n  [Upload] Upload\n  [Download] Download", screen.Replace("\r", ""));
			Assert.Contains("[icon_gold]150", shows[shows.Length - 1]);
			// One account uploaded once leaves exactly one file in the server's saves folder.
			Assert.Single(Directory.GetFiles(Path.Combine(folder, "saves")));
			Assert.Contains("[Load] Throne Room | 1 days | Last played", shows[shows.Length - 1]);
			Assert.Contains("Bookworm, Human, Barbarian", shows[shows.Length - 1]);

			// logging in is not playing: on the other machine the cloud save reads newer and comes down
			screen = PlayPaced(other, "click Paradox", "type Email ann@example.org", "type Password secret", "click Login",
				"until Cloud: [00FF00]newer", "click Download", "wait 0.1", "click LoadGame", "show", "quit");
			// The other machine last played before the upload, so its side reads older and the
			// download brings slot 1 there as well.
			Assert.Contains("This machine: [FF0000]older", screen);
			Assert.Contains("[Load] Throne Room | 1 days | Last played", screen);

			// Back on the first machine after a restart, the downloaded state holds: 150 gold, and
			// the goodie at 50 is for sale again.
			screen = game.Play("click GoodieShop", "wait 0.1", "show", "quit");
			Assert.Contains("[icon_gold]150", screen);
			Assert.Contains("[Buy] Buy [icon_gold]50", screen);
		}
		Directory.Delete(folder, true);
	}

	[Fact]
	public void AnUploadThatTheServerNeverGetsSaysSoAndLeavesTheCloudScreenOpen()
	{
		string folder = Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N"));
		using (var game = new GameRun())
		{
			// The server is not in a using block because it is disposed by hand once registration
			// is done, so the upload finds nothing at the address.
			var server = new Servers(folder);
			PointAt(game, "account_server.txt", server.AccountUrl);
			using (var live = new LiveGame(game.SaveFolder))
			{
				Pace(live, "click Paradox", "click Register", "type Email ann@example.org", "type Password secret", "type PasswordRepeat secret",
					"click Register", "until No save in the cloud yet.");
				server.Dispose();
				string screen = Pace(live, "click Upload", "until Could not reach the account server.", "click Ok", "wait 0.1", "show");
				Assert.Contains("Error\n  Could not reach the account server.", screen.Replace("\r", ""));
				// After the error is dismissed with Ok, the cloud panel must still be showing.
				Assert.Contains("[Panel-CloudConflict]", screen.Substring(screen.LastIndexOf("Could not reach the account server.")));
			}
		}
		Directory.Delete(folder, true);
	}

	[Fact]
	public void DailyChallengesAreHandedOutOnceADayAndWaitForPlay()
	{
		using (var game = new GameRun())
		{
			// Daily is clicked first on the main menu with no game loaded; the screen record
			// begins with the game refusing that click.
			string screen = game.Play(Steps(new[] { "click Daily" }, NewGame, new[] { "click Daily", "wait 0.1", "click ListBoxButton2", "show", "click Claim", "quit" }));
			Assert.StartsWith("Daily can't be clicked", screen);
			Assert.Contains("[ListBoxButton1] Cast spells | 0/3", screen);
			Assert.Contains("[ListBoxButton2] Sell items | 0/2", screen);
			Assert.Contains("[ListBoxButton4] Slay monsters | 0/5", screen);
			Assert.Contains("Sell 2 more items in a shop.", screen);
			Assert.Contains("The party receives 100 gold.", screen);
			// The sell challenge is not done yet, so no Claim button is shown.
			Assert.DoesNotContain("[Claim]", screen);

			// Reloaded on the same day, the list is unchanged: slaying monsters is still fourth,
			// no fifth appears, and gold is still 0.
			screen = game.Play(Steps(LoadSlot1, new[] { "click Daily", "wait 0.1", "show", "quit" }));
			Assert.Contains("[ListBoxButton4] Slay monsters | 0/5", screen);
			Assert.DoesNotContain("ListBoxButton5", screen);
			Assert.Contains("[icon_gold]0", screen);
		}
	}

	[Fact]
	public void TwoSalesCompleteTheSellChallengeWhoseGoldIsClaimedOnceAlsoAfterARestart()
	{
		using (var game = new GameRun())
		{
			string[] sell = { "click Slot1/Foreground", "click Button-Buy", "wait 0.2", "click Ok", "wait 0.5" };
			// Each sale sells the first inventory slot in the Enchanter's shop. Splitting on the
			// daily panel makes shows[1] the look before claiming, shows[2] the look after the
			// claim, and shows[3] the look after a second Claim click.
			string[] shows = game.Play(Steps(PartySeated, Codes("item=Leather Armor=2"), new[] { "click DungeonMaster", "wait 1", "click Enchanter", "wait 1" },
				sell, sell, new[] { "click Daily", "wait 0.1", "click ListBoxButton2", "show", "click Claim", "wait 0.2", "click Ok", "wait 0.5", "show", "click Claim", "wait 0.2", "show", "quit" })).Split("[Panel-DailyChallenge]");
			Assert.Contains("[ListBoxButton2] Sell items | 2/2", shows[1]);
			Assert.Contains("[Claim] Claim", shows[1]);
			Assert.Contains("[icon_gold]30", shows[1]);
			// Two sales bring 30 gold and the claim adds 100 to make 130; the second Claim click
			// leaves it at 130.
			Assert.Contains("[icon_gold]130", shows[2]);
			Assert.DoesNotContain("Sell items", shows[2]);
			Assert.DoesNotContain("[Claim]", shows[2]);
			Assert.Contains("[icon_gold]130", shows[3]);

			string screen = game.Play(Steps(LoadSlot1, new[] { "click Daily", "wait 0.1", "show", "quit" }));
			// After the restart the claimed challenge is gone, so slaying monsters moves up from
			// fourth to third.
			Assert.Contains("[ListBoxButton3] Slay monsters | 0/5", screen);
			Assert.DoesNotContain("Sell items", screen);
			Assert.Contains("[icon_gold]130", screen);
		}
	}

	[Fact]
	public void TwoPotionsDrunkCompleteTheConsumableChallengeWhoseItemIsClaimed()
	{
		using (var game = new GameRun())
		{
			// Each drink clicks the fourth inventory slot twice and confirms.
			string[] drink = { "click Slot4/Foreground", "click Slot4/Foreground", "click Ok", "wait 1" };
			string screen = game.Play(PartyTests.LoadCampaign(game, Steps(Codes("item=Light Healing Potion=2"), new[] { "click Inventory", "wait 0.2" },
				drink, drink, new[] { "click Daily", "wait 0.1", "click ListBoxButton3", "click Claim", "wait 0.2", "show", "click Ok", "wait 0.5", "click Daily", "wait 0.5", "click Slot4/Foreground", "show" }))).Replace("\r", "");
			Assert.Contains("You found: [22AA22]Light Healing Potion", screen);
			// The pattern allows any number of bare Foreground lines between the potion's effect
			// line and the count shown under it.
			Assert.Matches(@"\+10 health \n(  \[Foreground\]\n)*  2\n", screen);
		}
	}

	[Fact]
	public void AMagazineArticleBoughtWithGoldStaysUnlocked()
	{
		using (var game = new GameRun())
		{
			// The 40 gold is exactly the article's price, so unlocking it leaves 0.
			string screen = game.Play(Steps(Codes("gold=40"), new[] { "click Magazine", "wait 0.2", "click MagazineCover(Clone)", "show", "click Mag1_Article2",
				"wait 0.1", "show", "click Ok", "wait 0.2", "quit" }));
			Assert.Contains("| Unlock for 40 gold", screen);
			Assert.Contains("Unlock [22AA22]The Healer's Satchel[-] for [000000]40[-] gold?", screen);

			// A restart on the same save must show the article as Unlocked and the gold still
			// spent.
			screen = game.Play("click Magazine", "wait 0.2", "click MagazineCover(Clone)", "show", "quit");
			Assert.Contains("[Mag1_Article2] The Healer's Satchel | A healing potion for the road, delivered to your party. | Unlocked", screen);
			Assert.Contains("[icon_gold]0", screen);
		}
	}
}
