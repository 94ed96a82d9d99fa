// Stands in for the Android-only helpers (AndroidJNI, the rotation-lock and immersive-mode plugins): this is not an Android device, so they find nothing and change nothing.
using System;
using UnityEngine;

public static class AndroidJNI
{
	public static IntPtr FindClass(string name) { return IntPtr.Zero; }
	public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
	public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return 0; }
}

public static class AndroidRotationLockUtil
{
	/// <summary>Whether the device's auto-rotate setting is on; there is no such setting here.</summary>
	public static bool AllowAutorotation() { return false; }
}

public class ImmersiveModeEnabler : MonoBehaviour
{
	/// <summary>Hides Android's system bars; there are none here.</summary>
	public void EnableImmersion() { }
}
