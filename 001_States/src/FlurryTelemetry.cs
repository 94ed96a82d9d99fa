/*
 * Forwards every event added to the queued telemetry to FlurryWrapper, using the event's "event"
 * entry as its name and all entries, that one included, as string parameters.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlurryTelemetry : PrilalioTelemetry
{
	protected override void Init()
	{
		base.Init ();

		queuedTelemetry.eventAddedDelegate = EventAdded;
	}

	void EventAdded( System.Collections.Specialized.OrderedDictionary param )
	{
		string eventName = param[ "event" ].ToString();
		Dictionary<string, string> dictionaryParams = new Dictionary<string, string>();		
		// Keys and values are turned into strings with ToString.
		foreach( System.Collections.DictionaryEntry entry in param )
		{
			dictionaryParams.Add( entry.Key.ToString(), entry.Value.ToString() );
		}

        FlurryWrapper.logEventWithParameters(eventName, dictionaryParams, false);
	}
}
