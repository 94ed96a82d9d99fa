/*
 * Moves this effect onto the active character, then shifts it by the effect's offset in local
 * space.
 */
using UnityEngine;
using System.Collections;

public class PlayAtCaster_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		transform.position = BattleManager.Instance.ActiveCharacter.transform.position;
		transform.localPosition += effect.offset;
		yield return null;
	}
}
