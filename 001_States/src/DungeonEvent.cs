using System;
using System.Collections.Generic;

// One event of a dungeon room: its narrator chats, then by type a choice, a roll or straight
// away one of its sub events. For options and rolls, subEventCounts says how many of the
// dungeonEvents belong to the first and the second outcome.
[Serializable]
public class DungeonEvent
{
	public DungeonEventType dungeonEventType;
	public List<DungeonSubEvent> dungeonEvents = new List<DungeonSubEvent>();
	public List<int> subEventCounts = new List<int>();
	public List<string> eventOptions = new List<string>();
	public List<Chat> eventChats = new List<Chat>();
	public List<List<Chat>> randomizedEventChats = new List<List<Chat>>();
	public int DECID;
	public DRESource source;
	public string stacked;

	public bool HasChat
	{
		get { return eventChats != null && eventChats.Count > 0; }
	}

	// A copy a room can change (stacking, chats put in front) without touching the container's event.
	public DungeonEvent Clone()
	{
		DungeonEvent copy = (DungeonEvent)MemberwiseClone();
		copy.dungeonEvents = dungeonEvents.ConvertAll(X => X.Clone());
		copy.subEventCounts = new List<int>(subEventCounts);
		copy.eventOptions = new List<string>(eventOptions);
		copy.eventChats = eventChats != null ? new List<Chat>(eventChats) : null;
		copy.randomizedEventChats = randomizedEventChats.ConvertAll(X => new List<Chat>(X));
		return copy;
	}
}
