/*
 * Freezes a sprite animation after stopAnimationTime seconds by removing the animator and shows a
 * fixed sprite. After delayBeforeFade it fades over fadeTime, either tweening colour to
 * transparent black or fading only alpha.
 */
using UnityEngine;
using System.Collections;

public class StopAnimationSetSpriteAndFade_CustomAnimationEffect : MonoBehaviour {

	public float stopAnimationTime = 0;

	public string spriteToSet;

	public float delayBeforeFade = 0;
	public float fadeTime;

	public bool fadeSpriteToBlack = false;

	void Start () {
		StartCoroutine(CustomEffect());
	}

	IEnumerator CustomEffect () {
		yield return new WaitForSeconds(stopAnimationTime);
		Destroy(GetComponent<UISpriteAnimation>());

		GetComponent<UISprite>().spriteName = spriteToSet;
		if (fadeSpriteToBlack) {
			// The sprite is set half grey first, so the later tween to black starts already
			// dimmed.
			GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
		}

		yield return new WaitForSeconds(delayBeforeFade);
		if (fadeSpriteToBlack) {
			TweenColor.Begin(this.gameObject, fadeTime, new Color(0, 0, 0, 0));
		} else {
			TweenAlpha.Begin(this.gameObject, fadeTime, 0);
		}
	}

}
