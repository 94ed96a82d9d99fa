/*
 * Unity component that hosts the Steam client connection: once initialized it pumps Steam
 * callbacks every frame, forwards Steam API warnings to the Unity log, and disables the UI while
 * the Steam overlay is open. Instance creates a GameObject with this component when none is
 * registered; OnEnable registers the first instance, and OnDestroy shuts the API down only from
 * that instance.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;

[DisallowMultipleComponent]
class SteamManager : MonoBehaviour
{
	#region private / static
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
	private static SteamManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				return new GameObject("SteamManager").AddComponent<SteamManager>();
			}
			return s_instance;
		}
	}

	public static bool Initialized
	{
		get
		{
			return Instance.m_bInitialized;
		}
	}
	
	private static SteamManager s_instance;

	private bool m_bInitialized = false;
	
	private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
	
	private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}
	
	void Awake()
	{
        Destroy(gameObject);
	}

    void OnEnable()
    {
        if(s_instance == null)
        {
            s_instance = this;
        }

        // The warning hook and overlay callback are set up only after initialization; the hook is
        // created once and kept in a field.
        if(!m_bInitialized)
        {
            return;
        }

        if(m_SteamAPIWarningMessageHook == null)
        {
            // Set up our callback to receive warning messages from Steam.
            // You must launch with "-debug_steamapi" in the launch args to recieve warnings.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }

        // This Callback receives the Steam Overlay state.
        m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    private List<UICamera> disabledCameras = new List<UICamera>();
    /// <summary>
    /// m_bActive is nonzero while the overlay is open and zero once it closes.
    /// </summary>
    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        // Activated
        if(pCallback.m_bActive != 0)
        {
            Debug.Log("Steam Overlay has been activated. Pausing.");

            //Disable all UI
            foreach(var camera in UICamera.list)
            {
                camera.enabled = false;
                // Cameras are recorded so that closing the overlay re-enables exactly the ones
                // switched off here.
                disabledCameras.Add(camera);
            }

            ScreenHelper.Instance.enabled = false;
        }
        else // Deactivated
        {
            Debug.Log("Steam Overlay has been closed. Unpausing.");

            //Enable all UI again
            foreach(var camera in disabledCameras)
                camera.enabled = true;

            ScreenHelper.Instance.enabled = true;
        }
    }

	void OnDestroy()
	{
		// Only the registered instance clears the singleton and, if initialized, shuts Steam down,
		// so destroying a duplicate leaves the connection open.
		if (s_instance != this)
			return;

		s_instance = null;
		
		if (!m_bInitialized)
			return;
		
		SteamAPI.Shutdown();
	}

    static AppId_t gameAppId = new AppId_t(0);

	void Update()
	{
		// Nothing runs until initialized; after that, RunCallbacks each frame delivers queued
		// Steam callbacks such as the overlay state.
		if (!m_bInitialized)
			return;
		
		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}
	#endregion
}
