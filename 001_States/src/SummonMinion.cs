/*
 * After half a second, cycles this sprite forever between a 0.25 s attack animation and a 4 s idle
 * animation. It also sets the sprite's frame name directly and calls MakePixelPerfect, so the size
 * fits the new frame at once.
 */
using System.Collections;
using UnityEngine;

public class SummonMinion : MonoBehaviour
{
    private UISpriteAnimation spriteAnimation;
    private UISprite sprite;

    private void Start()
    {
        this.spriteAnimation = base.GetComponent<UISpriteAnimation>();
        this.sprite = base.GetComponent<UISprite>();
        base.StartCoroutine(this.Animate());
    }

    private IEnumerator Animate()
    {
        yield return new WaitForSeconds(0.5f);
        while (true)
        {
            this.spriteAnimation.loop = true;
            this.spriteAnimation.namePrefix = "dmg-skull_attack";
            this.sprite.spriteName = "dmg-skull_attack";
            this.sprite.MakePixelPerfect();
            yield return new WaitForSeconds(0.25f);
            this.spriteAnimation.namePrefix = "dmg-skull_idle";
            this.sprite.spriteName = "dmg-skull_idle01";
            this.sprite.MakePixelPerfect();
            yield return new WaitForSeconds(4f);
        }
    }
}
