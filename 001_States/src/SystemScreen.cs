/*
 * Runs the in-game settings panel: on enable it pauses the game, loads the saved volumes into the
 * sliders, moves the language selector, and fills the labels and the Everyplay and immersion
 * checkboxes. Slider callbacks apply volume at once. Language buttons ask for confirmation, switch
 * language, save the preference and notify every OnLanguageChange component under the UI roots.
 * Text typed in the code field is parsed by ParseCheats as "keyword=value" commands, and the
 * outcome is shown in an alert. Close compares the saved volumes with the ones captured on opening
 * to pick a chat line, then saves, leaves the panel and unpauses.
 */
using InControl;
using System;
using System.Collections;
using System.Collections.Generic;
using TextTable;
using UnityEngine;

public class SystemScreen : MonoBehaviour, OnLanguageChange
{
    public UISlider musicSlider;
    public UISlider soundSlider;
    public GameObject exitButton;
    public Transform enButton;
    public Transform frButton;
    public Transform esButton;
    public Transform itButton;
    public Transform deButton;
    public Transform brButton;
    public Transform ruButton;
    public Transform selector;
    public UILabel sfxLevel;
    public UILabel musicLevel;
    public UILabel chosenLanguage;
    public UILabel codeResult;
    public UIInput codeField;
    public UISprite fullscreenCheckBox;
    public GameObject fullscreenField;
    public UILabel fullscreenLabel;

    public Transform fullscreenrealpos;
    public UISprite everyplayCheckBox;
    public GameObject everyplayField;

    public UISprite immersionCheckBox;
    public GameObject immersionField;

    [SerializeField]
    private JalririaSimpleButton _redeemButton;

    /// <summary>
    /// Holds an English language name such as "French" or "Portuguese_Brazil". It serves as the
    /// suffix of the "Language_" text key, is compared with the value passed by language buttons,
    /// and is what gets stored as LanguagePreference.
    /// </summary>
    private string langCode;
    /// <summary>
    /// Colour tags written in the label markup: each label starts black and shows its value part in
    /// green.
    /// </summary>
    private const string TAG_BLACK = "[000000]";
    private const string TAG_GREEN = "[5A8956]";
    private const string TAG_RED = "[CE2B37]";

    /// <summary>
    /// Slider-range volumes that the level texts multiply by 100 for display.
    /// </summary>
    private float currSound;
    private float currMusic;
    /// <summary>
    /// Volumes captured when the panel opened; Close compares against them, and OnLanguageChange
    /// keeps them across its re-run of OnEnable.
    /// </summary>
    private float openSound, openMusic;

    /// <summary>
    /// Each handle doubles as a busy flag: it is non-null while its confirmation popup is open, and
    /// the matching toggle ignores presses until the coroutine clears it.
    /// </summary>
    private IEnumerator _immersioncoroutine;
    private IEnumerator _everyplaycoroutine;

    public string SoundLevelText
    {
        get
        {
            // Zero and negative values return "0" directly because the "##" format prints no
            // digits for zero; for example 0.75 becomes "75".
            if (!(currSound > 0f))
                return "0";
            else
                return (currSound * 100).ToString("##");
        }
    }

    public string MusicLevelText
    {
        get
        {
            if (!(currMusic > 0f))
                return "0";
            else
                return (currMusic * 100).ToString("##");
        }
    }

