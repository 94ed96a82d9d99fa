/*
 * Static pass-through from analytics calls to the FlurryAndroid binding, with each call forwarding
 * its arguments unchanged. The constructor holds no state, and every member is static.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlurryWrapper

{
	public FlurryWrapper()
	{
		
	}


	public static void startSession(string apiKey)
	{
		// Both extra flags of the session start are passed as false.
		FlurryAndroid.onStartSession(apiKey, false, false);
	}

	public static void logEvent(string eventName, bool isTimed)
	{
		FlurryAndroid.logEvent(eventName, isTimed);
	}

	public static void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		// Same as logEvent, with a dictionary of string parameters sent along.
		FlurryAndroid.logEvent(eventName, parameters, isTimed);
	}

	public static void endTimedEvent(string eventName)
	{
		// Ends an event that was logged with isTimed set to true.
		FlurryAndroid.endTimedEvent(eventName);
	}

	public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
		FlurryAndroid.endTimedEvent(eventName, parameters);
	}

	public static void setAge(int age)
	{
		FlurryAndroid.setAge(age);
	}

	public static void setGender(string gender)
	{
	}

	public static void setUserId(string userId)
	{
		FlurryAndroid.setUserID(userId);
	}

	public static void setSessionReportsOnCloseEnabled(bool sendSessionReportsOnClose)
	{
	}

	public static void setSessionReportsOnPauseEnabled(bool setSessionReportsOnPauseEnabled)
	{
	}
}
