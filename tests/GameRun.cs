using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>Starts the game as the README does, types the commands on its input and returns what it showed.</summary>
public sealed class GameRun : IDisposable
{
	public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	/// <summary>The start with these arguments (a save folder), its input and output redirected.</summary>
	public static Process Start(params string[] args)
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "start.dll"));
		foreach (string a in args) start.ArgumentList.Add(a);
		return Process.Start(start);
	}

	/// <summary>The random numbers' seed each start is given: the same input plays out the same.</summary>
	public const string Seed = "4";

	public string Play(params string[] commands)
	{
		using (Process p = Start(SaveFolder, Seed))
		{
			var error = p.StandardError.ReadToEndAsync();
			foreach (string c in commands) p.StandardInput.WriteLine(c);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(output); }
			Log = error.Result;
			return output;
		}
	}

	/// <summary>A new game in slot 1, the intro skipped.</summary>
	public static readonly string[] NewGame = { "click NewGame", "click Load#1", "wait 8", "click SkipIntro", "wait 3" };

	/// <summary>Then two players seated.</summary>
	public static readonly string[] PartySeated = NewGame.Concat(new[] {
		"click Chair2", "wait 1", "click Add", "wait 1", "click Ok", "wait 3",
		"click Chair4", "wait 1", "click Add", "wait 1", "click Ok", "wait 3" }).ToArray();

	/// <summary>Then the first quest (the tutorial) talked through and skipped by its second option, its reward taken.</summary>
	public static readonly string[] TutorialSkipped = PartySeated.Concat(new[] {
		"click DungeonMaster", "wait 1", "click Quest", "wait 1", "click Button", "wait 3", "click Button", "wait 3", "click Button", "wait 3", "click Button", "wait 3", "show",
		"click Option(Clone)#2", "wait 2", "click Button", "wait 2", "click Button", "wait 2", "show", "click Continue", "wait 2" }).ToArray();

	/// <summary>Slot 1 loaded from the list of saved games.</summary>
	public static readonly string[] LoadSlot1 = { "click LoadGame", "wait 1", "show", "click Load#1", "wait 8" };

	/// <summary>The game's own codes, typed in the settings' promo code field, then the settings closed.</summary>
	public static IEnumerable<string> Codes(params string[] codes)
	{
		var r = new List<string> { "click Settings", "wait 0.5" };
		foreach (string c in codes) r.AddRange(new[] { "type CodeField " + c, "click Redeem", "wait 0.1", "click Ok" });
		r.AddRange(new[] { "click Panel-System/Close", "wait 2" });
		return r;
	}

	/// <summary>The commands, so many times over.</summary>
	public static IEnumerable<string> Round(int times, params string[] commands)
	{
		return Enumerable.Repeat(commands, times).SelectMany(X => X);
	}

	/// <summary>The commands of the parts one after another.</summary>
	public static string[] Steps(params IEnumerable<string>[] parts)
	{
		return parts.SelectMany(X => X).ToArray();
	}

	/// <summary>How many times the part stands in the text.</summary>
	public static int Count(string text, string part)
	{
		return text.Split(part).Length - 1;
	}

	/// <summary>What the game logged on its last run.</summary>
	public string Log { get; private set; }

	public void Dispose()
	{
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}

	/// <summary>A game played one command at a time, reading the screen between commands, as a player looks before clicking.</summary>
	public sealed class LiveGame : IDisposable
	{
		const string Mark = "click __end_of_command__";
		readonly Process p;
		public readonly StringBuilder Seen = new StringBuilder();

		public LiveGame(string saveFolder)
		{
			p = Start(saveFolder, GameRun.Seed);
			p.ErrorDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("exception")) lock (Seen) Seen.AppendLine("log: " + e.Data); };
			p.BeginErrorReadLine();
		}

		public string Do(params string[] commands)
		{
			var output = new StringBuilder();
			foreach (string c in commands)
			{
				p.StandardInput.WriteLine(c);
				p.StandardInput.WriteLine(Mark);
				p.StandardInput.Flush();
				string line;
				while ((line = p.StandardOutput.ReadLine()) != null && !line.Contains("__end_of_command__"))
					output.AppendLine(line);
			}
			lock (Seen) Seen.Append(output);
			return output.ToString();
		}

		public string Show() { return Do("show"); }

		public void Dispose()
		{
			try { p.StandardInput.WriteLine("quit"); p.StandardInput.Close(); if (!p.WaitForExit(30000)) p.Kill(); } catch (Exception) { }
			p.Dispose();
		}
	}
}
