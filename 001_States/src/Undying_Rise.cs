/*
 * Shows a character climbing out of the ground at its monster slot, then brings it back to life if
 * it is dead. RaiseCharacter runs one rise at a time, and a null character destroys the effect.
 * The coroutine hides the real sprites and slides a copy of the idle sprite up from below,
 * revealing it by fill amount. Each frame it copies the x of a shaking child object onto that
 * sprite.
 */
using UnityEngine;
using System.Collections;

public class Undying_Rise : MonoBehaviour {
	
	[SerializeField]
	private GameObject _go;
	[SerializeField]
	private UISprite _sprite;
	[SerializeField]
	private float _duration = 1;
	[SerializeField]
	private float _shakeStrength = 0.1f;
	
	private bool _resurrecting;
	
	private void OnEnable() {
		_sprite.enabled = false;
	}
	
	public void RaiseCharacter(Character character) {
		if (_resurrecting) return;
		if (character == null) {
			Destroy();
		} else {
			StartCoroutine(RaiseCharacterCoroutine(character));
		}
	}
	
	private IEnumerator RaiseCharacterCoroutine(Character character) {
		_resurrecting = true;
		character.EnableSprites(false);
		gameObject.transform.position = GameManager.Instance.monsterManager.GetMonsterPos(character.Position, false, false);
		_sprite.spriteName = character.spriteName + "-idle-1";
		_sprite.MakePixelPerfect();
		_sprite.fillAmount = 0;
		_sprite.enabled = true;
		var time = 0f;
		var duration = _duration;
		// Starting one sprite height down, the lerp to zero takes fill from 0 to 1; halfway
		// through, y is -height/2 and fill is 0.5.
		var startPos = new Vector3(0f, -_sprite.height);
		_go.transform.localPosition = startPos;
		var shakeGo = NGUITools.AddChild(_go);
		iTween.ShakePosition(shakeGo, iTween.Hash("x", _shakeStrength, "time", duration));
		while (time < duration) {
			time += Time.deltaTime;
			float t = time/duration;
			_go.transform.localPosition = Vector3.Lerp(startPos, Vector3.zero, t);
			_sprite.fillAmount = (_go.transform.localPosition.y + _sprite.height)/(float)_sprite.height;
			_sprite.transform.SetLocalX(shakeGo.transform.localPosition.x);
			yield return null;
		}
		if (character.isDead) {
			yield return StartCoroutine(character.Resurrect(100));
			GameManager.Instance.monsterManager.ResizeColliders();
		} else {
			character.EnableSprites(true);
		}
		_sprite.enabled = false;
		TweenAlpha.Begin(gameObject, 0.5f, 0f);
		yield return new WaitForSeconds(0.5f);
		Destroy();
	}
	
	private void Destroy() {
		Destroy(gameObject);
	}
}
