using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Make this go up, expand, and fade away a little quickly.
/// </summary>
[RequireComponent(typeof(UISprite))]
public class Greenery_VerticalLine : MonoBehaviour {

	[SerializeField]
	private Transform _highlight;

	private UISprite _sprite;

	private float _lifetime;

	private float _width;

	private float _speed;

	private void Awake() {
	}

	/// <summary>
	/// Inits this instance.
	/// </summary>
	public void Init(int width, float lifetime, float speed) {
		_lifetime = lifetime;
		_width = width;
		_speed = speed;

		_sprite = GetComponent<UISprite>();
		_sprite.width = width;
		_highlight.localPosition = new Vector3(-_sprite.width, 0.0f);
		StartCoroutine(FadeAway());
		StartCoroutine(Animate());
	}

	/// <summary>
	/// Expands the line and moves it towards the right.
	/// </summary>
	private IEnumerator Animate() {
		float targetWidth = _width * 0.5f;
		float time = 0.0f;
		float t = 0.0f;

		while (time < _lifetime) {
			time += Time.deltaTime;
			t = time / _lifetime;
			_sprite.width = (int)Mathf.Lerp(_width, targetWidth, t);
			_highlight.transform.localPosition = new Vector3(Mathf.Lerp(-_sprite.width, 0, t), 0.0f);
			transform.localPosition += Vector3.right * _speed;
			yield return null;
		}

		yield return null;
	}

	/// <summary>
	/// Fades this effect away.
	/// </summary>
	private IEnumerator FadeAway() {
		yield return new WaitForSeconds(_lifetime - 0.5f);
		TweenAlpha.Begin(gameObject, 0.5f, 0.0f);
	}

}
