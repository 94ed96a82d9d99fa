/*
 * Records one daily challenge's progress and reward in public fields, which protobuf-net writes
 * under the numbered tags.
 */
using ProtoBuf;

namespace SaveData
{
    [ProtoContract()]
    public class DailyChallenge
    {
        /// <summary>
        /// Both nested enums are stored as integers, so existing members must keep their positions.
        /// </summary>
        public enum ChallengeType
        {
            UseSpell,
            SellItem,
            UseConsumable,
            KillMonster,
            TravelRoute,
            CraftItem,
            ExploreDungeonRoom
        }

        public enum RewardType
        {
            Gold,
            Recipe,
            Item
        }

        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public int totalRequired;
        /// <summary>
        /// Counts toward totalRequired, and nothing here clamps it to that total.
        /// </summary>
        [ProtoMember(3)]
        public int completedSoFar;
        [ProtoMember(4)]
        public int rewardBonus;
        [ProtoMember(5)]
        public string rewardItem;
        [ProtoMember(6)]
        public ChallengeType type;
        [ProtoMember(7)]
        public RewardType rewardType;
    }
}
