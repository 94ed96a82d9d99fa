/*
 * Spawns extra copies of the triggering effect one every _duplicateDelay seconds, each at a random
 * spot under this object's parent, so a single volley reads as several.
 */
using UnityEngine;
using System.Collections;

public class HailOfArrows_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {
	
	[SerializeField]
	private int _duplicateCount = 2;
	[SerializeField]
	private float _duplicateDelay = 0.2f;
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		int i = 0;
		while (i < _duplicateCount) {
			yield return new WaitForSeconds(_duplicateDelay);				
			GameObject effectDuplicate = (GameObject)Instantiate(effect.gameObject);
			effectDuplicate.transform.parent = this.transform.parent;
			effectDuplicate.transform.localScale = Vector3.one;
			// Integer overload of Random.Range, so x falls in -100..99 and y in 80..119 local
			// units.
			float xPos = Random.Range(-100, 100);
			float yPos = Random.Range(80, 120);
			effectDuplicate.transform.localPosition = new Vector3(xPos, yPos);
			++i;
		}
	}
}
