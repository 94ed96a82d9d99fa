/*
 * Owns the UI panels under this object and a menu state machine that decides which of them are
 * visible. Start instantiates missing panels from the two prefab lists, indexes each direct-child
 * UIPanel by name, and marks the class as initialized. Trigger changes state through SetHistory,
 * which keeps a static history list and calls Leave and Enter on the state objects. Trigger then
 * turns panels on or off according to the new state's panel list. Update sends Escape or the
 * controller back button to OnKey, which picks a close, cancel or quit action for the current
 * screen, or otherwise goes Back one state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScreenHelper : MonoBehaviour
{
    /// <summary>
    /// newPanels keep the prefab's local position at scale one. oldPanels are placed at the origin
    /// at half scale.
    /// </summary>
    public List<GameObject> newPanels;
    public List<GameObject> oldPanels;

    /// <summary>
    /// Set to true only by InitStateMachine at the end of Start, after the screen dictionary
    /// exists.
    /// </summary>
    public static bool Initialized
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Instance is assigned in Awake, but screens is filled only in Start, so GetScreen calls
        // must wait until Start has run.
        ScreenHelper.instance = this;
    }

    private void Start()
    {
		if (this.newPanels != null)
		{
			foreach (var current in newPanels)
			{
				// Skips null entries and names that already exist as a child, so a panel already
				// placed in the scene is not duplicated.
				if (current == null || this.HasChild(current.name))
					continue;
				var go = GameObject.Instantiate(current) as GameObject;
				// Instantiate adds a (Clone) suffix to the name. Restoring the prefab name lets
				// HasChild and the screens dictionary find the panel by that name.
				go.name = current.name;
				go.transform.parent = this.transform;
				go.transform.localPosition = current.transform.localPosition;
				go.transform.localScale = Vector3.one;
			}
		}
		
        if (this.oldPanels != null)
        {
            foreach (var current in oldPanels)
            {
                if (current == null || this.HasChild(current.name))
                    continue;
                var go = GameObject.Instantiate(current) as GameObject;
                go.name = current.name;
                go.transform.parent = this.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one * 0.5f;
            }
        }
        
        screens = new Dictionary<string, GameObject>();
        // The search includes inactive panels, but only direct children are registered. The first
        // panel with a given name wins, and later duplicates are ignored.
        foreach (var screen in GetComponentsInChildren<UIPanel>(true))
        {
            if (!screens.ContainsKey(screen.name) &&
                screen.transform.parent == this.transform)
            {
                screens.Add(screen.name, screen.gameObject);

                // Certain panels need hooking up...
                if (screen.name == "Panel-GoToNextChat")
                {
                    // The next-chat panel's Button child gets a JalririaSimpleButton, added if
                    // missing, that calls GoToNextChat on ChatManager.Instance.
                    var butt = screen.transform.FindChild("Button").gameObject;
                    var jalriria = butt.GetComponentInChildren<JalririaSimpleButton>();
                    if (jalriria == null)
                        jalriria = butt.AddComponent<JalririaSimpleButton>();
                    jalriria.SetClickDelegate("GoToNextChat", ChatManager.Instance);
                }
            }
        }
        
        this.InitStateMachine();
    }

    /// <summary>
    /// Looks at direct children only and compares names exactly.
    /// </summary>
    private bool HasChild(string name)
    {
        foreach(Transform child in this.transform)
        {
            if (child.name == name)
                return true;
        }
        
        return false;
    }

    /// <summary>
    /// Return GameObject of a screen.
    /// </summary>
    /// <param name="screenName">Name of the screen.</param>
    /// <returns>The actual GameObject instance.</returns>
    public GameObject GetScreen(string screenName)
    {
        // Throws KeyNotFoundException for a name that was never registered.
        return this.screens[screenName];
    }

    /// <summary>
    /// Returns a panel's MonoBehaviour that is found in the game object,
    /// otherwise this will return null.
    /// </summary>
    /// <typeparam name="T">The MonoBehaviour component to look for.</typeparam>
    /// <param name="screenName">name of the panel to look in.</param>
    /// <returns>MonoBehaviour instance or null.</returns>
    public T GetScreen<T>(string screenName) where T : MonoBehaviour
    {
        // Returns null before Start has built the dictionary. A destroyed panel also returns null,
        // because Unity's == treats destroyed objects as null. An unknown name still throws from
        // the indexer.
        if (this.screens == null)
            return null;
        
        var go = this.screens[screenName];
        if (go == null)
            return null;
        else
            return go.GetComponent<T>();
    }

    /// <summary>
    /// Get the current state object of the state machine.
    /// </summary>
    public States.PanelState StateObject
    {
        get
        {
            return this.stateObject;
        }
    }

    private void InitStateMachine()
    {
        ScreenHelper.Initialized = true;
    }

    /// <summary>
    /// Adds the previous state to the history stack (depending on whether the
    /// Back action is popping it off) and sets the current state to the new one.
    /// </summary>
    /// <param name="nextState">PanelStates enum to set state to.</param>
    private bool SetHistory(PanelStates nextState)
    {
        // cando depends on the state being left. Leaving a pop-up returns false, so Trigger
        // updates the state but changes no panels.
        bool cando = true;
        if (this.stateObject.isPopUp)
            cando = false;

        States.PanelState newstate;
        // previousStates is static, so the history is kept across scene loads and shared by every
        // ScreenHelper.
        int index = ScreenHelper.previousStates.FindIndex((X) => { return (X.stateEnum == nextState); });

        // Going to a state already in the history reuses the stored object and cuts the list at
        // it. Example: with history [MainMenu, Shop, Inventory], triggering Shop finds index 1,
        // reuses the stored Shop, and RemoveRange(1, 2) leaves [MainMenu].
        if (index >= 0)
        {
            // if the state found is not the last one,
            // remove forward history of previous to that state.
            newstate = ScreenHelper.previousStates[index];

            if (ScreenHelper.previousStates.Count > index)
                ScreenHelper.previousStates.RemoveRange(index, ScreenHelper.previousStates.Count - index);
        }
        else
        {
            // note: adding new state...
            ScreenHelper.previousStates.Add(this.stateObject);

            newstate = this.CreateStateObject(nextState);
            newstate.stateEnum = nextState;
            newstate.prevState = this.stateObject;
        }

        // Leave runs on the old state before Enter runs on the new one. StateObject still returns
        // the old state while Enter runs.
        this.stateObject.Leave();
        newstate.Enter();
        
        this.stateObject = newstate;

        // realPrevPanelState is the state actually left. PreviousPanelState can differ, because it
        // reads the top of the history after any cut.
        this.realPrevPanelState = this.currentPanelState;
        this.currentPanelState = nextState;

        return cando;
    }

    public List<string> GetEnabledPanels()
    {
        return this.stateObject.GetEnabledPanels();
    }

    public List<string> GetEnabledPanelsWithoutStatusBar()
    {
        var panels = this.stateObject.GetEnabledPanels();
        panels.Remove("Panel-StatusBar");
        return panels;
    }

    public void Trigger(PanelStates trigger)
    {
        // Repeating the current state does nothing. This check runs before Back is resolved.
        if (this.currentPanelState == trigger)
            return;

		// Back resolves to the top of the history. With an empty history that is NullState, so
		// Back does nothing.
		if (trigger == PanelStates.Back)
			trigger = PreviousPanelState;
		if (trigger == PanelStates.NullState)
			return;
		
        // Clears NGUI's selection so keyboard or controller focus does not stay on a control from
        // the old screen.
        UICamera.selectedObject = null;

        if (!this.SetHistory(trigger))
            return;
        
        // Read after SetHistory, so this is the new state's list.
        var enabledPanels = this.GetEnabledPanels();

        // if it's not just a pop up, we need to disable all open screens
        // and or pop up help.
        if (!this.stateObject.isPopUp)
        {
            // disable all other screens
            foreach(var panel in this.screens.Keys)
            {
                // skip panels which main ui has nothing to do with
                if (this.unmanagedPanels.Contains(panel))
                    continue;

                // skip screens which are enabled by state
                if (enabledPanels.Contains(panel))
                    continue;

                // else disable screens
                try {
                    // The victory panel stays open if it has no VictoryScreen or if VictoryScreen
                    // says this trigger must not close it.
                    if (panel == "Panel-Victory")
                    {
                        var victory = this.GetScreen<VictoryScreen>("Panel-Victory");
                        if (victory == null || victory.ShouldNotBeClosed(trigger))
                        {
                            continue;
                        }
                    }

                    // Any exception, such as one from a destroyed panel, is rethrown unchanged and
                    // ends the loop.
                    this.screens[panel].SetActive(false);
				} catch {
					// has been destroyed
					throw;
				}
            }
            
            // Second pass: after everything else is off, the new state's panels are turned on,
            // except unmanaged ones.
            foreach(var panel in enabledPanels)
            {
                // skip panels which main ui has nothing to do with
                if (this.unmanagedPanels.Contains(panel))
                    continue;
                
                try {
                    // The master panel stays hidden while MasterManager reports it unavailable.
                    if (panel == "Panel-Master" && !MasterManager.Instance.IsAvailable)
                        continue;
                    
                    // A listed name that was never registered throws KeyNotFoundException, which
                    // the catch rethrows.
                    this.screens[panel].SetActive(true);
     		  	} catch {
					// has been destroyed
					throw;
				}
		    }
        }
        else
        {
            // A pop-up state leaves all open panels as they are and only turns on its own panel,
            // if it names one.
            if (!string.IsNullOrEmpty(this.stateObject.ownPanel))
                this.screens[this.stateObject.ownPanel].SetActive(true);
        }
    }

    /// <summary>
    /// Builds a fresh state object for each PanelStates value. SecretEncounter maps to
    /// SecretEncounterPanel. Values with no case, such as Back and NullState, give null.
    /// </summary>
    public States.PanelState CreateStateObject(PanelStates trigger)
    {
        switch (trigger)
        {
        case PanelStates.MainMenu:
            return new States.MainMenu(); 
        case PanelStates.LoadGame:
            return new States.LoadGame(); 
        case PanelStates.NewGame:
            return new States.NewGame(); 
        case PanelStates.Background:
            return new States.Background(); 
        case PanelStates.CreateCharacter:
            return new States.CreateCharacter(); 
        case PanelStates.Settings:
            return new States.Settings(); 
        case PanelStates.Shop:
            return new States.Shop(); 
        case PanelStates.CharacterSheet:
            return new States.CharacterSheet(); 
        case PanelStates.Inventory:
            return new States.Inventory(); 
        case PanelStates.Tavern:
            return new States.Tavern(); 
        case PanelStates.DungeonMasterMenu:
            return new States.DungeonMasterMenu(); 
        case PanelStates.QuestMenu:
            return new States.QuestMenu(); 
        case PanelStates.Map:
            return new States.Map(); 
        case PanelStates.TravelMode:
            return new States.TravelMode(); 
        case PanelStates.Rest:
            return new States.Rest(); 
        case PanelStates.Crafting:
            return new States.Crafting(); 
        case PanelStates.Enchanter:
            return new States.Enchanter(); 
        case PanelStates.CreateBattleMenu:
            return new States.CreateBattleMenu(); 
        case PanelStates.BattleMode:
            return new States.BattleMode(); 
        case PanelStates.Victory:
            return new States.Victory(); 
        case PanelStates.Defeat:
            return new States.Defeat(); 
        case PanelStates.GameOver:
            return new States.GameOver();
        case PanelStates.GetGold:
            return new States.GetGold(); 
        case PanelStates.Dungeon:
            return new States.Dungeon(); 
        case PanelStates.RedeemCode:
            return new States.RedeemCode(); 
        case PanelStates.ResetPlayer:
            return new States.ResetPlayer(); 
        case PanelStates.Search:
            return new States.Search(); 
		case PanelStates.SecretEncounter:
			return new States.SecretEncounterPanel(); 
        case PanelStates.Stash:
            return new States.Stash();
        case PanelStates.Bestiary:
            return new States.Bestiary();
        case PanelStates.Handbook:
            return new States.Handbook();
		case PanelStates.Popup:
			return new States.Popup();
        case PanelStates.UseItem:
            return new States.UseItem();
        case PanelStates.Magazine:
            return new States.Magazine();
        case PanelStates.DailyChallenge:
            return new States.DailyChallenge();
        case PanelStates.Credits:
            return new States.Credits();
        case PanelStates.GoodieShop:
            return new States.GoodieShop();
        case PanelStates.CloudSave:
            return new States.CloudSave();
        default:
            return null;
        }
    }

    /// <summary>
    /// The state Back returns to, or NullState when the history is empty.
    /// </summary>
    public PanelStates PreviousPanelState
    {
        get
        {
            if (previousStates.Count > 0)
                return previousStates[previousStates.Count - 1].stateEnum;
            else
                return PanelStates.NullState;
        }
    }

    /// <summary>
    /// Matches by enum anywhere in the history, not only at the top.
    /// </summary>
    public bool HistoryStackIncludes(PanelStates state)
    {
        return (previousStates.Find((X) => { return (X.stateEnum == state); }) != null);
    }

    public PanelStates RealPreviousPanelState
    {
        get
        {
            return this.realPrevPanelState;
        }
    }

    public PanelStates CurrentPanelState
    {
        get
        {
            return this.currentPanelState;
        }
    }

    private void Update()
    {
        // Escape and the controller's Action2 button both act as back. The menu button toggles the
        // handbook only when no back input fired this frame.
        if (InControl.InputManager.ActiveDevice.Action2.WasReleased || Input.GetKeyUp(KeyCode.Escape))
        {
            OnKey(KeyCode.Escape);
        }
        else if (InControl.InputManager.ActiveDevice.MenuWasPressed)
        {
            GameManager.Instance.TogglePlayersHandbook();
        }
    }

    /// <summary>
    /// False for unregistered names. Otherwise true only if the panel and all its parents are
    /// active.
    /// </summary>
    private bool IsPanelActive(string panel)
    {
        if (!screens.ContainsKey(panel))
            return false;

        GameObject obj = this.GetScreen(panel);

        return (obj != null && obj.activeInHierarchy);
    }
    public void OnKey(KeyCode keycode)
    {
        // All key handling is skipped when there is no NGUI camera or the first camera has
        // keyboard input off.
        if (UICamera.list.size == 0 || !UICamera.list[0].useKeyboard)
            return;

        // Escape is checked in a fixed order, and the first match acts. The order is credits,
        // popup, handbook, cut scene, the register and login pop-ups, main menu, chat panels,
        // victory or defeat, battle, map, then a few screens that ask to quit. Anything unmatched
        // goes Back one state.
        if (keycode == KeyCode.Escape)
        {
            // Don't allow ESC on new screens below...
            if (this.CurrentPanelState == PanelStates.Credits)
            {
                // Credits use the quit-to-menu wording and pause the music while asking.
                this.ShowQuitConfirmation(true, false);
                return;
            }
            // Allow ESC below...



            if (this.CurrentPanelState == PanelStates.Popup)
            {
                // pop up question should never quit
                Debug.Log("popup");

                return;
            }

            if (this.IsPanelActive("Panel-PlayersHandbook"))
            {
                GameManager.Instance.TogglePlayersHandbook();
                return;
            }

            if (GameManager.Instance.IsInCutScene && CurrentPanelState != PanelStates.Popup)
            {
                // this check is for mini advetures
                ShowQuitConfirmation();
                return;
            }

            // The register and login pop-ups are found under this object by their (Clone) names
            // and cancelled, without changing state.
            if (this.transform.FindChild("Panel-ParadoxRegister(Clone)") != null)
            {
                this.transform.FindChild("Panel-ParadoxRegister(Clone)").GetComponent<ParadoxRegisterPopup>().Cancel();
                return;
            }

            if (this.transform.FindChild("Panel-ParadoxLogin(Clone)") != null)
            {
                this.transform.FindChild("Panel-ParadoxLogin(Clone)").GetComponent<ParadoxLoginPopup>().Cancel();
                return;
            }

            if (this.CurrentPanelState == PanelStates.MainMenu)
            {
                // On PC, Escape in the main menu asks before quitting. Elsewhere it quits at once.
                if (GameManager.Instance.IsPC)
                    this.ShowQuitConfirmation(false, true);
                else
                    Application.Quit();

                return;
            }
            else if (this.IsPanelActive("Panel-GoToNextChat"))
            {
                ShowQuitConfirmation();
                return;
            }
            else if (this.IsPanelActive("Panel-ChatBalloonOption(Clone)"))
            {
                ShowQuitConfirmation();
                return;
            }

            else if (this.CurrentPanelState == PanelStates.Victory)
            {
                Debug.Log("Victory");

                var victory = this.GetScreen<VictoryScreen>("Panel-Victory");
                victory.Close();
                return;
            }
            else if (this.CurrentPanelState == PanelStates.Defeat)
            {
                Debug.Log("Defeat");

                var victory = this.GetScreen<DefeatScreen>("Panel-Defeat");
                // There is no return here, but this is part of the else-if chain, so nothing else
                // runs afterwards.
                victory.Close();
            }
            else if (MasterManager.Instance.IsInBattleMode && !MasterManager.Instance.inBattleChat)
            {
                // In battle mode outside battle chat, Escape does nothing unless one of these
                // three battle panels is active.
                if (this.IsPanelActive("Panel-PlayerChooseTarget"))
                {
                    var playerTarget = this.GetScreen<PlayerChooseTarget>("Panel-PlayerChooseTarget");
                    playerTarget.Cancel();
                    return;
                }

                if (this.IsPanelActive("Panel-PlayerUseItem"))
                {
                    var playerUseItem = this.GetScreen<PlayerUseItemScreen>("Panel-PlayerUseItem");
                    playerUseItem.Cancel(null);
                    return;
                }

                if (this.IsPanelActive("Panel-PlayerBattle"))
                {
                    var playerbattle = this.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");

                    // Escape first cancels an open skill confirmation, and asks about quitting
                    // only when there is none.
                    if (playerbattle.skillConfirmWindow.activeSelf)
                    {
                        playerbattle.CancelUseSkill();
                        return;
                    }
                    else
                    {
                        ShowQuitConfirmation();
                        return;
                    }
                }
            }
            else if (this.CurrentPanelState == PanelStates.Map ||
                     this.CurrentPanelState == PanelStates.TravelMode)
            {
                // While travelling, Escape stops the journey instead of closing the map.
                var map = this.GetScreen<MapScreen>("Panel-Map");
                if (map.travelling)
                    map.Stop();
                else
                    map.Close();
                return;
            }
            else if (this.IsPanelActive("Panel-RollPartyDices"))
            {
                ShowQuitConfirmation();
                return;
            }
            else if (this.CurrentPanelState == PanelStates.Background)
            {
                ShowQuitConfirmation();
                return;
            }
            else if (this.CurrentPanelState == PanelStates.DungeonMasterMenu)
            {
                ShowQuitConfirmation();
                return;
            }
            else if (this.CurrentPanelState == PanelStates.Tavern)
            {
                this.GetScreen<TavernScreen>("Panel-Tavern").Close();
                return;
            }
            else if (this.CurrentPanelState == PanelStates.Settings)
            {
                this.GetScreen<SystemScreen>("Panel-System").Close();
                return;
            }
            else
            {
                // Every other state goes one step back through the history.
                this.Trigger(PanelStates.Back);
            }
            
        }
    }

    public void ShowQuitConfirmation(bool pauseMusic = false, bool quitgame = false, System.Action<bool> resultCallback = null)
    {
        // Returns at once because the dialog runs as a coroutine. pauseMusic pauses the music
        // while the question is open. quitgame picks the quit-game wording over quit-to-menu.
        StartCoroutine(this.ShowQuitConfirmationCoroutine(pauseMusic, quitgame, resultCallback));
    }
    IEnumerator ShowQuitConfirmationCoroutine(bool pauseMusic, bool quitgame, System.Action<bool> resultCallback)
    {
        if (pauseMusic)
        {
            MediaLibrary.Instance.CurrentMusic.Pause ();
        }

        var title = string.Empty;
        var message = string.Empty;
        if (quitgame)
        {
            title = Language.Get("System_Quit_Title","Interface");
            message = Language.Get("System_Quit_Message","Interface");
        }
        else
        {
            title = Language.Get("System_QuitToMenu_Title","Interface");
            message = Language.Get("System_QuitToMenu_Message","Interface");
        }

        var options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options.Title(title).Message(message));
        
        // Waits for the answer. The music resumes and the callback gets the yes flag before any
        // quit happens.
        yield return StartCoroutine(popup.WaitAsync());
        
        if (pauseMusic)
        {
            MediaLibrary.Instance.CurrentMusic.Play ();
        }
        
        if (resultCallback != null)
            resultCallback(popup.Result.Value.data.yes);
        
        if (popup.Result.Value.data.yes)
        {
            // Yes quits the application only from the main menu on PC. In all other cases it calls
            // ExitGame(true).
            if (CurrentPanelState == PanelStates.MainMenu && GameManager.Instance.IsPC)
            {
                Application.Quit();
            }
            else
            {
                GameManager.Instance.ExitGame(true);
            }
        }
    }

    public static ScreenHelper Instance
    {
        get
        {
            return instance;
        }
    }

    private static ScreenHelper instance;
    private static StaticInitializer _staticInitializer = new StaticInitializer();
    private Dictionary<string, GameObject> screens;
    /// <summary>
    /// A capacity of three only sizes the initial array; the list grows as needed.
    /// </summary>
    private static List<States.PanelState> previousStates = new List<States.PanelState>(3);
    private PanelStates realPrevPanelState;
    private PanelStates currentPanelState;
    /// <summary>
    /// Panels the state machine never turns on or off, whatever a state's list says.
    /// </summary>
    private List<string> unmanagedPanels = new List<string> { 
        "Panel-RollPartyDices", 
        "Panel-Npc", 
        "Panel-GoToNextChat",
        "Panel-PlayerBattle",
        "Panel-CombatEffects",
        "Panel-ScreenOverlays",
        "Panel-CampaignComplete"
	};
	/// <summary>
	/// The first move to a new state pushes this Start object as the bottom history entry.
	/// </summary>
	private States.PanelState stateObject = new States.Start();
}
