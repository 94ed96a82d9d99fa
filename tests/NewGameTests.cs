using System.IO;
using Xunit;

public class NewGameTests
{
	// New game: the slots, slot 1, the intro's first line, skip the intro, call the dungeon master.
	static readonly string[] NewGameInSlot1 = { "click NewGame", "show", "click Load#1", "wait 8", "show", "click SkipIntro", "wait 2", "click DungeonMaster", "wait 1", "show" };

	[Fact]
	public void NewGameInAnEmptySlotRunsTheIntroAndReachesTheDungeonMasterMenu()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(NewGameInSlot1);
			Assert.Contains("[Panel-OverrideGame]", screen);
			Assert.Contains("Welcome, adventurer!", screen);
			Assert.Contains("[Button] Next", screen);
			Assert.Contains("[Panel-Master]", screen);
			Assert.Contains("Tap an empty chair to seat a player", screen);
			Assert.Contains("[Chair2]", screen);
			Assert.True(File.Exists(Path.Combine(game.SaveFolder, "campaign0.sav")));
		}
	}

	[Fact]
	public void TheIntroGoesOnLineByLineWhenNextIsClicked()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("click NewGame", "click Load#1", "wait 8", "click Panel-GoToNextChat/Button", "wait 0.5", "show");
			Assert.Contains("One shot? I brought my level 99 paladin for this!", screen);
		}
	}

	[Fact]
	public void LoadGameListsTheSavedCampaignAfterARestartAndContinuesIt()
	{
		using (var game = new GameRun())
		{
			game.Play(NewGameInSlot1);
			string screen = game.Play("click LoadGame", "show", "click Load#1", "wait 2", "show");
			Assert.Contains("[Load] Throne Room | 1 days | Last played", screen);
			Assert.Contains("[Load] Empty slot", screen);
			Assert.Contains("[Panel-Master]", screen);
			Assert.DoesNotContain("Welcome, adventurer!", screen);
		}
	}

	[Fact]
	public void ANewGameOnAUsedSlotAsksFirstAndDeletingASaveRemovesIt()
	{
		using (var game = new GameRun())
		{
			game.Play(NewGameInSlot1);
			string screen = game.Play("click NewGame", "click Load#1", "show", "click Cancel", "wait 0.2", "show");
			Assert.Contains("This slot holds a saved game. It will be lost for good. Go on?", screen);
			Assert.DoesNotContain("Welcome, adventurer!", screen);
			Assert.True(File.Exists(Path.Combine(game.SaveFolder, "campaign0.sav")));

			screen = game.Play("click LoadGame", "click Delete", "click Ok", "wait 0.5", "show");
			Assert.DoesNotContain("Throne Room", screen);
			Assert.False(File.Exists(Path.Combine(game.SaveFolder, "campaign0.sav")));
		}
	}
}
