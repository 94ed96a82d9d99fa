/*
 * Configures debug logging once, before the class is first used: it turns all logging off, then
 * re-enables the listed ids.
 */
using UnityEngine;
using KyyGames;

public class StaticInitializer
{
	private static string[] idsToLog = {
		"temp",
		"",
		"",
		"***"
	};
	static StaticInitializer()
	{
		KyyDebug.LogNothing();
		KyyDebug.AddIdToLog("***");
		foreach (var id in idsToLog) {
			KyyDebug.AddIdToLog(id);
		}
	}
}
