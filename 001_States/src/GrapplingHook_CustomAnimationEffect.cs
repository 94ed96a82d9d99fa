using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the Grappling Hook battle effect.
/// If the target made their save throw, then have the hook simply lunch towards them and retract.
/// If the target failed their save throw, then pull them down.
/// </summary>
public class GrapplingHook_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	[SerializeField]
	private int _waitForSaveRollFrame = 5;

	private UISprite _sprite;

	private UISpriteAnimation _animation;

	private bool? _rollResult = null;

	private bool _cancel = false;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		target.SavingThrowResult += HandleSavingThrowResult;
		Skill.CancelCustomAnimationEffects += HandleCancelCustomAnimationEffects;

		// Wait for the animation to reach the frame where we know if the target made their save or not.
		while (!_sprite.spriteName.Contains(_waitForSaveRollFrame.ToString())) {
			yield return null;
		}

		// We can pause the animation here until we know what happens.
		_animation.enabled = false;
		while (_rollResult == null && (!target.isDead && !_cancel)) {
			yield return null;
		}

		target.SavingThrowResult -= HandleSavingThrowResult;
		Skill.CancelCustomAnimationEffects -= HandleCancelCustomAnimationEffects;

		// Delay resume for dramatics.
		yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);

		// We missed successfully dodged so we can fade away.
		bool dodgePull = _rollResult ?? true;

		if (dodgePull) {
			TweenAlpha.Begin(gameObject, 0.1f, 0.0f);
			yield return new WaitForSeconds(0.1f);
		}
		// Uh oh, they got hooked. Resume.
		else {
			_animation.enabled = true;

			while (_animation.isPlaying) {
				yield return null;
			}
		}

		// Remove ourselves.
		Destroy(gameObject);
	}

	private void Awake() {
		_sprite = GetComponent<UISprite>();
		_animation = GetComponent<UISpriteAnimation>();
	}

	private void HandleSavingThrowResult(bool obj) {
		_rollResult = obj;
	}

	private void HandleCancelCustomAnimationEffects() {
		_cancel = true;
	}

}
