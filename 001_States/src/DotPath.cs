/*
 * Holds inspector references to an origin Place and a destination Place.
 */
using UnityEngine;

public class DotPath : MonoBehaviour 
{
    public Place origin;
    public Place destination;

	
}
