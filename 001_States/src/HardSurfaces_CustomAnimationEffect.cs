/*
 * Drops each child boulder from a random x across the drop area onto the floor line, starting them
 * 0.25 seconds apart while they spin. When a boulder's spin ends, iTween calls Bounce on this
 * object, which shakes the background panel and starts BounceAway to hop the boulder sideways and
 * fade it. BounceAway increments the shared _bounces counter. DoCustomStuff waits until that
 * counter reaches the child count, then destroys the whole effect a second later.
 */
using UnityEngine;
using System.Collections;

public class HardSurfaces_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {
	
	private int _bounces;
	[SerializeField]
	private int _dropAreaWidth = 200;
	[SerializeField]
	private int _floorLevel = -100;
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		foreach (Transform child in transform) {
			// With the default width of 200, x lands in -100..100.
			child.SetLocalX(Random.Range(-0.5f * _dropAreaWidth, 0.5f * _dropAreaWidth));
			float fallTime = Random.Range(0.4f, 0.6f);
			TweenPosition.Begin(child.gameObject, fallTime, new Vector3(child.transform.localPosition.x, _floorLevel));
			int direction = Random.value > 0.5 ? 1 : -1;
			// oncomplete makes iTween send Bounce to this gameObject with the boulder as its
			// argument once the spin ends; the spin lasts as long as the fall.
			iTween.RotateAdd(child.gameObject, iTween.Hash("z", 360 * Random.Range(1.0f, 0.5f) * direction, "time", fallTime, "easetype", iTween.EaseType.easeInQuart, "oncomplete", "Bounce", "oncompleteparams", child, "oncompletetarget", this.gameObject));
			yield return new WaitForSeconds(0.25f);
		}
		while (_bounces < transform.childCount) {
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		Destroy(this.gameObject);
	}
	
	private void Bounce(Transform boulder) {
		iTween.ShakePosition(ScreenHelper.Instance.GetScreen("Panel-Background"), Vector3.one * 0.1f, 0.1f);
		StartCoroutine(BounceAway(boulder));
	}
	
	private IEnumerator BounceAway(Transform transform) {
		int direction = Random.value > 0.5 ? 1 : -1;
		Vector3 startPos = transform.localPosition;
		// Ends 50..99 units to one side and 100 below the landing point; the arc peaks halfway
		// across and 25 units up.
		Vector3 endPos = new Vector3(startPos.x + Random.Range(50, 100) * direction, transform.localPosition.y - 100);
		Vector3 peakPos = new Vector3(Mathf.Lerp(startPos.x, endPos.x, 0.5f), startPos.y + 25);
		iTween.RotateAdd(transform.gameObject, Vector3.forward * 360 * Random.Range(0.5f, 1f) * direction, 3f);
		float time = 0;
		float duration = 0.1f;
		var ease = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
		while (time < duration) {
			time += Time.deltaTime;
			var pos = Vector3.zero;
			float t = time/duration;
			pos.x = Mathf.Lerp(startPos.x, peakPos.x, t);
			pos.y = ease(startPos.y, peakPos.y - startPos.y, time, duration);
			transform.localPosition = pos;
			yield return null;
		}
		TweenAlpha.Begin(transform.gameObject, 0.5f, 0);
		time = 0;
		duration = 0.3f;
		ease = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
		while (time < duration) {
			time += Time.deltaTime;
			var pos = Vector3.zero;
			float t = time/duration;
			pos.x = Mathf.Lerp(peakPos.x, endPos.x, t);
			pos.y = ease(peakPos.y, endPos.y - peakPos.y, time, duration);
			transform.localPosition = pos;
			yield return null;
		}
		_bounces++;
	}
}
