using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the animation for the battle effect, "cleave".
/// </summary>
public class Cleave_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	/// <summary>
	/// The time between starting the effect and splitting the copies.
	/// </summary>
	[SerializeField]
	private float _splitDelay = 0.75f;

	/// <summary>
	/// How fast to split the target in half by.
	/// </summary>
	[SerializeField]
	private float _splitSpeed = 1.0f;

	[SerializeField]
	private float _splitTime = 0.75f;

	[SerializeField]
	private float _fadeTime = 0.25f;

	[SerializeField]
	private Color _startColor = Color.cyan;

	[SerializeField]
	private Color _endColor = Color.cyan;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		GameObject topHalf = new GameObject();
		GameObject bottomHalf = new GameObject();
		UISprite sprite = target.GetComponentInChildren<UISprite>();

		// Setup halved sprites.
		topHalf.transform.SetParentKeepingLocalScale(CombatEffectsPanel.Instance.transform);
		bottomHalf.transform.SetParentKeepingLocalScale(CombatEffectsPanel.Instance.transform);
		topHalf.transform.position = target.transform.position;
		bottomHalf.transform.position = target.transform.position;
		AddHalvedSprite(topHalf, false, target);
		AddHalvedSprite(bottomHalf, true, target);

		yield return new WaitForSeconds(_splitDelay - _fadeTime);

		TweenColor.Begin(topHalf, _fadeTime, _startColor);
		TweenColor.Begin(bottomHalf, _fadeTime, _startColor);
		yield return new WaitForSeconds(_fadeTime);

		// Pull 'em apart.
		iTween.MoveAdd(topHalf, iTween.Hash("x", -_splitSpeed, "time", _splitTime));
		iTween.MoveAdd(bottomHalf, iTween.Hash("x", _splitSpeed, "time", _splitTime));
		yield return new WaitForSeconds(_splitTime - _fadeTime);

		// We're done now.
		TweenColor.Begin(topHalf, _fadeTime, _endColor);
		TweenColor.Begin(bottomHalf, _fadeTime, _endColor);
		yield return new WaitForSeconds(_fadeTime);

		NGUITools.Destroy(topHalf);
		NGUITools.Destroy(bottomHalf);
	}

	/// <summary>
	/// Creates a sprite that is split in half, useful for cleave.
	/// </summary>
	private UISprite AddHalvedSprite(GameObject parent, bool inverted, Character source) {
		UISprite sprite = NGUITools.AddSprite(parent, source.Atlas, source.CurrentSprite);
		sprite.type = UIBasicSprite.Type.Filled;
		sprite.fillDirection = UIBasicSprite.FillDirection.Vertical;
		sprite.pivot = source.Sprite.pivot;
		sprite.fillAmount = 0.5f;
		sprite.invert = inverted;
		sprite.color = _endColor;
		sprite.depth = 100;
		sprite.MakePixelPerfect();
		sprite.transform.localPosition = source.Sprite.transform.localPosition;
		return sprite;
	}

}
