/*
 * Lists one button per save slot and sends each press to loading, creating or deleting a campaign.
 * OnEnable rebuilds the list from scratch, reading every slot and treating a slot that throws
 * while loading as empty. For each slot it decides whether a press goes straight to ChooseButton
 * or first through the upgrade question in GamePlus. Deletion and the upgrade both ask through a
 * popup coroutine. ignoreInput blocks other presses while the upgrade question is open, and
 * currentSelectedGame carries the chosen slot from that question to ConfirmGamePlus.
 */
using System.Collections;
using UnityEngine;

public class LoadGameScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject _loadGameButtonPrefab;

    [SerializeField]
    private Transform _buttonNest;

    [SerializeField]
    private int _buttonStartHeight = -10;

    [SerializeField]
    private int _buttonPadding = 50;

    private int currentSelectedGame;

    protected bool ignoreInput;

    private void OnEnable()
    {
        ignoreInput = false;
        // Removes every button left from an earlier opening, so re-enabling, as after a deletion,
        // rebuilds the whole list.
        for (int i = _buttonNest.childCount; i > 0; --i)
        {
            Destroy(_buttonNest.GetChild(i - 1).gameObject);
        }

        for (int i = 0; i < SaveManager.SlotCount; i++)
        {
            SaveData.Campaign gameSave = null;
            try
            {
                gameSave = SaveManager.Instance.GetCampaignSave(i);
            }
            catch
            {
                Debug.LogWarning("Corrupted save data at slot " + i + ", could not be loaded.");
            }
            
            GameObject button = Instantiate(_loadGameButtonPrefab) as GameObject;
            LoadGameButton loadButton = button.GetComponent<LoadGameButton>();
            button.transform.parent = _buttonNest;
            button.transform.localScale = Vector3.one;
            // A slot whose save offers the upgrade sends presses to GamePlus. Empty slots, slots
            // that failed to load and all other slots go to ChooseButton.
            loadButton.Setup(gameSave, i, gameSave != null && gameSave.NewGamePlusAvailable ? (System.Action<int>)GamePlus : ChooseButton, DeleteSave, this);
            // Buttons stack downward: slot i sits at the start height minus i times the sum of
            // button height and padding. With the defaults and a 100-high button, slot 2 sits at
            // -10 - 200 - 100 = -310.
            button.transform.localPosition = new Vector3(0, _buttonStartHeight + -i * loadButton.ButtonHeight - i * _buttonPadding);
        }
    }

    private void DeleteSave(int index)
    {
        StartCoroutine(DeleteSaveCoroutine(index));
    }

    private IEnumerator DeleteSaveCoroutine(int index)
    {
        if (ignoreInput)
        {
            yield break;
        }

        // Only a slot that holds a save asks for deletion; an empty slot does nothing.
        if (SaveManager.Instance.HasSaveWithIndex(index))
        {
            var title = Language.Get("GameManager_Override_Title", "Interface");
            var message = Language.Get("GameManager_Override", "Interface");
            var noButtonText = Language.Get("OverrideSavedGame_Cancel", "Interface");
            var yesButtonText = Language.Get("ResetPlayer_Delete_Button", "Interface");

            var options = new Popup.QuestionOptions();
            var popup = PopupQuestion.Show(options.Title(title).Message(message).OkButtonText(yesButtonText)
                .CancelButtonText(noButtonText));

            // Waits for the popup's answer. Only a yes deletes, after which OnEnable rebuilds the
            // list.
            yield return StartCoroutine(popup.Result.Wait);
            var result = popup.Result.Value.data;

            if (result.yes)
            {
                ConfirmDeleting(true, index);
            }
        }
    }

    public virtual void ChooseButton(int index)
    {
        if (ignoreInput)
        {
            return;
        }

        // An existing save is continued, and if loading throws, the game is exited instead. An
        // empty slot starts a new game in that slot.
        if (SaveManager.Instance.HasSaveWithIndex(index))
        {
            try
            {
                SaveManager.Instance.ContinueSavedGame(index);
            }
            catch (System.Exception)
            {
                // Failed at loading saved game on disk
                GameManager.Instance.ExitGame(false);
            }
        }
        else
        {
            GameManager.Instance.CreateNewGame(index);
        }
    }

    private void ConfirmOverride()
    {
        GameManager.Instance.CreateNewGame(0);
    }

    private void ConfirmDeleting(bool delete, int index)
    {
        if (!delete)
        {
            return;
        }

        SaveManager.Instance.DeleteSave(index);
        OnEnable();
    }

    private void GamePlus(int index)
    {
        StartCoroutine(GamePlusCoroutine(index));
    }

    private IEnumerator GamePlusCoroutine(int index)
    {
        if (ignoreInput)
        {
            yield break;
        }

        currentSelectedGame = index;

        // Set before the popup so presses on other buttons are ignored until the answer comes; a
        // no releases it.
        ignoreInput = true;

        var options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options.Title(Language.Get("GamePlus_Upgrade_Title", "Interface"))
            .Message(Language.Get("GamePlus_Upgrade", "Interface")));

        yield return StartCoroutine(popup.Result.Wait);
        var result = popup.Result.Value.data;

        if (result.yes)
        {
            ConfirmGamePlus();
        }
        else
        {
            currentSelectedGame = -1;
            ignoreInput = false;
        }
    }

    private void ConfirmGamePlus()
    {
        if (currentSelectedGame < 0)
        {
            return;
        }

        var index = currentSelectedGame;
        SaveData.Campaign campaign = SaveManager.Instance.GetCampaignSave(index);

        // The upgrade raises the NewGamePlus count, clears quest progress and moves the party to
        // the first campaign's initial place, then writes to disk before loading. The flag is
        // cleared so this save doesn't offer the upgrade again.
        if (campaign.NewGamePlusAvailable)
        {
            campaign.NewGamePlusAvailable = false;
            ++campaign.NewGamePlus;

            campaign.CompletedQuests.Clear();
            campaign.CurrentQuest = null;
            campaign.InitialQuestCompleted = false;
            campaign.Place = GameLibrary.Instance.campaigns[0].initialPlace;
            campaign.SaveToDisk();
        }

        // Input must be re-enabled before ChooseButton, which returns at once while ignoreInput is
        // set.
        ignoreInput = false;
        currentSelectedGame = -1;
        ChooseButton(index);
    }

    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.MainMenu);
    }
}
