/*
 * Records which decorative goodies the player has unlocked, by string key, and which goodie is
 * placed in each named slot.
 */
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Slots are stored as integer dictionary keys, so new slots belong at the end.
/// </summary>
public enum GoodieSlot
{
    RightMiddle,
    RightBack,
    RightWallItem,
    RightFront,
    RightForeground,
    CenterBackWallRight,
    CenterTableItemRight,
    CenterAboveDoor,
    CenterDoor,
    CenterRug,
    CenterTable,
    LeftMiddle,
    LeftBack,
    LeftWallItem,
    LeftFront,
    LeftForeground,
    CenterBackWallLeft,
    CenterTableItemLeft,
    Floor,
    Walls,
    Pocket6
}

namespace SaveData
{
    [ProtoContract()]
    public class Goodies
    {
        List<string> _unlockedGoodies;
        Dictionary<GoodieSlot, string> _activeGoodies;

        /// <summary>
        /// Both collections start empty, so a fresh record can be filled directly.
        /// </summary>
        public Goodies()
        {
            UnlockedGoodies = new List<string>();
            ActiveGoodies = new Dictionary<GoodieSlot, string>();
        }

        [ProtoMember(1)]
        public List<string> UnlockedGoodies
        {
            get { return _unlockedGoodies; }
            set { _unlockedGoodies = value; }
        }

        /// <summary>
        /// The Dictionary allows one goodie per slot, and assigning a slot again replaces the
        /// previous goodie.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<GoodieSlot, string> ActiveGoodies
        {
            get { return _activeGoodies; }
            set { _activeGoodies = value; }
        }
    }
}
