/*
 * On Start, moves the object once by `amount` over `time` seconds with the chosen iTween easing.
 */
using UnityEngine;

public class MoveBy : MonoBehaviour {
	
	public float time ;
	public Vector3 amount;
	public iTween.EaseType easetype = iTween.EaseType.linear;
	void Start () {
		
		iTween.MoveBy(gameObject, iTween.Hash("amount", amount, "time", time, "easetype", easetype));
	}
}
