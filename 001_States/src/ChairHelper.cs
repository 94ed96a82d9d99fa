using System.Collections;
using UnityEngine;

// A chair at the table; Reveal pops it in when a seat becomes available.
public class ChairHelper : MonoBehaviour
{
	public float revealTime = 0.3f;

	public IEnumerator Reveal()
	{
		Vector3 scale = transform.localScale;
		transform.localScale = Vector3.zero;
		TweenScale.Begin(gameObject, revealTime, scale);
		yield return new WaitForSeconds(revealTime);
		transform.localScale = scale;
	}
}
