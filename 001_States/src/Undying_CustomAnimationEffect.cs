/*
 * Hooks the rise animation to the battle's resurrect event when the effect plays, and unhooks it
 * when this component is disabled.
 */
using UnityEngine;
using System.Collections;

public class Undying_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {
	
	[SerializeField]
	private Undying_Rise _riseAnimation;
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		BattleManager.Instance.ResurrectCharacter += _riseAnimation.RaiseCharacter;
		yield break;
	}
	
	private void OnDisable() {
		BattleManager.Instance.ResurrectCharacter -= _riseAnimation.RaiseCharacter;
	}
}
