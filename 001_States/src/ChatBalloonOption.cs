/*
 * Shows a list of choice buttons. Create instantiates the panel, and Init builds one item per
 * string, wiring each button to call SelectOption with its position. UpdatePosition stacks the
 * items from y 120 in steps of 50 and reruns on orientation changes until OnDisable. A choice
 * either moves the current quest to the chosen follow-up or, for fake options, replays the quest
 * chat. Otherwise it is only stored in _selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChatBalloonOption : MonoBehaviour {
    /// <summary>
    /// Stays -1 until a choice is made. It is set on every selection, including ones that also
    /// destroy the panel.
    /// </summary>
    public int _selection = -1;

    [SerializeField]
    OptionListItem _optionListItemPrefab;

    List<OptionListItem> _instantiatedHelpers;
    bool _doNotUseForQuesting = false;
    bool _fakeOptions = false;

    public static ChatBalloonOption Create(List<string> options, bool DoNotUseForQuesting = false, bool fakeoptions = false) {
        var go = Instantiate(MediaLibrary.Instance.panelChatBalloonOption) as GameObject;
        var balloonOption = go.GetComponent<ChatBalloonOption>();
        go.transform.parent = ScreenHelper.Instance.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        balloonOption.Init(options, DoNotUseForQuesting, fakeoptions);
        return balloonOption;
    }

    void UpdatePosition(ScreenOrientation orientation) {
        int yPos = 120;
        for (int i = 0; i < _instantiatedHelpers.Count; i++) {
            // E.g. the third item (i = 2) sits at y 20.
            _instantiatedHelpers[i].transform.localPosition = new Vector3(0, yPos - i * 50);
        }
    }

    public void Init(List<string> options, bool DoNotUseForQuesting = false, bool fakeOptions=false) {
        _doNotUseForQuesting = DoNotUseForQuesting;
        _fakeOptions = fakeOptions;
        _instantiatedHelpers = new List<OptionListItem>();
        int i = 0;
        foreach (string option in options) {
            OptionListItem _instance = Instantiate(_optionListItemPrefab) as OptionListItem;
            _instance.transform.SetParent(transform);
            _instance.transform.localScale = Vector3.one;
            _instance.SetOption(option);
            // Passes the item's position in options, which SelectOption uses as an index into
            // followUpOptions.
            _instance.GetComponent<JalririaSimpleButton>().SetClickDelegate("SelectOption", this, i);
            _instantiatedHelpers.Add(_instance);
            i++;
        }
        UpdatePosition(ScreenOrientation.Unknown);
		JalririaResolutionChange.ScreenOrientationChanged.Listen(UpdatePosition);
    }

    public void SelectOption(int optionIndex) {
        if (!_doNotUseForQuesting && !_fakeOptions) {
            // An out-of-range index only logs, and the quest's existing followUp is still used
            // below.
            if (optionIndex >= 0 && optionIndex < GameManager.Instance.CurrentQuest.followUpOptions.Count) {
                GameManager.Instance.CurrentQuest.followUp = GameManager.Instance.CurrentQuest.followUpOptions[optionIndex];
            } else {
                Debug.LogError("Invalid option in " + name);
            }

            // The follow-up is cloned from its template and keeps the template's name. The old
            // quest is recorded as completed before the clone becomes current and starts.
            var followupInstance = Instantiate(GameManager.Instance.CurrentQuest.followUp.gameObject).GetComponent<Quest>();
            followupInstance.name = GameManager.Instance.CurrentQuest.followUp.name;
            GameManager.Instance.AddQuestCompleted( GameManager.Instance.CurrentQuest.name );
            GameManager.Instance.CurrentQuest = followupInstance;
            GameManager.Instance.CurrentQuest.Startup();
            Destroy(gameObject);
        }
        if (_fakeOptions) {
            // Fake options put the quest in the Option state and show its chat again instead of
            // switching quests.
            GameManager.Instance.CurrentQuest.questState = QuestState.Option;
            GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
            Destroy(gameObject);
        }
        _selection = optionIndex;
    }

    public void Destroy() {
        Destroy(gameObject);
    }

    void OnDisable() {
		JalririaResolutionChange.ScreenOrientationChanged.Unlisten(UpdatePosition);
    }
}
