using System.Collections;
using UnityEngine;

// The new game panel (Panel-OverrideGame): the slots as LoadGameScreen lists and deletes them, but choosing one
// starts a new campaign there: at once on an empty slot, after asking on a used one.
public class OverrideGameScreen : LoadGameScreen
{
    public override void ChooseButton(int index)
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
}
