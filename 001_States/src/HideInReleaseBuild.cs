/*
 * Deactivates its object on enable unless running a debug build.
 */
using UnityEngine;


public class HideInReleaseBuild : MonoBehaviour 
{
	void OnEnable()
	{
		if (Debug.isDebugBuild)
			return;
		gameObject.SetActive(false);
	}
}
