/*
 * Plays a mirage of the whole party. It builds two invisible, tinted copies of every party member
 * and their chair under two empty movers, fades them in, slides them apart in opposite directions,
 * then fades them out and destroys them. DoCustomStuff drives the timeline, AddPartyDuplicates and
 * GetParty build the copies, and TweenAllAlpha fades every sprite under a mover. The _doNotAnimate
 * flag lets the mirage run only once per component, even when the effect fires for several
 * targets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Hallucinations_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {
	
	private bool _doNotAnimate = false;

	[SerializeField]
	private float _speed = 1f;
	[SerializeField]
	private float _moveTime = 1f;
	[SerializeField]
	private float _maxAlpha = 0.75f;
	[SerializeField]
	private float _fadeTime = 0.1f;
	[SerializeField]
	private Color _rightColor = Color.green;
	[SerializeField]
	private Color _leftColor = Color.magenta;
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		// Only animate once
		if (_doNotAnimate) yield break;
		_doNotAnimate = true;
		GameObject mover_right = NGUITools.AddChild(effect.transform.parent.gameObject);
		GameObject mover_left = NGUITools.AddChild(effect.transform.parent.gameObject);
		// Copies get sprite depth 102 and 101, so in NGUI the right-hand mirage draws over the
		// left.
		AddPartyDuplicates(mover_right, _rightColor, 102);
		AddPartyDuplicates(mover_left, _leftColor, 101);
		TweenAllAlpha(mover_right, _maxAlpha, _fadeTime);
		TweenAllAlpha(mover_left, _maxAlpha, _fadeTime);
		iTween.MoveAdd(mover_right, iTween.Hash("x", _speed, "time", _moveTime, "easetype", iTween.EaseType.easeInQuart));
		iTween.MoveAdd(mover_left, iTween.Hash("x", -_speed, "time", _moveTime, "easetype", iTween.EaseType.easeInQuart));
		// Fade-out starts _fadeTime before the move ends so both finish together; with the
		// defaults 1 and 0.1 it starts at 0.9 seconds.
		yield return new WaitForSeconds(_moveTime - _fadeTime);
		TweenAllAlpha(mover_right, 0, _fadeTime);
		TweenAllAlpha(mover_left, 0, _fadeTime);
		yield return new WaitForSeconds(_fadeTime);
		Destroy(mover_right);
		Destroy(mover_left);
	}
	
	private void TweenAllAlpha(GameObject parent, float alpha, float time) {
		foreach (var sprite in parent.GetComponentsInChildren<UISprite>()) {
			TweenAlpha.Begin(sprite.gameObject, time, alpha);
		}
	}
	
	private void AddPartyDuplicates(GameObject parent, Color color, int depth) {
		Color c = color;
		// Copies start fully transparent; TweenAllAlpha then raises them to _maxAlpha.
		c.a = 0;
		List<Character> party = GetParty();
		foreach (var character in party) {
			GameObject partyCopy = NGUITools.AddChild(parent, character.gameObject);
			// World position is copied so each duplicate sits exactly over its original before the
			// mover slides it.
			partyCopy.transform.position = character.transform.position;
			Transform chair = GameManager.Instance.GetCharacterChair(character);
			if (chair != null) {
				GameObject chairCopy = (GameObject)Instantiate(chair.gameObject);
				chairCopy.transform.SetParentKeepingLocalScale(partyCopy.transform);
				chairCopy.transform.localPosition = new Vector3(0, 37f);
			}
			foreach (UISprite sprite in partyCopy.GetComponentsInChildren<UISprite>()) {
				sprite.depth = depth;
				sprite.color = c;
			}
		}
	}
	
	private List<Character> GetParty() {
		List<Character> party = new List<Character>();
		foreach (var character in GameManager.Instance.players) {
			// Empty player slots hold null values and are skipped.
			if (character.Value != null) {
				party.Add(character.Value);
			}
		}
		return party;
	}
}
