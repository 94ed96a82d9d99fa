/*
 * Shows the character sheet for the player at lastSelectedChair: the stats view, the title bar
 * and, in battle only, a grid of condition icons. UpdateStats rebuilds all of these, and the
 * static UpdateScreen reuses it from elsewhere when the sheet is visible. OnEnable picks which of
 * the use-item, edit and inventory buttons appear from the chair and game mode. Bumpers cycle
 * players and Action3 opens the inventory while the CharacterSheet panel state is current.
 */
using UnityEngine;
using System.Collections;
using InControl;

public class PlayerSheet : MonoBehaviour {
    public const int MAIN_HAND_SLOT = 0, OFF_HAND_SLOT = 1, THIRD_HAND_SLOT = 2, MIN_HANDS = 2;
    public CharacterTitlebar titlebar;
    public GameObject statsPrefab;
    public Transform background;
    public Transform conditions;
    public GameObject conditionPrefab;
    [SerializeField] private GameObject _useItemButton;
    public GameObject useItemButton{
        get { return _useItemButton; }
    }
    public GameObject inventoryButton;
    public GameObject editCharButton;
    public UISprite leftArrow;
    public UISprite rightArrow;

    /// <summary>
    /// Null when the selected character isn't a PlayerCharacter.
    /// </summary>
    private PlayerCharacter SelectedPlayer{
        get { return MasterManager.Instance.playerSelectedGO as PlayerCharacter; }
    }

    PlayerStats stats;
    int lastLevel;

    void OnEnable(){
        // The stats view is created once, on first enable, and kept for later openings.
        if (stats == null){
            GameObject go	    = Instantiate(statsPrefab) as GameObject;
            go.transform.SetParentKeepingLocalScale(background);
            go.transform.localPosition 	= Vector3.zero;
            stats			    = go.GetComponent<PlayerStats>();
        }
        // A chair index of 5 or more, or forming the initial party, swaps the use-item button for
        // the edit button.
        bool showReplaceCharacterButton = MasterManager.Instance.lastSelectedChair >= 5;
        bool initialPartyFormation      = GameManager.Instance.FormingInitialParty;
        bool canEditCharacter           = (showReplaceCharacterButton || initialPartyFormation);
        _useItemButton.SetActive(!canEditCharacter);
        editCharButton.SetActive(canEditCharacter);

        bool allowCycling                   = Helper.CanCyclePlayer(MasterManager.Instance.lastSelectedChair);
        // The cycle arrows drop to quarter alpha when cycling isn't allowed for this chair.
        Color cyclingColor                  = allowCycling ? Color.white : new Color(1f,1f,1f,.25f);
        leftArrow.color                     = cyclingColor;
        rightArrow.color                    = cyclingColor;
        UpdateStats();
        inventoryButton.SetActive(!initialPartyFormation && !MasterManager.Instance.IsInBattleMode);
    }

    /// <summary>
    /// Refreshes only when the sheet exists and is active in the hierarchy, so callers can use it
    /// at any time.
    /// </summary>
    public static void UpdateScreen(){
        PlayerSheet sheet = ScreenHelper.Instance.GetScreen <PlayerSheet>("Panel-PlayerSheet");
        if (sheet != null && sheet.gameObject.activeInHierarchy){
            sheet.UpdateStats();
        }
    }

    public void UpdateTitleBar () {
		Character character	= MasterManager.Instance.playerSelectedGO;
        if (character!=null){
            titlebar.UpdateTitlebar(character );
        }
	}

