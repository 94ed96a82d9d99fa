/*
 * Spins the object about axis, in degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
	public Vector3 axis;
	
	void Update () 
	{
		this.transform.Rotate(this.axis*Time.deltaTime);
	}
}
