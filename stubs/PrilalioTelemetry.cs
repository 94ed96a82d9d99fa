// Stands in for the maker's telemetry base (PrilalioTelemetry): a queue that hands each added event to the subclass's delegate; nothing is sent anywhere.
using System;
using System.Collections.Specialized;
using UnityEngine;

public class PrilalioTelemetry : MonoBehaviour
{
	public class TelemetryQueue
	{
		public Action<OrderedDictionary> eventAddedDelegate;
	}

	protected TelemetryQueue queuedTelemetry;

	protected void Awake() { Init(); }

	protected virtual void Init() { queuedTelemetry = new TelemetryQueue(); }
}
