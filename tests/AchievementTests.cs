using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SaveData;
using Xunit;

public class AchievementTests
{
	// A save file as the game wrote it, read with the save manager's key (here, so that no other test's key is in the way).
	static T Read<T>(string folder, string file)
	{
		byte[] phrase = Encoding.UTF8.GetBytes("table top save files");
		using (var aes = Aes.Create())
		using (var stream = new CryptoStream(File.OpenRead(Path.Combine(folder, file)), aes.CreateDecryptor(SHA256.HashData(phrase), MD5.HashData(phrase)), CryptoStreamMode.Read))
			return ProtoBuf.Serializer.Deserialize<T>(stream);
	}

	[Fact]
	public void ARollOfTwentyUnlocksLuckyInBothSavesWhichIsNotReportedToASocialServiceNobodyIsSignedInTo()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("click NewGame", "click Load#1", "wait 8", "click SkipIntro", "wait 3",
				"click Chair2", "wait 1", "click Add", "wait 1", "click Ok", "wait 3", "click Chair4", "wait 1", "click Add", "wait 1", "click Ok", "wait 3",
				"click Settings", "type CodeField gold=50", "click Redeem", "wait 0.1", "click Ok", "type CodeField dice=20", "click Redeem", "wait 0.1", "click Ok",
				"type CodeField place=Place_SteamFlats", "click Redeem", "wait 0.1", "click Ok", "click Close", "wait 3",
				"click DungeonMaster", "wait 1", "click Search", "wait 1", "click Panel-Search/Search", "wait 6", "show", "quit");
			Assert.Contains("Clues: 1/1", screen);
			Assert.True(Read<General>(game.SaveFolder, "general.sav").Achievements.Progress[AchievementID.Lucky] >= 1);
			Assert.True(Read<SaveData.Campaign>(game.SaveFolder, "campaign0.sav").Achievements.Progress[AchievementID.Lucky] >= 1);
			Assert.DoesNotContain("ReportProgress", game.Log);
		}
	}

	[Fact]
	public void NobodyIsSignedInSoTheMenuHidesAchievementsAndLeaderboardsAndTheServiceRefusesToShowThem()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("show", "click Settings", "type CodeField achievements=show", "click Redeem", "wait 0.1", "show", "quit");
			Assert.Contains("[LoadGame] Load Game", screen);
			Assert.DoesNotContain("[Achievements]", screen);
			Assert.DoesNotContain("[Leaderboards]", screen);
			Assert.Contains("Your cheat has been used, enjoy.", screen);
			Assert.Contains("ShowAchievementsUI can only be called after authentication.", game.Log);
		}
	}
}
