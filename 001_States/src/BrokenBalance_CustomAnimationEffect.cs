/*
 * Gathers the root object of each enabled screen panel except the status bar, then tilts them all
 * together through a fixed series of z rotations that ends at zero, waits half a second and
 * destroys itself. RotateWildly chains the Rotate steps, and each step starts one iTween per layer
 * and then waits out that tween's time, so no two steps overlap on a layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the custom animation effect for Broken Balance.
/// </summary>
public class BrokenBalance_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	private List<GameObject> _layers = new List<GameObject>();

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		// Get each layer.
		foreach (string screen in ScreenHelper.Instance.GetEnabledPanelsWithoutStatusBar()) {
			_layers.Add(ScreenHelper.Instance.GetScreen(screen));
		}

		// The whole rotation series finishes before the half-second wait and the Destroy below.
		yield return StartCoroutine(RotateWildly());

		yield return new WaitForSeconds(0.5f);

		// Remove us.
		Destroy(gameObject);
	}

	private IEnumerator RotateWildly() {
		yield return StartCoroutine(Rotate(0.5f, 20.0f, iTween.EaseType.easeInCirc));
		yield return StartCoroutine(Rotate(0.5f, 0.0f, iTween.EaseType.easeOutCirc));
		yield return StartCoroutine(Rotate(0.5f, -30.0f, iTween.EaseType.easeInCirc));
		yield return StartCoroutine(Rotate(0.5f, 5.0f));
		yield return StartCoroutine(Rotate(0.5f, -2.0f, iTween.EaseType.easeInOutBounce));
		// The final step returns every layer to 0 degrees, so the screens end upright.
		yield return StartCoroutine(Rotate(0.5f, 0.0f));
	}

	private IEnumerator Rotate(float time, float angle, iTween.EaseType easing = iTween.EaseType.linear) {
		foreach (GameObject go in _layers) {
			iTween.RotateTo(go, iTween.Hash("z", angle, "time", time, "easetype", easing));
		}
		// Waiting the tween's own time keeps the next RotateTo from starting while a layer is
		// still turning.
		yield return new WaitForSeconds(time);
	}

}
