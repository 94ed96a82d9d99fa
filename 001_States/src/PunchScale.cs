using UnityEngine;

public class PunchScale : MonoBehaviour 
{
    /// <summary>
    /// How much to increase the scale by.
    /// </summary>
    public float scale = 0.6f;

    /// <summary>
    /// Start the animation immediately.
    /// </summary>
    private void Start()
    {
        iTween.PunchScale(gameObject, this.transform.localScale * this.scale, 0.6f);
    }
}
