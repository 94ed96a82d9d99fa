/*
 * Plays a cinematic inside this panel. OnEnable rewinds the black bar tweens. StartCinematics
 * switches to boss music, spawns the prefab and checks each frame until it is destroyed, then
 * hides the panel and restores the place's music.
 */
using System.Collections;
using UnityEngine;

public class CinematicsScreen : MonoBehaviour {
    public TweenPosition blackTop;
    public TweenPosition blackBottom;

    void OnEnable() {
        blackTop.ResetToBeginning();
        blackBottom.ResetToBeginning();
    }

    public IEnumerator StartCinematics(GameObject cinematicsPrefab) {
        MediaLibrary.Instance.PlayMusic("music_boss");
        var go = (GameObject)Instantiate(cinematicsPrefab);
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        // wait until its destroyed
        while (go != null) {
            yield return 1;
        }
        gameObject.SetActive(false);
        MediaLibrary.Instance.PlayMusicFromPlace();
        yield break;
    }
}
