/*
 * A floating text effect that moves its UILabel every frame, fades the alpha from 1 to 0 during
 * its last second, then destroys itself after Lifetime seconds.
 */
using UnityEngine;

public class EffectLabel : MonoBehaviour 
{
    public UnityEngine.Vector3 velocity = new Vector3();
    public float Lifetime = 1.5f;

    private UILabel label;

    void Start()
    {
        label = GetComponent<UILabel>();
        label.depth = 105;
        // The fade is delayed by Lifetime - 1, so the default 1.5 fades from 0.5s to 1.5s; iTween
        // calls TweenAlpha by name on each update.
        iTween.ValueTo(
            gameObject,
            iTween.Hash(
                "from", 1,
                "to", 0,
                "time", 1f,
                "easetype", iTween.EaseType.easeInExpo,
                "onupdate", "TweenAlpha",
                "delay", Lifetime - 1f));


        Invoke("DestroyAfter", Lifetime);
    }

    void TweenAlpha(float value)
    {
       var new_color = label.color;
       new_color.a = value;
       label.color = new_color;
    }
    
    void Update ()
    {
        // Scaled by 0.6, so velocity is not in units per second.
        transform.Translate(velocity * 0.6f * Time.deltaTime);
    }

    void DestroyAfter()
    {
        UnityEngine.Object.Destroy(this.gameObject);
    }
}
