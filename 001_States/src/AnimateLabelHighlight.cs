/*
 * Scrolls a highlight across an NGUI label by setting its draw-call material's _uvOffset to a
 * value that cycles from 0 to 1, speedFactor times per second.
 */
using UnityEngine;

public class AnimateLabelHighlight : MonoBehaviour
{
    public UILabel mLabel;
    public float speedFactor=1.0f;
    void Start()
    {
        if (mLabel == null)
        {
            mLabel = GetComponent<UILabel>();
        }
    }
    void Update()
    {
        if (mLabel.drawCall != null && mLabel.drawCall.dynamicMaterial != null)
        {
            mLabel.drawCall.dynamicMaterial.SetFloat("_uvOffset", Mathf.Repeat(Time.time * speedFactor, 1.0f));
        }
    }
}
