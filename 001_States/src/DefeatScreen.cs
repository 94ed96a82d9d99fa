/*
 * Defeat panel. Leaving it restores the place's music, and Close returns to the background panel.
 */
using UnityEngine;

public class DefeatScreen : MonoBehaviour {
    void OnEnable() {
    }

    void OnDisable() {
        MediaLibrary.Instance.PlayMusicFromPlace();
    }

    public void Close() {
        ScreenHelper.Instance.Trigger(PanelStates.Background);
    }
}
