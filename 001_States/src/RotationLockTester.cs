/*
 * Applies the device's rotation lock on start and on each resume. Portrait is always allowed, and
 * the other three orientations only when autorotation is allowed.
 */
using UnityEngine;

public class RotationLockTester : MonoBehaviour {
    void Awake() {
        InitLandscapeSupport();
    }

    void OnApplicationPause(bool pause) {
        if (!pause) InitLandscapeSupport();
    }

    void InitLandscapeSupport() {
        bool allowAutorotation = false;
        allowAutorotation = AndroidRotationLockUtil.AllowAutorotation();

        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = allowAutorotation;
        Screen.autorotateToLandscapeLeft = allowAutorotation;
        Screen.autorotateToLandscapeRight = allowAutorotation;
    }
}
