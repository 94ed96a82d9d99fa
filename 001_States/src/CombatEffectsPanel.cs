/*
 * Static `Instance` returns the last `CombatEffectsPanel` whose `Awake` ran, or null before any
 * has.
 */
using UnityEngine;

public class CombatEffectsPanel : MonoBehaviour
{
	private static CombatEffectsPanel _instance;

	public static CombatEffectsPanel Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
	}
}