	private void UpdateStats () {	
		Character character	= MasterManager.Instance.playerSelectedGO;
        if (character == null) {return;}
        // Max HP and MP are recomputed for the whole party before drawing, skipping null slots.
        foreach (Character c in GameManager.Instance.players.Values) {
            if (c != null) {
                c.UpdateMaxHP ();
                c.UpdateMaxMP ();
            }
        }
        stats.SetCharacter (character, false);
		titlebar.UpdateTitlebar (character );
		inventoryButton.SetActive(!GameManager.Instance.FormingInitialParty && !MasterManager.Instance.IsInBattleMode);
        
        if (!MasterManager.Instance.IsInBattleMode){
            // Outside battle the use-item button is greyed when no usable item exists; in battle
            // it is hidden.
            _useItemButton.GetComponent<UIWidget>().color = GameManager.Instance.NumberOfUsableItemsOutsideBattle() <= 0 ? Color.gray : Color.white;
        }else{
            _useItemButton.SetActive(false);
        }

		// Condition icons are destroyed and rebuilt on every refresh, and only in battle.
		conditions.DestroyAllChildren();
		if (MasterManager.Instance.IsInBattleMode){
			for(int i = 0; i < character.conditions.Count; i++){
				Condition condition		= character.conditions[i];
				
				GameObject go			= Instantiate(conditionPrefab) as GameObject;
                go.transform.SetParentKeepingLocalScale(conditions);
				UISprite sprite			= go.GetComponent<UISprite>();
				sprite.spriteName		= condition.Sprite;
				
				UILabel damage			= sprite.GetComponentInChildren<UILabel>();
				damage.text				= character.ConditionDamages[condition].ToString();
                damage.gameObject.SetActive(condition.IsDamagingType);

                LocalisationKey localisation = go.AddComponent<LocalisationKey>();
                localisation.keyTitle   = condition.ConditionNameKey;
                localisation.key        = condition.ConditionDescriptionKey;
                localisation.sheet      = "Interface";
                // Tapping an icon shows its localised title and description through the stats
                // view.
                UIEventListener.Get(go).onClick += stats.ShowDescription;

                SetConditionPosition (i, sprite, damage);
			}
		}
	}
	
	/// <summary>
	/// Places the condition in a grid of two columns, based on its index.
	/// </summary>
	private void SetConditionPosition (int i, UISprite sprite, UILabel label) {
		sprite.transform.position 		= conditions.position;
        // For example, i=3 lands in the right column (x +50) on row 1 (y + one sprite height).
        int xOffset                     = (i % 2) * 50;
        int yOffset                     = ((i / 2) * sprite.height);
		sprite.transform.localPosition	+= new Vector3(xOffset , yOffset);
        if (xOffset>0){
            // In the right column the damage label's x is mirrored to the icon's other side.
            label.transform.localPosition = new Vector3(-label.transform.localPosition.x, 0f, 0f);
        }
    }

	/// <summary>
	/// On the victory screen the sheet only hides itself. Otherwise the panel state goes back, and
	/// in battle the active character's battle menu reopens if the battle screen's player hasn't
	/// ended its turn.
	/// </summary>
	public void Close () {
        HUD.UpdatePlayerHudVisibility();
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory)
        {
            gameObject.SetActive(false);
        }
        else{
            ScreenHelper.Instance.Trigger (PanelStates.Back);
            PlayerBattleScreen   battleScreen         = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");
            if (MasterManager.Instance.IsInBattleMode && battleScreen != null && battleScreen.ActivePlayer != null && !battleScreen.ActivePlayer.EndTurn){
                Character           activeCharacter     = BattleManager.Instance.ActiveCharacter;
                if (activeCharacter is PlayerCharacter){
                    (activeCharacter as PlayerCharacter).ShowBattleMenu(true);
                }
            }   
        }
	}

	public void NextPlayer () {
		MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, true);
		UpdateStats ();
		// The newly shown player's level-up notice is cleared once the sheet has displayed it.
		SelectedPlayer.levelUpNotice = false;
	}

	public void PreviousPlayer () {
		MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, false);
		UpdateStats ();
		SelectedPlayer.levelUpNotice = false;
	}

	private void Update(){
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet){
            if (InputManager.ActiveDevice.LeftBumper.WasReleased){
                PreviousPlayer();
            }
            if (InputManager.ActiveDevice.RightBumper.WasReleased){
                NextPlayer();
            }
            if (InputManager.ActiveDevice.Action3.WasReleased){
                Inventory();
            }
		}
	}
	public void Inventory(){
		ScreenHelper.Instance.Trigger (PanelStates.Inventory);
	}

	public void EditCharacter(){
		ScreenHelper.Instance.Trigger(PanelStates.ResetPlayer);
	}

	public void UseItem(){
		if (GameManager.Instance.NumberOfUsableItemsOutsideBattle() == 0) {return;}
		StartCoroutine (UseItemCoroutine());
	}

	private IEnumerator UseItemCoroutine(){
        yield return StartCoroutine(SelectedPlayer.UseItem());
		// After the item coroutine ends, the sheet refreshes every frame until HP and MP reach
		// their targets and no gained XP remains.
		while (SelectedPlayer.hp != SelectedPlayer.hpTarget || SelectedPlayer.mp != SelectedPlayer.mpTarget || SelectedPlayer.gainedXP > 0){
			yield return null;
			UpdateStats();
		}
	}
}
