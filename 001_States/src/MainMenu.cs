/*
 * Sets up the main menu. It shows or hides platform-specific buttons, lays the active buttons out
 * in a centred row and manages sign-in to the social platform. Sign-in is tried at start when the
 * shared save records an earlier opt-in, or on first boot. Update then watches the authentication
 * state each frame and, whenever it changes, shows the post-sign-in buttons, lays the row out
 * again and, on sign-out, stores the opt-in. The remaining public methods are button handlers that
 * switch panels, open web pages or show platform UI.
 */
using GooglePlayGames;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject _exitButton, _settingsButton;

    [SerializeField]
    private UILabel _versionLabel;

    [SerializeField]
    private List<GameObject> buttons = new List<GameObject>();

    [SerializeField]
    private GameObject appleSpecific, gPlaySpecific, facebook, googleplus, paradox;

    [SerializeField]
    private List<GameObject> gPlayAfterSignIn;

    private bool sociallogin;

    private int buttonssize;

    private void Awake()
    {
        // The version text is read from a TextAsset named Version under Resources.
        _versionLabel.text = Resources.Load<TextAsset>("Version").text;
        _versionLabel.SetAnchor(Camera.main.gameObject, 1, 15, 0, 0);

        // On desktop players the exit button takes the settings button's place and settings is
        // hidden.
        bool remove = Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.LinuxPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer;

        if (remove)
        {
            _exitButton.SetActive(remove);
            _exitButton.transform.localPosition = _settingsButton.transform.localPosition;
            _settingsButton.SetActive(false);
        }

        gPlaySpecific.SetActive(Application.platform == RuntimePlatform.Android);
        appleSpecific.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);

        facebook.SetActive(true);
        paradox.SetActive(true);

        OrganizeButtons();
    }

    private void Start()
    {
        if (SaveManager.Instance.SharedSave.SocialPlatformOptIn || SaveManager.FirstBoot)
        {
            SocialLogin();
        }
    }

    private void OrganizeButtons()
    {
        buttonssize = 0;
        foreach (var btn in buttons)
        {
            if (btn.activeSelf)
                buttonssize++;
        }

        // Active buttons sit 32 units apart, centred on 0: with n active buttons the first is at
        // 16 - 16n. For 3 buttons that gives -32, 0 and 32.
        var middle = (-16f + (buttonssize / 2f) * 32f) * -1f;
        var i = 0;

        foreach (var btn in buttons)
        {
            if (btn.activeSelf)
            {
                btn.transform.localPosition = new Vector3(middle + i * 32, btn.transform.localPosition.y, 0);
                i++;
            }
        }
    }

    private void Update()
    {
        // Acts only when the authentication state changes. The opt-in is written only when the
        // previous state was signed in, that is on sign-out; a sign-in is stored by
        // SocialAuthenticate.
        if (Social.localUser.authenticated != sociallogin)
        {
            gPlayAfterSignIn.ForEach(X => X.SetActive(Social.localUser.authenticated));
            OrganizeButtons();
            if (sociallogin)
            {
                SaveManager.Instance.SharedSave.SocialPlatformOptIn = Social.localUser.authenticated;
                SaveManager.Instance.SaveSharedToDisk(false);
            }
            sociallogin = Social.localUser.authenticated;
        }
    }

    public void NewGame()
    {
        ScreenHelper.Instance.Trigger(PanelStates.NewGame);
    }

    public void LoadGame()
    {
        ScreenHelper.Instance.Trigger(PanelStates.LoadGame);
    }

    public void GoodieShop()
    {
        ScreenHelper.Instance.Trigger(PanelStates.GoodieShop);
    }

    public void ParadoxAccount()
    {
        KyyExtensions.Instantiate<ParadoxLoginPopup>(GameLibrary.Instance.paradoxLoginPopupPrefab, ScreenHelper.Instance.transform, default(Vector3));
    }

    private void SocialSignOut()
    {
        var options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options.Title(Language.Get("Gpg_Title", "Interface"))
            .Message(Language.Get("Gpg_SignedIn", "Interface"))
            .CancelButtonText(Language.Get("Account_Login_Screen_Button_Cancel", "Interface"))
            .OkButtonText(Language.Get("Gpg_SignOut", "Interface"))
            .SetDelegate(ConfirmSocialSignOut));
    }

    private void ConfirmSocialSignOut(bool confirm)
    {
        if (confirm)
        {
            PlayGamesPlatform playServ = (PlayGamesPlatform)Social.Active;

            if (playServ != null)
            {
                playServ.SignOut();
            }
        }
    }

    public void SocialLogin()
    {
        // The same button signs in or, when already signed in, asks whether to sign out.
        if (Social.localUser.authenticated)
        {
            SocialSignOut();
            return;
        }
        StartCoroutine(InitializeSocialStuff());
    }

    private IEnumerator InitializeSocialStuff()
    {
        // Polls a web request once a second. If it ends with an error, the exception ends the
        // coroutine before Authenticate is called, so no sign-in is tried without a connection.
        using (WWW trueTest = new WWW("http://www.google.com"))
        {
            while (!trueTest.isDone)
            {
                Debug.Log("!trueTest.isDone");
                yield return new WaitForSeconds(1f);
            }
            if (!String.IsNullOrEmpty(trueTest.error))
            {
                throw new Exception("Could not connect to internet! Cancelling Social logins!");
            }
        }

        Social.localUser.Authenticate(SocialAuthenticate);
    }

    private void SocialAuthenticate(bool success)
    {
        // The result becomes the stored opt-in, so after a failed sign-in Start won't try again on
        // later launches unless it is first boot.
        SaveManager.Instance.SharedSave.SocialPlatformOptIn = success;
        SaveManager.Instance.SaveSharedToDisk(false);

        if (success)
        {
            KoPP2Achievements.ConfirmAchievementsGranted();
        }
    }

    public void ShowLeaderboards()
    {
        Social.ShowLeaderboardUI();
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();
    }

    public void Settings()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Settings);
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void ParadoxSite()
    {
        Application.OpenURL("http://www.publisher.example/");
    }

    public void FacebookSite()
    {
        Application.OpenURL("http://www.facebook.com/KnightsofPenandPaper");
    }

    public void GooglePlusSite()
    {
        Application.OpenURL("http://www.publisher.example/");
    }
}