    void OnEnable()
    {
        // Pauses the game while the panel is shown; Close undoes this.
        Helper.PauseGame(true);
        currSound = SaveManager.Instance.SharedSave.SoundVolume;
        currMusic = SaveManager.Instance.SharedSave.MusicVolume;
        openSound = currSound;
        openMusic = currMusic;

        // The exit button only appears when a campaign is loaded.
        exitButton.SetActive(GameManager.Instance.IsCampaignLoaded);


        // The redeem button stays disabled until OnPromoCodeChange sees non-empty text; the code
        // field is also emptied below.
        _redeemButton.IsEnabled = false;

		
        // ForceUpdate is called after each value assignment so the slider visuals match the loaded
        // volume.
        musicSlider.value = currMusic;
		musicSlider.ForceUpdate();
        soundSlider.value = currSound;
		soundSlider.ForceUpdate();
		
		// Any language not listed here, English included, places the selector on the English
		// button and sets langCode to "English".
		if (Language.CurrentLanguage() == LanguageCode.FR)
        {
            selector.position = frButton.position;
            langCode = "French";
        }
		else if (Language.CurrentLanguage() == LanguageCode.ES)
		{
			selector.position = esButton.position;
			langCode = "Spanish";
		}
		else if (Language.CurrentLanguage() == LanguageCode.IT)
		{
			selector.position = itButton.position;
			langCode = "Italian";
		}
		else if (Language.CurrentLanguage() == LanguageCode.DE)
		{
			selector.position = deButton.position;
			langCode = "German";
		}
		else if (Language.CurrentLanguage() == LanguageCode.PT_BR)
		{
			selector.position = brButton.position;
			langCode = "Portuguese_Brazil";
		}
		else if (Language.CurrentLanguage() == LanguageCode.RU)
		{
			selector.position = ruButton.position;
			langCode = "Russian";
		}
		else
		{
			selector.position = enButton.position;
			langCode = "English";
		}

        // The localized strings take the level text as a parameter, prefixed with the green tag so
        // only the number is coloured.
        sfxLevel.text = TAG_BLACK + Language.GetWithParams("System_Audio", null, TAG_GREEN + SoundLevelText);
        musicLevel.text = TAG_BLACK + Language.GetWithParams("System_Music", null, TAG_GREEN + MusicLevelText);

        string tmpLang = Language.Get("Language_" + langCode);
        chosenLanguage.text = TAG_BLACK + Language.GetWithParams("System_Language", null, TAG_GREEN + tmpLang);
        codeResult.text = TAG_BLACK + Language.GetWithParams("System_ApplyCode", null, string.Empty);
        fullscreenLabel.text = TAG_BLACK + Language.Get("Settings_Fullscreen", "Interface");
        codeField.value = String.Empty;

        // The fullscreen row is always hidden on this panel.
        fullscreenField.SetActive(false);

		// change the position based on if this is rendered as something else as well.
		if( codeField.gameObject.activeSelf == false )
		{
			//go back to upper pos
			fullscreenField.transform.localPosition = fullscreenrealpos.localPosition;
		}



		// When the code field is inactive, the Everyplay row moves to the same upper position as
		// the fullscreen row.
		if( codeField.gameObject.activeSelf == false )
		{
			//go back to upper pos
			everyplayField.transform.localPosition = fullscreenrealpos.localPosition;
		}




		// The Everyplay row is always shown, and its checkbox mirrors the saved flag.
		everyplayField.gameObject.SetActive(true);
		if (SaveManager.Instance.SharedSave.UseEveryPlay)
			everyplayCheckBox.spriteName = "settings_checkbox_on";
		else
			everyplayCheckBox.spriteName = "settings_checkbox_off";

        // The immersion row is only activated and refreshed when androidOSVersion is above 18;
        // otherwise its active state is left unchanged.
        if (GameManager.Instance.androidOSVersion > 18)
        {
            immersionField.SetActive(true);
            if (SaveManager.Instance.SharedSave.UseImmersionMode)
                immersionCheckBox.spriteName = "settings_checkbox_on";
            else
                immersionCheckBox.spriteName = "settings_checkbox_off";
        }
    }

    void Update()
    {
        // Input is only read while the settings panel is the current panel state.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Settings)
        {
            // Release of Action3 counts only when no text input has focus, so typing a code does
            // not trigger it.
            if (InputManager.ActiveDevice.Action3.WasReleased && !UICamera.inputHasFocus)
            {
                // With an empty code field the button acts as exit and opens the quit
                // confirmation; with text it redeems that code.
                if (String.IsNullOrEmpty(codeField.value))
                {
                    SaveAndQuit();
                }
                else
                {
                    RedeemCode();
                }

            }
        }
    }

    /// <summary>
    /// Slider callback: stores the value, refreshes the label and applies the volume at once.
    /// Saving to disk happens later, in Close.
    /// </summary>
    public void OnChangeSound(float value)
    {
        currSound = value;

        sfxLevel.text = TAG_BLACK + Language.GetWithParams("System_Audio", null, TAG_GREEN + SoundLevelText); ;

		MediaLibrary.Instance.SetSoundVolume (value);
    }

