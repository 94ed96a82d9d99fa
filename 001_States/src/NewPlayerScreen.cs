/*
 * Drives the screen for creating a new party member or resetting an existing one, keeping the
 * chosen character type, race and class as indices into the library lists. OnEnable picks a
 * Customization strategy from the current panel state and seeds the indices, either from the
 * selected player or at random. Each time a choice changes, GetSelectedCharacter builds a
 * character from the indices and UpdateStats shows it. The dropdown menus list only entries that
 * the AlreadyAdded checks allow. The chosen entry's label is prefixed with a colour tag, which
 * Select* strips before matching names back to indices. The add and delete coroutines wait on
 * confirmation popups before handing off to the strategy or removing the tavern entry.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Creates the new player screen.  This is a dynamically generated screen
/// </summary>
public class NewPlayerScreen : MonoBehaviour
{
	int charIndex;
	int raceIndex;
	int classIndex;
	/// <summary>
	/// Starts at -1 and is assigned only on the reset path; it indexes GameManager.tavernPlayers
	/// when deleting and is passed to the Customization calls.
	/// </summary>
	int tavernIndex = -1;
	
	public UILabel characterLabel;
	public UILabel characterRaceLabel;
	public UILabel classLabel;

	[SerializeField] private JalririaSimpleButton _addButton;
	[SerializeField] private JalririaSimpleButton _deleteButton;
	 
	public GameObject dropDownButtonPrefab;
	
	public GameObject characterMenuArrow;
	public GameObject classMenuArrow;
	public GameObject raceMenuArrow;

	[SerializeField] private JalririaSimpleTab _chooseCharacterBtn;
	[SerializeField] private JalririaSimpleTab _chooseRaceBtn;
	[SerializeField] private JalririaSimpleTab _chooseClassBtn;

	DropDownMenu characterMenu;
	DropDownMenu classMenu;
	DropDownMenu raceMenu;

	public GameObject statsPrefab;
	PlayerStats stats;
	public Transform background;
    /// <summary>
    /// NGUI colour tag put in front of the label of the entry matching the current index;
    /// SelectClass, SelectCharacter and SelectRace remove it with StripSymbols before looking the
    /// name up.
    /// </summary>
    string selectedLabelHighlightColor = "[EECC00]";

	enum TitleSections
	{
		Character,
		Race,
		Class
	}

	/// <summary>
	/// Strategy that holds the behaviour differing between the reset and create flows; it is null
	/// between OnDisable and the next OnEnable.
	/// </summary>
	Customization custom;

	#region MonoBehavior overrides

	private void OnEnable()
	{
		// Paired with the unsubscribe in OnDisable, because the handler dereferences custom, which
		// OnDisable sets to null.
		GameManager.GoldChanged += HandleGoldChanged;

		charIndex = 0;
		classIndex = 0;
		raceIndex = 0;

		// The stats panel is instantiated once, under background, and reused on later enables.
		if (stats == null)
		{
			GameObject statsGO = Instantiate(statsPrefab) as GameObject;
			statsGO.transform.SetParentKeepingLocalScale( background );
			statsGO.transform.localPosition = Vector3.zero;
	
			stats = statsGO.GetComponent<PlayerStats>();
		}

		if( ScreenHelper.Instance.CurrentPanelState == PanelStates.ResetPlayer)
		{
			custom = new ResetPlayerCustomization();
			
			// Setup the initial index values to reflect the selected
			// player.
			Character tc = MasterManager.Instance.playerSelectedGO;
			charIndex = GameLibrary.Instance.playersTypes.FindIndex(X => X.CharacterName() == tc.CharacterName());
			raceIndex = GameLibrary.Instance.playersRaces.FindIndex(X => X.raceName == tc.characterRace.raceName);
			classIndex = GameLibrary.Instance.playersClass.FindIndex(X => X.className == tc.characterClass.className);

			// Reset path: the indices are found by matching names against the selected player's
			// type, race and class. For example, with lastSelectedChair 7 and no initial party
			// being formed, tavernIndex becomes 2.
			tavernIndex = MasterManager.Instance.lastSelectedChair;

			if( !GameManager.Instance.FormingInitialParty )
			{
				tavernIndex -= 5;
			}
		}
		else if( ScreenHelper.Instance.CurrentPanelState == PanelStates.CreateCharacter)
		{
			custom = new NewPlayerCustomization();

			if( GameManager.Instance.players != null )
			{
				bool b = RandomAvailableCharacter();
				RandomAvailableRace();
				// The && skips the class pick when no character is available. That failure has
				// already closed the screen and shown an alert, so the early return skips
				// custom.OnEnable and the first stats update.
				b = b && RandomAvailableClass();
				
				if( !b ) return;
			}
		}

		custom.OnEnable(tavernIndex);
		_deleteButton.gameObject.SetActive( custom.ShowDeleteButton );  

		UpdateStats(true);
	}

	private void OnDisable()
	{
		GameManager.GoldChanged -= HandleGoldChanged;

		// Menus are destroyed rather than hidden, so the next ToggleMenu call rebuilds them from
		// the lists as they stand then.
		ClearMenu( ref characterMenu );
		ClearMenu( ref classMenu );		
		ClearMenu( ref raceMenu );		

		custom = null;
	}
	#endregion


	#region Event handlers
	private void ClearMenu( ref DropDownMenu menu )
	{
		if( menu != null )
		{
			Destroy( menu.gameObject );
			menu = null;
		}
	}

	private void HandleGoldChanged(int obj)
	{
		// Refreshes the add button for the current selection whenever the gold amount changes.
		custom.UpdateButton(_addButton, GetSelectedCharacter());
	}

	#endregion

	/// <summary>
	/// Refreshes the three labels, the add button and the stats panel from the current indices,
	/// then clears the tab highlights; OnEnable passes true, so SetCharacter gets false on the
	/// first display.
	/// </summary>
	private void UpdateStats(bool firstTime = false)
	{
		Character ch = GetSelectedCharacter();

		characterLabel.text = ch.CharacterName();
		classLabel.text = ch.characterClass.TranslatedClassName;
		characterRaceLabel.text = ch.characterRace.TranslatedRaceName;

		custom.UpdateButton(_addButton, ch);

		stats.barExperience.gameObject.SetActive(false);
		stats.SetCharacter( ch, !firstTime );
		
		UnselectAllTabs();
	}

	/// <summary>
	/// Builds a new character from the appearance and
	/// base stuff.
	/// </summary>
	/// <returns></returns>
	Character GetSelectedCharacter()
	{
		// Takes the library's entry for the character type and overwrites its race, class, skills,
		// level and player flag, then fills HP and MP to their maxima.
		Character newChar = GameLibrary.Instance.playersTypes[charIndex];
		newChar.characterRace = GameLibrary.Instance.playersRaces[raceIndex];
		newChar.characterClass = GameLibrary.Instance.playersClass[classIndex];
		newChar.skills = new List<Skill>();
		newChar.skills.AddRange( newChar.characterClass.skills );
		newChar.Level = custom.Level;
		newChar.isPlayer = true;

		// Start the player off at full health
		newChar.hp = newChar.maxHP;
		newChar.mp = newChar.maxMP;

		newChar.hpTarget = newChar.hp;
		newChar.mpTarget = newChar.mp;

		return newChar;
	}

	/// <summary>
	/// Starts at a random index and steps forward with wraparound until it reaches a character that
	/// AlreadyAddedPlayer allows. For example, with 4 entries and index 3, Mathf.Repeat(4, 4) gives
	/// 0. After as many steps as there are entries it gives up, closes the screen, alerts and
	/// returns false.
	/// </summary>
	public bool RandomAvailableCharacter()
	{
		List<Character> list = GameLibrary.Instance.playersTypes;
		
		int attempts = 0;
		charIndex = list.GetRandomIndex();
		while( AlreadyAddedPlayer( list[charIndex] ) )
		{
			charIndex = Mathf.RoundToInt( Mathf.Repeat( charIndex + 1, list.Count ) );
			
			attempts++;
			if (attempts >= GameLibrary.Instance.playersTypes.Count)
			{
				Close();
				Popup.AlertOptions options = new Popup.AlertOptions();
				PopupAlert.Show(options.Title(Language.Get("NewPlayer_NoCharactersAvailable_Title", "Interface")).Message(Language.Get("NewPlayer_NoCharactersAvailable", "Interface")));
				return false;
			}
		}
		return true;
	}

	public void RandomAvailableRace()
	{
		List<CharacterRace> list = GameLibrary.Instance.playersRaces;
		raceIndex = list.GetRandomIndex();
		// This loop has no attempt limit, unlike the character and class versions.
		while( AlreadyAddedRace( list[raceIndex] ) )
		{
			raceIndex = Mathf.RoundToInt( Mathf.Repeat( raceIndex + 1, list.Count ) );
		}
	}
	
	/// <summary>
	/// Same wraparound search as RandomAvailableCharacter, applied to classes with
	/// AlreadyAddedClass, and with its own alert text.
	/// </summary>
	public bool RandomAvailableClass()
	{
		List<CharacterClass> list = GameLibrary.Instance.playersClass;

		int attempts = 0;
		classIndex = list.GetRandomIndex();
		while( AlreadyAddedClass( list[classIndex] ) )
		{
			classIndex = Mathf.RoundToInt( Mathf.Repeat( classIndex + 1, list.Count ) );
			
			attempts++;
			if (attempts >= GameLibrary.Instance.playersClass.Count)
			{
				Close();
				Popup.AlertOptions options = new Popup.AlertOptions();
				PopupAlert.Show(options.Title(Language.Get("NewPlayer_NoClassesAvailable_Title", "Interface")).Message(Language.Get("NewPlayer_NoClassesAvailable", "Interface")));
				return false;
			}
		}
		return true;
	}

	void UnselectAllTabs()
	{
		_chooseCharacterBtn.IsSelected = false;
		_chooseClassBtn.IsSelected = false;
		_chooseRaceBtn.IsSelected     = false;
	}

	#region Dropdown menu methods
	/// <summary>
	/// On the first call it creates the menu one panel depth above this screen, parents it here and
	/// fills it, so it opens. Later calls toggle its active state. An open menu is repopulated with
	/// the current helpers and pushed as NGUI's selected object, and closing pops it, so pushes and
	/// pops have to stay balanced. Afterwards only the matching tab and arrow show as open.
	/// </summary>
	void ToggleMenu( UIWidget.Pivot pivot, ref DropDownMenu menu , GameObject arrow, List<PlayerDropDownHelper> helpers, string goName, Vector3 globalPosition, string callback, int activeIndex, JalririaSimpleTab menuTab, TitleSections section, System.Action cancelCallback)
	{
		bool open = true;
		
		if( menu == null )
		{
			int depth = GetComponent<UIPanel>().depth + 1;
			menu = DropDownMenu.Create(goName, pivot, dropDownButtonPrefab, globalPosition, new Vector2(0, -18), depth, cancelCallback);


            menu.transform.SetParentKeepingLocalScale(transform);
            menu.transform.SetLocalY(-1);
			menu.Populate( helpers, callback, this );
		}
		else
		{
			open = !menu.gameObject.activeSelf;
			menu.gameObject.SetActive( open );
		}

		if( open)
		{
			menu.UpdateList( helpers, globalPosition );
			// Tells NGUI that the menu is open so the arrow keys,
			// and mouse interact with this menu
			UICamera.PushSelectedObject();
		}
		else
		{
			// Close the menu, and set the current UI component back to 
			// the base UI panel.
			UICamera.PopSelectedObject();
		}

		UnselectAllTabs();
		menuTab.IsSelected = open;
		
		arrow.SetActive(open);
	}

	public void ToggleClassMenu()
	{
		// Passing ToggleClassMenu as the cancel callback means a cancel closes the menu through
		// the same toggle.
		ToggleMenu( UIWidget.Pivot.TopLeft, ref classMenu, classMenuArrow, ToDropdownHelpers(GameLibrary.Instance.playersClass),
		           "Character Class Dropdown", classLabel.transform.position, "SelectClass", classIndex, _chooseClassBtn, TitleSections.Class, ToggleClassMenu);
	}

	/// <summary>
	/// The highlight test compares classIndex with the position in the full library list. Entries
	/// rejected by AlreadyAddedClass are left out but still count toward that position.
	/// </summary>
	List<PlayerDropDownHelper> ToDropdownHelpers( List<CharacterClass> classes )
	{
		List<PlayerDropDownHelper> characters = new List<PlayerDropDownHelper>();

		for( int i=0;i<classes.Count;i++ )
		{
			CharacterClass ch = classes[i];

			if( AlreadyAddedClass(ch))
				continue;

            PlayerDropDownHelper phelper = new PlayerDropDownHelper();
            phelper.text = ( classIndex == i ? selectedLabelHighlightColor : string.Empty) + ch.TranslatedClassName;
			phelper.body = ch.body;
			phelper.senses = ch.senses;
			phelper.mind = ch.mind;
			characters.Add(phelper);
		}

		return characters;
	}

	public void ToggleCharacterMenu()
	{
		ToggleMenu( UIWidget.Pivot.TopRight, ref characterMenu, characterMenuArrow, ToDropdownHelpers(GameLibrary.Instance.playersTypes), 
		           "Character Dropdown", characterLabel.transform.position, "SelectCharacter", charIndex, _chooseCharacterBtn, TitleSections.Character, ToggleCharacterMenu);
	}

	/// <summary>
	/// Same construction for character types, with AlreadyAddedPlayer doing the filtering and
	/// charIndex deciding the highlight.
	/// </summary>
	List<PlayerDropDownHelper> ToDropdownHelpers( List<Character> characters )
	{
		List<PlayerDropDownHelper> pdh = new List<PlayerDropDownHelper>();

		for( int i=0;i<characters.Count;i++ )
		{
			Character ch = characters[i];

			if( AlreadyAddedPlayer(ch) )
				continue;

            PlayerDropDownHelper phelper = new PlayerDropDownHelper();
			phelper.text = ( charIndex == i ? selectedLabelHighlightColor : string.Empty) + ch.CharacterName();
			phelper.body = ch.body;
			phelper.senses = ch.senses;
			phelper.mind = ch.mind;
			pdh.Add(phelper);

		}
		
		return pdh;
	}

	public void ToggleRaceMenu()
	{
		ToggleMenu( UIWidget.Pivot.Top, ref raceMenu, raceMenuArrow, ToDropdownHelpers(GameLibrary.Instance.playersRaces), 
		           "Race Dropdown", characterRaceLabel.transform.position, "SelectRace", raceIndex, _chooseRaceBtn, TitleSections.Race, ToggleRaceMenu);
	}

	/// <summary>
	/// Race version; AlreadyAddedRace currently rejects nothing, so every race is listed.
	/// </summary>
	List<PlayerDropDownHelper> ToDropdownHelpers( List<CharacterRace> races )
	{
		List<PlayerDropDownHelper> races2 = new List<PlayerDropDownHelper>();
		for( int i=0;i<races.Count;i++ )
		{
			CharacterRace r = races[i];

			if( AlreadyAddedRace(r) )
				continue;

            PlayerDropDownHelper phelper = new PlayerDropDownHelper();
			phelper.text = (raceIndex == i ? selectedLabelHighlightColor : string.Empty) + r.TranslatedRaceName;
			phelper.body = r.body;
			phelper.senses = r.senses;
			phelper.mind = r.mind;
			races2.Add(phelper);
		}

		return races2;
	}

	public void SelectClass( string classs )
	{
		classs = NGUIText.StripSymbols(classs);
		// The menu is open when its entry is clicked, so this toggle closes it. An empty selection
		// then only closes it.
		ToggleClassMenu();

		if( string.IsNullOrEmpty(classs) )
			return;

		// Get the index of the selected class and update the character player display.
		classIndex = GameLibrary.Instance.playersClass.FindIndex(X => X.TranslatedClassName == classs);
		UpdateStats();
	}

	public void SelectCharacter( string character )
	{
		character = NGUIText.StripSymbols(character);
		ToggleCharacterMenu();
		
		if( string.IsNullOrEmpty(character) )
			return;
		
		// Get the index of the selected character and update the character player display.
		charIndex = GameLibrary.Instance.playersTypes.FindIndex(X => X.CharacterName() == character);
		UpdateStats();
	}

	public void SelectRace( string race )
	{
		race = NGUIText.StripSymbols(race);
		ToggleRaceMenu();
		
		if( string.IsNullOrEmpty(race) )
			return;
		
		// Get the index of the selected race and update the character player display.
		raceIndex = GameLibrary.Instance.playersRaces.FindIndex(X => X.TranslatedRaceName == race);
		UpdateStats();
	}
	#endregion

	
	/// <summary>
	/// If the strategy reports the character as not added, it is allowed at once. Otherwise it is
	/// excluded when its quest list is non-empty and none of those quests has been completed, when
	/// its magazine article is locked, or when a player in allPlayers has the same name.
	/// </summary>
	private bool AlreadyAddedPlayer( Character character)
	{
		bool hasPlayer = custom.AlreadyAddedPlayer(character);
		
		if (!hasPlayer)
			return false;
		
		if (character.questPreRequesite.Count > 0)
		{
			if (!character.questPreRequesite.Exists(obj => GameManager.Instance.HasQuestEverBeenCompleted(obj)))
			{
				// Player quest requirement not been met. Can't create character yet!
				return true;
			}
		}

		if( !string.IsNullOrEmpty( character.magazineArticlePreRequisite ) )
		{
			if (!GameManager.Instance.IsMagazineContentUnlocked( character.magazineArticlePreRequisite ) )
			{
				// Player magazine requirement not been met. Can't create character yet!
				return true;
			}
		}
		
		
		List<Character> players = GameManager.Instance.allPlayers;
		foreach( Character c in players )
		{
			if (c.name == character.name)
			{
				// Player is already in group.  Can't create same character twice!
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Like AlreadyAddedPlayer: a strategy result of false allows the class. Otherwise the class is
	/// excluded if it is locked or if any player in allPlayers already has a class with the same
	/// name.
	/// </summary>
	private bool AlreadyAddedClass( CharacterClass c )
	{
		bool hasClass = custom.AlreadyAddedClass(c);
		
		if (!hasClass)
			return false;

		if (!c.IsUnlocked)
			return true;

		List<Character> players = GameManager.Instance.allPlayers;
		foreach( Character character in players )
		{
			if (character.characterClass.name == c.name)
			{
				// Player is already in group.  Can't create same character twice!
				return true;
			}
		}

		return false;
	}
	
	// Currently always return false so the player can create the same
	// race multiple times.
	private bool AlreadyAddedRace( CharacterRace c )
	{
		return false;
	}

	public void AddSelectedPlayer()
	{
		StartCoroutine( AddSelectedPlayerCoroutine());
	}

	public IEnumerator AddSelectedPlayerCoroutine() {
		// Without the canHave5Players flag, a party of 3 or more gets the locked alert and nothing
		// is added.
		if (!MasterManager.Instance.canHave5Players && GameManager.Instance.players.Count >= 3)
		{
			Popup.AlertOptions options = new Popup.AlertOptions();
			PopupAlert.Show(options.Title(Language.Get("NewPlayer_Title", "Interface")).Message(Language.Get("NewPlayer_LockedDescription", "Interface")));

			yield break;
		}

		if (GameManager.Instance.CanAfford(custom.Cost))
		{
			string confirmation = Language.Get(custom.ConfirmMessage, "Interface");
			// The [player], [race] and [class] placeholders in the localized text are replaced
			// with the chosen names, wrapped in a green NGUI colour tag.
			confirmation = confirmation.Replace("[player]", "[44AA44]" + GameLibrary.Instance.playersTypes[charIndex].CharacterName() + "[-]");
			confirmation = confirmation.Replace("[race]", "[44AA44]" + GameLibrary.Instance.playersRaces[raceIndex].TranslatedRaceName + "[-]");
			confirmation = confirmation.Replace("[class]", "[44AA44]" + GameLibrary.Instance.playersClass[classIndex].TranslatedClassName + "[-]");

			Popup.QuestionOptions Qoptions = new Popup.QuestionOptions();
			PopupQuestion popup = PopupQuestion.Show(Qoptions.Title(Language.Get(custom.ConfirmTitle, "Interface")).Message(confirmation));
			// Suspends until the question popup produces a result; only a yes answer goes on to
			// ConfirmAddPlayer, and the screen closes only if that returns true.
			yield return StartCoroutine(popup.Result.Wait);

            if (popup.Result.Value.data.yes)
            {

				bool ok = custom.ConfirmAddPlayer(tavernIndex, charIndex, classIndex, raceIndex);
				if (ok)
					Close();
			}
		}
		else
		{
			Helper.ShowGetMoreGoldQuestion(Language.Get("NewPlayer_OutOfGold", "Interface"));
		}
	}

	public void DeleteCharacter()
	{
		StartCoroutine( DeleteCharacterCoroutine() );
	}

	public IEnumerator DeleteCharacterCoroutine()
	{
		Character character = GameManager.Instance.tavernPlayers[tavernIndex];

		// Deleting is allowed only when allPlayers holds more than 2. For example, with 3 players
		// a delete leaves 2, and with 2 the minimum alert is shown instead.
		if( GameManager.Instance.allPlayers.Count > 2 ) 
		{
			string confirmation = Language.Get("Tavern_ConfirmDelete", "Interface") + " [339933]" + character.CharacterName() + ", " + character.characterClass.TranslatedClassName + " [-]?";
			Popup.QuestionOptions Qoptions = new Popup.QuestionOptions();
			PopupQuestion popup = PopupQuestion.Show(Qoptions.Title(Language.Get("Tavern_ConfirmDelete_Title", "Interface")).Message(confirmation));
			yield return StartCoroutine(popup.Result.Wait);

            if (popup.Result.Value.data.yes)
            {
				ConfirmDeletePlayer();

			}
		}
		else
		{
			Popup.AlertOptions options = new Popup.AlertOptions();
			PopupAlert.Show(options.Title(Language.Get("Tavern_Min_Title", "Interface")).Message(Language.Get("Tavern_Min", "Interface")));
		}
	}

	void ConfirmDeletePlayer()
	{
		ChatManager.Instance.RandomChat(ChatCategory.DeletePlayer, 1f);
		Close();
		
		Close();
		// Equipped items are removed and the GameObject destroyed before RemoveAt, because all
		// three steps reach the character through the same tavernIndex slot. The save and the
		// tavern repopulate come after the list has changed.
		GameManager.Instance.tavernPlayers[tavernIndex].RemoveEquippedItems(true);
		Destroy(GameManager.Instance.tavernPlayers[tavernIndex].gameObject);
		GameManager.Instance.tavernPlayers.RemoveAt(tavernIndex);
		
		SaveManager.Instance.SaveCharacters();
		
		TavernScreen.Populate();
	}
	

	public void Close()
	{
		// Refreshes the HUD before triggering the Back panel state.
		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateHUD();
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}
	
	/// <summary>
	/// Implemented per flow, here ResetPlayerCustomization or NewPlayerCustomization. It decides
	/// the add button, the cost and level, the confirm texts, whether delete is shown and the first
	/// stage of the AlreadyAdded filters.
	/// </summary>
	public interface Customization
	{
		void OnEnable(int tavernIndex);
		void UpdateButton(JalririaSimpleButton button, Character selectedChar);
		bool AlreadyAddedPlayer(Character character);
		bool AlreadyAddedClass(CharacterClass c);
		bool ConfirmAddPlayer(int tavernIndex, int charIndex, int classIndex, int raceIndex);
		string AddButtonText(Character selectedChar);
		int AddButtonWidth { get; }
		string AddButtonSprite { get; }
		string ConfirmMessage { get; }
		string ConfirmTitle { get; }
		bool ShowDeleteButton { get; }
		int Level { get; }
		int Cost {get;set;}
	}
}
