using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Disables the tip of the sword for frames until target frame is reached.
/// </summary>
public class Backstab_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	/// <summary>
	/// The frame where to enable the tip of the sword.
	/// </summary>
	[SerializeField]
	private int _tipEnableFrame = 0;

	private UISprite _sword;

	private UISprite _tip;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		_tip.enabled = false;

		transform.parent = target.transform;
		transform.localPosition = effect.offset;

		_sword.depth = target.Sprite.depth - 1;
		_tip.depth = target.Sprite.depth + 1;

		_sword.enabled = true;

		_sword.GetComponent<UISpriteAnimation>().ResetToBeginning();

		while (!_sword.spriteName.Contains(_tipEnableFrame.ToString())) {
			yield return null;
		}

		_tip.enabled = true;

		_tip.GetComponent<UISpriteAnimation>().ResetToBeginning();
	}

	private void Awake() {
		_sword = GetComponent<UISprite>();
		_tip = transform.GetChild(0).GetComponent<UISprite>();
	}

}
