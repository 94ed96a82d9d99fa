/*
 * Tests creating, loading, overwriting and deleting campaigns through GameRun, checking the
 * printed screens and the save files in the run's folder. Every GameRun owns one fresh save
 * folder, so a second Play on the same instance is a restart that finds the first run's saves in
 * place. The last test does not start the game; it calls the save classes in this process instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SaveData;
using Xunit;
using static GameRun;

public class NewGameTests
{
	// New game: the slots, slot 1, the intro's first line, skip the intro, call the dungeon master.
	static readonly string[] NewGameInSlot1 = { "click NewGame", "show", "click Load#1", "wait 8", "show", "click SkipIntro", "wait 2", "click DungeonMaster", "wait 1", "show" };

	[Fact]
	public void NewGameInAnEmptySlotRunsTheIntroAndReachesTheDungeonMasterMenu()
	{
		using (var game = new GameRun())
		{
			// Load#1 is the first slot, and its save is named campaign0.sav, which is what the
			// file check below looks for.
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
	public void PlayedWithoutSkippingTheIntroFightsTarraskyyThenSeatsThePartyForTheTutorial()
	{
		using (var game = new GameRun())
		{
			// next prints the screen and clicks past one line of talk. attack chooses Attack,
			// targets the first monster slot, waits out the turn, then clicks past two more lines.
			var next = new[] { "show", "click Panel-GoToNextChat/Button", "wait 1" };
			var attack = new[] { "click Attack button", "click MonsterSlot1", "wait 3" }.Concat(next).Concat(next).ToArray();
			// Steps joins the parts into one flat list: 20 lines of intro, 4 attack rounds, 14
			// more lines, then PartySeated, then the quest menu. Skip(NewGame.Length) drops the
			// new-game clicks that PartySeated starts with, because this run has already started
			// its game without skipping the intro.
			string screen = game.Play(Steps(new[] { "click NewGame", "click Load#1", "wait 8" }, Round(20, next),
				Round(4, attack), Round(14, next),
				PartySeated.Skip(NewGame.Length), new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "show" }));
			// the intro goes on line by line as Next is clicked
			Assert.Contains("One shot? I brought my level 99 paladin for this!", screen);
			Assert.Contains("ROAAAR! Who dares wake the Tarraskyy?", screen);
			Assert.Contains("[Attack button] Attack", screen);
			Assert.Contains("Enough! Now you face my true strength!", screen);
			Assert.Contains("Tap an empty chair to make your first hero, then call on me to begin.", screen);
			Assert.Contains("Paper gangsters are up to no good in the throne room!", screen);
			// A line of the game's error output that starts with exception fails the test, unless
			// it contains Could not connect.
			Assert.DoesNotContain(game.Log.Split('\n'), L => L.StartsWith("exception") && !L.Contains("Could not connect"));
		}
	}

	[Fact]
	public void LoadGameListsTheSavedCampaignAfterARestartAndContinuesIt()
	{
		using (var game = new GameRun())
		{
			// The first run only creates the save. The second start on the same folder is the
			// restart that must list it.
			game.Play(NewGameInSlot1);
			string screen = game.Play(Steps(LoadSlot1, new[] { "show" }));
			// The used slot is listed by place and days played, and at least one other slot shows
			// Empty slot.
			Assert.Contains("[Load] Throne Room | 1 days | Last played", screen);
			Assert.Contains("[Load] Empty slot", screen);
			Assert.Contains("[Panel-Master]", screen);
			Assert.DoesNotContain("Welcome, adventurer!", screen);
		}
	}

	[Fact]
	public void ASlotSavedMidQuestLoadsWithThatQuestGoingOn()
	{
		using (var game = new GameRun())
		{
			// The first run ends with the first listed quest created after the tutorial. The
			// second run loads slot 1 and opens the quest panel to find that quest still running.
			game.Play(Steps(TutorialSkipped, new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "click ListBoxButton1", "click Create", "wait 1" }));
			string screen = game.Play(Steps(LoadSlot1, new[] { "click Quest", "wait 1", "show" }));
			Assert.Contains("The goblins of the Steam Flats grow bold. Slay two of them.", screen);
		}
	}

	[Fact]
	public void ANewGameOnAUsedSlotAsksFirstAndDeletingASaveRemovesIt()
	{
		using (var game = new GameRun())
		{
			game.Play(NewGameInSlot1);
			// Cancel on the overwrite question must leave the intro unstarted and the old
			// campaign0.sav in place.
			string screen = game.Play("click NewGame", "click Load#1", "show", "click Cancel", "wait 0.2", "show");
			Assert.Contains("This slot holds a saved game. It will be lost for good. Go on?", screen);
			Assert.DoesNotContain("Welcome, adventurer!", screen);
			Assert.True(File.Exists(Path.Combine(game.SaveFolder, "campaign0.sav")));

			// Delete then Ok on the load list removes both the listed campaign and its file.
			screen = game.Play("click LoadGame", "click Delete", "click Ok", "wait 0.5", "show");
			Assert.DoesNotContain("Throne Room", screen);
			Assert.False(File.Exists(Path.Combine(game.SaveFolder, "campaign0.sav")));
		}
	}

	[Fact]
	public void BothSaveKindsAreWrittenEncryptedAndReadBackWholeAlsoInACollection()
	{
		// The save classes run in this process here. The engine's data path points at a fresh temp
		// folder, and the crypto setup gets a 32-byte array (values 1 to 32) and a 16-byte array
		// (values 7 to 22).
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		UnityEngine.Application.persistentDataPath = folder;
		FileFunctions.InitCrypto(Enumerable.Range(1, 32).Select(X => (byte)X).ToArray(), Enumerable.Range(7, 16).Select(X => (byte)X).ToArray());
		try
		{
			// Fields of both save kinds are set away from their defaults, including lists, a
			// dictionary, a nested quest and items inside a character. A field lost on the round
			// trip then shows up as a difference in the JSON.
			var general = General.Create("general.sav");
			general.Gold = 1234;
			general.LanguagePreference = "French";
			general.SaveGameNames[1] = "campaign1.sav";
			general.LastPlayedSaveGameIndex = 1;
			general.AllTimeCompletedQuests.Add("C1MQ01_Tutorial");
			general.Goodies.UnlockedGoodies.Add("Rug_Dragon");
			var campaign = SaveData.Campaign.Create("campaign1.sav", 1);
			campaign.Place = "Place_OldMine";
			campaign.IntroShown = true;
			campaign.CampaingDuration = 7;
			campaign.CurrentQuest = new SaveData.Quest { Name = "C1MQ01_Goblins", State = QuestState.MidQuest, CurrentHowMany = 2 };
			campaign.Inventory.Add(new SaveData.Item { Name = "Light Healing Potion", Quantity = 3 });
			var jock = new SaveData.Character { CharacterName = "Player-Jock", ClassName = "Barbarian", Level = 4, Health = 20, Position = 1 };
			jock.Weapons.Add(new SaveData.Item { Name = "Iron Sword", Charm = "Fire Charm", EnchantmentLevel = 2, Quantity = 1 });
			jock.SkillLevels.AddRange(new[] { 2, 1 });
			campaign.TableCharacters.Add(jock);
			campaign.PlacesVisited["Place_OldMine"] = 3;

			general.SaveToDisk();
			campaign.SaveToDisk();
			// The place name must not appear in the raw bytes of the campaign file, read as UTF-8.
			Assert.DoesNotContain("Place_OldMine", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(folder, "campaign1.sav"))));
			// Comparing the Json.NET text of the saved object and the object read back checks
			// every serialised field at once, without needing an equality method on the save
			// classes.
			Assert.Equal(JsonConvert.SerializeObject(general), JsonConvert.SerializeObject(FileFunctions.ReadFromFile<General>("general.sav")));
			Assert.Equal(JsonConvert.SerializeObject(campaign), JsonConvert.SerializeObject(FileFunctions.ReadFromFile<SaveData.Campaign>("campaign1.sav")));

			var packed = new MemoryStream();
			// Both files are packed into one stream and unpacked from a new stream over its bytes,
			// so reading starts at position zero. Single fails unless the collection holds exactly
			// one campaign.
			FileFunctions.PackFileCollection(packed, new List<string> { "general.sav", "campaign1.sav" });
			var collection = FileFunctions.UnpackFileCollection(new MemoryStream(packed.ToArray()));
			Assert.Equal(JsonConvert.SerializeObject(general), JsonConvert.SerializeObject(collection.general));
			Assert.Equal(JsonConvert.SerializeObject(campaign), JsonConvert.SerializeObject(collection.campaigns.Single()));
		}
		finally
		{
			// Runs even when an assertion fails, so the temp folder never outlives the test.
			Directory.Delete(folder, true);
		}
	}
}
