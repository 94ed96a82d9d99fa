/*
 * Counts player progress toward achievements and reports unlocks and a kill-count score through
 * Unity's Social API. Init subscribes the static handlers to StatsCenter events and fills
 * achievementMap with per-platform IDs. Each handler adds to the stored counters through
 * IncrementAchievementProgress and checks its condition; most then call ReportAchievement, which
 * looks up the ID for the current platform. Counters live in the shared save and, while one is
 * loaded, also in the campaign save; GetProgressType picks which of the two a check reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SaveData;
using Platform = Jalriria.Platform;

public static class KoPP2Achievements
{
	/// <summary>
	/// Global counters are read from the shared save, Campaign counters from the current campaign
	/// save.
	/// </summary>
	enum ProgressType
	{
		Global,
		Campaign
	}

	/// <summary>
	/// Set once in Init and used by GetAchievementID to pick the platform's ID.
	/// </summary>
	static Platform																currentPlatform;
	static Dictionary<AchievementID, Dictionary<Platform, string>>				achievementMap = new Dictionary<AchievementID, Dictionary<Platform, string>>();

	public static void															Init()
	{
		// The map is filled at the end of Init, so a second call returns here instead of
		// subscribing every handler twice.
		if (achievementMap.Count > 0) return;
		currentPlatform = Helper.GetPlatform();

		StatsCenter.KilledMonsterEvent += StatsCenter_KilledMonsterEvent;
		StatsCenter.CharacterLeveledEvent += StatsCenter_CharacterLeveledEvent;
		StatsCenter.SuddenDeathEvent += StatsCenter_SuddenDeathEvent;
		StatsCenter.CraftItemSucceededEvent += StatsCenter_CraftItemSucceededEvent;
		StatsCenter.AllSearchCluesFoundEvent += StatsCenter_AllSearchCluesFoundEvent;
		StatsCenter.PartyGainedNewItemEvent += StatsCenter_PartyGainedNewItemEvent;
		StatsCenter.ModifiedCharacterEvent += StatsCenter_ModifiedCharacterEvent;
		StatsCenter.AddedNewCharacterEvent += StatsCenter_AddedNewCharacterEvent;
		StatsCenter.SkillUpgradedEvent += StatsCenter_SkillUpgradedEvent;
		StatsCenter.UnlockedGoodieEvent += StatsCenter_UnlockedGoodieEvent;
		StatsCenter.EquippedItemEvent += StatsCenter_EquippedItemEvent;
		StatsCenter.GameCompletedEvent += StatsCenter_GameCompletedEvent;
		StatsCenter.WonBossFightEvent += StatsCenter_WonBossFightEvent;
		StatsCenter.FirstVisitToPlaceEvent += StatsCenter_FirstVisitToPlaceEvent;
		StatsCenter.SpentGoldEvent += StatsCenter_SpentGoldEvent;
		StatsCenter.RolledDiceEvent += StatsCenter_RolledDiceEvent;
		StatsCenter.EndedQuestEvent += StatsCenter_EndedQuestEvent;
		StatsCenter.BoughtMagArticleEvent += StatsCenter_BoughtMagArticleEvent;
		StatsCenter.DungeonCompletedEvent += StatsCenter_DungeonCompletedEvent;

		AchievementIdMapping();
	}

	/// <summary>
	/// Thresholds used by ConfirmAchievementsGranted; anything not listed needs one increment.
	/// </summary>
	static int GetRequiredProgress(AchievementID id)
	{
		switch (id)
		{
			case AchievementID.TheBigSpender:		return 9001;
			case AchievementID.FengShuiMaster:		return 5;
			case AchievementID.Collector:			return 10;
			case AchievementID.ImJustLooking:			return 5;
			default:								return 1;
		}
	}

	/// <summary>
	/// ImJustLooking and Collector are judged by the campaign counter, which counts only what
	/// happened while the current campaign save was loaded.
	/// </summary>
	static ProgressType GetProgressType(AchievementID id)
	{
		switch (id)
		{
			case AchievementID.ImJustLooking:			return ProgressType.Campaign;
			case AchievementID.Collector:			return ProgressType.Campaign;
			default:								return ProgressType.Global;
		}
	}

	public static void															ConfirmAchievementsGranted()
	{
		// Mapped achievements are checked again against the stored counters, so ones earned while
		// ReportAchievement skipped reporting (no Social.Active or no authenticated user) are sent
		// now. Campaign-type counters read 0 when no campaign save is loaded.
		foreach (AchievementID id in achievementMap.Keys)
		{
			if (id == AchievementID.MonstersKilled) //hardcode check to avoid clutter, this achievement does not work with this
				continue;

			if (GetAchievementProgress(id, GetProgressType(id)) >= GetRequiredProgress(id))
			{
				ReportAchievement(id);
			}
		}
	}

	#region Stats Handlers

	static void	StatsCenter_BoughtMagArticleEvent(MagazineInfo.Article article)
	{
		// Only the first content entry of a character-class article is compared with ClassWarlock.
		if (article.contentType == MagazineInfo.Article.ContentType.CharacterClass && article.content.Count > 0 && article.content[0] == "ClassWarlock")
		{
			IncrementAchievementProgress(AchievementID.ClassWarlock, 1);
			ReportAchievement(AchievementID.ClassWarlock);
		}
	}

	static void	StatsCenter_EndedQuestEvent(Quest quest)
	{
		// Runs on every ended quest, whatever the quest. Each unlocked Barbarian or Ninja class
		// found adds one more to its counter and reports again.
		foreach (CharacterClass cclass in GameLibrary.Instance.playersClass)
		{
			if (cclass.gameObject.name == "ClassBarbarian" && cclass.IsUnlocked)
			{
				IncrementAchievementProgress(AchievementID.ClassBarbarian, 1);
				ReportAchievement(AchievementID.ClassBarbarian);
			}
			else if (cclass.gameObject.name == "ClassNinja" && cclass.IsUnlocked)
			{
				IncrementAchievementProgress(AchievementID.ClassNinja, 1);
				ReportAchievement(AchievementID.ClassNinja);
			}
		}
	}

	static void StatsCenter_RolledDiceEvent(int number)
	{
		// A roll of 20 or more counts as Lucky and a roll below 2 as Unlucky; rolls of 2 to 19
		// change nothing.
		if (number >= 20)
		{
			IncrementAchievementProgress(AchievementID.Lucky, 1);
			ReportAchievement(AchievementID.Lucky);
		}
		else if (number < 2)
		{
			IncrementAchievementProgress(AchievementID.Unlucky, 1);
			ReportAchievement(AchievementID.Unlucky);
		}
	}

	static void StatsCenter_SpentGoldEvent(int amount)
	{
		IncrementAchievementProgress(AchievementID.TheBigSpender, amount);

		// The amount spent builds up in the shared save. The check > 9000 matches the 9001
		// threshold above, so spending 5000 and then 4001 reports it.
		if (GetAchievementProgress(AchievementID.TheBigSpender, ProgressType.Global) > 9000)
			ReportAchievement(AchievementID.TheBigSpender);
	}

	static void StatsCenter_FirstVisitToPlaceEvent(int visitedCount)
	{
		// Reports only when the visit count equals the number of places in the current campaign.
		if (visitedCount == GameManager.Instance.currentCampaign.places.Count)
		{
			IncrementAchievementProgress(AchievementID.TheExplorer, 1);
			ReportAchievement(AchievementID.TheExplorer);
		}
	}

	static void StatsCenter_WonBossFightEvent()
	{
		IncrementAchievementProgress(AchievementID.BringItOn, 1);
		ReportAchievement(AchievementID.BringItOn);
	}

	static void StatsCenter_GameCompletedEvent()
	{
		IncrementAchievementProgress(AchievementID.HerosJourney, 1);
		ReportAchievement(AchievementID.HerosJourney);
	}

	static void StatsCenter_EquippedItemEvent(Item item, Character character)
	{
		// Counts only equips after which every equipment slot of that character is filled.
		if (character.Equipment.EverySlotInUse())
		{
			IncrementAchievementProgress(AchievementID.DressUp, 1);
			ReportAchievement(AchievementID.DressUp);
		}
	}

	static void StatsCenter_UnlockedGoodieEvent(Goodie obj)
	{
		IncrementAchievementProgress(AchievementID.FengShuiMaster, 1);

		// Every unlock from the fifth on reports again, since the check is >= 5.
		if (GetAchievementProgress(AchievementID.FengShuiMaster, ProgressType.Global) >= 5)
		{
			ReportAchievement(AchievementID.FengShuiMaster);
		}
	}

	static void StatsCenter_SkillUpgradedEvent(Skill skill, PlayerCharacter pChar)
	{
		// Specialist needs the upgraded skill to be exactly level 15.
		if (skill.Level == 15)
		{
			IncrementAchievementProgress(AchievementID.Specialist, 1);
			ReportAchievement(AchievementID.Specialist);
		}

		// ManyTalents needs at least four skills, all at level 4 or higher. Levels 4, 5, 4, 6
		// pass, while three skills fail whatever their levels, since &= can never turn check back
		// to true.
		var check = pChar.skills.Count >= 4;
		foreach (Skill s in pChar.skills)
		{
			check &= s.Level >= 4;
		}

		if (check)
		{
			IncrementAchievementProgress(AchievementID.ManyTalents, 1);
			ReportAchievement(AchievementID.ManyTalents);
		}
	}

	static void StatsCenter_DungeonCompletedEvent()
	{
		IncrementAchievementProgress(AchievementID.DungeonDelver, 1);
		ReportAchievement(AchievementID.DungeonDelver);
	}

    static void AchievementIdMapping() {
        // Arguments follow AddIdMapping's order: the Steam, iOS, Google Play and then Amazon ID.
        AddIdMapping(AchievementID.MonstersKilled,           "Monsters Killed", 	"KoPP2_Leaderboard_Kills",	"GOOGLE_PLAY_LEADERBOARD_KILLS", "NOT SET");

        AddIdMapping(AchievementID.Squire,  "Squire", 				"KoPP2_Achievement_lvl10",	"GOOGLE_PLAY_ACHIEVEMENT_SQUIRE", "NOT SET");
        AddIdMapping(AchievementID.Knight,  "Knight", 				"KoPP2_Achievement_lvl20",	"GOOGLE_PLAY_ACHIEVEMENT_KNIGHT", "NOT SET");
        AddIdMapping(AchievementID.Champion,  "Champion", 			"KoPP2_Achievement_lvl30",	"GOOGLE_PLAY_ACHIEVEMENT_CHAMPION", "NOT SET");
        AddIdMapping(AchievementID.SuddenDeath,              "Sudden Death", 		"KoPP2_Achievement_SD",	    "GOOGLE_PLAY_ACHIEVEMENT_SUDDEN_DEATH", "NOT SET");
        AddIdMapping(AchievementID.MadScientist,    "Mad Scientist", 		"KoPP2_Achievement_MS",	    "GOOGLE_PLAY_ACHIEVEMENT_MAD_SCIENTIST", "NOT SET");
        AddIdMapping(AchievementID.Crafting1,  	"Crafting_1", 			"KoPP2_Achievement_C1",	    "GOOGLE_PLAY_ACHIEVEMENT_CRAFTING_1", "NOT SET");
        AddIdMapping(AchievementID.Crafting2,  	"Crafting_2", 			"KoPP2_Achievement_C2",	    "GOOGLE_PLAY_ACHIEVEMENT_CRAFTING_2", "NOT SET");
        AddIdMapping(AchievementID.Crafting3,  	"Crafting_3", 			"KoPP2_Achievement_C3",	    "GOOGLE_PLAY_ACHIEVEMENT_CRAFTING_3", "NOT SET");
        AddIdMapping(AchievementID.DungeonDelver,    "Dungeon Delver", 		"NOT SET",	    "GOOGLE_PLAY_ACHIEVEMENT_DUNGEON_DELVER", "NOT SET");
        AddIdMapping(AchievementID.ImJustLooking,     "Just Looking", 		"KoPP2_Achievement_IJL",    "GOOGLE_PLAY_ACHIEVEMENT_JUST_LOOKING", "NOT SET");
        AddIdMapping(AchievementID.Collector,       "Collector", 			"KoPP2_Achievement_CR",	    "GOOGLE_PLAY_ACHIEVEMENT_COLLECTOR", "NOT SET");
        AddIdMapping(AchievementID.BeardedLady,     "Bearded Lady", 		"KoPP2_Achievement_DU",     "GOOGLE_PLAY_ACHIEVEMENT_BEARDED_LADY", "NOT SET");
        AddIdMapping(AchievementID.Specialist,      "Specialist", 			"KoPP2_Achievement_s15",	"GOOGLE_PLAY_ACHIEVEMENT_SPECIALIST", "NOT SET");
        AddIdMapping(AchievementID.ManyTalents,     "Many Talents", 		"KoPP2_Achievement_s4",   	"GOOGLE_PLAY_ACHIEVEMENT_MANY_TALENTS", "NOT SET");
        AddIdMapping(AchievementID.FengShuiMaster,  "Feng Shui Master", 	"KoPP2_Achievement_f5",    	"GOOGLE_PLAY_ACHIEVEMENT_FENG_SHUI_MASTER", "NOT SET");
        AddIdMapping(AchievementID.DressUp,     	"Dress Up", 			"NOT SET",    				"GOOGLE_PLAY_ACHIEVEMENT_DRESS_UP", "NOT SET");
        AddIdMapping(AchievementID.HerosJourney,    "Heros Journey", 		"KoPP2_Achievement_HJ",    	"GOOGLE_PLAY_ACHIEVEMENT_HEROS_JOURNEY", "NOT SET");
        AddIdMapping(AchievementID.BringItOn,              "Bring It On", 			"KoPP2_Achievement_BIO",    "GOOGLE_PLAY_ACHIEVEMENT_BRING_IT_ON", "NOT SET");
        AddIdMapping(AchievementID.TheExplorer,     "The Explorer", 		"KoPP2_Achievement_TE",    	"GOOGLE_PLAY_ACHIEVEMENT_THE_EXPLORER", "NOT SET");
        AddIdMapping(AchievementID.ClassBarbarian,       "Class Barbarian", 		"KoPP2_Achievement_CB",    	"GOOGLE_PLAY_ACHIEVEMENT_CLASS_BARBARIAN", "NOT SET");
        AddIdMapping(AchievementID.ClassNinja,           "Class Ninja", 			"KoPP2_Achievement_CN",   	"GOOGLE_PLAY_ACHIEVEMENT_CLASS_NINJA", "NOT SET");
        AddIdMapping(AchievementID.ClassWarlock,         "Class Warlock", 		"KoPP2_Achievement_CW",    	"GOOGLE_PLAY_ACHIEVEMENT_CLASS_WARLOCK", "NOT SET");
        AddIdMapping(AchievementID.Unlucky,         "Unlucky", 				"KoPP2_Achievement_UY",   	"GOOGLE_PLAY_ACHIEVEMENT_UNLUCKY", "NOT SET");
        AddIdMapping(AchievementID.Lucky,           "Lucky", 				"KoPP2_Achievement_LY",    	"GOOGLE_PLAY_ACHIEVEMENT_LUCKY", "NOT SET");
        AddIdMapping(AchievementID.TheBigSpender,   "The Big Spender", 		"KoPP2_Achievement_TBS",    "GOOGLE_PLAY_ACHIEVEMENT_THE_BIG_SPENDER", "NOT SET");
	}

	static void				AddIdMapping(AchievementID id, string steam, string ios, string gPlay, string amazon)
	{
		Dictionary<Platform, string>	platDict;
		// Dictionary.Add throws ArgumentException if a platform is added twice for one
		// achievement, so each ID may be mapped only once; Init's guard keeps this from running
		// again.
		if (!achievementMap.TryGetValue(id, out platDict))
		{
			platDict = new Dictionary<Platform, string>();
			achievementMap.Add(id, platDict);
		}
		platDict.Add(Platform.Steam, steam);
		platDict.Add(Platform.iOS, ios);
		platDict.Add(Platform.GooglePlay, gPlay);
		platDict.Add(Platform.Amazon, amazon);
	}

	static string			GetAchievementID(AchievementID achievement)
	{
		Dictionary<Platform, string>	platDict;
		string							id;
		// Returns null when the achievement or the current platform has no entry, which makes both
		// report methods do nothing.
		if (achievementMap.TryGetValue(achievement, out platDict) && platDict.TryGetValue(currentPlatform, out id))
			return id;
		return null;
	}

	static void StatsCenter_AddedNewCharacterEvent(PlayerCharacter character)
	{
		CheckForBeardedLady(character);
	}

	static void StatsCenter_ModifiedCharacterEvent(PlayerCharacter character)
	{
		CheckForBeardedLady(character);
	}

	static void CheckForBeardedLady(PlayerCharacter character)
	{
		// Checked on both new and edited characters; the race name must equal Dwarf exactly, case
		// included.
		if (character.isFemaleCharacter && character.characterRace.raceName == "Dwarf")
		{
			IncrementAchievementProgress(AchievementID.BeardedLady, 1);
			ReportAchievement(AchievementID.BeardedLady);
		}
	}

	static void StatsCenter_PartyGainedNewItemEvent(Item item)
	{
		// Only unique items count. The shared counter also grows, but the threshold reads the
		// campaign counter.
		if (item.IsUnique)
		{
			IncrementAchievementProgress(AchievementID.Collector, 1);

			if (GetAchievementProgress(AchievementID.Collector, ProgressType.Campaign) >= 10)
			{
				ReportAchievement(AchievementID.Collector);
			}
		}
	}

	static void StatsCenter_AllSearchCluesFoundEvent()
	{
		IncrementAchievementProgress(AchievementID.ImJustLooking, 1);

		// Same pattern with the campaign counter: the fifth time all search clues are found in
		// this campaign reports it.
		if (GetAchievementProgress(AchievementID.ImJustLooking, ProgressType.Campaign) >= 5)
		{
			ReportAchievement(AchievementID.ImJustLooking);
		}
	}

	static void StatsCenter_CraftItemSucceededEvent(Item item, bool knownRecipe, int cost)
	{
		// An unknown recipe counts for MadScientist separately from the enchantment level switch
		// below; levels other than 1, 2 and 3 add nothing.
		if (knownRecipe == false)
		{
			IncrementAchievementProgress(AchievementID.MadScientist, 1);
			ReportAchievement(AchievementID.MadScientist);
		}

		switch (item.EnchantmentLevel)
		{
			case 1:
				IncrementAchievementProgress(AchievementID.Crafting1, 1);
				ReportAchievement(AchievementID.Crafting1);
				break;
			case 2:
				IncrementAchievementProgress(AchievementID.Crafting2, 1);
				ReportAchievement(AchievementID.Crafting2);
				break;
			case 3:
				IncrementAchievementProgress(AchievementID.Crafting3, 1);
				ReportAchievement(AchievementID.Crafting3);
				break;
		}
	}

	static void StatsCenter_SuddenDeathEvent(Character obj)
	{
		IncrementAchievementProgress(AchievementID.SuddenDeath, 1);
		ReportAchievement(AchievementID.SuddenDeath);
	}

	static void StatsCenter_CharacterLeveledEvent(PlayerCharacter c)
	{
		// Only a level of exactly 10, 20 or 30 at the time of the event counts.
		switch (c.Level)
		{
			case 10:
				IncrementAchievementProgress(AchievementID.Squire, 1);
				ReportAchievement(AchievementID.Squire);
				break;
			case 20:
				IncrementAchievementProgress(AchievementID.Knight, 1);
				ReportAchievement(AchievementID.Knight);
				break;
			case 30:
				IncrementAchievementProgress(AchievementID.Champion, 1);
				ReportAchievement(AchievementID.Champion);
				break;
		}
	}

	static void StatsCenter_KilledMonsterEvent(MonsterCharacter monster)
	{
		IncrementAchievementProgress(AchievementID.MonstersKilled, 1);

		// The total kill count from the shared save is sent as a leaderboard score rather than as
		// achievement progress.
		var kills = GetAchievementProgress(AchievementID.MonstersKilled, ProgressType.Global);

		ReportScore(AchievementID.MonstersKilled, kills);
	}
	#endregion

	#region Progress Data

	static int GetAchievementProgress(AchievementID id, ProgressType pType)
	{
		// A Campaign counter reads 0 when no campaign save is loaded, as do a null dictionary and
		// a missing key.
		if (pType == ProgressType.Campaign && SaveManager.Instance.CampaignSave == null)
			return 0;

		var	progressDict = (pType == ProgressType.Global ? SaveManager.Instance.SharedSave.Achievements.Progress : SaveManager.Instance.CampaignSave.Achievements.Progress);

		if (progressDict == null)
			return 0;

		int progress;
		if (!progressDict.TryGetValue(id, out progress))
			progress = 0;

		return progress;
	}

	static void IncrementAchievementProgress(AchievementID id, int progress)
	{
		var	progressDict = SaveManager.Instance.SharedSave.Achievements.Progress;
		// Every increment goes to the shared save and, when a campaign save is loaded, to that
		// save as well, so the Global count keeps growing across campaign saves.
		progressDict.AddOrIncrement(id, progress);

		if (SaveManager.Instance.CampaignSave != null)
		{
			progressDict = SaveManager.Instance.CampaignSave.Achievements.Progress;
			progressDict.AddOrIncrement(id, progress);
		}
	}


	static void ReportAchievement(AchievementID id)
	{
		string	googleId = GetAchievementID(id);
		// Reports 100 percent progress only with a non-empty ID, an active Social platform and an
		// authenticated user. Otherwise the call is dropped, not queued, and the null callback
		// ignores the result.
		if (!string.IsNullOrEmpty(googleId) && Social.Active != null && Social.localUser.authenticated)
		{
			Social.Active.ReportProgress(googleId, 100.0, null);
		}
	}

	static void ReportScore(AchievementID id, long score)
	{
		var googleId = GetAchievementID(id);
		// Same guards as ReportAchievement; the score sent is the value passed in.
		if (!string.IsNullOrEmpty(googleId) && Social.Active != null && Social.localUser.authenticated)
		{
			Social.Active.ReportScore(score, googleId, null);
		}
	}
	#endregion
} 
