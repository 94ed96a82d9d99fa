/*
 * Parents the effect to the target, draws it five depth units behind the target's sprite, and
 * keeps it on the target's position plus offset every frame until the effect is marked
 * destroyable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets the child of the decoy effect to be the target, so it follows.
/// </summary>
public class Decoy_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		effect.transform.parent = target.transform;
		GetComponent<UISprite>().depth = target.Sprite.depth - 5;
		StartCoroutine(UpdatePosition(effect.gameObject, target.transform, effect.offset));

		while (!effect.MarkedAsCanDestroy) {
			yield return new WaitForSeconds(0.1f);
		}

		Destroy(effect.gameObject);
	}

	private IEnumerator UpdatePosition(GameObject go, Transform target, Vector3 offset) {
		// The loop stops once the effect's GameObject has been destroyed.
		while (go != null) {
			go.transform.position = target.position;
			go.transform.localPosition += offset;
			yield return null;
		}
	}

}
