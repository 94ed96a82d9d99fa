using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Make a copy of the attacking character and add it as a child to the charge effect along with their colours.
/// </summary>
public class Charge_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	[SerializeField]
	private float _fadetime = 0.25f;

	[SerializeField]
	private float _fadeOutAt = 0.75f;

	[SerializeField]
	private Vector3 _playerOffset = new Vector3(-10.0f, -90.0f);

	[SerializeField]
	private Vector3 _monsterOffset = new Vector3(10.0f, 45.0f);

	private List<UISprite> _sprites = new List<UISprite>();

	Color _startColor = new Color(1.0f, 0.0f, 0.0f, 0.0f);
	Color _endColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		// Enemey will always move down for some reason.
		Vector3 targetPos = target.transform.localPosition;

		// Create an image of the player.
		Character user = BattleManager.Instance.ActiveCharacter;
		GameObject characterCopy = null;

		if (user.isPlayer) {
			Transform chair = GameManager.Instance.GetCharacterChair(user);
			
			if (chair != null) {
				characterCopy = Instantiate(chair.gameObject) as GameObject;
			}
		} else {
			characterCopy = Instantiate(user.gameObject) as GameObject;
		}

		effect.sprite.color = _startColor;
		_sprites.Add(effect.sprite);

		if (characterCopy != null) {
			characterCopy.name = "EffectAddon_User";
			characterCopy.transform.SetParentKeepingLocalScale(effect.transform);
			characterCopy.transform.localPosition = user.isPlayer ? _playerOffset : _monsterOffset;

			// Get each sprite kinda component part of the character.
			foreach (UISprite sprite in characterCopy.GetComponentsInChildren<UISprite>()) {
				sprite.color = _startColor;
				sprite.depth = effect.sprite.depth + 1;
				_sprites.Add(sprite);
			}
		}

		_sprites.ForEach(UpdateSpriteAlpha);
		yield return new WaitForSeconds(_fadeOutAt);
		_sprites.ForEach(UpdateSpriteAlpha);
		target.transform.localPosition = targetPos;
	}

	private void UpdateSpriteAlpha(UISprite obj) {
		TweenColor.Begin(obj.gameObject, _fadetime, obj.color.a != 0.0f ? _startColor : _endColor);
	}

}
