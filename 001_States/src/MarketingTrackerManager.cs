/*
 * On Start calls FB.Init, then FB.ActivateApp once the init callback runs.
 */
using UnityEngine;


public class MarketingTrackerManager : MonoBehaviour {
	
	void Start ()
    {
        FB.Init(OnFBInitComplete);
	}
	
	private void OnFBInitComplete()
	{
		FB.ActivateApp();
	}
	
}
