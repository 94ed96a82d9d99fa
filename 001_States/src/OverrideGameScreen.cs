using System.Collections;
using UnityEngine;

// The new game panel (Panel-OverrideGame): one LoadGameButton per slot, as LoadGameScreen lists them.
// An empty slot starts a new campaign; a used one asks first, then the new campaign overrides it.
public class OverrideGameScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject _loadGameButtonPrefab;

    [SerializeField]
    private Transform _buttonNest;

    [SerializeField]
    private int _buttonStartHeight = -10;

    [SerializeField]
    private int _buttonPadding = 50;

    private bool ignoreInput;

    private void OnEnable()
    {
        ignoreInput = false;
        for (int i = _buttonNest.childCount; i > 0; --i)
        {
            Destroy(_buttonNest.GetChild(i - 1).gameObject);
        }

        for (int i = 0; i < 3; i++)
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
            loadButton.Setup(gameSave, i, ChooseButton, DeleteSave, this);
            button.transform.localPosition = new Vector3(0, _buttonStartHeight + -i * loadButton.ButtonHeight - i * _buttonPadding);
        }
    }

    public void ChooseButton(int index)
    {
        if (ignoreInput)
        {
            return;
        }

        if (SaveManager.Instance.HasSaveWithIndex(index))
        {
            StartCoroutine(OverrideCoroutine(index));
        }
        else
        {
            ConfirmOverride(index);
        }
    }

    private IEnumerator OverrideCoroutine(int index)
    {
        ignoreInput = true;

        var options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options.Title(Language.Get("GameManager_Override_Title", "Interface"))
            .Message(Language.Get("GameManager_Override", "Interface")));

        yield return StartCoroutine(popup.Result.Wait);

        ignoreInput = false;
        if (popup.Result.Value.data.yes)
        {
            ConfirmOverride(index);
        }
    }

    private void ConfirmOverride(int index)
    {
        ignoreInput = true;
        GameManager.Instance.CreateNewGame(index);
    }

    private void DeleteSave(int index)
    {
        StartCoroutine(DeleteSaveCoroutine(index));
    }

    private IEnumerator DeleteSaveCoroutine(int index)
    {
        if (ignoreInput || !SaveManager.Instance.HasSaveWithIndex(index))
        {
            yield break;
        }

        var options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options.Title(Language.Get("GameManager_Override_Title", "Interface"))
            .Message(Language.Get("GameManager_Override", "Interface"))
            .OkButtonText(Language.Get("ResetPlayer_Delete_Button", "Interface"))
            .CancelButtonText(Language.Get("OverrideSavedGame_Cancel", "Interface")));

        yield return StartCoroutine(popup.Result.Wait);

        if (popup.Result.Value.data.yes)
        {
            SaveManager.Instance.DeleteSave(index);
            OnEnable();
        }
    }

    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.MainMenu);
    }
}
