using System;
using System.Collections.Generic;

// One outcome of a dungeon event: its chats, then what it does (a battle, treasure, trap, item,
// the end of the room) and any reward, whose amounts or names the two attributes carry.
[Serializable]
public class DungeonSubEvent
{
	public DungeonSubEventType dungeonEventType;
	public DungeonRewardType dungeonRewardType = DungeonRewardType.None;
	public string eventAttribute1 = string.Empty;
	public string eventAttribute2 = string.Empty;
	public List<Chat> chats;

	public bool HasReward
	{
		get { return dungeonRewardType != DungeonRewardType.None; }
	}

	public DungeonSubEvent Clone()
	{
		DungeonSubEvent copy = (DungeonSubEvent)MemberwiseClone();
		copy.chats = chats != null ? new List<Chat>(chats) : null;
		return copy;
	}
}
