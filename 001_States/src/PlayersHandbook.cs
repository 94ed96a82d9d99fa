/*
 * Builds a translatable, chapter-by-chapter handbook from the "Handbook" language sheet, with an
 * index view (nest) and a content view (content) that share one slider and scroll view. Awake
 * builds every chapter's labels and then its index buttons. Each OnEnable lays out the labels,
 * picks a chapter and section from the previously active panel, and jumps there. Navigation
 * methods keep _currentIndex, the two saved slider positions and the arrow sprites in step. Slider
 * moves are deferred to the end of the frame by coroutines. OnDisable clears the state so the next
 * opening starts fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;

// This class manages the Players Handbook panel which is a complete index of the game.
// It was designed to handle I18n, ie, this handbook can be translated to any language using
// the I18n system.


public class PlayersHandbook : MonoBehaviour
{
    const string green = "[30ffa1]";
    const string endColor = "[-]";

    /// <summary>
    /// Inspector-assigned controls; the arrow buttons' sprite names also serve as their enabled
    /// state, which NextPage and PreviousPage read.
    /// </summary>
    [SerializeField]
    private JalririaSimpleButton _indexButton;

    [SerializeField]
    private JalririaSimpleButton _closeButton;

    [SerializeField]
    private JalririaSimpleButton _nextButton;

    [SerializeField]
    private JalririaSimpleButton _previousButton;

    [SerializeField]
    private UISlider _slider;

    [SerializeField]
    private UIScrollView _scrollView;
    
    // Button used in the index
    [SerializeField]
    private GameObject _chapterButtonPrefab;

    [SerializeField]
    private GameObject _titleTextPrefab;
    
    [SerializeField]
    private GameObject _contentTextPrefab;

    /// <summary>
    /// Header label; it shows the handbook title in the index view and the chapter name in the
    /// content view.
    /// </summary>
    public UILabel title;

    /// <summary>
    /// Parent of the index buttons; whether it is active tells the code which view is showing.
    /// </summary>
    public GameObject nest;

    public GameObject content;
   

    /// <summary>
    /// Index buttons, one per chapter, in the same order as _chapters so that one index addresses
    /// both.
    /// </summary>
    private List<GameObject> _chapterButtons;

    private List<PHBChapter> _chapters;

    private string _sheet = "Handbook";

    /// <summary>
    /// Slider value to restore when BackToIndex toggles from the index back to the open chapter.
    /// </summary>
    private float _chapterPosition;

    /// <summary>
    /// Slider value of the index view, saved when a chapter is opened from the index and restored
    /// by BackToIndex.
    /// </summary>
    private float _indexPosition;

    /// <summary>
    /// Chapter currently open; -1 means none has been opened since the panel was enabled.
    /// </summary>
    private int _currentIndex;

    /// <summary>
    /// Requested chapter and section, set through SetContext; -1 means no request, and OnDisable
    /// resets both.
    /// </summary>
    private int _chapterIndexSet = -1;

    private int _sectionIndexSet = -1;

    private static PlayersHandbook _instance;

    public static PlayersHandbook Instance { get { return _instance; } }

    /// <summary>
    /// The singleton is set here, and the chapters are built before PopulateButtons, which makes
    /// one button per chapter.
    /// </summary>
    void Awake()
    {
        _instance = this;
        PopulatePHB();
        PopulateButtons();

        _previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
        _nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
    }

    void OnEnable()
    {
		// Labels are re-laid out on every opening, since PositionPHB measures their rendered
		// bounds.
		PositionPHB();
        _currentIndex = -1;
        _indexPosition = 0f;
        _chapterPosition = 0f;
        title.text = Language.Get("Handbook_Title", _sheet);

        // The context is derived before the jump, so it overrides any earlier SetContext call
        // whenever a known previous panel matches.
        CheckIfContextFound();

        // If id and page are found, go to them
        if(_chapterIndexSet >= 0)
        {
            _currentIndex = _chapterIndexSet;
            // Section 0 is treated as the top of the chapter, so only positive sections scroll
            // inside it.
            if(_sectionIndexSet > 0)
            {
                // If we need to open a section, do so
                GotoSection(_currentIndex, _sectionIndexSet);
            }
            else
            {
                GotoChapter(_currentIndex);
            }   
        }
        else
        {
            // Opened straight into the index, with nothing to return to, so the index button is
            // dimmed to grey.
            _indexButton.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f ,1f);
        }

        // false skips the extra CheckIfValueZero coroutine on opening.
        UpdateButtonPosition(false);

        StatsCenter.OpenedPlayersHandbook();
    }

    /// <summary>
    /// Stores a requested chapter and section for the next OnEnable; both are zero-based list
    /// indices.
    /// </summary>
    public void SetContext(int chapter, int section)
    {
        _chapterIndexSet = chapter;
        _sectionIndexSet = section;
    }


    // Sets chapter and sections variable if there is a known context
    private void CheckIfContextFound()
    {

        // Branches are checked in order and the first match wins, so the Magazine and GoodieShop
        // checks run before the no-campaign title-screen check. If none matches, the earlier
        // values stay, which is -1 after OnDisable. Example: coming from the Inventory gives
        // chapter 2 and section 5, which opens the sixth section of the third chapter.
        if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Magazine)
        {
            SetContext(7, 0);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.GoodieShop)
        {
            SetContext(8, 0);
        }
        // If there is no campaign, it is the Title Screen
        else if(!GameManager.Instance.IsCampaignLoaded || GameManager.Instance.IsInStartCutScene)
        {
            SetContext(0, 0);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.CreateCharacter)
        {
            SetContext(1, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.CharacterSheet)
        {
            SetContext(2, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Inventory)
        {
            SetContext(2, 5);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.CreateBattleMenu)
        {
            SetContext(3, 0);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Bestiary)
        {
            SetContext(3, 2);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.BattleMode)
        {
            // Battle mode opens a different section when a terrain effect is in use.
            if(BattleManager.Instance.IsTerrainEffectInUse) {
                SetContext(4, 7);
            }
            else
            {
                SetContext(4, 0);
            }
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Map)
        {
            SetContext(5, 3);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Tavern || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.ResetPlayer)
        {
            SetContext(5, 4);
        }

        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Crafting)
        {
            SetContext(5, 5);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Shop)
        {
            SetContext(5, 6);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Stash)
        {
            SetContext(5, 7);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Search)
        {
            SetContext(5, 8);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Rest)
        {
            SetContext(5, 9);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Dungeon || (GameManager.Instance.placeGO.GetComponent<Dungeon>() != null))
        {
            SetContext(5, 11);
        }
        else if(ScreenHelper.Instance.RealPreviousPanelState == PanelStates.QuestMenu)
        {
            // Opens a different section when the quest screen is still active.
            if(ScreenHelper.Instance.GetScreen("Panel-Quest").activeSelf)
            {
                SetContext(6, 2);
            }
            else
            {
                SetContext(6, 0);
            }
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.DungeonMasterMenu || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Background)
        {
            SetContext(5, 0);
        }
    }

    /// <summary>
    /// Returns to the index view with all sections collapsed and no chapter or context, so the next
    /// OnEnable starts from scratch.
    /// </summary>
    void OnDisable()
    {
        _currentIndex = -1;
        _chapterIndexSet = -1;
        _sectionIndexSet = -1;
        _indexPosition = 0f;
        _chapterPosition = 0f;

        _previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
        _nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";

        for (int i = 0; i < _chapters.Count; i++)
        {
            ResetSelectionButtons(i);
        }

        nest.SetActive(true);
        content.gameObject.SetActive(false);
	}

    // Sets the buttons of this chapter back to its index state
    private void ResetSelectionButtons(int index)
    {
        if(_chapters[index].sectionButtons != null && _chapters[index].sectionButtons.Count > 0)
        {
            _chapterButtons[index].transform.GetChild(1).gameObject.SetActive(true);
            _chapterButtons[index].transform.GetChild(2).gameObject.SetActive(false);
            _chapters[index].sectionButtons.ForEach(x => x.SetActive(false));
        }
    }


    // Opens sections of the chapter. Used by buttons in index.
    public void OpenSections(int index)
    {
        if(_chapters[index].sectionButtons != null && _chapters[index].sectionButtons.Count > 0)
        {
            _chapterButtons[index].transform.GetChild(1).gameObject.SetActive(false);
            _chapterButtons[index].transform.GetChild(2).gameObject.SetActive(true);
            _chapters[index].sectionButtons.ForEach(x => x.SetActive(true));
            UpdateButtonPosition();
        }
    }

    public void CloseSections(int index)
    {
        ResetSelectionButtons(index);
        UpdateButtonPosition();
    }
    // Used by chapter selection buttons
    public void GotoChapter_Button(int index)
    {
        GotoChapter(index);
    }

    /// <summary>
    /// resetPos false keeps _chapterPosition, which BackToIndex uses to return to where the reader
    /// left the chapter. Out-of-range indices change nothing but the reset position, which is how
    /// GotoChapter(-1) from BackToIndex becomes a no-op.
    /// </summary>
    public void GotoChapter(int index, bool resetPos = true)
    {
        if(resetPos)
        {
            _chapterPosition = 0f;
        }
        
        if(index < _chapters.Count && index > -1)
        {

            // Saves the current position if the current panel is the index
            if(nest.activeSelf)
            {
                _indexButton.transform.GetChild(0).GetComponent<UILabel>().text = Language.Get("Handbook_IndexButton", _sheet);
                _indexButton.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
                // The index scroll is saved only when leaving the index, so moving from chapter to
                // chapter keeps the index position.
                _indexPosition = _slider.value;
            }
            
            // Makes the last chapter's GameObject inactive so the first check works
            // The first check sees if the clicked chapter is the same as the current
            // If it is, we don't want it to go up/back to the top again, which this chapter would do
            DisableLastChapter(_currentIndex);
            _currentIndex = index;

            // The arrows are greyed at the first and last chapter. Their sprite names are the
            // state that NextPage and PreviousPage check.
            if(index == 0)
            {
                _previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
            }
            else
            {
                _previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left";
            }

            if(index == _chapters.Count - 1)
            {
                _nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
            }
            else
            {
                _nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right";
            }

            nest.SetActive(false);
            content.gameObject.SetActive(true);

            title.text = _chapters[index].name;
            _chapters[index].chapterGameObject.SetActive(true);

            // The slider is set after the chapter is activated, one frame later, through the
            // coroutine.
            StartCoroutine(SetSliderValue(_chapterPosition));
        }
    }
    

    // Opens a chapter and scrolls to one of its sections
    public void GotoSection(int chapterIndex, int sectionIndex)
    {
        if(chapterIndex < _chapters.Count && chapterIndex > -1)
        {
            // Saves the current position if the current panel is the index
            if(nest.activeSelf)
            {
                _indexButton.transform.GetChild(0).GetComponent<UILabel>().text = Language.Get("Handbook_IndexButton", _sheet);
                _indexButton.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
                _indexPosition = _slider.value;
            }
            
            // Makes the last chapter's GameObject inactive so the first check works
            // The first check sees if the clicked chapter is the same as the current
            // If it is, we don't want it to go up/back to the top again, which this chapter would do
            DisableLastChapter(_currentIndex);
            _currentIndex = chapterIndex;

            if(chapterIndex == 0)
            {
                _previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
            }
            else
            {
                _previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left";
            }

            if(chapterIndex == _chapters.Count - 1)
            {
                _nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
            }
            else
            {
                _nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right";
            }

            nest.SetActive(false);
            content.gameObject.SetActive(true);

            title.text = _chapters[chapterIndex].name;
            _chapters[chapterIndex].chapterGameObject.SetActive(true);

            // calculate the y position of the title
            float y = Mathf.Abs(_chapters[chapterIndex].sections[sectionIndex].titleLabel.transform.localPosition.y / _chapters[chapterIndex].size.y);

            // if attempting to go to the last section...
            if(sectionIndex == _chapters[chapterIndex].sections.Count - 1)
            {
                // just go to the bottom
                y = 1f;
            }

            StartCoroutine(SetSliderValue(y));

            // Covers the case where the target value is 0, since the slider then doesn't change
            // and the view isn't reset.
            StartCoroutine(CheckIfValueZero());
        }
    }

    /// <summary>
    /// The slider and scroll view are reset before deactivation, which also runs OnDisable, and the
    /// screen manager is then told to go back.
    /// </summary>
    public void Close()
    {
		_slider.value = 0f;
		_scrollView.ResetPosition();
        gameObject.SetActive(false);
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }

    public void DisableLastChapter(int index)
    {
        if(index > -1 && index < _chapters.Count)
        {
            _chapters[index].chapterGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Acts only while the arrow shows its enabled sprite, so it does nothing in the index view or
    /// on the last chapter.
    /// </summary>
    public void NextPage()
    {
        if(_nextButton.GetComponent<UISprite>().spriteName == "phb_arrow_right")
        {
            _chapterPosition = 0f;
            GotoChapter(_currentIndex + 1);            
        }
    }

    public void PreviousPage()
    {
       if(_previousButton.GetComponent<UISprite>().spriteName == "phb_arrow_left")
        {
            _chapterPosition = 0f;
            GotoChapter(_currentIndex - 1);            
        } 
    }

    /// <summary>
    /// Toggles between the views. From a chapter it saves the scroll position and shows the index.
    /// From the index it reopens _currentIndex at the saved position, which does nothing if no
    /// chapter was opened.
    /// </summary>
    public void BackToIndex()
    {
        // Save current position
        if(!nest.activeSelf)
        {
            _chapterPosition = _slider.value;
            title.text = Language.Get("Handbook_Title", _sheet);
            _indexButton.transform.GetChild(0).GetComponent<UILabel>().text = Language.Get("Handbook_BackButton", _sheet);
            _previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
            _nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";

            nest.SetActive(true);
            content.gameObject.SetActive(false);

            //Go back to position of the index
            StartCoroutine(SetSliderValue(_indexPosition));
        }
        else
        {
            GotoChapter(_currentIndex, false);
        }
    }


    // Updates the position of the Chapter and Section buttons in the index
    private void UpdateButtonPosition(bool checkIfAtStart = true)
    {
        int i = 0;
        for (int b = 0; b < _chapterButtons.Count; b++)
        {
            _chapterButtons[b].transform.localPosition = new Vector3(0f, nest.transform.position.y - (i * 22), 0f);

            i++;

            if (_chapters[b].sectionButtons != null && _chapters[b].sectionButtons.Count > 0)
            {
                for (int s = 0; s < _chapters[b].sectionButtons.Count; s++)
                {
                    if(_chapters[b].sectionButtons[s].activeSelf)
                    {
                        _chapters[b].sectionButtons[s].transform.localPosition = new Vector3(0f, nest.transform.position.y - (i * 22), 0f);
                        i++;
                    }
                }
            }
        }
        if(checkIfAtStart)
        {
            StartCoroutine(CheckIfValueZero());
        }
    }
 
    // After you go to one section, we must update the slider value to the new position
    private IEnumerator SetSliderValue(float value)
    {
        //We must wait 1 frame so the dragging doesn't stop the slider from refreshing
        yield return new WaitForEndOfFrame();
		_scrollView.ResetPosition();
        _slider.value = value;
        _slider.ForceUpdate();
        _scrollView.UpdatePosition();
    }

    // If we were trying to go to 0 all along, it would have stopped at the first frame since its value hasn't been updated, we check that
    private IEnumerator CheckIfValueZero()
    {

        yield return new WaitForEndOfFrame();
		if (_slider.value == 0f)
			_scrollView.ResetPosition();
    }

    /// <summary>
    /// All buttons start at one position and their labels are shifted 20 units left.
    /// UpdateButtonPosition lays them out later. Both indicator children start hidden.
    /// </summary>
    private void PopulateButtons()
    {
        _chapterButtons = new List<GameObject>();

        int i = 0;
        foreach (var chapter in _chapters)
        {
            // Creates chapter button for each chapter
            GameObject tempButton = (GameObject)GameObject.Instantiate(_chapterButtonPrefab);
            tempButton.transform.parent = nest.transform;
            tempButton.transform.localScale = Vector3.one;
            tempButton.transform.localPosition = new Vector3(0f, nest.transform.position.y - 22, 0f);
            tempButton.transform.GetChild(0).GetComponent<UILabel>().text = chapter.name;
            tempButton.transform.GetChild(0).localPosition -= new Vector3(20f, 0f, 0f);
            tempButton.transform.GetChild(1).gameObject.SetActive(false);
            tempButton.transform.GetChild(2).gameObject.SetActive(false);
            // A separate copy of i is made for each button, and it is passed to SetClickDelegate
            // as the argument for GotoChapter_Button.
            int c = i;

            // On click, goes to its chapter
            tempButton.GetComponent<JalririaSimpleButton>().SetClickDelegate("GotoChapter_Button", this, c);
            _chapterButtons.Add(tempButton);
            i++;
        }
    }

    // Creates the title and content of each chapter, sets their parent to the scrollview, calculates and sets their size
    private void PopulatePHB()
    {

        title.text = Language.Get("Handbook_Title", _sheet);
        _chapters = new List<PHBChapter>();
        // Heh, yes, I use the same mechanic as before as well, but this time with I18n
        if(!Language.Get("Handbook_Chapter_1", _sheet).Contains("#!#"))
        {
            int i = 1;
            while (true)
            {
                string chapterKey = "Handbook_Chapter_" + i;
                if( Language.Get(chapterKey, _sheet).Contains("#!#") )
                {
                    break;
                }
                
                PHBChapter chapter = new PHBChapter();
                // Example: the third chapter whose text is "Combat" is named "3. Combat". That
                // name also names its GameObject and is shown as the header.
                chapter.name = i + ". " + Language.Get(chapterKey, _sheet);
                chapter.chapterGameObject = new GameObject(chapter.name);
                chapter.chapterGameObject.transform.parent = content.transform;
                chapter.chapterGameObject.transform.localScale = Vector3.one;
                chapter.chapterGameObject.transform.localPosition = Vector3.zero;

                if(!Language.Get(chapterKey + "_Panel", _sheet).Contains("#!#"))
                {
                    chapter.panel = Language.Get(chapterKey + "_Panel", _sheet);
                }
                else
                {
                    chapter.panel = string.Empty;
                }

                int s = 1;
                chapter.sections = new List<PHBSection>();
                while (true)
                {
                    string sectionKey = chapterKey + "_Section_" + s;
                    if( Language.Get(sectionKey, _sheet).Contains("#!#") )
                    {
                        break;
                    }
                    
                    PHBSection section = new PHBSection();
                    section.name = string.Empty;

                    // If first section, add a line break before the title to avoid title being cut off by scroll
                    if(s == 1)
                    {
                        section.name = "\n";
                    }

                    section.name += Language.Get(sectionKey, _sheet);

                    // After each section, add a line break
                    section.name += "\n";

                    int c = 1;
                    while (true)
                    {
                        if( Language.Get(sectionKey + "_Content_" + c, _sheet).Contains("#!#") )
                        {
                            break;
                        }
                        
                        // Each content entry becomes one paragraph: "[newline]" turns into a line
                        // break, and entries are separated by a blank line.
                        section.content += Language.Get(sectionKey + "_Content_" + c, _sheet).Replace("[newline]", "\n");
                        section.content += "\n\n";
                        c++;
                        
                    }

                    // The title and content labels start at the chapter origin; PositionPHB stacks
                    // them later.
                    GameObject titleText = (GameObject)GameObject.Instantiate(_titleTextPrefab);
                    titleText.transform.parent = chapter.chapterGameObject.transform;
                    titleText.transform.localScale = Vector3.one;
                    titleText.transform.localPosition = Vector3.zero;

                    GameObject contentText = (GameObject)GameObject.Instantiate(_contentTextPrefab);
                    contentText.transform.parent = chapter.chapterGameObject.transform;
                    contentText.transform.localScale = Vector3.one;
                    contentText.transform.localPosition = Vector3.zero;
                    section.titleLabel = titleText.GetComponent<UILabel>();
                    section.contentLabel = contentText.GetComponent<UILabel>();
                    section.titleLabel.text = section.name;
                    section.contentLabel.text = section.content;

                    chapter.sections.Add(section);
                    s++;
                }
                
                // An invisible draggable widget is anchored from the first section's title to the
                // last section's content and is as wide as the scroll panel, so dragging anywhere
                // over the chapter scrolls it.
                UIWidget dragObjectWidget = NGUITools.AddChild<UIWidget>(chapter.chapterGameObject);
                dragObjectWidget.gameObject.name = "DragObject";
                dragObjectWidget.pivot = UIWidget.Pivot.Top;
                dragObjectWidget.autoResizeBoxCollider = true;
                dragObjectWidget.gameObject.AddComponent<UIDragScrollView>().scrollView = _scrollView;
                dragObjectWidget.gameObject.AddComponent<BoxCollider>();
                
                UIWidget top = chapter.sections[0].titleLabel;
                UIWidget bottom = chapter.sections[chapter.sections.Count - 1].contentLabel;

                dragObjectWidget.width = (int)_scrollView.gameObject.GetComponent<UIPanel>().width;
                dragObjectWidget.topAnchor.target = top.transform;
                dragObjectWidget.bottomAnchor.target = bottom.transform;
                // Chapters stay inactive until GotoChapter or GotoSection activates one.
                chapter.chapterGameObject.SetActive(false);

                _chapters.Add(chapter);
                i++;
            }
        }
    }

    // Calculates and positions the title and contents of each chapter
    private void PositionPHB()
    {
        // Each section's content sits directly under its title's bounds, and the next title under
        // that content. The final bottom y becomes chapter.size, which GotoSection divides by. The
        // chapter is active only while it is measured.
        foreach (var chapter in _chapters)
        {

            Vector3 originalPosition = Vector3.zero;
            chapter.chapterGameObject.SetActive(true);
            foreach (var section in chapter.sections)
            {
                section.titleLabel.transform.localPosition = originalPosition;
                section.contentLabel.transform.localPosition = new Vector3(0f, section.titleLabel.CalculateBounds(section.titleLabel.transform.parent).min.y, 0f);
                originalPosition = new Vector3(0f, section.contentLabel.CalculateBounds(section.contentLabel.transform.parent).min.y, 0f);
            }
            chapter.size = originalPosition;
            chapter.chapterGameObject.SetActive(false);
        }
    }

    // Scrolls with the controller and moves through the handbook chapter by chapter
    public void Update()
    {
        // Controller scrolling and bumper paging work only while the handbook is the current panel
        // state.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Handbook)
        {	
            Helper.ControllerScroll(_scrollView, false, true);

            if(InputManager.ActiveDevice.LeftBumper.WasReleased)
            {
                PreviousPage();
            }

            if(InputManager.ActiveDevice.RightBumper.WasReleased)
            {
                NextPage();
            }
        }
    }
    
    public string CurrentPage()
    {
        // Returns "chapter-section". The section is reported only when the open chapter is the
        // requested one. Example: opening from the Inventory gives "2-5", and after moving to the
        // next chapter it gives "3-0".
        return string.Format("{0}-{1}", _currentIndex, _currentIndex == _chapterIndexSet ? _sectionIndexSet : 0);
    }
}
