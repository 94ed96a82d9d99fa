/*
 * Runs the end-of-game sequence while the screen is enabled. OnEnable pins the skip button to the
 * camera corner and makes sure a credits quest is current, then starts ShowCredits. That coroutine
 * gathers numbered dialogue groups and credit blocks from the quest and plays each group in a
 * share of the remaining music time, adding credit blocks as it goes. It then pans the scene and
 * flies the goose, rolls the credits over the main theme, plays the shooting star and waits for a
 * tap. Finally it prepares the save for a new game plus and exits. Skip takes the same exit at
 * once, and OnDisable undoes what OnEnable changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EndingScreen : MonoBehaviour
{
    #region Definitions
    /// <summary>
    /// One credit block, a title and its names, filled in by quest.GetCreditRoll for a given index.
    /// </summary>
    public class CreditRollData
    {
        public string Title;
        public List<string> Names = new List<string>();
    }
    /// <summary>
    /// Dialogue groups and credit blocks keyed by the same index counted from 1. TotalChatCount is
    /// the sum of all group sizes. LastIndex is the first index that had neither.
    /// </summary>
    private class CreditsData
    {
        public Dictionary<int, List<Chat>> ChatList_List = new Dictionary<int, List<Chat>>();
        public Dictionary<int, CreditRollData> CreditRollList = new Dictionary<int, CreditRollData>();

        public int TotalChatCount = 0;

        public int LastIndex = 0;
    }
    #endregion

    #region Variables
    /// <summary>
    /// The frame of the shooting star animation at which its sound is played.
    /// </summary>
    [SerializeField]
    private int _shootingStarAudioFrame;

    [SerializeField]
    private GameObject _backgroundDarkener;
    [SerializeField]
    private UISprite _parallaxLayer;

    [SerializeField]
    private GameObject _astralGooseGo;
    [SerializeField]
    private UISpriteAnimation _shootingStarAnim;

    [SerializeField]
    private GameObject _thanksLabel;
    /// <summary>
    /// The local y the whole screen pans to after the dialogue. The goose starts flying once the
    /// pan passes y -450.
    /// </summary>
    [SerializeField]
    private int _panToY = -1140;
    [SerializeField]
    private float _panTime = 5;
    [SerializeField]
    private float _fadeTime = 4;
    [SerializeField]
    private float _darkenerFadeTime = .5f;

    [SerializeField]
    private float _darkenerFadeAlpha = .5f;
    [SerializeField]
    private float _astralGooseFlyTime = 5f;

    [SerializeField]
    private CreditRollContainer _creditTextContainer;

    [SerializeField]
    private UIWidget _skipbutton;
    [SerializeField]
    private UILabel _skiplabel;

    private CreditsData _creditsData;
    #endregion

    #region UnityMethods
    void OnEnable()
    {
        //turn off highlight exit button just in case
        TweenAlpha.Begin(_skipbutton.gameObject, 0, 0);


        _skiplabel.text = Language.Get("Endscreen_Skip", "Interface");

        _skipbutton.topAnchor.target = Camera.main.gameObject.transform;
        // Each edge is anchored to the camera with relative value 1 and a pixel offset. Top and
        // right sit 10 px in and bottom and left sit 34 px in, giving a 24×24 button 10 px from
        // the top-right corner.
        _skipbutton.topAnchor.Set(1, -10);

        _skipbutton.bottomAnchor.target = Camera.main.gameObject.transform;
        _skipbutton.bottomAnchor.Set(1, -34);

        _skipbutton.rightAnchor.target = Camera.main.gameObject.transform;
        _skipbutton.rightAnchor.Set(1, -10);

        _skipbutton.leftAnchor.target = Camera.main.gameObject.transform;
        _skipbutton.leftAnchor.Set(1, -34);

        // Moving the button up to the parent keeps it still while this screen is panned by iTween;
        // OnDisable moves it back.
        _skipbutton.transform.parent = transform.parent;

        // OnDisable sets this back to true.
        MasterManager.Instance.IsAvailable = false;
        transform.localPosition = Vector3.zero;
        ScreenHelper.Instance.GetScreen("Panel-Npc").transform.localPosition = new Vector3(0, -160, 0);

        // ShowCredits reads its chats from GameManager.CurrentQuest, so a copy of the campaign's
        // end quest is made current when no quest is running.
        if (GameManager.Instance.CurrentQuest == null)
        {
            Quest creditQuest = ((GameObject)Instantiate(GameManager.Instance.currentCampaign.endQuest.gameObject)).GetComponent<Quest>();
            creditQuest.name = "Credits";
            GameManager.Instance.CurrentQuest = creditQuest;
            creditQuest.Startup();
        }
        
        StartCoroutine(ShowCredits());
    }

    /// <summary>
    /// Scans indices from 1. For each one it collects the "Dialogue_N" chats and credit block N,
    /// and stops at the first index with neither. Example: dialogue at 1 and 3 and a credit block
    /// at 2 stop the scan at 4, so LastIndex is 4. An index past a gap is never reached.
    /// </summary>
    private void GetAllCreditChats(Quest quest)
    {
        _creditsData = new CreditsData();

        const Int32 offset = 1;

        int index = offset;
        while (true)
        {
            List<Chat> chatList = new List<Chat>();
            quest.PopulateChatType(chatList, "Dialogue_" + index, 1);

            bool chatListNotEmpty = chatList.Count > 0;
            if (chatListNotEmpty)
            {
                _creditsData.ChatList_List.Add(index, chatList);
                _creditsData.TotalChatCount += chatList.Count;
            }

            CreditRollData data = new CreditRollData();
            quest.GetCreditRoll(data, index);

            bool creditRollNotEmpty = !string.IsNullOrEmpty(data.Title);
            if (creditRollNotEmpty)
            {
                _creditsData.CreditRollList.Add(index, data);
            }

            if (!chatListNotEmpty && !creditRollNotEmpty)
            {
                break;
            }

            index++;
        }

        _creditsData.LastIndex = index;
    }
#endregion

#region Coroutines
    private IEnumerator ShowCredits()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Credits);

        MediaLibrary.Instance.PlayMusic("music-ending");

        Quest credits = GameManager.Instance.CurrentQuest;

        GetAllCreditChats(credits);

        _shootingStarAnim.ResetToBeginning();
        _shootingStarAnim.enabled = false;
        _shootingStarAnim.gameObject.SetActive(false);

        TweenAlphaRecursive(_thanksLabel, 0, 0);
        TweenAlphaRecursive(_backgroundDarkener, 0, 0);

        Helper.FadeToBlack(1, 0.5f);
        yield return new WaitForSeconds(0.5f);

        Helper.FadeToBlack(0f, _fadeTime);
        yield return new WaitForSeconds(_fadeTime);

        EnableManualChatAdvance(false);

        AudioSource music = MediaLibrary.Instance.CurrentMusic;

        // Time left in the ending track after the fades, measured from its current play position.
        float usableTime = music.clip.length - music.time;

        // Example: 120 s left, pan 5, fade 4, darkener 0.5 gives 120 - 5 - 4 - 0.5 + 0.5 = 111 s.
        float creditsRollTime = usableTime - _panTime - _fadeTime - .5f + _darkenerFadeTime;

        // Takes 4 s per dialogue group and adds 4 back. With 3 groups, 111 becomes 103 s, shared
        // among the groups.
        float creditsTime = creditsRollTime - 4 * _creditsData.ChatList_List.Count + 4;

        int index = 1;
        // Each pass starts at an index with dialogue. It gives that group a share of creditsTime
        // in proportion to its chat count, adds the credit blocks from that index up to the next
        // dialogue index, then plays the group.
        while (index < _creditsData.LastIndex)
        {
            int foundChat = -1;
            if (_creditsData.ChatList_List.ContainsKey(index))
            {
                foundChat = index;
            }

            // Example: a group of 5 chats out of 20 in total with 103 s gives 25.75 s, so each
            // chat advances after about 5.15 s.
            float usableCreditsTime = foundChat == -1 ? 0f : (float)_creditsData.ChatList_List[foundChat].Count / (float)_creditsData.TotalChatCount * creditsTime;

            do
            {
                if (_creditsData.CreditRollList.ContainsKey(index))
                {
                    _creditTextContainer.AddStuff(_creditsData.CreditRollList[index]);
                }

                index++;

            } while (!_creditsData.ChatList_List.ContainsKey(index) && index < _creditsData.LastIndex);

            // The next pass starts at the index where the do-while stopped, which is the next
            // index with dialogue or LastIndex.
            if (foundChat != -1)
            {
                yield return StartCoroutine(ShowAndWaitChat(_creditsData.ChatList_List[foundChat], usableCreditsTime));
            }
        }

		_creditTextContainer.AddThanksForPlayingLabel();
        EnableManualChatAdvance(true);

		// The parallax layer slides down by its own height while the screen eases to _panToY, both
		// over _panTime.
		TweenPosition.Begin(_parallaxLayer.gameObject, _panTime,  new Vector3(0, _parallaxLayer.transform.localPosition.y - _parallaxLayer.height));
		iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0f, _panToY), "islocal", true, "time", _panTime, "easetype", iTween.EaseType.easeInOutSine));
	
        while (transform.localPosition.y > -450)
        {
            yield return null;
        }

        // The goose flies to x 0 and keeps its current height.
        TweenPosition.Begin(_astralGooseGo, _astralGooseFlyTime, new Vector3(0, _astralGooseGo.transform.localPosition.y));
        // Waits until the iTween pan has fully reached _panToY.
        while (transform.localPosition.y > _panToY)
        {
            yield return null;
        }

        yield return new WaitForSeconds(2f);

        MediaLibrary.Instance.PlayMusic("main-theme");
        music = MediaLibrary.Instance.CurrentMusic;

        // The credits roll for the whole length of the main theme track.
        creditsRollTime = music.clip.length;
        yield return StartCoroutine(_creditTextContainer.RollCredits(creditsRollTime));

        _shootingStarAnim.gameObject.SetActive(true);
        _shootingStarAnim.enabled = true;

        // Polling each frame keeps the sound in step with the configured animation frame.
        while (_shootingStarAnim.CurrentFrame < _shootingStarAudioFrame)
        {
            yield return null;
        }

        MediaLibrary.Instance.PlayAudio("shootingstar");

        yield return StartCoroutine(WaitForInput());

        SaveManager.Instance.PrepareCurrentSaveForNGPlus();
        GameManager.Instance.ExitGame(true);
    }

    /// <summary>
    /// The first JalririaSimpleButton under "Panel-GoToNextChat", searched with inactive objects
    /// included. Disabling it stops the player from skipping timed dialogue.
    /// </summary>
    private void EnableManualChatAdvance(bool enabled)
    {
        JalririaSimpleButton nextButton = ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").GetComponentsInChildren<JalririaSimpleButton>(true)[0];
        nextButton.IsEnabled = enabled;
    }

    /// <summary>
    /// Shows one empty chat without auto-advance, so the coroutine resumes only once the player
    /// closes it.
    /// </summary>
    private IEnumerator WaitForInput()
    {
        List<Chat> chatList = new List<Chat>();
        chatList.Add(new Chat());
        yield return StartCoroutine(ShowAndWaitChat(chatList));
    }

    /// <summary>
    /// Despite its name, autoScrollSpeed is the total time for the whole list. When it is positive,
    /// each chat is flagged through callbackType and advanced every total / count seconds.
    /// Otherwise the chat is polled every 0.5 s until the player finishes it.
    /// </summary>
    private IEnumerator ShowAndWaitChat(List<Chat> chatList, float autoScrollSpeed = -1f)
    {
        if (autoScrollSpeed > 0f)
        {
            chatList.ForEach(X => X.callbackType = true);
        }

        ChatManager.Instance.AddChat(chatList, null);

        while (ChatManager.Instance.IsInChat)
        {
            if (autoScrollSpeed > 0f)
            {
                float delay = (autoScrollSpeed / chatList.Count);
                yield return new WaitForSeconds(delay);
                ChatManager.Instance.GoToNextChat();
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
    #endregion

    #region HighlightExitAndNuke
    /// <summary>
    /// Holds the running HighlightExit so that a new call restarts it instead of running two fades
    /// at once.
    /// </summary>
    private IEnumerator highlight;
    /// <summary>
    /// Starts the same alpha tween on the object and on every descendant; a time of 0 applies the
    /// alpha at once.
    /// </summary>
    private void TweenAlphaRecursive(GameObject go, float time, float alpha)
    {
        TweenAlpha.Begin(go, time, alpha);

        foreach (Transform child in go.transform)
        {
            TweenAlphaRecursive(child.gameObject, time, alpha);
        }
    }

    public void HighlightExitButton()
    {
        if (highlight != null)
        {
            StopCoroutine(highlight);
        }

        highlight = HighlightExit();
        StartCoroutine(highlight);
    }

    /// <summary>
    /// The button fades in over 0.5 s, is shown until 2.5 s have passed, then fades out over 0.5 s.
    /// </summary>
    private IEnumerator HighlightExit()
    {
        TweenAlpha.Begin(_skipbutton.gameObject, 0.5f, 1);  //fade time, target alpha
        yield return new WaitForSeconds(2.5f);              //total show time
        TweenAlpha.Begin(_skipbutton.gameObject, 0.5f, 0);  //fade time, target alpha
        highlight = null;
    }
    #endregion

    #region NGUI EVENTS
    public void Skip()
    {
        // Stopping ShowCredits first prevents it from reaching its own ExitGame call later.
        StopAllCoroutines();
        SaveManager.Instance.PrepareCurrentSaveForNGPlus();
        GameManager.Instance.ExitGame(true);
    }
    #endregion

    #region Other
    /// <summary>
    /// Restores the button parent, MasterManager availability, the next-chat button and the NPC
    /// panel position changed in OnEnable. It also stops the ending coroutines.
    /// </summary>
    private void OnDisable()
    {
        _skipbutton.transform.parent = transform;

        StopAllCoroutines();

        MasterManager.Instance.IsAvailable = true;

        EnableManualChatAdvance(true);
        ScreenHelper.Instance.GetScreen("Panel-Npc").transform.localPosition = Vector3.zero;
    }
    #endregion
}
