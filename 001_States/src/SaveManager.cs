/*
 * Instance is built on first use and at once sets up the file crypto and loads the shared save.
 * Writes go through dirty flags: SaveSharedToDisk and SaveCampaignToDisk mark a save, then either
 * call Flush now or let a hidden SaveFlusher flush once on its next Update, so the many Save*
 * calls of one action give one write. CampaignSave is the single loaded slot, null until
 * CreateNewSave or ContinueSavedGame sets it. Every campaign Save* method does nothing without it,
 * or while ContinueSavedGame is rebuilding the game from a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using SaveData;

// Keeps the shared save (gold, settings, unlocks: SaveData.General) and the loaded campaign save
// (SaveData.Campaign, one file per slot), writes them through FileFunctions (encrypted protobuf files
// under Application.persistentDataPath), and moves the game's state in and out of the campaign save.
public class SaveManager
{
	public class SaveFileCollection
	{
		public General general;
		public List<SaveData.Campaign> campaigns;
	}

	public const int SlotCount = 3;
	public const string SharedFileName = "general.sav";
	/// <summary>
	/// LoadShared hashes this phrase with SHA-256 and MD5 and passes both digests to
	/// FileFunctions.InitCrypto; another phrase gives other bytes for every file read and written.
	/// </summary>
	private const string CryptoPhrase = "table top save files";

	private static SaveManager instance;

	public static SaveManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new SaveManager();
				instance.LoadShared();
			}
			return instance;
		}
	}

	// True while the game runs for the first time on this machine (no shared save existed).
	public static bool FirstBoot { get; private set; }

	public General SharedSave { get; private set; }
	/// <summary>
	/// Null until CreateNewSave or ContinueSavedGame loads a slot, and again after UnloadSave,
	/// ReplaceSaves or DeleteSave of the loaded slot.
	/// </summary>
	public SaveData.Campaign CampaignSave { get; private set; }

	/// <summary>
	/// True only inside ContinueSavedGame's rebuild; the campaign Save* methods then return at
	/// once, so the half-built game state is not written over the file being loaded.
	/// </summary>
	private bool restoring;
	/// <summary>
	/// Set by the two SaveXToDisk methods and cleared by Flush before it writes, so however often a
	/// save is marked, one flush writes it once.
	/// </summary>
	private bool sharedDirty;
	private bool campaignDirty;
	private SaveFlusher flusher;

	public bool IntroShown
	{
		// Without a loaded campaign the getter gives false and the setter does nothing; neither
		// setter writes to disk, a later campaign save does.
		get { return CampaignSave != null && CampaignSave.IntroShown; }
		set { if (CampaignSave != null) CampaignSave.IntroShown = value; }
	}

	public bool TutorialShown
	{
		get { return CampaignSave != null && CampaignSave.TutorialShown; }
		set { if (CampaignSave != null) CampaignSave.TutorialShown = value; }
	}

	public bool HasShownTutorial
	{
		// Unlike the two flags above, this lives in the shared save, so it holds for every slot;
		// setting it schedules a deferred write.
		get { return SharedSave.HasShownTutorial; }
		set
		{
			SharedSave.HasShownTutorial = value;
			SaveSharedToDisk(false);
		}
	}

	// The files that make up the saves: the shared one first, then one per used slot.
	public List<string> SaveFileNames
	{
		get
		{
			var r = new List<string> { SharedFileName };
			// Slots come in key order: {2: campaign2.sav, 0: campaign0.sav} gives general.sav,
			// campaign0.sav, campaign2.sav.
			r.AddRange(SharedSave.SaveGameNames.OrderBy(X => X.Key).Select(X => X.Value));
			return r;
		}
	}

	public static string CampaignFileName(int slot)
	{
		// Slot 1 gives campaign1.sav; CreateNewSave records this name in SaveGameNames, and the
		// other methods find files through that map.
		return "campaign" + slot + ".sav";
	}

	#region Shared save

	private void LoadShared()
	{
		using (var sha = SHA256.Create())
		using (var md5 = MD5.Create())
		{
			var phrase = Encoding.UTF8.GetBytes(CryptoPhrase);
			FileFunctions.InitCrypto(sha.ComputeHash(phrase), md5.ComputeHash(phrase));
		}

		try
		{
			SharedSave = FileFunctions.ReadFromFile<General>(SharedFileName);
		}
		catch (Exception)
		{
			// Any exception from the read starts a fresh shared save instead of escaping from
			// Instance.
			Debug.LogError("Shared save could not be read, starting a new one");
			SharedSave = General.Create(SharedFileName);
		}
		// Set after either path, so the shared save is tied to general.sav whatever name the file
		// held.
		SharedSave.fileName = SharedFileName;

		// A second flush path at process exit, next to SaveFlusher.OnApplicationQuit; since Flush
		// clears each flag first, a later call writes nothing more.
		AppDomain.CurrentDomain.ProcessExit += (sender, args) => Flush();

		// Copied before the stored flag is cleared, so this run still reports a first boot while
		// the file already records it as past.
		FirstBoot = SharedSave.FirstBoot;
		if (FirstBoot)
		{
			SharedSave.FirstBoot = false;
			SharedSave.LanguagePreference = "English";
			SaveSharedToDisk();
		}
	}

	// immediate: write the file now; otherwise the write waits for the end of the frame, so the many
	// saves a single action makes are written once.
	public void SaveSharedToDisk(bool immediate = true)
	{
		// Marking always happens; only the moment of writing changes, and a pending campaign write
		// goes out in the same Flush.
		sharedDirty = true;
		if (immediate)
			Flush();
		else
			ScheduleFlush();
	}

	// Writes the saves that wait for the end of the frame.
	public void Flush()
	{
		if (sharedDirty)
		{
			sharedDirty = false;
			// Timestamps are taken when the file is written, not when it was marked.
			SharedSave.LastPlayedTime = DateTime.Now;
			SharedSave.SaveToDisk();
		}
		if (campaignDirty)
		{
			campaignDirty = false;
			if (CampaignSave != null)
			{
				CampaignSave.LastSaved = DateTime.Now;
				CampaignSave.SaveToDisk();
			}
		}
	}

	private void ScheduleFlush()
	{
		// One flusher for the manager's life; DontDestroyOnLoad keeps it through scene loads, and
		// enabling it books one flush.
		if (flusher == null)
		{
			var go = new GameObject("SaveManager");
			UnityEngine.Object.DontDestroyOnLoad(go);
			flusher = go.AddComponent<SaveFlusher>();
		}
		flusher.enabled = true;
	}

	private class SaveFlusher : MonoBehaviour
	{
		void Update()
		{
			Instance.Flush();
			enabled = false;
		}

		void OnApplicationQuit()
		{
			Instance.Flush();
		}
	}

	#endregion

	#region Campaign files

	public bool HasSaveWithIndex(int index)
	{
		string fileName;
		// A slot counts only when the map lists it and its file exists; a listed slot whose file
		// is gone reads as empty.
		return SharedSave.SaveGameNames.TryGetValue(index, out fileName) && System.IO.File.Exists(FileFunctions.FilePath(fileName));
	}

	// The campaign save of a slot, or null for an empty slot. Throws when the file is corrupt.
	public SaveData.Campaign GetCampaignSave(int index)
	{
		if (!HasSaveWithIndex(index))
			return null;
		var save = FileFunctions.ReadFromFile<SaveData.Campaign>(SharedSave.SaveGameNames[index]);
		save.SlotNumber = index;
		return save;
	}

	public bool CreateNewSave(int index)
	{
		try
		{
			if (HasSaveWithIndex(index))
				FileFunctions.DeleteFile(SharedSave.SaveGameNames[index]);

			var fileName = CampaignFileName(index);
			// Writes pending changes of the previous campaign to its own file before CampaignSave
			// is replaced, rather than dropping them.
			Flush();
			CampaignSave = SaveData.Campaign.Create(fileName, index);
			SharedSave.SaveGameNames[index] = fileName;
			SharedSave.LastPlayedSaveGameIndex = index;
			// Both files are written at once, so the new slot file and its listing reach disk
			// together.
			SaveCampaignToDisk();
			SaveSharedToDisk();
			return true;
		}
		catch (Exception e)
		{
			Debug.LogError("Could not create a new save: " + e);
			CampaignSave = null;
			return false;
		}
	}

	public void SaveCampaignToDisk(bool immediate = true)
	{
		if (CampaignSave == null || restoring)
			return;
		campaignDirty = true;
		// E.g. SaveCharacters and SaveItems in one action each mark campaignDirty with a deferred
		// request, and the next SaveFlusher pass writes the campaign file once.
		if (immediate)
			Flush();
		else
			ScheduleFlush();
	}

	public void DeleteSave(int index)
	{
		string fileName;
		if (!SharedSave.SaveGameNames.TryGetValue(index, out fileName))
			return;
		if (CampaignSave != null && CampaignSave.fileName == fileName)
		{
			// The pending write is dropped first, or the next Flush would write the loaded
			// campaign back and recreate the deleted file.
			campaignDirty = false;
			CampaignSave = null;
		}
		FileFunctions.DeleteFile(fileName);
		SharedSave.SaveGameNames.Remove(index);
		SaveSharedToDisk();
	}

	public void UnloadSave()
	{
		Flush();
		CampaignSave = null;
	}

	// Puts the saves of a collection (a cloud save) in place of the local ones.
	public void ReplaceSaves(SaveFileCollection collection)
	{
		// The old map is walked before SharedSave is replaced, so only the local files are
		// deleted; the loaded campaign is dropped without being written.
		foreach (var fileName in SharedSave.SaveGameNames.Values)
			FileFunctions.DeleteFile(fileName);
		campaignDirty = false;
		CampaignSave = null;

		SharedSave = collection.general;
		SharedSave.fileName = SharedFileName;
		foreach (var campaign in collection.campaigns)
			campaign.SaveToDisk();
		SaveSharedToDisk();
	}

	// At the end of the campaign: the game counts as completed, and the slot offers on loading to play
	// the campaign again with the party, its items and the unlocks kept, one New Game Plus level higher.
	public void PrepareCurrentSaveForNGPlus()
	{
		// Reported before the campaign check, so it fires even with no campaign loaded.
		StatsCenter.GameCompleted();
		if (CampaignSave == null)
			return;

		CampaignSave.NewGamePlusAvailable = true;
		SaveCampaignToDisk();
	}

	#endregion

	#region Game state into the campaign save

	public void SaveCharacters()
	{
		if (CampaignSave == null || restoring)
			return;
		var gm = GameManager.Instance;
		// Ordered by chair key, and each record keeps its Position, which ContinueSavedGame uses
		// to seat it again.
		CampaignSave.TableCharacters = gm.players.OrderBy(X => X.Key).Select(X => CharacterToSave(X.Value)).ToList();
		CampaignSave.TavernCharacters = gm.tavernPlayers.Select(X => CharacterToSave(X)).ToList();
		SaveCampaignToDisk(false);
	}

	public void SaveItems()
	{
		if (CampaignSave == null || restoring)
			return;
		CampaignSave.Inventory = ItemsToSave(GameManager.Instance.itemInventory);
		CampaignSave.Stash = ItemsToSave(GameManager.Instance.itemStash);
		SaveCampaignToDisk(false);
	}

	public void SaveCurrentQuest()
	{
		if (CampaignSave == null || restoring)
			return;
		var quest = GameManager.Instance.CurrentQuest;
		if (quest == null)
		{
			CampaignSave.CurrentQuest = null;
		}
		else
		{
			CampaignSave.CurrentQuest = new SaveData.Quest
			{
				Name = quest.name,
				State = quest.questState,
				Alert = quest.questAlert,
				InitialChatOver = quest.initialChatOver,
				CurrentHowMany = quest.CurrentHowMany,
				NumPartyDeaths = quest.numPartyDeaths,
				StartTime = quest.startTime,
			};
		}
		SaveCampaignToDisk(false);
	}

	public void SaveSecretEncounter()
	{
		if (CampaignSave == null || restoring)
			return;
		var encounter = GameManager.Instance.currentSecretEncounter;
		if (encounter == null)
		{
			CampaignSave.CurrentSecretEncounter = null;
		}
		else
		{
			var save = new SaveData.SecretEncounter();
			save.Name = encounter.QuestNameId();
			save.State = encounter.questState;
			save.SubEncounterIndex = encounter.subIndex;
			save.InitialChatOver = encounter.initialChatOver;
			// The sub-encounter state is saved only when subIndex points inside the list;
			// otherwise the field is left unset.
			if (encounter.subEncounters != null && encounter.subIndex >= 0 && encounter.subIndex < encounter.subEncounters.Count)
				save.SubEncounterState = encounter.subEncounters[encounter.subIndex].encounterState;
			CampaignSave.CurrentSecretEncounter = save;
		}
		SaveCampaignToDisk(false);
	}

	public void SaveCurrentDungeon()
	{
		if (CampaignSave == null || restoring)
			return;
		var place = GameManager.Instance.placeGO;
		var dungeon = place != null ? place.GetComponent<Dungeon>() : null;
		// No place, no Dungeon component or no floors all clear the saved dungeon, and still book
		// a write so the clearing reaches disk.
		if (dungeon == null || dungeon.floors == null)
		{
			CampaignSave.CurrentDungeon = null;
			SaveCampaignToDisk(false);
			return;
		}

		var save = new SaveData.Dungeon();
		save.PlaceName = GameManager.Instance.Place;
		save.RoomIndex = dungeon.roomIndex;
		save.FloorIndex = dungeon.floorIndex;
		save.ShowMap = dungeon.showMap;
		save.TrapRemoved = dungeon.trapsRemoved;
		save.IsQuestDungeon = dungeon.IsQuestDungeon;
		save.Floors = new List<SaveData.DungeonFloor>();
		foreach (var floor in dungeon.floors)
		{
			var savedFloor = new SaveData.DungeonFloor();
			savedFloor.floorIndex = floor.floorIndex;
			savedFloor.visitedRooms = new List<int>(floor.visitedRooms ?? new List<int>());
			savedFloor.uniqueItems = new List<SaveData.Item>();
			if (floor.uniqueItems != null)
			{
				foreach (var item in floor.uniqueItems)
				{
					if (item != null)
						savedFloor.uniqueItems.Add(ItemToSave(item, 1));
				}
			}
			savedFloor.rooms = new List<SaveData.DungeonRoom>();
			foreach (var room in floor.rooms)
			{
				var savedRoom = new SaveData.DungeonRoom();
				savedRoom.roomId = room.roomId;
				savedRoom.roomSize = room.roomSize;
				savedRoom.isEntrance = room.isEntrance;
				savedRoom.roomType = room.roomType;
				savedRoom.ownCells = room.ownCells;
				savedRoom.rotateIcon = room.rotateIcon;
				savedRoom.showdoor = room.showdoor;
				savedRoom.rotateDoor = room.rotateDoor;
				savedRoom.iconPosX = room.iconPos.x;
				savedRoom.iconPosY = room.iconPos.y;
				savedRoom.doorIconX = room.doorIcon.x;
				savedRoom.doorIconY = room.doorIcon.y;
				savedRoom.nearbyRooms = new List<int>();
				if (room.nearbyRooms != null)
				{
					foreach (var nearby in room.nearbyRooms)
						savedRoom.nearbyRooms.Add(floor.rooms.IndexOf(nearby));
				}
				savedRoom.dungeonEvents = new List<SaveData.DungeonEvent>();
				if (room.dungeonEvents != null)
				{
					foreach (var evt in room.dungeonEvents)
					{
						var savedEvent = new SaveData.DungeonEvent();
						savedEvent.DECID = evt.DECID;
						// Enum values are stored as ints, so reordering those enums changes what
						// existing saves load as.
						savedEvent.source = (int)evt.source;
						savedEvent.dungeonEventType = (int)evt.dungeonEventType;
						savedEvent.stacked = evt.stacked;
						savedRoom.dungeonEvents.Add(savedEvent);
					}
				}
				savedFloor.rooms.Add(savedRoom);
			}
			save.Floors.Add(savedFloor);
		}
		CampaignSave.CurrentDungeon = save;
		SaveCampaignToDisk(false);
	}

	private static SaveData.Character CharacterToSave(global::Character character)
	{
		var save = new SaveData.Character();
		save.CharacterName = character.name;
		save.ClassName = character.characterClass != null ? character.characterClass.name : null;
		save.RaceName = character.characterRace != null ? character.characterRace.name : null;
		save.Level = character.Level;
		save.XP = character.experience;
		// The targets are saved, not the current hp and mp fields; CharacterFromSave sets both
		// from them.
		save.Health = character.hpTarget;
		save.Energy = character.mpTarget;
		save.IsDead = character.isDead;
		save.Position = character.Position;
		if (character.Equipment != null)
		{
			// The same item can appear in more than one weapon slot; Distinct saves it once.
			foreach (var weapon in character.Equipment.Weapons.Where(X => X != null).Distinct())
				save.Weapons.Add(ItemToSave(weapon, 1));
			if (character.Equipment.Armor != null)
				save.Armor.Add(ItemToSave(character.Equipment.Armor, 1));
			foreach (var trinket in character.Equipment.Trinkets.Where(X => X != null))
				save.Trinkets.Add(ItemToSave(trinket, 1));
		}
		if (character.skills != null)
			save.SkillLevels = character.skills.Select(X => X.level).ToList();
		return save;
	}

	private static List<SaveData.Item> ItemsToSave(Dictionary<global::Item, int> items)
	{
		return items.Select(X => ItemToSave(X.Key, X.Value)).ToList();
	}

	private static SaveData.Item ItemToSave(global::Item item, int quantity)
	{
		var save = new SaveData.Item();
		save.Name = item.name;
		save.Quantity = quantity;
		save.Charm = item.CharmItem != null ? item.CharmItem.name : null;
		save.EnchantmentLevel = item.EnchantmentLevel;
		return save;
	}

	#endregion

	#region Campaign save into the game state

	public void ContinueSavedGame(int index)
	{
		var save = GetCampaignSave(index);
		// An empty slot throws here, and a damaged file's exception from GetCampaignSave passes
		// through, both before any state changes.
		if (save == null)
			throw new InvalidOperationException("No saved game in slot " + index);

		// The slot becomes the loaded and last-played one, and the shared file is written before
		// the rebuild starts.
		CampaignSave = save;
		SharedSave.LastPlayedSaveGameIndex = index;
		SaveSharedToDisk();

		var gm = GameManager.Instance;
		// Stays set until finally, even when a step throws, so no campaign Save* call made during
		// the rebuild overwrites the file being loaded.
		restoring = true;
		try
		{
			gm.currentCampaign = GameLibrary.Instance.campaigns.Find(X => X.name == save.CampaingName) ?? GameLibrary.Instance.campaigns[0];
			ScreenHelper.Instance.Trigger(PanelStates.Background);

			gm.itemInventory = ItemsFromSave(save.Inventory);
			gm.itemStash = ItemsFromSave(save.Stash);

			foreach (var p in gm.allPlayers)
				UnityEngine.Object.Destroy(p.gameObject);
			gm.players.Clear();
			gm.tavernPlayers.Clear();
			foreach (var c in save.TableCharacters)
			{
				var pc = CharacterFromSave(c);
				// A character whose type the library no longer has is dropped; a second character
				// for a taken chair is skipped, so the first in save order keeps the seat.
				if (pc == null || gm.players.ContainsKey(c.Position))
					continue;
				pc.Position = c.Position;
				pc.UpdateSprites();
				gm.players.Add(c.Position, pc);
				pc.gameObject.SetActive(true);
			}
			foreach (var c in save.TavernCharacters)
			{
				var pc = CharacterFromSave(c);
				if (pc == null)
					continue;
				gm.tavernPlayers.Add(pc);
				pc.gameObject.SetActive(false);
			}

			gm.ChangePlace(string.IsNullOrEmpty(save.Place) ? gm.currentCampaign.initialPlace : save.Place, false, true);

			MonsterManual.Load();

			// The secret encounter is cleared before the quest restarts and restored only after,
			// so Restartup runs with no secret encounter active.
			gm.currentSecretEncounter = null;
			MasterManager.Instance.inSecretEncounter = false;
			gm.CurrentQuest = QuestFromSave(save.CurrentQuest);
			if (gm.CurrentQuest != null)
				gm.CurrentQuest.Restartup();
			gm.currentSecretEncounter = SecretEncounterFromSave(save.CurrentSecretEncounter);
			MasterManager.Instance.inSecretEncounter = gm.currentSecretEncounter != null;
		}
		finally
		{
			restoring = false;
		}

		gm.IsMasterEnabled = save.IsMasterEnabled;
		MasterManager.Instance.IsAvailable = true;
		HUD.UpdatePlayerHudVisibility();
		MediaLibrary.Instance.PlayMusicFromPlace();
		DMM_PurchaseHandler.RestorePurchases();

		// A save that never showed its intro starts the intro cut scene instead, skipping the
		// chairs and the menu below.
		if (!save.IntroShown)
		{
			gm.StartCutScene(gm.Intro());
			return;
		}

		gm.EnableAvailableChairs();
		gm.SetChairColliders(true);
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}

	private static Dictionary<global::Item, int> ItemsFromSave(List<SaveData.Item> items)
	{
		var r = new Dictionary<global::Item, int>();
		foreach (var saved in items)
		{
			var item = ItemFromSave(saved);
			if (item == null)
				continue;
			int count;
			// A new key leaves count at 0; records giving equal keys add up and a quantity below 1
			// counts as 1, so quantities 2 and 0 for one key give 3.
			r.TryGetValue(item, out count);
			r[item] = count + Mathf.Max(saved.Quantity, 1);
		}
		return r;
	}

	private static global::Item ItemFromSave(SaveData.Item saved)
	{
		if (saved == null || string.IsNullOrEmpty(saved.Name))
			return null;
		var item = GameLibrary.Instance.GetItem(saved.Name, true);
		return item != null ? item.GetCopyWithModifiers(saved.Charm, saved.EnchantmentLevel) : null;
	}

	private static PlayerCharacter CharacterFromSave(SaveData.Character saved)
	{
		var library = GameLibrary.Instance;
		var type = library.GetPlayerByName(saved.CharacterName);
		if (type == null)
			return null;

		var go = (GameObject)UnityEngine.Object.Instantiate(type.gameObject);
		go.name = type.name;
		var pc = go.GetComponent<PlayerCharacter>();
		pc.characterClass = library.GetClassByName(saved.ClassName);
		pc.characterRace = library.GetRaceByName(saved.RaceName);
		pc.isPlayer = true;
		pc.Initialize();
		pc.Level = Mathf.Max(saved.Level, 1);

		foreach (var saveItem in saved.Weapons.Concat(saved.Armor).Concat(saved.Trinkets))
		{
			var item = ItemFromSave(saveItem);
			if (item != null)
				pc.Equipment.EquipItem(item, -1);
		}

		GameManager.CreateClassSkills(pc);
		for (int i = 0; i < pc.skills.Count && i < saved.SkillLevels.Count; i++)
			pc.skills[i].level = saved.SkillLevels[i];

		pc.experience = saved.XP;
		// Current and target values both come from the saved targets, so they start equal.
		pc.hp = saved.Health;
		pc.mp = saved.Energy;
		pc.hpTarget = saved.Health;
		pc.mpTarget = saved.Energy;
		pc.isDead = saved.IsDead;
		return pc;
	}

	private static global::Quest QuestFromSave(SaveData.Quest saved)
	{
		if (saved == null || string.IsNullOrEmpty(saved.Name))
			return null;
		var prefab = GameLibrary.Instance.GetQuest(saved.Name);
		if (prefab == null)
			return null;

		var quest = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<global::Quest>();
		quest.name = prefab.name;
		quest._questState = saved.State;
		quest.initialChatOver = saved.InitialChatOver;
		quest.numPartyDeaths = saved.NumPartyDeaths;
		quest.startTime = saved.StartTime;
		quest.CurrentHowMany = saved.CurrentHowMany;
		quest.questAlert = saved.Alert;
		return quest;
	}

	private static global::SecretEncounter SecretEncounterFromSave(SaveData.SecretEncounter saved)
	{
		if (saved == null || string.IsNullOrEmpty(saved.Name))
			return null;
		var prefab = GameLibrary.Instance.GetSecretEncounter(saved.Name);
		if (prefab == null)
			return null;

		var encounter = UnityEngine.Object.Instantiate(prefab) as global::SecretEncounter;
		encounter._questState = saved.State;
		encounter.subIndex = saved.SubEncounterIndex;
		encounter.initialChatOver = saved.InitialChatOver;
		if (encounter.subEncounters != null && saved.SubEncounterIndex >= 0 && saved.SubEncounterIndex < encounter.subEncounters.Count)
			encounter.subEncounters[saved.SubEncounterIndex].encounterState = saved.SubEncounterState;
		encounter.ReStartUp();
		return encounter;
	}

	#endregion

	// An item written as "Name|Charm|EnchantmentLevel|Count" (all but the name may be left out);
	// the count comes back in count.
	public global::Item StringToItem(string code, out int count)
	{
		count = 1;
		if (string.IsNullOrEmpty(code))
			return null;
		var parts = code.Split('|');
		var saved = new SaveData.Item();
		// Matched ignoring case and outer spaces, keeping the library's spelling: " sword|x|2|0"
		// finds an item named Sword, with charm x, enchantment level 2 and count Max(0, 1) = 1.
		saved.Name = GameLibrary.Instance.items.Select(X => X.name).FirstOrDefault(X => string.Equals(X, parts[0].Trim(), StringComparison.OrdinalIgnoreCase));
		if (saved.Name == null)
			return null;
		if (parts.Length > 1)
			saved.Charm = parts[1].Trim();
		int value;
		if (parts.Length > 2 && int.TryParse(parts[2], out value))
			saved.EnchantmentLevel = value;
		if (parts.Length > 3 && int.TryParse(parts[3], out value))
			count = Mathf.Max(value, 1);
		return ItemFromSave(saved);
	}
}
