/*
 * Copies the shared save's sound volume into the sibling UIPlaySound once, at Start.
 */
using UnityEngine;

[RequireComponent(typeof(UIPlaySound))]
public class ChangeVolumeUIButtonSound : MonoBehaviour 
{
	void Start () 
    {
        GetComponent<UIPlaySound>().volume = SaveManager.Instance.SharedSave.SoundVolume;
	}
	
	void Update () 
    {
	}
}
