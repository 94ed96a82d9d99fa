/*
 * Flashes a screen overlay for 0.1 s, then makes each character that takes damage blink by
 * swapping its atlas for a copy drawn with a luminous shader. DoCustomStuff subscribes to
 * Character.DamageReceived and Skill.SkillEnded, and each damage event starts one PlayEffect. When
 * a skill whose name contains "chain" or "conditionstorm" ends, it unsubscribes and destroys
 * itself. _pendingRestores lets OnDestroy put back the atlas of any flash that was cut short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Setup for the Chain Lightning effect.
/// </summary>
public class ChainLightning_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	[SerializeField]
	private Shader _luminousShader;

	[SerializeField]
	private GameObject _screenOverlay;

	/// <summary>
	/// Holds one restore per running flash; PlayEffect removes its own before calling it, so
	/// OnDestroy never runs it a second time.
	/// </summary>
	private readonly List<Action> _pendingRestores = new List<Action>();

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		// We subscribe to these here because its turning on/off sprites, etc. that may conflict otherwise.
		Character.DamageReceived += HandleDamageReceived;
		Skill.SkillEnded += SkillEnded;

		NGUITools.SetActive(_screenOverlay, true);
		yield return new WaitForSeconds(0.1f);
		NGUITools.SetActive(_screenOverlay, false);

		// The null check covers this object being destroyed by SkillEnded within that second.
		this.DelayedAction(() => {
			if (this != null) {
				GetComponent<UISprite>().enabled = false;				
			}
		}, 1.0f);
	}

	private void SkillEnded(Skill skill) {
		// Lower-casing makes "ChainLightning" match "chain" as well.
		if (skill.name.ToLower().Contains("chain") || skill.name.ToLower().Contains("conditionstorm")) {
			Skill.SkillEnded -= SkillEnded;
			Character.DamageReceived -= HandleDamageReceived;
			GetComponent<UISprite>().enabled = false;
			Destroy(gameObject);
		}
	}

	private IEnumerator PlayEffect(Character target) {
		target.BlinkWithDamage = false;
		UIAtlas defaultAtlas = target.Sprite.atlas;
		UIAtlas atlas = GetLuminousAtlas(target.Sprite);
		float flashTime = 0.05f;
		// The restore destroys the per-flash atlas copy and hands back the saved atlas and blink
		// setting.
		Action restore = () => {
			Destroy(atlas.gameObject);
			target.Sprite.atlas = defaultAtlas;
			target.BlinkWithDamage = true;
		};
		_pendingRestores.Add(restore);
		target.Sprite.atlas = atlas;

		// The flash alternates 1, 0, 1, 0 at 0.05 s each, 0.2 s in all.
		UpdateSpriteLuminosity(target.Sprite, 1.0f);
		yield return new WaitForSeconds(flashTime);

		UpdateSpriteLuminosity(target.Sprite, 0.0f);
		yield return new WaitForSeconds(flashTime);

		UpdateSpriteLuminosity(target.Sprite, 1.0f);
		yield return new WaitForSeconds(flashTime);

		UpdateSpriteLuminosity(target.Sprite, 0.0f);
		yield return new WaitForSeconds(flashTime);

		_pendingRestores.Remove(restore);
		restore();
	}

	private void OnDestroy() {
		foreach (Action restore in _pendingRestores) {
			restore();
		}
		_pendingRestores.Clear();
	}

	private UIAtlas GetLuminousAtlas(UISprite sprite) {
		UIAtlas playerAtlas = Instantiate(sprite.atlas) as UIAtlas;

		// A new material on the copied atlas keeps the shader change off other sprites that use
		// the original atlas.
		playerAtlas.spriteMaterial = new Material(playerAtlas.spriteMaterial);
		playerAtlas.spriteMaterial.shader = _luminousShader;
		playerAtlas.spriteMaterial.color = Color.white;

		return playerAtlas;
	}

	private void UpdateSpriteLuminosity(UISprite sprite, float luminosity) {
		sprite.atlas.spriteMaterial.SetFloat("_Luminosity", luminosity);
		sprite.enabled = false;
		sprite.enabled = true;
	}

	private void HandleDamageReceived(Character target) {
		StartCoroutine(PlayEffect(target));
	}

}
