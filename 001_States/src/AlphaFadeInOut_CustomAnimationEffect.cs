using UnityEngine;

/// <summary>
/// Fade in and out of the target (just slowly fade it out by default).
/// </summary>
public class AlphaFadeInOut_CustomAnimationEffect : MonoBehaviour {

	private float _time = 0.0f;

	private bool _done = false;

	private Effect _effect;

	private void Start() {
		_effect = GetComponent<Effect>();

		TweenAlpha.Begin(gameObject, 0.0f, 0.0f);

		TweenAlpha.Begin(gameObject, _effect.Lifetime / 3.0f, 1.0f);

		_time = 0;
	}

	private void Update() {
		_time += Time.deltaTime;

		if (_time >= _effect.Lifetime * 0.66f && !_done) {
			TweenAlpha.Begin(gameObject, _effect.Lifetime / 3.0f, 0.0f);
			_done = true;
		}
	}

}
