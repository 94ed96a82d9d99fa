/*
 * Plays one slice of a chain animation each time the caster's selected skill deals damage. It
 * stops once every strike has played or the target's hpTarget reaches zero. DoCustomStuff hooks
 * PlayAttack to the skill's DamageDealt event and sets the callback damage delay. AttackAnimation
 * shows the sprite, plays _framesPerStrike frames, and then bumps _dealtStrikes, which the wait
 * loop reads.
 */
using UnityEngine;
using System.Collections;

public class ShadowChain_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	[SerializeField]
	private float _fadeTime = 0.1f;
	[SerializeField]
	private int _framesPerStrike = 4;
	[SerializeField]
	private float _damageDelay = 0.2f;

	private int _dealtStrikes;
	private UISpriteAnimation _animation;
	
	private Skill _skill;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		var caster = BattleManager.Instance.ActiveCharacter as PlayerCharacter;
		_skill = caster.SelectedSkill;
		_skill.CallbackDamageDelay = _damageDelay;
		_skill.DamageDealt += PlayAttack;
		_animation = GetComponent<UISpriteAnimation>();
		TweenAlpha.Begin(_animation.gameObject, 0, 0); // Make look invisible at start of animation, as sprite isn't placed correctly
		// One strike plus the ExtraAttack child skill's value at the current level; the level is
		// used as a 1-based index.
		var strikes = 1 + (int)_skill.childskills.Find(x => x.skill == SkillsEnum.ExtraAttack).skillLevelValues[_skill.level-1];
		while (_dealtStrikes < strikes && target.hpTarget > 0) {
			yield return new WaitForSeconds(_damageDelay);
		}
		_skill.DamageDealt -= PlayAttack;
		Destroy(effect.gameObject);
	}
	
	private IEnumerator AttackAnimation() {
		// Make actually visible
		TweenAlpha.Begin(_animation.gameObject, 0, 1);
		_animation.ResetToBeginning();
		_animation.CurrentFrame = (_framesPerStrike * _dealtStrikes) - 1;
		yield return new WaitForSeconds(_framesPerStrike * (1f/_animation.framesPerSecond));
		TweenAlpha.Begin(_animation.gameObject, _fadeTime, 0);
		_dealtStrikes++;
	}
	
	private void PlayAttack() {
		StartCoroutine(AttackAnimation());
	}
}
