/*
 * Handles the game-over screen's continue choice. Continue shows a yes/no popup and waits for the
 * answer. Yes revives and heals every player, clears their experience, saves, and may move the
 * party to the campaign's game-over place. Both answers end in Close, which shows a game-over chat
 * and opens the dungeon master menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameOverScreen : MonoBehaviour
{
    public GameObject gameover;

    void OnEnable()
    {
    }

    public void Continue()
    {
        StartCoroutine(ContinueCoroutine());
    }


    IEnumerator ContinueCoroutine()
    {
        Popup.QuestionOptions options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options
          .Title(Language.Get("GameOver_Continue_Title", "Interface")) // "Time to Wake Up?"
          .Message(Language.Get("GameOver_Continue", "Interface"))); // "It appears your quest died on the kingdom's ground.  Would you like to try this quest again?""
        yield return StartCoroutine(popup.Result.Wait);
        var result = popup.Result.Value.data.yes;

        if (result)
        {
            ConfirmContinue();
        }
        else
        {
            Close();
        }
    }

    private void ConfirmContinue()
    {
        // Heal, revive and reset xp
        foreach (Character character in GameManager.Instance.players.Values)
        {
            // reset xp to prior quest
            character.gainedXP = 0;
            // Both gainedXP and experience are set to 0, not restored to an earlier value.
            character.experience = 0;
            character.isDead = false;
            character.Heal(1);
        }
        SaveManager.Instance.SaveCharacters();

        // The party is moved only once the initial quest is completed. Otherwise it stays where it
        // is.
        if (GameManager.Instance.isInitialQuestCompleted())
            GameManager.Instance.ChangePlace(GameManager.Instance.currentCampaign.gameOverPlace, true, false);


        Close();
    }

    void Close()
    {
        ChatManager.Instance.ShowRandomChat(ChatCategory.GameOver);
        ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
    }

    void BuyGold()
    {
        // The gold panel is opened before Close changes the panel state.
        ScreenHelper.Instance.GetScreen("Panel-GetGold").SetActive(true);
        Close();
    }
}
