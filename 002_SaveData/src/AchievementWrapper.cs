/*
 * Defines the achievement identifiers and a protobuf-net contract that keeps an integer progress
 * count for each achievement, keyed by those identifiers.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Values are saved as their underlying integers. Inserting or reordering members would move saved
/// progress onto other achievements, so new members belong at the end.
/// </summary>
public enum AchievementID
{
    Squire,
    Knight,
    Champion,
    SuddenDeath,
    MadScientist,
    Crafting1,
    Crafting2,
    Crafting3,
    DungeonDelver,
    ImJustLooking,
    Collector,
    BeardedLady,
    Specialist,
    ManyTalents,
    FengShuiMaster,
    DressUp,
    HerosJourney,
    BringItOn,
    TheExplorer,
    ClassBarbarian,
    ClassNinja,
    ClassWarlock,
    Unlucky,
    Lucky,
    TheBigSpender,
    MonstersKilled
}

namespace SaveData
{
    [ProtoContract()]
    public class Achievements
    {
        Dictionary<AchievementID, int> _progress;
       
        /// <summary>
        /// Progress starts empty, so a new record can be added to without a null check.
        /// </summary>
        public Achievements()
        {
            Progress = new Dictionary<AchievementID, int>();
        }

        [ProtoMember(1)]
        public Dictionary<AchievementID, int> Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }
    }

}
