/*
 * Runs the player's battle action bar and the confirm step for skills. UpdateButtonLayout places
 * the attack button, one pooled button per activable skill, then items, defend and flee, left to
 * right. It does this by advancing a single placement vector by buttonSpacingX. In portrait, the
 * last three buttons move into a support panel that SkillMenu toggles. Picking a skill stores it
 * in _skillToConfirm and shows the confirm window. Target picks come in through the
 * "chooseMonster" and "choosePlayer" subscriptions. While a non-targetable skill waits, one of
 * those subscriptions is dropped, and HideSkillConfirmWindow adds it back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerBattleScreen : MonoBehaviour {
    public GameObject buttonPrefab;
    public GameObject bar;
    public PlayerBattle_Button attackButton;
    public PlayerBattle_Button useItemsButton;
    public PlayerBattle_Button defendButton;
    public PlayerBattle_Button fleeButton;
    public int buttonSpacingX;
    
    [SerializeField] private PlayerBattle_Button _supportActionButton;
    [SerializeField] private UISprite _supportActionPanel;

    public GameObject skillConfirmWindow;
    public UILabel skillName;
    public UILabel skillDescription;
    public JalririaSimpleButton skillConfirmActivateButton;
    public GameObject skillCostHolder;
    public UILabel skillCost;

    /// <summary>
    /// The skill waiting for confirmation or a target, or null when none is pending. OnDisable,
    /// Disable and CancelUseSkill clear it.
    /// </summary>
    Skill _skillToConfirm;

    /// <summary>
    /// Pool of skill buttons kept across layouts. Entries past the current skill count are hidden
    /// rather than destroyed, so later layouts can reuse them.
    /// </summary>
    private List<PlayerBattle_Button> _skillButtons = new List<PlayerBattle_Button>();
	private Color _disabledColor = new Color (1f, 1f, 1f, 0.5f);
	private Color _activeColor = new Color (1f, 1f, 1f, 1f);
    /// <summary>
    /// Stays -1 until a player is assigned. The layout code reads ActivePlayer, so the setter must
    /// run before the screen is enabled.
    /// </summary>
    private int _playerIndex = -1;
    public int PlayerIndex {
        get { return _playerIndex;}
        set {
            _playerIndex = value;
            // Switching players resets every per-player UI flag, so a half-open support menu or
            // attack state never carries over to the next character.
            _supportMenuOpen = false;
            _isPortrait = false;
            _attacking = false;
            _rage = false;
            ActivePlayer = GameManager.Instance.players[_playerIndex] as PlayerCharacter;
        }
    }
    public PlayerCharacter ActivePlayer {get; private set;}
    private bool _supportMenuOpen;
    private bool _isPortrait;
    private bool _attacking;
    private bool _rage;
    private HUD _hud;

    /// <summary>
    /// Brings the bar back after attack targeting is abandoned. It undoes the bar hiding done by
    /// Attack and by PlayerChooseTarget.SetupForAttack.
    /// </summary>
    public void CancelAttack(){
        _attacking = false;
        bar.SetActive(true);
    }
    
    void OnEnable(){
        // Returns early when the component itself is disabled, so EnableStuff only runs for an
        // active screen.
        if (!enabled){return;}
        EnableStuff();
    }
    public void EnableStuff()
    {
        // Subscribes to resolution changes and to both target messages. OnDisable undoes each
        // subscription.
        _hud = FindObjectOfType<HUD>();
        JalririaResolutionChange.ResolutionChanged.Listen(UpdateButtonLayout);
        Messenger.Listen("chooseMonster", gameObject);
        Messenger.Listen("choosePlayer", gameObject);
        if (_skillToConfirm==null){
            HideSkillConfirmWindow();
        }else{
            UseSkill(_skillToConfirm);
        }
        // The bar stays hidden while an attack target is being chosen or while the player sheet
        // panel is open.
        bar.SetActive (!_attacking && !ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").activeSelf);
        UpdateButtonLayout();
    }
    /// <summary>
    /// Mirrors EnableStuff and drops any pending skill and open support menu. The next enable
    /// therefore starts with no skill selected.
    /// </summary>
    void OnDisable(){
        _hud.HideEnergyCostIndicators();
        JalririaResolutionChange.ResolutionChanged.Unlisten(UpdateButtonLayout);
        Messenger.StopListen("chooseMonster", gameObject);
        Messenger.StopListen("choosePlayer", gameObject);
        _skillToConfirm = null;
        _supportMenuOpen = false;
    }

    public void _ChooseMonster(MessageChooseMonster msg){
        // While a party-targeting skill is pending, taps on monsters are ignored.
        if (_skillToConfirm != null && _skillToConfirm.TargetsParty){
            return;
        }
        TargetSelected(msg.index);
    }
    public void _ChoosePlayer(MessageChoosePlayer msg){
        // A player pick passes when no skill is pending, or when the pending skill targets self or
        // the party.
        if (_skillToConfirm != null && !_skillToConfirm.TargetsSelf && !_skillToConfirm.TargetsParty){
            return;
        }
        TargetSelected(msg.index);
    }

    /// <summary>
    /// A negative index means no target was chosen; PlayerChooseTarget.Cancel sends -1. Only a
    /// non-negative index closes the screen.
    /// </summary>
    private void TargetSelected(int index){
        if (index > -1){
            // A skill that needs no individual target is confirmed by any real pick except
            // int.MaxValue. Targetable skills were already handed to the player when targeting
            // started.
            if (_skillToConfirm!= null && !_skillToConfirm.IsTargetable && (index != int.MaxValue)){
                ConfirmUseSkill();
            }
            StartCoroutine(Disable());
        }else{ Debug.Log("Njahas");}
    }

    /// <summary>
    /// Waits until the end of the frame before hiding the energy indicators, the target panel and
    /// this screen.
    /// </summary>
    IEnumerator Disable(){
        yield return new WaitForEndOfFrame();
        _hud.HideEnergyCostIndicators();
        _skillToConfirm = null;
        ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
        gameObject.SetActive(false);
    }
    private bool HaveItems{
        get { return GameManager.Instance.NumberOfUsableItems() > 0; }
    }
    /// <summary>
    /// Rebuilds the whole bar. It runs on enable, on resolution change and when the support menu is
    /// toggled.
    /// </summary>
    private void UpdateButtonLayout(){
        _isPortrait = !JalririaResolutionChange.IsLandscape();
        _rage           = ActivePlayer.HasCondition(Condition.ConditionType.Rage);

        if (ActivePlayer.IsDualWielding)
        {
            attackButton.icon.spriteName = "battle_action_dualwield";
        }
        else if (ActivePlayer.HasWeapon || GameManager.Instance.IsInStartCutScene)
        {
            attackButton.icon.spriteName = "battle_actions_attack";
        }
        else
        {
            attackButton.icon.spriteName = "battle_actions_barehand";
        }
        attackButton.icon.MakePixelPerfect();
        
        // The placement starts one slot to the right of the attack button. For example, with
        // attack at x=0, spacing 60 and two skills, the skills go at 60 and 120. In landscape,
        // items, defend and flee then go at 180, 240 and 300, leaving pos.x at 360.
        Vector3 pos     = attackButton.transform.localPosition;
        UpdateToNextButtonPosition(ref pos);
        
        // Only activable skills get buttons, so button indexes don't match indexes in
        // ActivePlayer.skills.
        List<Skill> skills  = ActivePlayer.skills.FindAll(X=> X.IsActivable);
        int index           = 0;
        for (; index < skills.Count; index++)
        {
            UpdateSkillButton(index, skills[index], ref pos);
        }
        
        // Index carries on from the previous loop, so only the pooled buttons left over are
        // hidden.
        for (; index < _skillButtons.Count; index++)
        {
            _skillButtons[index].gameObject.SetActive(false);
        }

        bool showMainControls       = !GameManager.Instance.IsInStartCutScene;
        useItemsButton.gameObject.SetActive(showMainControls);
        defendButton.gameObject.SetActive(showMainControls);
        fleeButton.gameObject.SetActive(showMainControls && !GameManager.Instance.IsReallyInTutorial);

        _supportActionButton.gameObject.SetActive(_isPortrait && showMainControls);
        // In portrait the support button takes the next bar slot. Items, defend and flee are laid
        // out inside the panel from offset (22,1), so they don't advance pos.
        if (_isPortrait)
        {
            _supportActionPanel.width                       = 124;
            _supportActionButton.background.color           = _activeColor;
            _supportActionButton.transform.localPosition    = pos;
            UpdateToNextButtonPosition(ref pos);
            
            // Places the panel half its width to the left of the support button and 35 units up,
            // clamped to the screen.
            Vector3 panelPos                        = _supportActionButton.transform.localPosition + new Vector3(-_supportActionPanel.width * 0.5f, 35f, 0f);
            _supportActionPanel.SetPositionAndClampToScreen(panelPos, true);
            
            Transform actionPanel = _supportActionPanel.transform.GetChild(0);
            // Aligns the panel's first child horizontally with the support button's world x.
            actionPanel.position   = new Vector3(_supportActionButton.transform.position.x, actionPanel.position.y);
            
            Vector3 offset = new Vector3(22f, 1f, 0f);
            UpdateButtonPosition(useItemsButton, ref offset, true);
            UpdateButtonPosition(defendButton,   ref offset, true);
            UpdateButtonPosition(fleeButton,     ref offset, true);
        }
        else
        {
            // Buttons hidden above, such as flee in the tutorial, still take a slot here and widen
            // the bar.
            UpdateButtonPosition(useItemsButton, ref pos, true);
            UpdateButtonPosition(defendButton, ref pos, true);
            UpdateButtonPosition(fleeButton, ref pos, true);
            // In landscape the menu is forced closed, so rotating back to portrait starts with the
            // panel hidden.
            _supportMenuOpen = false;
        }
        _supportActionPanel.gameObject.SetActive(_isPortrait && _supportMenuOpen);

        // Centres the bar. With pos.x=360, attack at x=0 and an attack background 50 wide,
        // barWidth is 310, and the bar moves to x=-155.
        float barWidth = pos.x - attackButton.transform.localPosition.x - attackButton.background.width;
        bar.transform.localPosition  = new Vector3(Mathf.Floor(-barWidth/2f), bar.transform.localPosition.y, 0f);
        
        // Rage dims every action except attack. Items are also dimmed when no usable item exists.
        Color buttonColor = _rage ? _disabledColor : _activeColor;
        useItemsButton.background.color                     = !HaveItems ? _disabledColor : buttonColor;
        defendButton.background.color                       = buttonColor;
        fleeButton.background.color                         = buttonColor;
        foreach (PlayerBattle_Button button in _skillButtons)
        {
            // Every pooled button is recoloured, including hidden ones; a skill the player can't
            // use yet is dimmed.
            button.background.color = !ActivePlayer.CanUseSkill(button.skill) ? _disabledColor : buttonColor;
        }
    }

    /// <summary>
    /// Reuses the pooled button at this index if there is one, otherwise instantiates one under the
    /// bar and adds it to the pool.
    /// </summary>
    private void UpdateSkillButton(int index, Skill skill, ref Vector3 placement)
    {
        PlayerBattle_Button button;
        if (_skillButtons.Count > index)
        {
            button                      = _skillButtons[index];
            button.transform.parent     = bar.transform;
            button.transform.localScale = Vector3.one;
            button.gameObject.SetActive(true);
        }
        else
        {
            GameObject my_GObj = Instantiate(buttonPrefab) as GameObject;
            my_GObj.transform.parent = bar.transform;
            my_GObj.transform.localScale = Vector3.one;

            button = my_GObj.GetComponent<PlayerBattle_Button>();
            _skillButtons.Add(button);
        }
        // Assigning the handler rather than adding it means repeated layouts never stack duplicate
        // click handlers.
        UIEventListener.Get(button.gameObject).onClick = UseSkill;
        button.icon.spriteName      = skill.image;
        button.skill                = skill;

        UpdateButtonPosition(button, ref placement);
    }

    /// <summary>
    /// With updateDepth, the button is reparented to the support panel in portrait or the bar in
    /// landscape. Its depths are raised above the panel so it draws on top.
    /// </summary>
    private void UpdateButtonPosition(PlayerBattle_Button button, ref Vector3 placement, bool updateDepth = false)
    {
        if (updateDepth)
        {
            Transform parent            = _isPortrait ? _supportActionPanel.transform : bar.transform;
            button.transform.parent     = parent;
            button.transform.localScale = Vector3.one;
            button.background.depth     = _supportActionPanel.depth + 1;
            button.icon.depth           = _supportActionPanel.depth + 2;
        }
        button.transform.localPosition = placement;
        UpdateToNextButtonPosition(ref placement);
    }

    private void UpdateToNextButtonPosition(ref Vector3 vec)
    {
        vec.x += buttonSpacingX;
    }
    /// <summary>
    /// Setting _attacking keeps the bar hidden on the next enable until CancelAttack clears it.
    /// </summary>
    public void Attack()
    {
        _attacking = true;
        if (IsSkillConfirmWindowActive)
            CancelUseSkill();
        ActivePlayer.StartAttack();
        bar.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored under rage. Any pending skill is cancelled before the player starts covering.
    /// </summary>
    public void Cover(){
        if (_rage){return;}
        if (IsSkillConfirmWindowActive)
            CancelUseSkill();
        ActivePlayer.StartCover(true);
        MediaLibrary.Instance.PlayCoverSound();
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Unlike Cover, the screen stays active here; nothing happens when there are no usable items.
    /// </summary>
    public void UseItem(){
        if (_rage) {return;}
        if (IsSkillConfirmWindowActive)
            CancelUseSkill();
        if (HaveItems){
            ActivePlayer.StartUseItem();
        }
     }

    /// <summary>
    /// Cancels any pending skill before toggling the portrait panel. The rebuilt layout then shows
    /// or hides the panel.
    /// </summary>
    public void SkillMenu()
    {
        CancelUseSkill();
        _supportMenuOpen = !_supportMenuOpen;
        UpdateButtonLayout();
    }
    /// <summary>
    /// Click handler for skill buttons. It closes the support panel before the skill is chosen.
    /// </summary>
    public void UseSkill(GameObject sender){
        PlayerBattle_Button button  = sender.GetComponent<PlayerBattle_Button>();
        _supportMenuOpen            = false;
        _supportActionPanel.gameObject.SetActive(_isPortrait && _supportMenuOpen);
        UseSkill(button.skill);
    }

    void UseSkill(Skill skill){
		// Reselecting the pending skill or picking an unusable one does nothing.
		if (!ActivePlayer.CanUseSkill(skill) || _skillToConfirm == skill) { 
			return;
		}

		// Switching skills cancels the old one first, so its dropped listener and energy indicator
		// are restored.
		if (_skillToConfirm != null) {
			CancelUseSkill();
		}

		_skillToConfirm = skill;
        skillName.text = _skillToConfirm.SkillName;
        skillDescription.text = _skillToConfirm.Description;
        skillCost.text = _skillToConfirm.ManaCost.ToString();
        skillCostHolder.SetActive(_skillToConfirm.ManaCost > 0);

        _hud.UpdateEnergyCostIndicator(ActivePlayer, _skillToConfirm.ManaCost);

        UpdateSkillWindowPosition();

        // Target params for "Self" and "Party"
		if (!_skillToConfirm.IsTargetable){
			EnableActivateButton(); 
		}else{ 
            HideActivateButtonAndStartTargetting();
		}
		 
        // For targetable skills, ConfirmUseSkill has just hidden the window. This shows it again,
        // without the activate button, while targets are picked.
        EnableSkillConfirmWindow(_skillToConfirm);
	}

    /// <summary>
    /// Enemy and self skills put the window lower (y -50); party skills and any other type put it
    /// higher (y 40).
    /// </summary>
    private void UpdateSkillWindowPosition()
    {
        switch (_skillToConfirm.TargetType)
        {
            case SkillTargetType.TargetEnemies:
            case SkillTargetType.TargetSelf:
                skillConfirmWindow.transform.localPosition = new Vector3(0f, -50f);
                break;
            case SkillTargetType.TargetParty:
            default:
                skillConfirmWindow.transform.localPosition = new Vector3(0f, 40f);
                break;
        }
    }

    private void HideActivateButtonAndStartTargetting(){
        skillConfirmActivateButton.gameObject.SetActive(false);
        ConfirmUseSkill();   
    }

    /// <summary>
    /// A waiting enemy skill stops listening for player taps, and any other waiting skill stops
    /// listening for monster taps. Attacking is blocked until CancelUseSkill allows it again.
    /// </summary>
    private void EnableActivateButton(){
        if (_skillToConfirm.TargetsEnemies){
            Messenger.StopListen("choosePlayer", gameObject);
        }else{
            Messenger.StopListen("chooseMonster", gameObject);          
        }
		ActivePlayer.AllowAttacking(false);

        skillConfirmActivateButton.gameObject.SetActive(true);

        skillConfirmActivateButton.IsEnabled = ActivePlayer.CanUseSkill(_skillToConfirm);
    }

    /// <summary>
    /// Hiding the window first restores the dropped subscription; then the pending skill is handed
    /// to the player.
    /// </summary>
    public void ConfirmUseSkill(){
        HideSkillConfirmWindow();

		ActivePlayer.StartUseSkill(_skillToConfirm);
    }

    /// <summary>
    /// Hands the player a null skill. The window is hidden before _skillToConfirm is cleared,
    /// because HideSkillConfirmWindow reads it to pick the subscription to restore.
    /// </summary>
    public void CancelUseSkill(){
		ActivePlayer.StartUseSkill(null);
        ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
        HideSkillConfirmWindow();
        _skillToConfirm = null;
        ActivePlayer.AllowAttacking(true);
        _hud.HideEnergyCostIndicators();
    }

    public void Run(){
        StartCoroutine(RunCoroutine());
    }

    /// <summary>
    /// Does nothing under rage. The flee icon animates while a yes/no popup asks to confirm; the
    /// message differs when the current place has a Dungeon component.
    /// </summary>
    public IEnumerator RunCoroutine(){
        if (_rage) {yield break;}
        if (IsSkillConfirmWindowActive) {CancelUseSkill ();}
        fleeButton.icon.GetComponent<UISpriteAnimation>().enabled = true;

		string message;
		if (GameManager.Instance.placeGO.GetComponent<Dungeon>() == null){
			message = Language.Get("Character_Run", "Interface");
		}else{
			message = Language.Get("Character_Run_Dungeon", "Interface");
		}

        Popup.QuestionOptions options = new Popup.QuestionOptions();
        PopupQuestion popup = PopupQuestion.Show(options.Title(Language.Get("Character_Run_Title", "Interface")).Message(message));
        yield return StartCoroutine(popup.Result.Wait);

        ConfirmRun(popup.Result.Value.data.yes);
    }

    /// <summary>
    /// Stops and rewinds the flee animation either way; only a yes starts the run and closes the
    /// screen.
    /// </summary>
    private void ConfirmRun(bool really){
        UISpriteAnimation anim      = fleeButton.icon.GetComponent<UISpriteAnimation>();
        anim.ResetToBeginning();
        anim.enabled                = false;
        if (really){
            ActivePlayer.StartRun();
            gameObject.SetActive(false);
        }
    }

    private void EnableSkillConfirmWindow(Skill skill){
        bool isEnabled = false;

        if (skill != null){
			isEnabled = true;
        }
		
        skillConfirmWindow.SetActive(isEnabled);
    }

    /// <summary>
    /// Re-adds the subscription EnableActivateButton may have dropped, chosen by the pending
    /// skill's target side, then hides the window.
    /// </summary>
    private void HideSkillConfirmWindow(){
        if (_skillToConfirm!=null){
			if (_skillToConfirm.TargetsEnemies){
                Messenger.Listen("choosePlayer", gameObject);
            }else{
                Messenger.Listen("chooseMonster", gameObject);
            }   
        }
		skillConfirmWindow.SetActive(false);
    }

    /// <summary>
    /// Attack, Cover, UseItem and Run treat a visible confirm window as a pending skill that must
    /// be cancelled.
    /// </summary>
    private bool IsSkillConfirmWindowActive{
        get{ return skillConfirmWindow.activeSelf; }
    }
}
