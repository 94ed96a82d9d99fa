using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static GameRun;

public class DungeonTests
{
	static List<string> Rooms(string screen)
	{
		return screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[Room(Clone)]")).ToList();
	}

	/// <summary>Plays out what the room brings: chats, options (the second), rolls and questions (yes), battles (attack), rewards; or only its next step.</summary>
	static void PlayOut(LiveGame game, bool once = false)
	{
		for (int idle = 0, steps = 0; idle < 6 && steps < (once ? 1 : 60); steps++)
		{
			string s = game.Show();
			if (s.Contains("[Panel-PlayerBattle]") && s.Contains("[Attack button]"))
			{
				string target = game.Do("click Attack button", "wait 0.5", "show").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("[MonsterSlot") && l != "[MonsterSlots]");
				game.Do("click " + (target ?? "[MonsterSlot1]").Trim('[', ']'), "wait 3");
			}
			else if (s.Contains("[Option(Clone)]")) game.Do("click Option(Clone)#2", "wait 2");
			else if (s.Contains("[Continue]")) game.Do("click Continue", "wait 2");
			else if (s.Contains("[Ok]")) game.Do("click Ok", "wait 3");
			else if (s.Contains("[Panel-GoToNextChat]")) game.Do("click Panel-GoToNextChat/Button", "wait 1.5");
			else { game.Do("wait 1"); idle++; continue; }
			idle = 0;
		}
	}

	static string OpenMap(LiveGame game)
	{
		string map = "";
		for (int i = 0; i < 100 && !map.Contains("[Panel-Dungeon]"); i++)
		{
			if (i > 0) PlayOut(game, true);
			map = game.Do("click DungeonMaster", "wait 1", "click Dungeon", "wait 1", "show");
		}
		// the map opens only once the room's events are over, not while the narrator waits on
		Assert.False(map.Contains("[Panel-GoToNextChat]"), game.Seen.ToString());
		return map;
	}

	/// <summary>Explores the levels depth first, as the rooms are built (each onto one room before it), so every room, the stairs too,
	/// is reached: from the party's room it clicks the unexplored rooms (one not next to the party does nothing) and plays out the
	/// first it enters; with none left next to it, it steps back through the door it came in by. Stops on the given level once the
	/// party has entered the given number of rooms; returns that number (less if every room was explored first).</summary>
	static int Explore(LiveGame game, string map, string untilLevel, int untilRooms)
	{
		string level = "";
		var back = new Stack<int>();
		var tried = new HashSet<(int, int)>();
		int here = 0, entered = 0;
		while (!(map.Contains(untilLevel) && entered >= untilRooms))
		{
			Assert.True(map.Contains("[Panel-Dungeon]"), game.Seen.ToString());
			List<string> rooms = Rooms(map);
			if (level == "" || !map.Contains(level))
			{
				// a level is entered in its last explored room: the first room, or the one below the stairs
				level = map.Split('\n').Select(l => l.Trim()).First(l => l.Contains("Level"));
				here = rooms.FindLastIndex(r => !r.Contains("unexplored"));
				back.Clear();
				tried.Clear();
			}
			int next = Enumerable.Range(0, rooms.Count).Reverse().FirstOrDefault(i => rooms[i].Contains("unexplored") && tried.Add((here, i)), -1);
			if (next < 0 && back.Count == 0) return entered;
			string after = game.Do("click Room(Clone)#" + ((next < 0 ? back.Peek() : next) + 1), "wait 1.5", "show");
			if (next < 0) here = back.Pop();
			else if (after.Contains("[Panel-Dungeon]")) continue;
			else { back.Push(here); here = next; entered++; }
			map = after.Contains("[Panel-Dungeon]") ? after : OpenMap(game);
		}
		return entered;
	}

	static int Unexplored(string map) { return Rooms(map).Count(r => r.Contains("unexplored")); }

	// A new game with two players, the codes that make them level 5 at full health and roll 20s (so that traps and goblin patrols on two levels do not end the test) and take them to the old mine.
	static readonly string[] ToTheOldMine = Steps(PartySeated, Codes("level=5", "health=100", "dice=20", "place=Place_OldMine"));

	[Fact]
	public void ATrapThePartyFailsToFindHurtsEveryoneAndTheExplorationGoesOn()
	{
		using (var run = new GameRun())
		using (var game = new LiveGame(run.SaveFolder))
		{
			// rolls of 1: no trap is found before it springs
			game.Do(Steps(PartySeated, Codes("level=5", "health=100", "dice=1", "place=Place_OldMine")));
			Explore(game, OpenMap(game), "Level 1", 6);
			string seen = game.Seen.ToString();
			int sprung = seen.IndexOf("A hidden needle springs from the wall. Poison!");
			Assert.True(sprung >= 0, seen);
			string after = seen.Substring(sprung);
			Assert.Matches(@"\[Panel-CombatEffects\]\s+-\d+\s+-\d+", after);
			Assert.DoesNotContain("log: exception: System.", after.Replace("log: exception: System.Exception: Could not connect", ""));
			Assert.Contains("[Panel-Dungeon]", OpenMap(game));
		}
	}

	[Fact]
	public void TheDungeonIsExploredRoomByRoomSavedAndLoadedInsideAndLeft()
	{
		using (var run = new GameRun())
		{
			string map;
			using (var game = new LiveGame(run.SaveFolder))
			{
				game.Do(ToTheOldMine);
				map = OpenMap(game);
				Assert.Contains("[Panel-Dungeon]", map);
				Assert.True(map.Contains("Old Mine  Level 1"), game.Seen.ToString());
				Assert.Contains("[Exit] Leave dungeon", map);
				int rooms = Rooms(map).Count;
				Assert.True(rooms >= 9, map);
				Assert.Equal(rooms - 1, Unexplored(map));

				// rooms walked until the stairs take the party down a level, then every room there, and nothing thrown
				Assert.True(Explore(game, map, "Old Mine  Level 2", 100) >= 3, game.Seen.ToString());
				string seen = game.Seen.ToString();
				Assert.Contains("Go down to the next level?", seen);
				Assert.Contains("You climb down into the darkness.", seen);
				Assert.DoesNotContain("log: exception: System.", seen.Replace("log: exception: System.Exception: Could not connect", ""));
				// the rooms hold the sheet's events, told by the narrator
				string[] eventTexts = File.ReadAllLines(Path.Combine("Resources", "Localization", "Dungeons.txt")).Skip(1)
					.Select(l => l.Split('\t')).Where(c => !c[0].EndsWith("_Reward") && !c[0].EndsWith("_Attributes") && !c[1].StartsWith("[")).Select(c => c[1]).ToArray();
				Assert.True(eventTexts.Count(seen.Contains) >= 2, seen);
				map = OpenMap(game);
				Assert.Contains("Old Mine  Level 2", map);
				game.Do("click Close", "wait 1");
			}
			Assert.True(File.Exists(Path.Combine(run.SaveFolder, "campaign0.sav")));

			using (var game = new LiveGame(run.SaveFolder))
			{
				game.Do(LoadSlot1);
				string loaded = OpenMap(game);
				Assert.Contains("Old Mine  Level 2", loaded);
				Assert.Equal(Rooms(map), Rooms(loaded));

				game.Do("click Exit", "wait 3");
				string left = "";
				for (int i = 0; i < 3 && !left.Contains("[Panel-Master]"); i++)
				{
					PlayOut(game);
					left = game.Do("click DungeonMaster", "wait 1", "show");
				}
				Assert.DoesNotContain("[Panel-Dungeon]", left);
				Assert.True(left.Contains("[Panel-Master]"), game.Seen.ToString());
				Assert.DoesNotContain("[Dungeon] Dungeon", left);
				Assert.Contains("[Search] Search", left);
			}
		}
	}
}
