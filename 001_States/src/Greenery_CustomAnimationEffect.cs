/*
 * Fades itself in, then shrinks every enabled screen panel except the status bar to _zoomLevel and
 * back _zoomCount times. Meanwhile it spawns random vertical line sprites that drift and fade.
 * Finally it fades out and destroys itself. Start runs DoCustomStuff itself, and the line lifetime
 * is worked out from the same zoom fields, so the lines last until the fade-out ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Create each panel and zoom in and out on the stuff.
/// </summary>
public class Greenery_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	[SerializeField]
	private GameObject _greeneryLinePrefab;

	[SerializeField]
	private Vector2 _verticalLineCount = new Vector2(6.0f, 8.0f);

	[SerializeField]
	private Vector2 _verticalLineWidth = new Vector2(20.0f, 40.0f);

	[SerializeField]
	private float _zoomLevel = 0.75f;

	[SerializeField]
	private float _zoomInterval = 0.5f;

	[SerializeField]
	private float _zoomDelay = 1.0f;

	[SerializeField]
	private int _zoomCount = 3;

	private List<GameObject> _layers = new List<GameObject>();

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		// Fade in.
		TweenAlpha.Begin(gameObject, 0.0f, 0.0f);

		foreach (string screen in ScreenHelper.Instance.GetEnabledPanelsWithoutStatusBar()) {
			_layers.Add(ScreenHelper.Instance.GetScreen(screen));
		}

		TweenAlpha.Begin(gameObject, _zoomDelay, 1.0f);
		yield return new WaitForSeconds(_zoomDelay);

		CreateVerticalLines();

		for (int i = 0; i < _zoomCount; ++i) {
			ZoomLayers(_zoomLevel);
			yield return new WaitForSeconds(_zoomInterval);

			ZoomLayers(1.0f);
			yield return new WaitForSeconds(_zoomInterval);
		}

		// Fade out.
		TweenAlpha.Begin(gameObject, _zoomDelay * 0.5f, 0.0f);
		yield return new WaitForSeconds(_zoomDelay * 0.5f);

		// We gone.
		Destroy(gameObject);
	}

	private void Start() {
		// Null arguments are fine because DoCustomStuff never reads target or effect.
		StartCoroutine(((ICustomAnimationEffect)this).DoCustomStuff(null, null));
	}

	/// <summary>
	/// Zooms all layers to the specified level.
	/// </summary>
	private void ZoomLayers(float zoom) {
		foreach (GameObject go in _layers) {
			go.transform.localScale = Vector3.one * zoom;
		}
	}

	private void CreateVerticalLines() {
		// The integer Range excludes its upper bound, so the default (6, 8) gives 6 or 7 lines.
		int numLines = UnityEngine.Random.Range((int)_verticalLineCount.x, (int)_verticalLineCount.y);
		// Spacing uses this fixed 40, not _verticalLineWidth, which only sets each line's sprite
		// width.
		int lineWidth = 40;
		float xStart = -FindObjectOfType<UIRoot>().activeHeight * 0.5f;
		// With the defaults, 3 * 0.5 * 2 + 1.0 * 0.5 = 3.5 s, which covers the zoom loop plus the
		// fade-out.
		float duration = _zoomCount * _zoomInterval * 2 + _zoomDelay * 0.5f;

		for (int i = 0; i < numLines; ++i) {
			int randomWidth = (int)UnityEngine.Random.Range(_verticalLineWidth.x, _verticalLineWidth.y);
			GameObject greeneryLine = NGUITools.AddChild(gameObject, _greeneryLinePrefab);
			greeneryLine.transform.localPosition = new Vector3(xStart + (lineWidth * 2 * i) + (UnityEngine.Random.Range(-20, 20)), 0.0f);
			greeneryLine.GetComponent<Greenery_VerticalLine>().Init(randomWidth, duration, UnityEngine.Random.Range(0.25f, 1.0f));
		}
	}

}
