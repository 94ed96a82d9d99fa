using UnityEngine;

// Carries the localisation keys of a title and a description on a clickable object,
// read back when it is clicked (PlayerStats.ShowDescription, MonsterManualScreen.ShowDescription).
public class LocalisationKey : MonoBehaviour
{
	public string sheet = "Interface";
	public string keyTitle;
	public string key;
}
