/*
 * Makes the target flash as lightning hits it during a judgement skill, while holding this
 * effect's book animation in a loop. DoCustomStuff moves the target sprite onto a copied atlas
 * with its own material and shader, so the flash alters only that copy, and it restores the
 * original atlas at the end. Skill events feed the shared counters: HandleEffectCreated sets how
 * many bolts to expect, HandleSkillUsed hooks lightning skills, and LightningEffect counts each
 * saving-throw result. The wait ends when every bolt is counted or the target dies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Judgement_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {
	
	private GameObject _target;
	private UISprite _sprite;
	
	[SerializeField]
	private GameObject _rasterBlack;
	[SerializeField]
	private GameObject _rasterWhite;
	
	private UIAtlas _atlasCopy;
	[SerializeField]
	private Shader _effectShader;
	
	/// <summary>
	/// -1 means the bolt count is not yet known; DoCustomStuff waits until HandleEffectCreated sets
	/// it.
	/// </summary>
	private int _lightningBoltCount = -1;
	private int _lightningBoltStrikes;
	[SerializeField]
	private int _bookLoopStartFrame = 11;
	[SerializeField]
	private int _bookLoopEndFrame = 14;
	private List<Skill> _skills = new List<Skill>();
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		// Damage blinking stays off for the whole effect and is turned back on after the atlas is
		// restored.
		target.BlinkWithDamage = false;
		_target = target.gameObject;
		_sprite = _target.GetComponentInChildren<UISprite>();
		UISpriteAnimation animation = GetComponent<UISpriteAnimation>();
		UIAtlas defaultAtlas = _sprite.atlas;
		_atlasCopy = (UIAtlas)Instantiate(_sprite.atlas);
		_atlasCopy.spriteMaterial = new Material(_sprite.atlas.spriteMaterial);
		_atlasCopy.spriteMaterial.shader = _effectShader;
		_atlasCopy.spriteMaterial.SetFloat("_Luminosity", 0);
		_atlasCopy.spriteMaterial.color = Color.white;
		_rasterBlack.SetActive(false);
		_rasterWhite.SetActive(false);
		_sprite.atlas = _atlasCopy;
		while (_lightningBoltCount == -1) yield return null;
		while (_lightningBoltStrikes < _lightningBoltCount && !target.isDead) {
			// Keeps the book animation cycling between frames 11 and 14 by default while bolts are
			// still pending.
			if (animation.CurrentFrame > _bookLoopEndFrame) {
				animation.CurrentFrame = _bookLoopStartFrame;
			}
			yield return null;
		}
		_sprite.atlas = defaultAtlas;
		Destroy(_atlasCopy.spriteMaterial);
		Destroy(_atlasCopy.gameObject);
		target.BlinkWithDamage = true;
	}

	private void OnEnable() {
		Skill.SkillUsed += HandleSkillUsed;
		Skill.EffectCreated += HandleEffectCreated;
	}

	private void OnDisable() {
		Skill.SkillUsed -= HandleSkillUsed;
		Skill.EffectCreated -= HandleEffectCreated;
		// Also detaches from every lightning skill collected, so no DamageThroughSavingThrow call
		// reaches a disabled effect.
		UnregisterSkillEventListeners();
	}
	
	private void RegisterSkillEventListeners(Skill skill) {
		skill.DamageThroughSavingThrow += LightningEffect;
	}
	
	private void UnregisterSkillEventListeners() {
		foreach (var skill in _skills) {
			skill.DamageThroughSavingThrow -= LightningEffect;
		}
	}
	
	private void HandleEffectCreated(Skill skill) {
		if (skill.skillName.ToLower().Contains("judgement") && _lightningBoltCount == -1) {
			// Only the first judgement effect sets the count, and each of its callback skills
			// counts as one expected bolt.
			_lightningBoltCount = skill.callbackSkills.Count;
		}
	}
	
	private void HandleSkillUsed(Skill skill) {
		if (skill.effect.Contains("lightning")) {
			_skills.Add(skill);
			RegisterSkillEventListeners(skill);
		}
	}
	
	private void LightningEffect(bool success) {
		if (success) {
			StartCoroutine(PlayLightningEffects());
		} else {
			_lightningBoltStrikes++;
		}
	}
	
	private IEnumerator PlayLightningEffects() {
		_atlasCopy.spriteMaterial.SetFloat("_Luminosity", 1);
		_rasterBlack.SetActive(true);
		yield return StartCoroutine(TweenColor(Color.cyan, Color.cyan, 0.05f));
		yield return StartCoroutine(TweenColor(Color.white, Color.white, 0.05f));
		_rasterBlack.SetActive(false);
		_rasterWhite.SetActive(true);
		yield return StartCoroutine(TweenColor(Color.cyan, Color.cyan, 0.05f));
		yield return StartCoroutine(TweenColor(Color.white, Color.white, 0.05f));
		_rasterBlack.SetActive(true);
		_rasterWhite.SetActive(false);
		_atlasCopy.spriteMaterial.SetFloat("_Luminosity", 0);
		TweenAlpha.Begin(_rasterBlack, 0.25f, 0);
		yield return StartCoroutine(TweenColor(Color.gray, Color.white, 0.25f));
		TweenAlpha.Begin(_rasterBlack, 0f, 1);
		_rasterBlack.SetActive(false);
		// Counted only after the flash finishes, about 0.45 seconds of tweens (four of 0.05 plus
		// one of 0.25), so the atlas is not restored mid-flash.
		_lightningBoltStrikes++;
	}
	
	private IEnumerator TweenColor(Color from, Color to, float duration) {
		var time = 0f;
		while (time < duration) {
			yield return new WaitForEndOfFrame();
			_atlasCopy.spriteMaterial.color = Color.Lerp(from, to, time/duration);
			_atlasCopy.MarkAsChanged();
			time += Time.deltaTime;
		}
	}
}
