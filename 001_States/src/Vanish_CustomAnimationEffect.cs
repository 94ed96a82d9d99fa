/*
 * Pins the effect to the target plus its offset every frame, and destroys it once the effect is
 * marked as destroyable, checking every 0.1 seconds. The pin loop ends when the effect object is
 * gone.
 */
using UnityEngine;
using System.Collections;

public class Vanish_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		StartCoroutine(UpdatePosition(effect.gameObject, target.transform, effect.offset));
		while (!effect.MarkedAsCanDestroy) {
			yield return new WaitForSeconds(0.1f);
		}
		Destroy(effect.gameObject);
	}

	private IEnumerator UpdatePosition(GameObject go, Transform target, Vector3 offset) {
		while (go != null) {
			go.transform.position = target.position;
			go.transform.localPosition += offset;
			yield return null;
		}
	}
}
