// Stands in for Steamworks.NET (the Steam client API): Steam is not running here, so initialisation fails and every call answers as Steam does when it is absent.
using System.Text;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct GameOverlayActivated_t { public byte m_bActive; }
	public struct GamepadTextInputDismissed_t { public bool m_bSubmitted; }
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);
	public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal, k_EGamepadTextInputModePassword }
	public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine, k_EGamepadTextInputLineModeMultipleLines }

	public static class SteamAPI
	{
		public static void RunCallbacks() { }
		public static void Shutdown() { }
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
	}

	public static class SteamUtils
	{
		public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText) { return false; }
		public static uint GetEnteredGamepadTextLength() { return 0; }
		public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText) { pchText = string.Empty; return false; }
	}

	public static class SteamUserStats
	{
		public static bool ResetAllStats(bool bAchievementsToo) { return false; }
	}

	/// <summary>A registration for one kind of Steam callback; with no Steam client, none is ever dispatched.</summary>
	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		DispatchDelegate func;

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T> { func = func }; }
		public void Unregister() { func = null; }
	}
}
