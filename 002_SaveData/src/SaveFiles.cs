/*
 * Defines the protobuf-net model for saved game data: an abstract SaveFile root, written
 * polymorphically as either a General file of player-wide settings and progress or a per-slot
 * Campaign file, plus the Item, MonsterEntry and Character records nested inside them. Root
 * objects come from static Create methods, which set the file name (and slot for campaigns) on an
 * object whose constructor has already filled in empty collections and starting values. On disk
 * each member is identified only by its ProtoMember number, so renaming or reordering properties
 * keeps existing files readable, while renumbering or reusing a number does not.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// ProtoInclude tags 1 and 2 record which subtype was written, so a stream read as SaveFile
	/// comes back as a General or Campaign instance; they must not collide with the base member
	/// numbers 10 and 11.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(1, typeof(General))]
	[ProtoInclude(2, typeof(Campaign))]
	public abstract class SaveFile
	{
	    /// <summary>
	    /// Being const, this value is copied into any calling code at compile time, while
	    /// CompabilityVersion below is the per-file value that travels with the serialized data.
	    /// </summary>
	    public const int CompabilityVersionConst = 10;
		[ProtoMember (10)] public string fileName;
		[ProtoMember(11)] public int CompabilityVersion { get; set; }
	}
	
	[ProtoContract]
	public class General : SaveFile
	{
	    /// <summary>
	    /// Every collection and nested object starts non-null, so code can add to them without null
	    /// checks; volumes start at 1 and FirstBoot at true for a fresh profile.
	    /// </summary>
	    public General()
	    {
	        SaveGameNames = new Dictionary<int, string>();
	        AllTimeCompletedQuests = new List<string>();
	        MagazineContentUnlocked = new List<string>();
	        ActiveDailyChallenges = new List<DailyChallenge>();
			UnibillStorage = new Dictionary<string,string>();
			Achievements = new Achievements();
            MusicVolume = 1;
            SoundVolume = 1;
            Goodies = new Goodies();
            ParadoxAccount = new ParadoxAccount();
            FirstBoot = true;
	    }

	    /// <summary>
	    /// Only the file name is set here; every other member keeps the constructor's defaults
	    /// until the caller changes it.
	    /// </summary>
	    public static General Create(string fileName)
	    {
	        General o = new General();
	        o.fileName = fileName;
	        return o;
	    }
	    
		/// <summary>
		/// These numbers belong to General's own sub-message, so tags 10 and 11 here do not clash
		/// with SaveFile's fileName and CompabilityVersion, which use the same numbers.
		/// </summary>
		[ProtoMember(1)] public DateTime LastPlayedTime { get; set; }
		[ProtoMember(2)] public Dictionary<int,string> SaveGameNames { get; set; }
		[ProtoMember(3)] public int LastPlayedSaveGameIndex { get; set; }
		[ProtoMember(4)] public int Gold { get; set; }
		[ProtoMember(5)] public List<string> AllTimeCompletedQuests { get; set; }
		[ProtoMember(6)] public string LanguagePreference { get; set; }
		[ProtoMember(7)] public List<string> MagazineContentUnlocked { get; set; }
		[ProtoMember(8)] public List<DailyChallenge> ActiveDailyChallenges { get; set; }
		[ProtoMember(9)] public DateTime LastDailyChallengeCheck { get; set; }
		[ProtoMember(10)] public DateTime FirstDailyChallengeCheck { get; set; }
		[ProtoMember(11)] public float MusicVolume { get; set; }
		[ProtoMember(12)] public float SoundVolume { get; set; }
		[ProtoMember(13)] public bool HasShownTutorial { get; set; }
		[ProtoMember(14)] public Dictionary<string, string> UnibillStorage { get; set; }
		/// <summary>
		/// Campaign has its own Achievements under tag 28, separate from this one.
		/// </summary>
		[ProtoMember(15)] public Achievements Achievements { get; set; }
		[ProtoMember(16)] public Goodies Goodies { get; set; }
	    [ProtoMember(17)] public ParadoxAccount ParadoxAccount { get; set; }
	    [ProtoMember(18)] public String CloudSaveHash { get; set; }
	    [ProtoMember(19)] public int LifeTimePlayed { get; set; }
        [ProtoMember(20)] public bool SocialPlatformOptIn { get; set; }
        [ProtoMember(21)] public bool FirstBoot { get; set; }
	    [ProtoMember(22)] public bool UseEveryPlay { get; set; }
	    [ProtoMember(23)] public bool UseImmersionMode { get; set; }
	}
	
	[ProtoContract]
	public class Campaign : SaveFile
	{
	    /// <summary>
	    /// Collections start empty rather than null; CampaingDuration starts at 1 and
	    /// IsMasterEnabled at true, and PinkTroglodytes is set to false explicitly even though that
	    /// is already the bool default.
	    /// </summary>
	    public Campaign()
	    {
	        Inventory = new List<Item>();
	        Stash = new List<Item>();
	        TableCharacters = new List<Character>();
	        CompletedQuests = new List<string>();
	        TavernCharacters = new List<Character>();
	        PlacesVisited = new Dictionary<string, int>();
	        CluesFound = new Dictionary<string, int>();
	        SecretsFound = new List<string>();
	        UnlockedRecipes = new List<string>();
	        SecretEncountersCompleted = new List<string>();
	        MagazineContentProvisioned = new List<string>();
	        MonsterManualEntries = new List<MonsterEntry>();
	        CampaingDuration = 1;
	        IsMasterEnabled = true;
			Achievements = new Achievements();
	        PinkTroglodytes = false;
	    }
	    
	    /// <summary>
	    /// The slot is stored alongside the file name, so a Campaign carries its own SlotNumber
	    /// independently of whatever file it is written to.
	    /// </summary>
	    public static Campaign Create(string fileName,int slot)
	    {
            Campaign o = new Campaign(); 
            o.fileName = fileName; 
            o.SlotNumber = slot; 
            return o; 
	    }
	    
        [ProtoMember(1)] public int SlotNumber { get; set; }
        [ProtoMember(2)] public DateTime LastSaved { get; set; }
        [ProtoMember(3)] public List<Item> Inventory { get; set; }
        [ProtoMember(4)] public List<Item> Stash { get; set; }
        [ProtoMember(5)] public List<Character> TableCharacters { get; set; }
        [ProtoMember(6)] public bool IntroShown { get; set; }
        [ProtoMember(7)] public bool TutorialShown { get; set; }
        [ProtoMember(8)] public string Place { get; set; }
        [ProtoMember(9)] public Quest CurrentQuest { get; set; }
        [ProtoMember(10)] public List<string> CompletedQuests { get; set; }
        [ProtoMember(11)] public string CampaingName { get; set; }
        [ProtoMember(12)] public int CampaingDuration { get; set; }
        [ProtoMember(13)] public Dungeon CurrentDungeon { get; set; }
        [ProtoMember(14)] public SecretEncounter CurrentSecretEncounter { get; set; }
        [ProtoMember(15)] public List<Character> TavernCharacters { get; set; }
        [ProtoMember(16)] public bool InitialQuestCompleted { get; set; }
        /// <summary>
        /// Maps a string key to a count, so each key appears at most once per campaign.
        /// </summary>
        [ProtoMember(17)] public Dictionary<string, int> PlacesVisited { get; set; }
        [ProtoMember(18)] public Dictionary<string, int> CluesFound { get; set; }
        [ProtoMember(19)] public List<string> SecretsFound { get; set; }
        [ProtoMember(20)] public List<string> UnlockedRecipes { get; set; }
        [ProtoMember(21)] public List<string> SecretEncountersCompleted { get; set; }
        [ProtoMember(22)] public List<string> MagazineContentProvisioned { get; set; }
        [ProtoMember(23)] public bool NewGamePlusAvailable { get; set; }
        [ProtoMember(24)] public List<MonsterEntry> MonsterManualEntries { get; set; }
        [ProtoMember(25)] public int NewGamePlus { get; set; }
        [ProtoMember(26)] public bool IsMasterEnabled { get; set; }
        [ProtoMember(27)] public int NumPartyChanges { get; set; }
        [ProtoMember(28)] public Achievements Achievements { get; set; }
        [ProtoMember(29)] public bool PinkTroglodytes { get; set; }
	}
	
	[ProtoContract]
	public class Item
	{
        /// <summary>
        /// Each read builds a new Item with a null Name and zero Quantity and EnchantmentLevel, so
        /// changing the returned object never affects other callers.
        /// </summary>
        public static Item NullItem { get { return new Item();}}
        [ProtoMember(1)] public string Name { get; set; }
        [ProtoMember(2)] public int Quantity { get; set; }
        [ProtoMember(3)] public string Charm { get; set; }
        [ProtoMember(4)] public int EnchantmentLevel { get; set; }
	}
	
	[ProtoContract]
	public class MonsterEntry
	{
        [ProtoMember(1)] public string Name { get; set; }
        [ProtoMember(2)] public int KillCount { get; set; }
        [ProtoMember(3)] public int RumourCount { get; set; }
        [ProtoMember(4)] public string RumourTranslationKey { get; set; }
        [ProtoMember(5)] public int Experience { get; set; }
	}
	
	[ProtoContract]
	public class Character
	{
	    /// <summary>
	    /// The equipment and skill lists start empty, so a newly built Character can be filled
	    /// without null checks.
	    /// </summary>
	    public Character()
	    {
	        Weapons = new List<Item>();
            Armor = new List<Item>();
            Trinkets = new List<Item>();
	        SkillLevels = new List<int>();
	    }

        [ProtoMember(1)] public string ClassName { get; set; }
        [ProtoMember(2)] public string CharacterName { get; set; }
        [ProtoMember(3)] public string RaceName { get; set; }
        [ProtoMember(4)] public int Level { get; set; }
        [ProtoMember(5)] public int Energy { get; set; }
        [ProtoMember(6)] public int Health { get; set; }
        [ProtoMember(7)] public int XP { get; set; }
        [ProtoMember(8)] public List<Item> Weapons { get; set; }
        [ProtoMember(9)] public List<Item> Armor { get; set; }
        [ProtoMember(10)] public List<Item> Trinkets { get; set; }
        /// <summary>
        /// A plain list of ints with no key, so each value's meaning depends on its index in the
        /// list.
        /// </summary>
        [ProtoMember(11)] public List<int> SkillLevels { get; set; }
        [ProtoMember(12)] public bool IsDead { get; set; }
        [ProtoMember(13)] public int Position { get; set; }
	}
}
