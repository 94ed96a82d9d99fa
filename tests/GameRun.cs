using System;
using System.Diagnostics;
using System.IO;

/// <summary>Starts the game as the README does, types the commands on its input and returns what it showed.</summary>
public sealed class GameRun : IDisposable
{
	public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public string Play(params string[] commands)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "start.dll") + "\" \"" + SaveFolder + "\"")
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
		};
		using (Process p = Process.Start(info))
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

	/// <summary>What the game logged on its last run.</summary>
	public string Log { get; private set; }

	public void Dispose()
	{
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
