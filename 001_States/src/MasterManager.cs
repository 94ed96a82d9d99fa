/*
 * Scene singleton behind the dungeon-master menu and the party chairs. Awake publishes the
 * instance, Start marks the manager available and caches the master panel, and Update re-shows
 * that panel and enables the master button from ScreenHelper's current panel state. Many public
 * methods just forward a button press to ScreenHelper.Trigger with a panel state. Tapping a chair
 * runs a coroutine that offers resurrection of a dead player, opens the character sheet, or starts
 * character creation for an empty chair; the resurrection cost and chair are kept in fields
 * between the popup and ResurectPlayer. AbandonQuest moves the party off the quest's location,
 * removes its earlier quests from the completed list and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MasterManager : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and null until then; the last MasterManager to wake replaces any earlier one.
	/// </summary>
	static MasterManager instance;
    
    /// <summary>
    /// Raised by the IsAvailable setter with the value written, even when it is unchanged; the
    /// empty default handler lets it be invoked with no subscribers.
    /// </summary>
    public static event Action<bool> AvailableSetTo = a => { };
    
    [SerializeField]
    Quest _5playerUnlockQuest;
    
    public float _questXpModifier = 0.75f;
    
    public bool runFromBattle;
    public bool showPlayerSheet;
    /// <summary>
    /// Chair index of the player in focus: indexes found in GameManager.players address the party,
    /// and indexes of 5 and up fall back to tavernPlayers at index minus 5.
    /// </summary>
    public int lastSelectedChair;
    /// <summary>
    /// While set, Update stops re-activating the master panel.
    /// </summary>
    public bool inSecretEncounter = false;
    public bool inBattleChat = false;
    public int cheatRolls = 0;
	
	
	[SerializeField]
    JalririaSimpleButton _masterButton;
    
	/// <summary>
	/// Cached in Start and checked every Update.
	/// </summary>
	GameObject _masterMenu;
	
    /// <summary>
    /// Raw availability; the IsAvailable getter also forces false during battle.
    /// </summary>
    bool _isAvailable;

    /// <summary>
    /// Pending resurrection: the chosen chair and its gold price, set before the confirmation popup
    /// and reset to -1 and 0 by every ResurectPlayer call.
    /// </summary>
    int _resurectPlayerIndex = -1;
    int _resurectCost = 0;
    
    #region Properties

	public static MasterManager Instance {
		get {
			return instance;
		}
	}

	public bool IsFleeing { get ; set; }
	
	/// <summary>
	/// Reads false in battle mode even if last set to true, so chair taps and ToggleMenu treat the
	/// manager as unavailable during battles.
	/// </summary>
	public bool IsAvailable { 
	
        get { 
             return _isAvailable && !IsInBattleMode; 
         }
		
		set { 
		
            _isAvailable = value; 
			
            AvailableSetTo(value);
		}
	}
	
    /// <summary>
    /// Also true when BattleMode is anywhere in ScreenHelper's history stack, so panels opened on
    /// top of a battle still count as battle mode.
    /// </summary>
    public bool IsInBattleMode { 
	
	    get { 
		    var manager = ScreenHelper.Instance;
			return manager.CurrentPanelState == PanelStates.BattleMode || manager.HistoryStackIncludes(PanelStates.BattleMode); 
		}
	}
    
    public bool IsQuestPartyUnlockQuest(string quest)
    {
        return quest == _5playerUnlockQuest.name;
    }

    /// <summary>
    /// Any New Game Plus count above zero unlocks the fifth chair; otherwise the unlock quest's
    /// name must be among the completed quests.
    /// </summary>
    public bool canHave5Players
    {
        get { return SaveManager.Instance.CampaignSave.NewGamePlus > 0 || 
                     SaveManager.Instance.CampaignSave.CompletedQuests.Contains(_5playerUnlockQuest.name); }
    }
	
	/// <summary>
	/// Resolves lastSelectedChair: chair 7 with no party entry and three tavern players gives
	/// tavernPlayers[2], while chair 8 gives null because 8 - 5 is not below 3.
	/// </summary>
	public Character playerSelectedGO
	{
		get
		{
			Character playerGO = null;
		
			if(GameManager.Instance.players.ContainsKey(lastSelectedChair))
			{
				playerGO = GameManager.Instance.players[lastSelectedChair];
			}
		
			// tavern player selected
			else if(lastSelectedChair >= 5 && (lastSelectedChair-5 < GameManager.Instance.tavernPlayers.Count))
			{
				playerGO = GameManager.Instance.tavernPlayers[lastSelectedChair-5];
			}
			
			return playerGO;
		}
	}
	
    #endregion	
	
	/// <summary>
	/// Publishing the instance in Awake makes Instance usable from other components' Start.
	/// </summary>
	void Awake( )
	{
		instance = this;
	}
	
	// Use this for initialization
	void Start () 
    {
		// Goes through the property so AvailableSetTo subscribers hear true.
		IsAvailable = true;
        showPlayerSheet = true;
		_masterMenu = ScreenHelper.Instance.GetScreen("Panel-Master");
	}
	
	void Update()
	{
		PanelStates currentPanelState = ScreenHelper.Instance.CurrentPanelState;

		// Puts the master panel back whenever the state says DungeonMasterMenu but the object was
		// deactivated, as ToggleMenu's last branch does, unless a secret encounter is running.
		if(currentPanelState == PanelStates.DungeonMasterMenu && !_masterMenu.activeInHierarchy && !inSecretEncounter)
			_masterMenu.SetActive(true);
	
		// The master button is only clickable from the master menu or the plain background.
		_masterButton.IsEnabled = currentPanelState == PanelStates.DungeonMasterMenu || currentPanelState == PanelStates.Background;
	}
	
	/// <summary>
	/// Switches between Background and DungeonMasterMenu. Leaving the master menu is only allowed
	/// once the initial quest is complete; otherwise the panel object is just deactivated, and
	/// Update re-shows it on the next frame unless inSecretEncounter is set. Does nothing while
	/// IsAvailable reads false.
	/// </summary>
	public void ToggleMenu()
	{
        if(!IsAvailable)
            return;
        
        var isInitialQuestComplete = GameManager.Instance.isInitialQuestCompleted();
		var manager = ScreenHelper.Instance;
		
		if(manager.CurrentPanelState == PanelStates.DungeonMasterMenu && isInitialQuestComplete != false)
		{
			manager.Trigger(PanelStates.Background);
		}
		else if(manager.CurrentPanelState == PanelStates.Background)
		{
			manager.Trigger(PanelStates.DungeonMasterMenu);
		}
        else if(manager.CurrentPanelState == PanelStates.DungeonMasterMenu && !isInitialQuestComplete)
        {
            manager.GetScreen("Panel-Master").SetActive(false);
        }
	}
	/// <summary>
	/// Closes the master menu to Background only from DungeonMasterMenu and only after the initial
	/// quest is complete; otherwise does nothing.
	/// </summary>
	public void HideMenu()
	{
		var isInitialQuestComplete 		= GameManager.Instance.isInitialQuestCompleted();		
		var manager 					= ScreenHelper.Instance;
		
		if(manager.CurrentPanelState == PanelStates.DungeonMasterMenu)
		{
            if(isInitialQuestComplete)
			manager.Trigger(PanelStates.Background);
		}
	}
	
	

	/// <summary>
	/// Void wrapper so a UI callback can start ChairCoroutine.
	/// </summary>
	public void Chair( int index )
	{
		StartCoroutine(ChairCoroutine(index));
	}
	
	/// <summary>
	/// Needs a loaded campaign. An occupied chair shows the resurrect flow when its player is dead
	/// and the manager is available. Otherwise it shows the character sheet when showPlayerSheet is
	/// set and the manager is available or in battle. An empty chair opens character creation when
	/// the manager is available or the tavern is showing.
	/// </summary>
	public IEnumerator ChairCoroutine(int index)
	{
        if(!GameManager.Instance.IsCampaignLoaded)
            yield break;
        
		if( GameManager.Instance.players.ContainsKey(index) ) 
        { 
            var showResurrectPopup = GameManager.Instance.players[index].isDead && IsAvailable;
            var showCharacterSheet = showPlayerSheet && (IsAvailable || (!IsAvailable && IsInBattleMode));
            
            if(showResurrectPopup)
            {
                // Game over only when no player is alive and HaveEnoughGoldToResurect is false;
                // otherwise the popup is shown and ResurectPlayer deals with any gold shortfall.
                if(GameManager.Instance.PlayersAlive() == 0 && !GameManager.Instance.HaveEnoughGoldToResurect())
                {
                    ScreenHelper.Instance.Trigger(PanelStates.GameOver);
                }
                else
                {
                    _resurectCost = GameManager.Instance.ResurectCost(GameManager.Instance.players[index].Level);
                    // Applies the player's passive discount as a fraction: a base of 100 with 0.25
                    // gives RoundToInt(100 - 25) = 75. A fraction above 1 would go negative and is
                    // clamped to 0.
                    _resurectCost = Mathf.Max(Mathf.RoundToInt(_resurectCost - (_resurectCost * GameManager.Instance.players[index].PassiveLessResurectCost())), 0);
                    _resurectPlayerIndex = index;
                    
                    var option = new Popup.QuestionOptions();
                    var popup = PopupQuestion.Show(option
                            .Title(Language.Get("MasterManager_Ressurrect_Title", "Interface"))
                            .Message(Language.Get("MasterManager_Ressurrect", "Interface") + " [F0D209][icon_gold][000000]" + _resurectCost + "?")
                    );
                    // Waits for the answer before reading Result; the stored index and cost stay
                    // pending meanwhile.
                    yield return StartCoroutine(popup.Result.Wait);

                    if(popup.Result.Value.data.yes)
                        ResurectPlayer();
                }
            }
            else if(showCharacterSheet)
            {
                lastSelectedChair = index;
                ScreenHelper.Instance.Trigger(PanelStates.CharacterSheet);
            }
                
            // Reached for any occupied chair, whichever branch above ran.
            new MessageChoosePlayer(index);
        }
		else if(IsAvailable || ScreenHelper.Instance.CurrentPanelState == PanelStates.Tavern)
		{
			lastSelectedChair	= index;
			ScreenHelper.Instance.Trigger(PanelStates.CreateCharacter);
		}
	}
    
    /// <summary>
    /// Must follow ChairCoroutine, which stores the chair and cost. When SpendGold succeeds, the
    /// player is marked alive, healed by 1 and saved. If that leaves exactly one living player, the
    /// menu is toggled, and toggled again if it lands on Background, to return to the master menu.
    /// </summary>
    public void ResurectPlayer()
    {
        if(GameManager.Instance.SpendGold(_resurectCost))
        {
            GameManager.Instance.players[_resurectPlayerIndex].isDead = false;
            GameManager.Instance.players[_resurectPlayerIndex].Heal(1);
            SaveManager.Instance.SaveCharacters();
            
            if(GameManager.Instance.GetAlivePlayers().Count == 1)
            {
                ToggleMenu();

                if(ScreenHelper.Instance.CurrentPanelState == PanelStates.Background)
                    ToggleMenu();
            }
        }
        else
        {
            Helper.ShowGetMoreGoldQuestion(Language.Get("MasterManager_Ressurrect_OutOfGold", "Interface"));
        }
        
        // Cleared whether or not gold was spent, so the next resurrection starts from fresh
        // values.
        _resurectPlayerIndex = -1;
        _resurectCost = 0;
    }



	public void Battle()
	{
        ScreenHelper.Instance.Trigger(PanelStates.CreateBattleMenu);
	}

	public void Rest()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Rest);
	}

    /// <summary>
    /// Opens the same Rest panel as Rest.
    /// </summary>
    public void Inn()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Rest);
    }
    
	public void Crafting()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Crafting);
	}

	/// <summary>
	/// Enchanter opens the Shop panel.
	/// </summary>
	public void Enchanter()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Shop);
	}
    
	public void Map()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Map);
	}

	public void Dungeon()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Dungeon);
	}
    
    public void RedeemCode()
    {
		ScreenHelper.Instance.Trigger(PanelStates.RedeemCode);
    }

	/// <summary>
	/// Seeds lastSelectedChair from Helper.GetNextPlayer(-1, true) before opening; Search does the
	/// same.
	/// </summary>
	public void Stash()
	{
		lastSelectedChair = Helper.GetNextPlayer(-1, true);
		ScreenHelper.Instance.Trigger(PanelStates.Stash);
	}
    
	public void Search()
	{
		lastSelectedChair = Helper.GetNextPlayer(-1, true);
		
		ScreenHelper.Instance.Trigger(PanelStates.Search);
	}
    
    /// <summary>
    /// Toggles the get-gold panel's active state; ignored in battle mode.
    /// </summary>
    public void GetMoreGold()
    {
        if(!IsInBattleMode)
            ScreenHelper.Instance.GetScreen("Panel-GetGold").SetActive(!ScreenHelper.Instance.GetScreen("Panel-GetGold").activeSelf);
    }
    
    public void Quest()
    {
        ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
    }
    
    /// <summary>
    /// Re-enables the master and moves to the first road-connected place when the current place is
    /// off the map, or is a Dungeon during a dungeon quest. It then un-completes every quest in the
    /// previousQuest chain, but not the current quest itself.
    /// </summary>
    public void AbandonQuest()
    {
        var gameMan = GameManager.Instance;
        gameMan.IsMasterEnabled = true;
        
        if(!gameMan.placeGO.showOnMap)
        {
            // not currently on a map location
            gameMan.ChangePlace(gameMan.placeGO.ConnectedByRoad[0], true);
        }
        
        if(gameMan.CurrentQuest.questType == QuestType.Dungeon && GameManager.Instance.placeGO.GetComponent<Dungeon>() != null)
        {
            // currently on a dungeon location
            gameMan.ChangePlace(gameMan.placeGO.ConnectedByRoad[0], true);            
        }
        
        // remove quest from completed quests
        for(Quest q = gameMan.CurrentQuest.previousQuest; q != null; q = q.previousQuest)
        {
            gameMan.RemoveQuestCompleted(q.name);
        }
        
        // Destroys the quest's GameObject and clears CurrentQuest before SaveCurrentQuest runs,
        // then returns to the master menu.
        Destroy(gameMan.CurrentQuest.gameObject);
        gameMan.CurrentQuest = null;
        SaveManager.Instance.SaveCurrentQuest();
        
        ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
    }
    
    public void System()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Settings);
    }

	public void Tavern()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Tavern);
	}
    
    public void SaveAndExit()
    {
        GameManager.Instance.ExitGame(true);
    }

    public void SecretEncounter()
    {
		GameManager.Instance.CreateSecretEncounter ();
    }
    
    public void EnableImmersion()
    {
        // Requires an ImmersiveModeEnabler on this GameObject.
        GetComponent<ImmersiveModeEnabler>().EnableImmersion();
    }
    
    public Vector3 MasterSpriteWorldPos
    {
        get { return this.transform.position; }
    }
}
