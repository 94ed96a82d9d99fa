/*
 * Tracks one monster's bestiary progress: kills, rumours and bonus experience add up to
 * TotalExperience, which maps to a level from 0 to 7 through MonsterManual.LevelXpLimits. Level
 * and thresholds are cached and refreshed only when the total reaches the next threshold.
 */
using UnityEngine;
using System;

public class MonsterManualEntry
{
    public string SimpleName { get; set; }
    public string RumourTranslationKey { get; set; }
    public bool statsRevealed;

	/// <summary>
	/// -1 until UpdateLevel has run; _nextLevelAt becomes -1 once the top level is reached.
	/// </summary>
	private int _level = -1;
	private int _previousLevelAt = 0;
	private int _nextLevelAt = 0;
	
	private int _rumours = 0;
	private int _kills = 0;

    public int Experience { get; set; }

    public MonsterManualEntry(Character monster)
    {
        SimpleName = monster.name;
		UpdateLevel();
    }

    public MonsterManualEntry(SaveData.MonsterEntry entry)
    {
        SimpleName = entry.Name;
        // The KillCount setter may add bestiary bonus experience, so Experience is assigned
        // afterwards to restore the saved value in its place.
        KillCount = entry.KillCount;
        RumourCount = entry.RumourCount;
        RumourTranslationKey = entry.RumourTranslationKey;
        Experience = entry.Experience;

		UpdateLevel();
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}:{2}:{3}:{4}|", SimpleName, KillCount, RumourCount, RumourTranslationKey, Experience);
    }

    #region Accessors/Mutators

    public int KillCount
    {
        get { return _kills; }
        set
        {
            // The bonus applies only to the difference, so going from 2 to 5 kills with a bonus of
            // 2 adds 6 experience.
            var killAmountDiff = value - _kills;

            _kills = value;

            var xpBonus = GameManager.Instance.BestiaryXpBonus;
            if (xpBonus > 0)
                Experience += killAmountDiff * xpBonus;
            
			UpdateExperience();
        }
    }

    public int RumourCount
    {
        get { return _rumours; }
        set { _rumours = value; UpdateExperience(); }
    }

    public int TotalExperience
    {
        // For example, 3 kills, 0 experience and 1 rumour give 10, which is level 4.
        get { return _kills + Experience + _rumours*7; } // Rumors amount to 7 experience each
    }

	private void UpdateExperience()
	{
		// Only an upward crossing triggers a recalculation; lowering a count leaves the cached
		// level as it was.
		if(_nextLevelAt > -1 && TotalExperience >= _nextLevelAt)
		{
			UpdateLevel();
		}
	}

    public MonsterCharacter Monster
    {
        get { return GameLibrary.Instance.GetMonster(SimpleName) as MonsterCharacter; }
    }
    #endregion
	
	private void UpdateLevel()
	{
		var limits = MonsterManual.LevelXpLimits;
		var maxLevel = limits.Count - 1;
		
		// Scans from the top, so the first limit not above the total is the highest level reached.
		for(int i = maxLevel; i > -1; i--)
		{
			if(TotalExperience >= limits[i])
			{
				_level = i;
				_previousLevelAt = limits[i];
				
				if(_level < maxLevel)
					_nextLevelAt = limits[i + 1];
				else
					_nextLevelAt = -1;
					
				return;
			}
		}
	}
	
	public int EntryLevel
	{
		get
		{
			if(_level == -1) UpdateLevel();
			return _level;
		}
	}
	
	/// <summary>
	/// Fraction of the way to the next level, e.g. a total of 12 at level 4 gives (12-10)/(15-10) =
	/// 0.4; returns -1 at the top level.
	/// </summary>
	public float Progress
	{
		get
		{
			if(_nextLevelAt == -1)
				return -1.0f;
			else
				return (((float)(TotalExperience - _previousLevelAt))/(float)(_nextLevelAt - _previousLevelAt));
		}
	}
}
