// Stands in for the Flurry Analytics Android plugin: calls are accepted and dropped.
using System.Collections.Generic;

public static class FlurryAndroid
{
	public static void onStartSession(string apiKey, bool crashReporting, bool locationReporting) { }
	public static void logEvent(string eventName, bool isTimed) { }
	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) { }
	public static void endTimedEvent(string eventName) { }
	public static void endTimedEvent(string eventName, Dictionary<string, string> parameters) { }
	public static void setAge(int age) { }
	public static void setUserID(string userId) { }
}
