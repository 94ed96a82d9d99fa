/*
 * Restarts the label's typewriter effect each time Finished runs, deferred through DelayedAction
 * with zero delay, so the text types out again. Disabling completes the effect at once.
 */
using UnityEngine;

public class RestartTypeWriterEffect : MonoBehaviour {
    string origText;
    bool processing = false;

    void Awake() {
        origText = GetComponent<UILabel>().text;
    }

    void OnDisable() {
        TypewriterEffect type = GetComponent<TypewriterEffect>();
        type.Finish();
    }

    public void Finished() {
        if (!gameObject.activeInHierarchy) return;
        this.DelayedAction(delegate() {
            if (processing) return;
            processing = true;
            TypewriterEffect type = GetComponent<TypewriterEffect>();
            type.ResetToBeginning();

            processing = false;
        }, 0f);
    }
}
