/*
 * A custom effect animation. After half a second it flashes the active character red then white
 * three times, showing and hiding the effect sprite, then pauses one second. It repeats until the
 * effect is marked as destroyable, which Buff.Deactivate does, and then destroys the effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Wrath_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect)
    {
        int flashes = 0;

        Character caster = BattleManager.Instance.ActiveCharacter;

        List<UISprite> sprites = new List<UISprite>(caster.GetComponentsInChildren<UISprite>());

        yield return new WaitForSeconds(0.5f);

        while (!effect.MarkedAsCanDestroy)
        {
            // Each flash takes 0.2 seconds, so a burst lasts 0.6 seconds before the 1-second
            // pause.
            while (flashes < 3)
            {
                sprites.ForEach(obj => TweenColor.Begin(obj.gameObject, 0.05f, Color.red));
                yield return new WaitForSeconds(0.05f);
                // Stops early if the effect was destroyed during a wait.
                if (effect == null)
                    yield break;
                effect.sprite.enabled = true;
                yield return new WaitForSeconds(0.05f);

                sprites.ForEach(obj => TweenColor.Begin(obj.gameObject, 0.1f, Color.white));
                yield return new WaitForSeconds(0.05f);
                if (effect == null)
                    yield break;
                effect.sprite.enabled = false;
                yield return new WaitForSeconds(0.05f);
                flashes++;
            }
            yield return new WaitForSeconds(1f);
            flashes = 0;
        }
        Destroy(effect.gameObject);


    }
}
