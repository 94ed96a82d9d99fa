using System.Collections;
using UnityEngine;

public partial class BattleManager : MonoBehaviour
{
	// Plays a terrain effect in this battle; forced, it plays even when the battle goes without
	// terrain effects (the scripted battles).
	public IEnumerator ApplyTerrainEffect(TerrainEffect effect, bool forced)
	{
		if (effect == null || (!forced && !_useTerrainEffects))
		{
			yield break;
		}
		yield return StartCoroutine(effect.Play(this));
	}
}
