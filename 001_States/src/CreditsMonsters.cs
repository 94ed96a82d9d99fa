/*
 * Runs the credits scene. Start fades in from black, lays out one of each distinct monster sprite
 * in level order and scrolls the row left over 90 seconds. Update cycles the background through
 * colors. After 95 seconds a coroutine fades to black, unloads the save and loads the first scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreditsMonsters : MonoBehaviour {
    public GameObject monsterPrefab;
    public GameObject monsterListObj;

    public List<Color> colors;
    public UISprite colorBackground;
    int index = 0;
    float timer;

    void Start() {
        GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("musicVolume", 1f);
        // Starting at -12 keeps the first color for 12 seconds before the first blend.
        timer = -12;
        Texture2D newTex = new Texture2D(1, 1);
        newTex.SetPixel(0, 0, Color.black);
        newTex.Apply();
        iTween.CameraFadeAdd(newTex, -1);
        iTween.CameraFadeFrom(1, 2);

        int counter = 0;
        List<Character> monsterList = GameLibrary.Instance.monstersTypes;
        // Sorts the shared monstersTypes list in place.
        monsterList.Sort(delegate (Character c1, Character c2) {
            return c1.Level - c2.Level;
        });
        List<string> monsterCheck = new List<string>();
        foreach (Character monster in monsterList) {
            // We don't want multiple instances of the same monster sprite
            if (monsterCheck.Contains(monster.SpriteName)) continue;
            monsterCheck.Add(monster.SpriteName);

            // Each kept monster sits 1.2 units right of the previous one, e.g. the fourth at 3.6.
            var go = (GameObject)Instantiate(monsterPrefab, monsterPrefab.transform.position + (Vector3.right * counter * 1.2f), monsterPrefab.transform.rotation);

            // Hacky position adjust for Mom
            if (monster.SpriteName == "enemy_mom") {
                go.transform.Translate(Vector3.right * 4f);
            }

            go.transform.parent = monsterListObj.transform;
            go.transform.localScale = Vector3.one * 2;

            go = go.transform.FindChild("sprite").gameObject;
            go.GetComponent<UISprite>().atlas = monster.transform.FindChild("sprite").GetComponent<UISprite>().atlas;
            go.GetComponent<UISprite>().spriteName = monster.SpriteName + "-idle-1";
            go.GetComponent<UISprite>().MakePixelPerfect();

            go.GetComponent<UISpriteAnimation>().namePrefix = monster.SpriteName + "-idle";
            counter++;
        }
        // Shifts the row left by its length plus 5, e.g. 10 monsters move by -17.
        iTween.MoveBy(monsterListObj, iTween.Hash("x", -counter * 1.2f - 5, "time", 90, "easetype", iTween.EaseType.linear));
        StartCoroutine(FadeOut());
    }

    void Update() {
        timer += Time.deltaTime;
        // Lerp clamps, so each blend takes 0.2 seconds after timer passes 0 and then holds. E.g.
        // timer 0.1 is halfway.
        colorBackground.color = Color.Lerp(colors[index], colors[(index + 1) % colors.Count], timer * 5);
        if (timer > 12) {
            timer = 0;
            index = (index + 1) % colors.Count;
        }
    }

    IEnumerator FadeOut() {
        yield return new WaitForSeconds(95);
        Texture2D newTex = new Texture2D(1, 1);
        newTex.SetPixel(0, 0, Color.black);
        newTex.Apply();
        iTween.CameraFadeAdd(newTex, -1);
        iTween.CameraFadeTo(1, 5);
        yield return new WaitForSeconds(5);
        SaveManager.Instance.UnloadSave();
        Application.LoadLevel(0);
    }
}
