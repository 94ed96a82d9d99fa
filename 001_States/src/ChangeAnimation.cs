/*
 * After `time` seconds, switches the UISpriteAnimation on this object to the frames named by
 * newAnimation and sets its looping.
 */
using UnityEngine;

public class ChangeAnimation : MonoBehaviour {
	public float time;
	public string newAnimation;
	public bool loop;
	void Start(){
		Invoke("Change", time);
	}
	void Change(){
		UISpriteAnimation anim = GetComponent<UISpriteAnimation>();
		anim.namePrefix = newAnimation;
		anim.loop = loop;
	}
}
