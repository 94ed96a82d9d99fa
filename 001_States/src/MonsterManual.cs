/*
 * Singleton bestiary that keeps one MonsterManualEntry per non-summon monster, restored from the
 * campaign save and topped up from the game library. Kills arrive through
 * StatsCenter.KilledMonsterEvent and rumours through the public IncrementRumours overloads, and
 * each recorded kill or rumour rewrites the whole list into the campaign save and writes it to
 * disk. An entry's level decides how much a monster page may reveal, through the cumulative tables
 * below. Load disposes any previous instance so that only the current one stays subscribed to the
 * kill event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public sealed class MonsterManual : IDisposable
{
    public enum RevealableInformation
    {
        Name,
        Size,
        Picture,
        Level,
        Description,
        Health,
        Energy,
        Damage,
        HighestAttribute,
        CriticalEffects,
        AverageAttribute,
        DamageResistance,
        LowestAttribute,
        
        SpecialAbilities,
        SoftSpot
    }

    private static MonsterManual _instance = null;
    public static MonsterManual Instance 
    {
        get
        {
            // Created lazily on first access, reading the save as it is at that moment.
            if (_instance == null)
                Load();
            return _instance;
        }
    }

    /// <summary>
    /// Keyed by information level; GetRevealedInformation unions every row from 0 up to the
    /// requested level, so a higher level keeps everything lower levels showed.
    /// </summary>
    private Dictionary<int, RevealableInformation[]> _revealByLevelList = new Dictionary<int, RevealableInformation[]>()
    {
        { 0, new RevealableInformation[] { RevealableInformation.Name, RevealableInformation.Size, RevealableInformation.Picture, RevealableInformation.Level } },
        { 1, new RevealableInformation[] { RevealableInformation.Description } },
        { 2, new RevealableInformation[] { RevealableInformation.Damage } },
        { 3, new RevealableInformation[] { RevealableInformation.Health } },
        { 4, new RevealableInformation[] { RevealableInformation.HighestAttribute, RevealableInformation.DamageResistance } },
        { 5, new RevealableInformation[] { RevealableInformation.AverageAttribute, RevealableInformation.CriticalEffects } },
        { 6, new RevealableInformation[] { RevealableInformation.LowestAttribute, RevealableInformation.SpecialAbilities } },
        { 7, new RevealableInformation[] { RevealableInformation.SoftSpot } }
    };
    /// <summary>
    /// Total experience needed for each entry level; level n needs n(n+1)/2, so level 4 needs 10.
    /// MonsterManualEntry.UpdateLevel relies on the keys running from 0 to Count-1 without gaps.
    /// </summary>
    public static readonly Dictionary<int, int> LevelXpLimits = new Dictionary<int, int>()
    {
        { 0, 0},
        { 1, 1 },
        { 2, 3 },
        { 3, 6 },
        { 4, 10 },
        { 5, 15 },
        { 6, 21 },
        { 7, 28 }
    };

    private List<MonsterManualEntry> _monsterList;

    private MonsterManual()
    {
        _monsterList = new List<MonsterManualEntry>();
        // Saved records are added first, so their counts take precedence over the zeroed entries
        // added below for monsters the save does not contain.
        foreach (var record in SaveManager.Instance.CampaignSave.MonsterManualEntries)
        {
            _monsterList.Add(new MonsterManualEntry(record));
        }

        foreach (var monster in GameLibrary.Instance.monstersTypes)
        {
            // Summons are left out, and a library monster gets a new entry only if no entry with
            // its name exists yet.
            var summon = monster as PlayerSummon;

            if (summon != null)
                continue;

            if (_monsterList.Find(X => X.SimpleName == monster.name) == null)
                _monsterList.Add(new MonsterManualEntry(monster));
        }

        // Handled by the private IncrementKillCount; Dispose removes the handler again.
        StatsCenter.KilledMonsterEvent += IncrementKillCount;
    }

    public void Dispose()
    {
        StatsCenter.KilledMonsterEvent -= IncrementKillCount;
    }

    /// <summary>
    /// Discards all progress, builds zeroed entries for every non-summon monster and saves them
    /// over the old records.
    /// </summary>
    public void ResetRecords()
    {
        _monsterList = new List<MonsterManualEntry>();

        foreach (Character curCharacter in GameLibrary.Instance.monstersTypes)
        {
            if (curCharacter is PlayerSummon)
                continue;

            _monsterList.Add(new MonsterManualEntry(curCharacter));
        }

        Save();
    }

    public static void Load()
    {
        // Unsubscribes the old instance so it stops counting kills into a list that is no longer
        // used.
        if (_instance != null)
            _instance.Dispose();
        _instance = new MonsterManual();
    }

    /// <summary>
    /// Event handler; a null entry, as for a monster with no record, is ignored.
    /// </summary>
    private void IncrementKillCount(MonsterManualEntry info, int count)
    {
        if (info == null)
            return;

        info.KillCount += count;
        Save();
    }

    private void IncrementRumourCount(MonsterManualEntry info, string rumourTranslationKey, int count)
    {
        if (info == null)
            return;

        // The latest rumour's key replaces any earlier one, while the count accumulates.
        info.RumourTranslationKey = rumourTranslationKey;
        info.RumourCount += count;

        Save();
    }

    /// <summary>
    /// Rebuilds the save list from scratch each time, so the save holds exactly the current
    /// entries, in list order.
    /// </summary>
    public void Save()
    {
        var saveDataList = new List<SaveData.MonsterEntry>(_monsterList.Count);
        foreach (MonsterManualEntry curEntry in _monsterList)
        {
            var newEntry = new SaveData.MonsterEntry();
            newEntry.Name = curEntry.SimpleName;
            newEntry.KillCount = curEntry.KillCount;
            newEntry.RumourTranslationKey = curEntry.RumourTranslationKey;
            newEntry.RumourCount = curEntry.RumourCount;
            newEntry.Experience = curEntry.Experience;

            saveDataList.Add(newEntry);
        }

        SaveManager.Instance.CampaignSave.MonsterManualEntries = saveDataList;
        SaveManager.Instance.SaveCampaignToDisk();
    }


    /// <summary>
    /// The bonus equals the monster's entry level, from 0 to 7, or 0 when the monster has no entry.
    /// </summary>
    public int GetBookwormBonusDamage(Character monster)
    {
        var monsterInfo = GetMonsterInfo(monster.name);

        return monsterInfo == null ? 0 : monsterInfo.EntryLevel;
    }

    public int GetSoftSpotBonus(Character monster)
    {
        var monsterInfo = GetMonsterInfo(monster.name);

        return 0;
    }

    /// <summary>
    /// Only MonsterCharacter instances count, and others log an error; the lookup is by name, so
    /// monsters that share a name share one entry.
    /// </summary>
    public void IncrementKillCount(Character monster)
    {
        var monsterCharacter = monster as MonsterCharacter;
        if (monsterCharacter == null)
        {
            Debug.LogError("Not a monster, won't increment anything.");
            return;
        }

        IncrementKillCount(GetMonsterInfo(monster.name), 1);
    }

    public void IncrementRumours(Character monster, string rumourTranslationKey, int count = 1)
    {
        var monsterCharacter = monster as MonsterCharacter;
        if (monsterCharacter == null)
        {
            Debug.LogError("Not a monster, won't increment anything.");
            return;
        }

        IncrementRumourCount(GetMonsterInfo(monster.name), rumourTranslationKey, count);
    }

    /// <summary>
    /// Name-based overload for callers without a Character; an unknown name logs an error instead
    /// of being ignored.
    /// </summary>
    public void IncrementRumours(string monsterName, string rumourTranslationKey, int count = 1)
    {
        var monsterInfo = _monsterList.Find(x => x.SimpleName == monsterName);

        if (monsterInfo != null)
            IncrementRumourCount(monsterInfo, rumourTranslationKey, count);
        else
            Debug.LogError("Monster of name '" + monsterName + "' could not be found! Won't increment anything.");
    }

    /// <summary>
    /// Gets the list of revealed information based on the information level provided, NOT the monster specific level.
    /// </summary>
    public List<RevealableInformation> GetRevealedInformation(int level)
    {
        var revealedInformation = new List<RevealableInformation>();

        // Walks down from level to 0, so level 2 yields Damage, Description, Name, Size, Picture
        // and Level; -1 yields an empty list, and a level above 7 throws because that key is
        // missing.
        for (int i = level; i > -1; i--)
            revealedInformation.AddRange(_revealByLevelList[i]);

        return revealedInformation;
    }

    public MonsterManualEntry GetMonsterInfo(string monsterName)
    {
        return _monsterList.Find(x => x.SimpleName == monsterName);
    }
}
