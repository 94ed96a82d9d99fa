using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the Density DungeonKings custom animation effect.
/// </summary>
public class Density_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	/// <summary>
	/// List of panels that should not be included in the enlarged copy.
	/// </summary>
	[SerializeField]
	private List<string> _excludeLayers;

	[SerializeField]
	private float _fadeDuration = 1.0f;

	/// <summary>
	/// Level of enlargement.
	/// </summary>
	[SerializeField]
	private float _scale = 1.5f;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		List<string> panels = ScreenHelper.Instance.GetEnabledPanelsWithoutStatusBar();
		_excludeLayers.RemoveAll(X => !panels.Contains(X));
		panels.RemoveAll(X => _excludeLayers.Contains(X));

		foreach (string panel in panels) {
			GameObject copy = ScreenHelper.Instance.GetScreen(panel);
			GameObject go = Instantiate(copy) as GameObject;
			go.transform.SetParentKeepingLocalScale(transform);
			go.transform.localPosition = Vector3.zero;
			Destroy(go.GetComponent<DrawBackground>());
			go.GetComponent<UIPanel>().depth += 50;
		}

		TweenScale.Begin(gameObject, _fadeDuration * 2.0f, Vector3.one * _scale);
		yield return new WaitForSeconds(_fadeDuration);

		TweenAlpha.Begin(gameObject, _fadeDuration, 0.0f);
		yield return new WaitForSeconds(_fadeDuration);

		Destroy(gameObject);
	}

}
