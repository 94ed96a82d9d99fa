using System.IO;
using System.Security.Cryptography;
using System.Text;
using SaveData;
using Xunit;
using static GameRun;

public class WorldTests
{
	// Quest menu: pick the n-th quest of the list and start it.
	static string[] Pick(int n)
	{
		return new[] { "click DungeonMaster", "wait 1", "click Quest", "wait 1", "show", "click ListBoxButton" + n, "click Create", "wait 1", "show" };
	}

	static readonly string[] OpenQuest = { "click DungeonMaster", "wait 1", "click Quest", "wait 2" };

	[Fact]
	public void AQuestIsTalkedThroughWithAChoiceAndDeliveredAnotherRestartsAndIsAbandoned()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Steps(TutorialSkipped,
				Pick(2), new[] { "click Button", "wait 1", "show", "click Button", "wait 1", "click Button", "wait 1", "show",
					"click Option(Clone)#1", "wait 1", "click Button", "wait 1", "show", "click Button", "wait 1", "show", "click Button", "wait 1", "show", "click Continue", "wait 2" },
				Pick(2), new[] { "click Button", "wait 2", "show", "click Ok", "wait 1" },
				OpenQuest, new[] { "click Button", "wait 1", "show", "click Accept", "wait 1", "show", "click Button", "wait 2", "click Ok", "wait 1" },
				OpenQuest, new[] { "click Button", "wait 1", "click Abandon", "wait 1", "show", "click Ok", "wait 1", "click Quest", "wait 1", "show" }));
			// the tutorial, skipped by its option, is delivered with its reward
			Assert.Contains("We know how to fight. Skip it.", screen);
			// the side quest: clicking goes on line by line, the option picks the branch, the branch is delivered
			Assert.Contains("[ListBoxButton2] The Crossroads", screen);
			Assert.Contains("A messenger bursts into the throne room.", screen);
			Assert.Contains("[Option(Clone)] The east road, to the hermit", screen);
			Assert.Contains("The old hermit shares his tea and his stories, and thanks you with a few coins.", screen);
			Assert.DoesNotContain("The travellers share their camp", screen);
			Assert.Contains("The hermit thanks you for the company and rewards you.", screen);
			Assert.Equal(2, Count(screen, "Quest complete!"));
			// the toll cannot be paid: the quest fails, restarts from its first line, and is abandoned
			Assert.Contains("You cannot pay the toll.", screen);
			Assert.Contains("The quest failed. Try again?", screen);
			Assert.Equal(2, Count(screen, "The royal toll keeper sells passes for the bridges: 500 gold."));
			Assert.Contains("Abandon [11AA00]The Royal Toll [-]?", screen);
			string after = screen.Substring(screen.LastIndexOf("[Panel-QuestCreate]"));
			Assert.Contains("] The Royal Toll", after);
			Assert.DoesNotContain("The Crossroads", after);
		}
	}

	[Fact]
	public void TravelIsRefusedWithoutGoldPaidWithItArrivesAndIsKeptAfterLoad()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play(Steps(TutorialSkipped,
				new[] { "click DungeonMaster", "wait 1", "click Map", "wait 1", "click Place_SteamFlats", "click Travel", "wait 1", "show", "click Ok", "wait 1", "click Panel-Map/Close", "wait 1", "click DungeonMaster", "wait 1" },
				// two small quests pay for the journey
				Pick(2), new[] { "click Button", "wait 1", "click Button", "wait 1", "click Button", "wait 1", "click Option(Clone)#1", "wait 1",
					"click Button", "wait 1", "click Button", "wait 1", "click Button", "wait 1", "click Continue", "wait 2" },
				Pick(3), new[] { "click Button", "wait 2" }, OpenQuest, new[] { "click Continue", "wait 2" },
				Pick(3), new[] { "click Button", "wait 1", "show", "click Accept", "wait 1", "click Place_SteamFlats", "click Travel", "wait 1", "show", "wait 3", "show" }));
			Assert.Contains("[Place_SteamFlats] Steam Flats [icon_gold]5", screen);
			int refused = screen.IndexOf("[Panel-Question(Clone)]");
			Assert.True(refused > 0);
			Assert.DoesNotContain("Travelling to Steam Flats", screen.Substring(0, refused));
			Assert.Contains("Travel to [00CC00]Steam Flats[-].", screen);
			Assert.Contains("Travelling to Steam Flats", screen);
			string arrived = screen.Substring(screen.LastIndexOf("Travelling to Steam Flats"));
			Assert.Contains("[Panel-Background]\n  Steam Flats", arrived.Replace("\r", ""));
			Assert.Contains("[Search] Search", arrived);
			Assert.Contains("[icon_gold]0", arrived);

			// the campaign, read back from its save, is at the Steam Flats
			screen = game.Play("click LoadGame", "wait 1", "show");
			Assert.Contains("[Load] Steam Flats |", screen);
		}
	}

	[Fact]
	public void AfterAnEncounterOnArrivalIsWonTheMasterOpensAgain()
	{
		using (var game = new GameRun())
		{
			// journeys back and forth until monsters wait on arrival; the party, level 5 at full health and rolling 20s, beats them
			string[] fight = Steps(Round(6, "click Attack button", "wait 0.5", "click MonsterSlot1", "click MonsterSlot2", "click MonsterSlot3", "wait 3"),
				new[] { "show", "click Panel-Victory/Continue", "wait 3", "click Panel-GoToNextChat/Button", "wait 2", "click DungeonMaster", "wait 1", "show" });
			// the master's menu is open after a quiet journey, closed after a battle
			string[] map = { "click Map", "wait 1", "click DungeonMaster", "wait 1", "click Map", "wait 1" };
			string screen = game.Play(Steps(PartySeated, Codes("gold=500", "level=5", "health=100", "dice=20", "place=Place_SteamFlats"), Round(20,
				Steps(map, new[] { "click Place_ThroneRoom", "click Travel", "wait 4" }, fight, map, new[] { "click Place_SteamFlats", "click Travel", "wait 4" }, fight))));
			Assert.Contains("[Panel-Victory]", screen);
			string won = screen.Substring(screen.IndexOf("[Panel-Victory]"));
			Assert.Contains("[Panel-Master]", won);
		}
	}

	// A save file as the game wrote it, read with the save manager's key (here, so that no other test's key is in the way).
	static T Read<T>(string folder, string file)
	{
		byte[] phrase = Encoding.UTF8.GetBytes("table top save files");
		using (var aes = Aes.Create())
		using (var stream = new CryptoStream(File.OpenRead(Path.Combine(folder, file)), aes.CreateDecryptor(SHA256.HashData(phrase), MD5.HashData(phrase)), CryptoStreamMode.Read))
			return ProtoBuf.Serializer.Deserialize<T>(stream);
	}

	[Fact]
	public void ASearchPaysItsCostAndFindsTheCluesAndThePlacesSecretsAndARollOfTwentyUnlocksLuckyInBothSaves()
	{
		using (var game = new GameRun())
		{
			// the game's own codes: gold for the search, every die a 20, the party at the Steam Flats
			string screen = game.Play(Steps(PartySeated, Codes("gold=50", "dice=20", "place=Place_SteamFlats"), new[] {
				"click DungeonMaster", "wait 1", "click Search", "wait 1", "show", "click Panel-Search/Search", "wait 6", "show" }));
			string before = screen.Substring(screen.IndexOf("[Panel-Search]")), after = screen.Substring(screen.LastIndexOf("[Panel-Search]"));
			Assert.Contains("Clues: 0/1", before);
			Assert.Contains("[Search] Search (5 gold)", before);
			Assert.Contains("Clues: 1/1", after);
			Assert.Contains("Lost Purse", after);
			// 50, less the search, and the purse's 30
			Assert.Contains("[icon_gold]75", after);
			// the search's roll of 20 is counted in the shared save and the campaign's
			Assert.True(Read<General>(game.SaveFolder, "general.sav").Achievements.Progress[AchievementID.Lucky] >= 1);
			Assert.True(Read<SaveData.Campaign>(game.SaveFolder, "campaign0.sav").Achievements.Progress[AchievementID.Lucky] >= 1);
		}
	}

	[Fact]
	public void ASecretEncounterLosesOneStageWinsTheOtherResumesAfterLoadAndIsRecordedCompleted()
	{
		using (var game = new GameRun())
		{
			// the trigger's iron ore, every die a 1, at the Steam Flats: the dungeon master opens the hermit's encounter
			string first = game.Play(Steps(PartySeated, Codes("item=Iron Ore", "dice=1", "place=Place_SteamFlats"), new[] {
				"click DungeonMaster", "wait 2", "show", "click Button", "wait 2", "click Button", "wait 7", "show", "click Button", "wait 2", "show" }));
			// the roll is lost, the second stage is reached; the game ends there
			Assert.Contains("A hermit spots the iron ore in your pack", first);
			Assert.Contains("You stumble into a scalding spring.", first);
			Assert.DoesNotContain("The hermit pays in gold.", first);
			Assert.Contains("\"One more thing:", first.Substring(first.LastIndexOf("[Panel-ChatBalloon")));

			// loaded, the encounter resumes at its second stage, which is won, and ends
			string second = game.Play(Steps(LoadSlot1, new[] { "show", "click SecretEncounter", "wait 2", "show",
				"click Button", "wait 2", "show", "click Button", "wait 2", "show", "click Ok", "wait 2", "click Button", "wait 3", "show", "click Continue", "wait 3" }));
			Assert.Contains("[SecretEncounter] Encounter", second);
			Assert.DoesNotContain("A hermit spots", second);
			Assert.DoesNotContain("Find my spectacles", second);
			Assert.Contains("\"One more thing:", second);
			Assert.Contains("The hermit hands you a lump of iron ore.", second);
			Assert.Contains("You found: Iron Ore", second);
			Assert.Contains("Loot: Lucky Charm", second);

			// the campaign save has it completed: loaded again, with the ore still in the pack, it is not offered again
			string third = game.Play(Steps(LoadSlot1, new[] { "show", "wait 2", "show" }));
			Assert.Contains("[Search] Search", third);
			Assert.DoesNotContain("[SecretEncounter]", third);
			Assert.DoesNotContain("hermit", third);
		}
	}

	[Fact]
	public void ASlayQuestCountsItsKillsAndIsDeliveredBackAtItsDeliveryPlace()
	{
		using (var game = new GameRun())
		{
			// the goblin quest, with the game's codes for the fares and every die a 20: to the Steam Flats, two goblins slain, back to the throne room
			string screen = game.Play(Steps(TutorialSkipped, Codes("gold=50", "dice=20"),
				Pick(1), new[] { "click Button", "wait 2", "click Accept", "wait 1", "click Place_SteamFlats", "click Travel", "wait 4", "click Quest", "wait 2", "show",
					"click Accept", "wait 1", "click AddMonster", "wait 0.5", "click AddMonster", "wait 0.5", "click StartBattle", "wait 3" },
				Round(4, "click Attack button", "click MonsterSlot1", "click MonsterSlot2", "wait 4"),
				new[] { "click Panel-Victory/Continue", "wait 3", "click DungeonMaster", "wait 1", "click Quest", "wait 2", "show", "click Button", "wait 2", "show",
					"click Accept", "wait 1", "click Place_ThroneRoom", "click Travel", "wait 4", "click Quest", "wait 2", "show", "click Button", "wait 2", "show" }));
			Assert.Contains("Slay [00CC00]2[-] more [00CC00]Goblins[-].", screen);
			Assert.Contains("That should teach them. Back to the throne room!", screen);
			Assert.Contains("Travel to [00CC00]Throne Room[-].", screen);
			string delivered = screen.Substring(screen.LastIndexOf("Travel to [00CC00]Throne Room[-]."));
			// its End chat, then the reward
			Assert.Contains("The realm is safe again. Your campaign is complete!", delivered);
			Assert.Contains("Quest complete!", delivered);
		}
	}
}
