/*
 * Destroys its GameObject `time` seconds after Start runs.
 */
using UnityEngine;

public class DestroyOnTime : MonoBehaviour 
{

    public float time;

    void Start()
    {
        Destroy(this.gameObject, time);
    }
}
