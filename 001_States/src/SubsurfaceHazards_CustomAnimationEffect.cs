/*
 * Sinks the table, its chairs and every player character by five units when the effect starts,
 * waits for the battle to end, then raises them back and destroys itself. Both moves use
 * TweenWithOffset, which tweens each object over two seconds from its current local position.
 */
using UnityEngine;
using System.Collections;

public class SubsurfaceHazards_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

    private SubsurfaceHazards_Helper _helper;
    private Vector3 _offset = Vector3.up * 5;

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
        Debug.Log("*** SubsurfaceHazards: Begin");

        _helper = ScreenHelper.Instance.GetScreen<SubsurfaceHazards_Helper>("Panel-Scene");
        TweenWithOffset(-_offset);
        yield return new WaitForSeconds(3f);

        // Started as a separate coroutine on this component, so it keeps running after
        // DoCustomStuff returns.
        StartCoroutine(WaitForBattleEnd());
    }

    private IEnumerator WaitForBattleEnd() {
        while (MasterManager.Instance.IsInBattleMode) {
            yield return null;
        }

        TweenWithOffset(_offset);
        yield return new WaitForSeconds(3f);
        Destroy(gameObject);
    }

    private void TweenWithOffset(Vector3 offset) {
        TweenPosition.Begin(_helper.TableHelper.GameObject, 2, _helper.TableHelper.LocalPosition + offset);
        foreach (var character in _helper.GetComponentsInChildren<PlayerCharacter>()) {
            TweenPosition.Begin(character.gameObject, 2, character.transform.localPosition + offset);
        }
        foreach (var data in _helper.ChairHelpers) {
            TweenPosition.Begin(data.GameObject, 2, data.LocalPosition + offset);
        }
    }
}
