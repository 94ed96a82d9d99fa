// Stands in for Everyplay (gameplay video recording and sharing): calls are accepted and dropped, so nothing is ever recording.
using System;

public static class Everyplay
{
	public static event Action<bool> ReadyForRecording;
	public static event Action WasClosed;
	public static event Action RecordingStarted;
	public static event Action RecordingStopped;

	public static void Initialize() { }
	public static bool IsRecording() { return false; }
	public static void StartRecording() { }
	public static void StopRecording() { }
	public static void SetMetadata(string key, object value) { }
	public static void ShowSharingModal() { }
	public static void SetDisableSingleCoreDevices(bool disable) { }
	public static void SetMaxRecordingMinutesLength(int minutes) { }
	public static void SetTargetFPS(int fps) { }
}
