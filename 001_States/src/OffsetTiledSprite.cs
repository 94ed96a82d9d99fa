/*
 * Scrolls a sprite sideways in an endless loop. Start clones the object and places the clone one
 * local-scale width behind it. A coroutine that restarts itself then moves both copies forward
 * together, and snaps them back once they have covered a full width.
 */
using UnityEngine;
using System.Collections;

public class OffsetTiledSprite : MonoBehaviour 
{
	public float speed = 0.03f;
	private GameObject other;
	private float timer = 0.0f;
	private Vector3 initialPos;
	private Vector3 offset;
	
	void Start ()
	{	
		initialPos = transform.localPosition;
		offset = new Vector3((transform.localScale.x*1.0f),0,0);
		other = (GameObject)GameObject.Instantiate(this.gameObject);
		other.transform.parent = transform.parent;
		other.transform.localScale = transform.localScale;
		other.transform.localPosition = speed>0 ? initialPos-offset : initialPos+offset;
		// Removing this script from the clone stops the clone from cloning itself in its own
		// Start.
		DestroyImmediate(other.GetComponent<OffsetTiledSprite>());
		StartCoroutine( UpdateAnimation() );
	}
	
	IEnumerator UpdateAnimation ()
	{
		yield return new WaitForSeconds( 1.0f * Mathf.Abs(speed));
		timer += 1.0f * Mathf.Abs(speed);
		// After each wait of |speed| seconds, timer grows by |speed|, so it tracks elapsed
		// seconds. Lerp clamps at timer/100 = 1, so a full width takes about 100 seconds whatever
		// the speed.
		Vector3 newPosition = Vector3.Lerp( initialPos, speed > 0 ? initialPos+offset : initialPos-offset, timer/100f);
		this.other.transform.localPosition = speed>0 ? newPosition-offset : newPosition+offset;
		this.transform.localPosition = newPosition;
		if ( newPosition == ( speed > 0 ? initialPos+offset : initialPos-offset) )
			timer = 0.0f;
		StartCoroutine( UpdateAnimation() );
	}
}
