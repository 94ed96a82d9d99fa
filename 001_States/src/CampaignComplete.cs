/*
 * Shows the campaign-complete screen. On enable it resets a timer, fills in the campaign duration
 * and runs a staged animation that reveals the title, then the duration, then the description.
 * Update counts the time since enable, and Close acts only after 2.35 seconds. At that point it
 * prepares the save for a new game plus, shows an alert and hides the screen. Any disable unpauses
 * the game and loads the Credits scene.
 */
using System.Collections;
using UnityEngine;

public class CampaignComplete : MonoBehaviour {
    public GameObject titleSprite;
    public UILabel congratulationsLabel;
    public UILabel descriptionLabel;

    float timerToClose = 0f;

    void Update() {
        timerToClose += Time.deltaTime;
    }

    public void OnEnable() {
        timerToClose = 0f;
        StartCoroutine(AnimateScreen());
        // Filled before being hidden, so the label already has its text when the coroutine reveals
        // it.
        congratulationsLabel.text = SaveManager.Instance.CampaignSave.CampaingDuration + " days";
        congratulationsLabel.gameObject.SetActive(false);
        descriptionLabel.gameObject.SetActive(false);
    }

    IEnumerator AnimateScreen() {
        iTween.Stop(titleSprite);
        // The scale is reset first so each run starts from the same size. A slow 10% grow over 25
        // seconds then starts after 0.6 seconds, alongside a quick punch.
        titleSprite.transform.localScale = new Vector3(270, 60, 1);
        iTween.ScaleTo(titleSprite, iTween.Hash("scale", titleSprite.transform.localScale * 1.1f, "time", 25,
            "looptype", iTween.LoopType.none, "delay", 0.6, "ignoretimescale", true));
        iTween.PunchScale(titleSprite, iTween.Hash("amount", titleSprite.transform.localScale * 0.2f, "time", 0.5f, "ignoretimescale", true));
        yield return new WaitForSeconds(1f);

        congratulationsLabel.gameObject.SetActive(true);
        iTween.PunchScale(congratulationsLabel.gameObject, iTween.Hash("amount", congratulationsLabel.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
        yield return new WaitForSeconds(1.1f);

        descriptionLabel.gameObject.SetActive(true);
        iTween.PunchScale(descriptionLabel.gameObject, iTween.Hash("amount", descriptionLabel.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
    }

    void Close() {
        // The guard blocks closing before the reveal ends, which comes about 2.1 seconds (1 + 1.1)
        // after enable.
        if (timerToClose > 2.35f) {
            SaveManager.Instance.PrepareCurrentSaveForNGPlus();

            var options = new Popup.AlertOptions();
            PopupAlert.Show(options
                .Title(Language.Get("GamePlus_Available_Title", "Interface"))
                .Message(Language.Get("GamePlus_Available", "Interface")));
            gameObject.SetActive(false);
        }
    }

    void OnDisable() {
        // Unpauses before loading the Credits scene.
        Helper.PauseGame(false);
        Application.LoadLevel("Credits");
    }
}