    public void OnChangeMusic(float value)
    {
        currMusic = value;

        musicLevel.text = TAG_BLACK + Language.GetWithParams("System_Music", null, TAG_GREEN + MusicLevelText); ;
        MediaLibrary.Instance.SetMusicVolume(value);
    }

    public void Fullscreen()
    {

        // The sprite is chosen from the state before the flip, so a windowed screen shows "on" and
        // then becomes fullscreen.
        if (!Screen.fullScreen)
            fullscreenCheckBox.spriteName = "settings_checkbox_on";
        else
            fullscreenCheckBox.spriteName = "settings_checkbox_off";

        Screen.fullScreen = !Screen.fullScreen;

    }

    public void EveryPlayToggle()
    {
        // Ignored while an Everyplay confirmation popup is already running.
        if (_everyplaycoroutine != null)
            return;
		// Turning Everyplay on goes through a confirmation popup, while turning it off takes
		// effect immediately.
		if (!SaveManager.Instance.SharedSave.UseEveryPlay)
		{
			_everyplaycoroutine = EveryPlayToggleCoroutine ();
			StartCoroutine (_everyplaycoroutine);
		}
		else
		{
			// Turning it off stops any recording in progress and then flips the saved flag, which
			// is true here, to false.
			if (Everyplay.IsRecording ())
				Everyplay.StopRecording ();
			
			everyplayCheckBox.spriteName = "settings_checkbox_off";
			SaveManager.Instance.SharedSave.UseEveryPlay = !SaveManager.Instance.SharedSave.UseEveryPlay;
		}
    }

    public void ImmersionToggle()
    {
        if (_immersioncoroutine != null)
            return;
        // Immersion always goes through a confirmation popup, whichever state it is in now.
        _immersioncoroutine = ImmersionToggleCoroutine();
        StartCoroutine(_immersioncoroutine);
    }

    IEnumerator ImmersionToggleCoroutine()
    {
        PopupQuestion.QuestionOptions options = new PopupQuestion.QuestionOptions();
        PopupQuestion popup = PopupQuestion.Show(options.Title(Language.Get("System_Immersion_Title")).Message(Language.Get("System_Immersion_Message")));

        // Waits for the player's answer before reading the popup result.
        yield return StartCoroutine(popup.Result.Wait);

        // A "yes" enables immersion and sets the saved flag; a "no" only clears the saved flag.
        if (popup.Result.Value.data.yes)
        {
            MasterManager.Instance.EnableImmersion();
            SaveManager.Instance.SharedSave.UseImmersionMode = true;
        }
        else
            SaveManager.Instance.SharedSave.UseImmersionMode = false;

        if (SaveManager.Instance.SharedSave.UseImmersionMode)
            immersionCheckBox.spriteName = "settings_checkbox_on";
        else
            immersionCheckBox.spriteName = "settings_checkbox_off";

        // Clearing the handle allows the next ImmersionToggle press.
        _immersioncoroutine = null;
    }

    IEnumerator EveryPlayToggleCoroutine()
    {
        PopupQuestion.QuestionOptions options = new PopupQuestion.QuestionOptions();
        PopupQuestion popup = PopupQuestion.Show(options.Title("Everyplay").Message(Language.Get("System_Everplay_Message")));
        yield return StartCoroutine(popup.Result.Wait);
        // A "yes" sets the flag before InitEveryplay runs; a "no" clears it and stops recording
        // only where Everyplay is reported as supported.
        if (popup.Result.Value.data.yes)
        {
            SaveManager.Instance.SharedSave.UseEveryPlay = true;
            GameManager.Instance.InitEveryplay();
        }
        else
        {
            SaveManager.Instance.SharedSave.UseEveryPlay = false;
            if (GameManager.Instance.isEveryplaySupported)
            {
                if (Everyplay.IsRecording())
                {
                    Everyplay.StopRecording();
                }
               
            }
        }
       
            

        if (SaveManager.Instance.SharedSave.UseEveryPlay)
            everyplayCheckBox.spriteName = "settings_checkbox_on";
        else
            everyplayCheckBox.spriteName = "settings_checkbox_off";

        // Clearing the handle allows the next EveryPlayToggle press.
        _everyplaycoroutine= null;
    }

