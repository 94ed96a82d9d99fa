/*
 * Forwards NGUI click or press events through SendMessage to a target object, either the parent or
 * one found by name at Start. It passes valueString when that is non-empty, otherwise the float
 * value. For presses, value is set to 0 on press down and 1 on release.
 */
using UnityEngine;
using System.Collections;

public class GUIButton : MonoBehaviour
{
	public bool targetParent = false;
	public string target;
	public string callback;
	public float value = 0;
	public string valueString;
	public bool onClick = true;
	public bool onPress = false;

	private GameObject targetGO = null;


	void Start()
	{
		targetGO = (targetParent) ? this.transform.parent.gameObject : GameObject.Find(target);
	}

	void OnClick()
	{
		if(onClick)
		{
			StartCoroutine(Activate());
		}
	}

	void OnPress(bool isDown)
	{
		if(onPress)
		{
			value = (isDown ? 0 : 1);
			StartCoroutine(Activate());
		}
	}

	IEnumerator Activate()
	{
		// Waits one frame before sending the message.
		yield return 1;

		if(targetGO)
		{
			if(!string.IsNullOrEmpty(valueString))
			{
				targetGO.SendMessage(callback, valueString);
			}
			else
			{
				targetGO.SendMessage(callback, value);
			}
		}
		else
		{
			Debug.LogError("Target not found: " + target, gameObject);
		}
	}
}
