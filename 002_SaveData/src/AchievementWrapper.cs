using System;
using System.Collections.Generic;
using ProtoBuf;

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
    MonstersKilled,
    // the names KoPP2Achievements uses for the same achievements
    Kills = MonstersKilled,
    PlayerLevel_10 = Squire,
    PlayerLevel_20 = Knight,
    PlayerLevel_30 = Champion,
    Sd = SuddenDeath,
    CraftLevel_3 = Crafting1,
    CraftLevel_6 = Crafting2,
    CraftLevel_9 = Crafting3,
    DungeonDeler = DungeonDelver,
    JustLooking = ImJustLooking,
    NJ = BringItOn,
    Barbarian = ClassBarbarian,
    Ninja = ClassNinja,
    Warlock = ClassWarlock
}

namespace SaveData
{
    [ProtoContract()]
    public class Achievements
    {
        Dictionary<AchievementID, int> _progress;
       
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
