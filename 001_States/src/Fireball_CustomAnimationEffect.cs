using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allow the effect to move towards the player, stopping at their feet (whereever that is).
/// </summary>
public class Fireball_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		Vector3 start = target.transform.localPosition;
		Vector3 end = new Vector3(0.0f, -target.GetComponentInChildren<UISprite>().height);

		// If ally, then it is going up so just move it down
		if (target.isPlayer) {
			end.y -= target.Sprite.height;
		}
		// Enemy is moving downwards so go back to origin.
		else {
			end += target.transform.localPosition;
		}

		Vector3 from = target.LocalFXPos + start;
		Vector3 to = target.LocalFXPos + end;
		float duration = 0.2f;
		iTween.EaseType easing = iTween.EaseType.linear;
		effect.transform.localPosition = from;
		Debug.Log("end: " + end+ ", to: " + to);
		iTween.MoveTo(effect.gameObject, iTween.Hash("position", to, "time", duration, "easetype", easing, "islocal", true));
		yield break;
	}

}