    public void LanguageButtonPressed(string lang)
    {
        // The lang value is an English language name in the same form as langCode.
        StartCoroutine(LanguageButtonPressedCoroutine(lang));
    }

    IEnumerator LanguageButtonPressedCoroutine(string lang)
    {
        //Exit out if buttons already select
        if (lang == langCode)
            yield break;

        // langCode is set before confirmation so the popup shows the new name; a "no" restores it
        // from the saved preference.
        langCode = lang;
        string langName = Language.Get("Language_" + langCode);
        PopupQuestion.QuestionOptions options = new PopupQuestion.QuestionOptions();
        // The "[Language]" placeholder is replaced with the language name wrapped in a colour tag,
        // and "[-]" closes that colour.
        PopupQuestion popup = PopupQuestion.Show(options.Title(Language.Get("System_ChangeLang_Title", "Interface")).Message(Language.Get("System_ChangeLang", "Interface").Replace("[Language]", " [559911]" + langName + "[-]")));
        yield return StartCoroutine(popup.Result.Wait);

        if (popup.Result.Value.data.yes)
        {
            ConfirmLanguageChange();
        }
        else
        {
            langCode = SaveManager.Instance.SharedSave.LanguagePreference;
        }
        yield break;
    }

    private void ConfirmLanguageChange()
    {
        // Maps the English name back to a LanguageCode; any unrecognized name switches to English.
        if (langCode == "French")
        {
            Language.SwitchLanguage(LanguageCode.FR);
        }
        else if (langCode == "Spanish")
        {
            Language.SwitchLanguage(LanguageCode.ES);
        }
        else if (langCode =="Italian")
        {
            Language.SwitchLanguage(LanguageCode.IT);
        }
        else if (langCode == "German")
        {
            Language.SwitchLanguage(LanguageCode.DE);
        }
        else if (langCode == "Russian")
        {
            Language.SwitchLanguage(LanguageCode.RU);
        }
        else if (langCode == "Portuguese_Brazil")
        {
            Language.SwitchLanguage(LanguageCode.PT_BR);
        }
        else
        {
            Language.SwitchLanguage(LanguageCode.EN);
        }

        string tmpLang = Language.Get("Language_" + langCode);
        this.chosenLanguage.text = TAG_BLACK + Language.GetWithParams("System_Language", null, TAG_GREEN + tmpLang);

        // Saved here so that a later declined change can restore langCode from this preference.
        SaveManager.Instance.SharedSave.LanguagePreference = langCode;
        SaveManager.Instance.SaveSharedToDisk(false);

        // Visits every UIRoot, including inactive children, and calls OnLanguageChange on each
        // implementer. This includes this screen, which rebuilds its labels that way.
        foreach (UIRoot uiRoot in UIRoot.list)
        {
            MonoBehaviour[] monoBehaviours = uiRoot.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = 0; i < monoBehaviours.Length; i++)
            {
                MonoBehaviour monoBehaviour = monoBehaviours[i];
                if (monoBehaviour is OnLanguageChange)
                {
                    OnLanguageChange monoBevOLC = (monoBehaviour as OnLanguageChange);
                    monoBevOLC.OnLanguageChange();
                }
            }
        }
        // The HUD is refreshed by a direct call as well.
        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateHUD();
    }

    public void OnLanguageChange()
    {
        // OnEnable overwrites openSound and openMusic with the current volumes. They are saved and
        // restored so that Close still compares against the values from when the panel actually
        // opened.
        float sound = openSound, music = openMusic;
        OnEnable();
        openSound = sound;
        openMusic = music;
    }

    public void OnPromoCodeChange(string text)
    {
        // Keeps the redeem button disabled while the code field is empty.
        _redeemButton.IsEnabled = !String.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Outcome of a parsed code. Gold carries an int in the out data, Item carries an Item, and
    /// ParameterError marks an unknown keyword.
    /// </summary>
    private enum RedeemResult
    {
        None,
        Gold,
        Item,
        Cheat,
        ParameterError
    }

    public void RedeemCode(string redeemcode = "")
    {

		// A non-empty argument replaces the code field text, so a caller can redeem a code without
		// typing it.
		string code = codeField.value;
		if(!String.IsNullOrEmpty(redeemcode)){
			code = redeemcode;
		}
        object data = null;
		PopupAlert.AlertOptions alert = new PopupAlert.AlertOptions();
        // ParseCheats both performs the command and returns the category that decides the alert
        // text.
        switch (ParseCheats(code,out data))
        {
            case RedeemResult.Gold:
                // For Gold the data is the boxed int amount, so "gold=500" shows 500 in the
                // message.
                int target = (int)data;
                alert.Title(Language.Get("System_Redeem_Success"));
                alert.Message(Language.Get("System_Success_Gold").Replace("[X]", target.ToString()));
                break;
            case RedeemResult.Item:
                Item targetItem = (Item)data;
                alert.Title(Language.Get("System_Redeem_Success"));
                alert.Message(Language.GetWithParams("System_Success_Item", targetItem.ItemName()));
                alert.ItemSpriteName(targetItem.SpriteName);
                break;
            case RedeemResult.Cheat:
                alert.Title(Language.Get("System_Redeem_Success"));
                alert.Message("Your cheat has been used, enjoy.");
                break;
            case RedeemResult.ParameterError:
                alert.Title("Error");
                alert.Message("Cheat has incorrent parameter(s)");
                break;
            case RedeemResult.None:
                alert.Title(Language.Get("System_Redeem_Fail"));
                alert.Message("The code you entered was invalid, please try again.");
                break;
            default:
                alert.Title(Language.Get("System_Redeem_Fail"));
                alert.Message("The code you entered was invalid, please try again.");
                break;
        }



        PopupAlert.Show(alert);
    }

    public void Close()
    {
        // Every UIPlaySound under ScreenHelper, inactive ones included, receives the saved sound
        // volume.
        foreach (UIPlaySound sound in ScreenHelper.Instance.gameObject.GetComponentsInChildren<UIPlaySound>(true))
        {
            sound.volume = SaveManager.Instance.SharedSave.SoundVolume;
        }

        // At most one chat line is picked, and music changes take precedence over sound changes.
        // For example, music opened at 0.6 and now 0 gives OffMusic, and any other decrease gives
        // DecreaseMusic.
        if (SaveManager.Instance.SharedSave.MusicVolume > openMusic)
        {
            ChatManager.Instance.RandomChat(ChatCategory.IncreaseMusic);
        }
        else if (SaveManager.Instance.SharedSave.MusicVolume < openMusic)
        {
            if (SaveManager.Instance.SharedSave.MusicVolume == 0)
                ChatManager.Instance.RandomChat(ChatCategory.OffMusic);
            else
                ChatManager.Instance.RandomChat(ChatCategory.DecreaseMusic);
        }
        else if (SaveManager.Instance.SharedSave.SoundVolume > openSound)
        {
            ChatManager.Instance.RandomChat(ChatCategory.IncreaseAudio);
        }
        else if (SaveManager.Instance.SharedSave.SoundVolume < openSound)
        {
            if (SaveManager.Instance.SharedSave.SoundVolume == 0)
                ChatManager.Instance.RandomChat(ChatCategory.OffAudio);
            else
                ChatManager.Instance.RandomChat(ChatCategory.DecreaseAudio);
        }
        // Saves the volumes, returns to the previous panel, deactivates this object (so OnEnable
        // runs again on the next open) and unpauses.
        SaveManager.Instance.SaveSharedToDisk(false);
        ScreenHelper.Instance.Trigger(PanelStates.Back);
        gameObject.SetActive(false);
        Helper.PauseGame(false);
    }

    //BUTTON METHOD-as it happens from exit button/escape
    public void SaveAndQuit()
    {
        // Close only runs when the confirmation callback receives true; otherwise the panel stays
        // open.
        ScreenHelper.Instance.ShowQuitConfirmation(false, false,(bool X) => {
			if(X == true){
				Close();
			}
			return;
		});	}

    /// <summary>
    /// Parses "keyword=value[=value2]". The keyword is tested with Compare, a case-insensitive
    /// prefix test on the whole code, so the order of the branches matters: "itemcode" must come
    /// before "item". A code without '=' returns None, and an unknown keyword returns
    /// ParameterError. Example: "gold=500" splits into ["gold","500"], matches the gold branch and
    /// returns Gold with data 500.
    /// </summary>
    private RedeemResult ParseCheats(string code, out object data)
    {
        string[] split;
        data = null;

        if (SplitCheat(code, out split))
        {
            if (Compare(code, "credits"))
            {
                #region Credits
                string value = split[1];
                // Any value containing "show" instantiates a copy of the campaign's end quest,
                // names it like the source and starts it as the current quest. This branch returns
                // None.
                if (value.Contains("show"))
                {
                    Quest credits = GameManager.Instance.currentCampaign.endQuest;

                    if (credits == null)
                    {
                        Debug.Log("QUEST NOT FOUND");
                        return RedeemResult.ParameterError;
                    }


                    Quest instQuest = ((GameObject)GameObject.Instantiate(credits.gameObject)).GetComponent<Quest>();

                    instQuest.name = credits.name;
                    GameManager.Instance.CurrentQuest = instQuest;
                    instQuest.Startup();
                    return RedeemResult.None;
                }
                #endregion Credits
            }
            else if (Compare(code, "gold"))
            {
                #region Gold

                int result;
                if (int.TryParse(split[1], out result))
                {
                    // Gold is zeroed first, so the value becomes the new total rather than an
                    // addition.
                    SaveManager.Instance.SharedSave.Gold = 0;
                    GameManager.Instance.GainGold(result, true);
                    data = result;
                    return RedeemResult.Gold;
                }
                #endregion Gold
            }
            else if (Compare(code, "level"))
            {

                int result;
                if (int.TryParse(split[1], out result))
                {
                    // Sets every player's level to the value, then saves the characters.
                    foreach (KeyValuePair<int, Character> entry in GameManager.Instance.players)
                    {
                        entry.Value.Level = result;
                    }
                    SaveManager.Instance.SaveCharacters();
                    return RedeemResult.Cheat;
                }
            }
            else if (Compare(code, "place"))
            {
                // Place names are matched exactly, ignoring case. The game is unpaused before
                // ChangePlace, and Cheat is returned whether or not the place was found.
                Place pl = GameLibrary.Instance.places.Find((Place X) => { return X.name.ToLower() == split[1].ToLower(); });

                if (pl != null)
                {
                    Helper.PauseGame(false);
                    GameManager.Instance.ChangePlace(pl.name, true, false);
                }
                return RedeemResult.Cheat;
            }
            //Quick Hack for wrong mark as as done quest
            else if (Compare(code, "undone"))
            {
                // Matches quests whose name contains the value, ignoring case; "all" selects every
                // quest instead.
                List<Quest> quests =  GameLibrary.Instance.GetAllQuests().FindAll((Quest X) => { return X.name.ToLower().Contains(split[1].ToLower()); });

                if (split[1].Equals("all", StringComparison.OrdinalIgnoreCase))
                {
                    quests = GameLibrary.Instance.GetAllQuests();
                }

                if (quests.Count < 1)
                    return RedeemResult.None;

                foreach (Quest q in quests)
                {
                    // Each matched quest and its whole previousQuest chain are removed from the
                    // completed set.
                    GameManager.Instance.RemoveQuestCompleted(q.name);

                    for(Quest pq = q.previousQuest; pq != null; pq = pq.previousQuest)
                    {
                        GameManager.Instance.RemoveQuestCompleted(pq.name);
                    }
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "done"))
            {
                // Null entries are skipped, and quests are matched by a case-insensitive
                // substring; "main" selects every campaign quest instead.
                List<Quest> quests = GameLibrary.Instance.GetAllQuests().FindAll((Quest X) => { return X != null && X.name.ToLower().Contains(split[1].ToLower()); });

                if (split[1].Equals("main", StringComparison.OrdinalIgnoreCase))
                {
                    quests = new List<Quest>(GameLibrary.Instance.GetAllQuests().FindAll((Quest X) => { return X.isCampaignQuest; }));
                }

                if (quests.Count < 1)
                    return RedeemResult.None;
                quests.ForEach((Quest X) => { if (!GameManager.Instance.IsQuestCompleted(X.name)) GameManager.Instance.AddQuestCompleted(X.name); });

                // Starting from the first match, this loop walks the followUp chain and adds each
                // quest whose followUp is not null.
                for (Quest pq = quests[0]; pq.followUp != null; pq = pq.followUp)
                {
                    GameManager.Instance.AddQuestCompleted(pq.name);
                }

                return RedeemResult.Cheat;
            }
            else if (Compare(code, "skills"))
            {
                //rebalance skl points
                if (split[1].Equals("divide", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (KeyValuePair<int, Character> entry in GameManager.Instance.players)
                    {
                        // Unused points are divided by 4 with integer division, and that share is
                        // added to every skill; for example, 10 unused points add 2 to each skill.
                        int unused = entry.Value.skillPoints - entry.Value.UsedSkillPoints;
                        int divided = unused / 4;

                        foreach (Skill skill in entry.Value.skills)
                        {
                            skill.level += divided;
                            unused -= divided;
                        }
                    }
                    SaveManager.Instance.SaveCharacters();
                    return RedeemResult.Cheat;
                }
                else if (split[1].Equals("clear", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (KeyValuePair<int, Character> entry in GameManager.Instance.players)
                    {
                        foreach (Skill skill in entry.Value.skills)
                        {
                            // "clear" resets every skill of every player to level 0.
                            skill.level = 0;
                        }
                    }
                    SaveManager.Instance.SaveCharacters();
                    return RedeemResult.Cheat;
                }

            }
            else if (Compare(code, "health"))
            {
                int parsed;
                if (int.TryParse(split[1], out parsed))
                {
                    foreach (KeyValuePair<int, Character> entry in GameManager.Instance.players)
                    {
                        // The value is a percentage of max HP, floored; for example, "health=50"
                        // with maxHP 250 gives a target of 125. Non-numeric values still return
                        // Cheat.
                        entry.Value.hpTarget = Mathf.FloorToInt(entry.Value.maxHP * (parsed / 100f));
                    }
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "energy"))
            {
                int parsed;
                if (int.TryParse(split[1], out parsed))
                {
                    foreach (KeyValuePair<int, Character> entry in GameManager.Instance.players)
                    {
                        // Same percentage rule as health, applied to maxMP.
                        entry.Value.mpTarget = Mathf.FloorToInt(entry.Value.maxMP * (parsed / 100f));
                    }
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "encounters"))
            {
                if (split[1].Equals("clear", StringComparison.OrdinalIgnoreCase))
                {
                    SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Clear();
                }
                return RedeemResult.Cheat;
            }
            #region Item

            //HIDDEN CODE
            else if (Compare(code, "itemcode"))
            {
                string itemCode = split[1];
                int itemLevel = 1;
                // StringToItem decodes both the item and its level from the code; nothing is added
                // when decoding fails.
                Item loadItem = SaveManager.Instance.StringToItem(itemCode, out itemLevel);

                if (loadItem != null)
                {
                    GameManager.Instance.AddItemToInventory(loadItem, itemLevel);
                    StatsCenter.PartyGainedNewItem(loadItem, itemLevel);
                }

                return RedeemResult.Cheat;
            }
            else if (Compare(code, "item"))
            {
                string itemName = split[1];
                // Compare makes this a case-insensitive prefix match on item names, and Find
                // returns the first item that matches.
                Item item = GameLibrary.Instance.items.Find(X => Compare(X.name, itemName));

                int qty = 1;
                // An optional third part gives the quantity, as in "item=Name=3". If that part is
                // not a number, TryParse sets qty to 0.
                if (split.Length > 2)
                    int.TryParse(split[2], out qty);

                if (item != null)
                {
                    GameManager.Instance.AddItemToInventory(item, qty);
                    StatsCenter.PartyGainedNewItem(item, qty);
                }

                return RedeemResult.Cheat;
			}
            else if (Compare(code, "dice"))
            {
                string roll = split[1];
                // int.Parse throws on non-numeric text, unlike the TryParse branches.
                MasterManager.Instance.cheatRolls = int.Parse(roll);
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "timescale"))
            {
                string roll = split[1];
                // float.Parse also throws on text it cannot parse.
                Time.timeScale = float.Parse(roll);
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "chairs"))
            {
                int x;
                // Any integer value enables the chairs; the number itself is not used.
                if (int.TryParse(split[1], out x))
                    GameManager.Instance.EnableAvailableChairs(true);
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "daily"))
            {
				if(Compare(split[1],"clear"))
				{
					// Clears the active challenges and resets both check times to
					// DateTime.MinValue.
					SaveManager.Instance.SharedSave.ActiveDailyChallenges = null;
					SaveManager.Instance.SharedSave.FirstDailyChallengeCheck = DateTime.MinValue;
					SaveManager.Instance.SharedSave.LastDailyChallengeCheck = DateTime.MinValue;
				}
                
                return RedeemResult.Cheat;
            }
            #endregion Item
            else if (Compare(code, "xp"))
            {
                int amount;
                if (int.TryParse(split[1], out amount))
                {
                    // Experience goes to allPlayers, whereas the other character commands iterate
                    // players.
                    foreach (Character char_ in GameManager.Instance.allPlayers)
                    {
                        char_.GainExp(amount);
                    }
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "targetquest"))
            {
                // The first quest whose name contains the value is marked done together with its
                // prerequisites; no match returns None.
                Quest q = GameLibrary.Instance.GetAllQuests().Find((Quest X) => { return X.name.ToLower().Contains(split[1].ToLower()); });
                if (q == null)
                    return RedeemResult.None;
                MarkAsDone(q);
                return RedeemResult.Cheat;
            }

            #region SERVICES

            else if (Compare(code, "achievements"))
            {
                if (Compare(split[1], "show"))
                {
                    // Opens the platform achievements UI through Unity's Social API, while
                    // "clearsteam" resets Steam stats including achievements.
                    Social.Active.ShowAchievementsUI();
                }
                else if (Compare(split[1], "clearsteam"))
                {
                    Steamworks.SteamUserStats.ResetAllStats(true);
                }

                return RedeemResult.Cheat;
            }
            else if (Compare(code, "leaderboards"))
            {
                if (Compare(split[1], "show"))
                {
                    Social.Active.ShowLeaderboardUI();
                }
                else if (Compare(split[1], "clearsteam"))
                {
                    Steamworks.SteamUserStats.ResetAllStats(true);
                }

                return RedeemResult.Cheat;
            }
            else if (Compare(code, "dmm"))
            {
                if (Compare(split[1], "clear"))
                {
                    // Clears unlocked magazine content and, when a campaign save exists, its
                    // provisioned content; both saves are then written.
                    SaveManager.Instance.SharedSave.MagazineContentUnlocked.Clear();
                    if (SaveManager.Instance.CampaignSave != null)
                    {
                        SaveManager.Instance.CampaignSave.MagazineContentProvisioned.Clear();
                    }

                    SaveManager.Instance.SaveSharedToDisk(false);
                    SaveManager.Instance.SaveCampaignToDisk(false);

                    return RedeemResult.Cheat;
                }
            }
            else if (Compare(code, "cloud"))
            {
                if (Compare(split[1], "clear"))
                {
                    ParadoxAccountManager.Instance.DeleteCloudSave();
                    return RedeemResult.Cheat;
                }
            }
            #endregion SERVICES
            else
            {
                // An unknown keyword gives ParameterError; known keywords with an unhandled value
                // fall through to None below.
                return RedeemResult.ParameterError;
            }

        }
        return RedeemResult.None;
    }

    private void MarkAsDone(Quest q)
    {
        // Marks prerequisites recursively, depth first, before the quest itself.
        if (q.preRequisites != null && q.preRequisites.Count > 0)
        {
            q.preRequisites.ForEach((Quest X) => { MarkAsDone(X); });
        }
        GameManager.Instance.AddQuestCompleted(q.name);
    }

    private bool Compare(string code, string keyword)
    {
        // Case-insensitive prefix test, so Compare("Gold=5", "gold") is true; a null code gives
        // false.
        if (code != null)
            return code.StartsWith(keyword, StringComparison.OrdinalIgnoreCase);
        else
            return false;
    }

    private bool SplitCheat(string code, out string[] split)
    {
        // A null code leaves a one-element array, which returns false. "gold" yields one part and
        // false, "gold=5" yields two parts and true, and "item=Name=3" yields three.
        split = new string[1];
        if (code != null)
            split = code.Split('=');
        return split.Length > 1;
    }
}
