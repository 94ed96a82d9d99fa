/*
 * Runs the pre-battle setup screen for the current place. On enable it loads the place's monsters
 * sorted by level, picks which one to preview and adds earlier picks back into the monster
 * manager. Browsing, adding and removing all end in UpdateStats, which refreshes the preview,
 * quest hint, buttons and difficulty bar. _addedMonsters holds indices into placeMonsters, so the
 * list must be loaded and sorted the same way before those indices are replayed. While
 * _showingMonsterManual is set, OnDisable skips Cancel, and the next OnEnable keeps the previewed
 * index.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class BattleScreen : MonoBehaviour {
    /// <summary>
    /// Monsters of the current place, reloaded and sorted by ascending level on each enable;
    /// _monsterIndex and _addedMonsters index into it.
    /// </summary>
    public List<Character> placeMonsters;
    public UILabel monsterName;
    public UILabel monsterLevel;
    public UILabel monsterSize;
    public UILabel monsterDescription;
    public UISprite monsterSprite;
    public UISlider difficultyBar;
    public GameObject messageRemove;
    public GameObject nextMonsterArrow;
    public GameObject previousMonsterArrow;
    public UISprite questIcon;
    public UILabel questLabel;
    /// <summary>
    /// Atlas sprite width and height limits; a sprite below both is previewed at 1.5 scale.
    /// </summary>
    public Vector2 scaleUpLimit;

    [SerializeField]
    JalririaSimpleButton _startBattleBtn;
    [SerializeField]
    JalririaSimpleButton _addMonsterButton;

    /// <summary>
    /// Indices into placeMonsters of the player's picks, kept across disables so OnEnable can add
    /// them again. StartBattle and Cancel clear it. Repeats are allowed because AddMonster appends
    /// the current index every time.
    /// </summary>
    List<int> _addedMonsters = new List<int>();

    bool _showingMonsterManual;
    int _monsterIndex;

    void OnEnable() {
        // The manager is emptied first, so only the picks replayed below end up in the group.
        GameManager.Instance.monsterManager.Reset();
        Place _place = GameManager.Instance.placeGO.GetComponent<Place>();
        if (_place == null) {
            return;
        }
        placeMonsters = _place.GetMonsters();
        // order by level from lowest to highest
        placeMonsters.Sort(
            delegate (Character x, Character y) {
                // Subtraction orders by level, e.g. levels 3 and 7 give -4, so the level 3 monster
                // comes first.
                return x.Level -y.Level;
            });

        // A place with no monsters cannot be battled, so the setup is cancelled.
        if( placeMonsters.Count == 0 ){
            Cancel();
            return;
        }

        if( !_showingMonsterManual ){
            _monsterIndex = 0;
            Quest _currentQuest = GameManager.Instance.CurrentQuest;

            // Only a quest at its destination that has a monster or is a Collect quest moves the
            // starting preview. Otherwise the lowest-level monster is shown.
            bool _questAtDestination = _currentQuest != null && _currentQuest.IsAtDestination &&
                                       ( _currentQuest.hasMonster || _currentQuest.questType == QuestType.Collect );
            if( _questAtDestination ){
                // Find the index of the monster for the quest
                for( int i = 0 ; i < placeMonsters.Count ; i++ ){
                    Character _monster = placeMonsters[i];
                    // Matching is by name, against the quest's monster or, for Collect quests, the
                    // first entry of monstersThatDrop. The first match wins, and with no match the
                    // index stays 0.
                    if( ( _currentQuest.hasMonster && _monster.name == _currentQuest.monster.name ) ||
                        ( _currentQuest.questType == QuestType.Collect && _monster.name == _currentQuest.monstersThatDrop[0] ) ){
                        _monsterIndex = i;
                        break;
                    }
                }
            }
        }
        // Cleared after use, so only the first enable after the bestiary keeps the old index.
        _showingMonsterManual = false;
        nextMonsterArrow.SetActive( placeMonsters.Count > 1 );
        previousMonsterArrow.SetActive( placeMonsters.Count > 1 );

        // Add the monsters chosen for the battle from the last time the user entered this screen
        if( _addedMonsters.Count > 0 ){
            foreach( int index in _addedMonsters ){
                // Indices are replayed in the order they were added and assume the same sorted
                // list as the earlier visit.
                GameManager.Instance.monsterManager.AddMonster( placeMonsters[index] );
                GameManager.Instance.monsterManager.UpdateAllPositions( true );
                UpdateStats();
            }
        }

        // Runs even when nothing was replayed, so the view always matches the current selection.
        UpdateStats();
    }

    /// <summary>
    /// The index is a position in _addedMonsters (the order of picking), not in placeMonsters. An
    /// out-of-range index leaves the list unchanged. Only the list and the view are changed here.
    /// </summary>
    public void RemoveMonster(int index) {
        if( index < _addedMonsters.Count ){
            _addedMonsters.RemoveAt( index );
        }

        UpdateStats();
    }

    void UpdateStats() {
        GameManager.Instance.monsterManager.UpdateAllPositions( true );

        // Both bar colors are reset to difficulty 0 before UpdateDifficulty recolors them.
        ResetDifficulty();
        UpdateDifficulty();

        MonsterCharacter monster = placeMonsters[_monsterIndex] as MonsterCharacter;
        Quest _currentQuest = GameManager.Instance.CurrentQuest;

        // The hint stays only when the previewed monster is the Slay target (names compared
        // case-insensitively) or the first drop source of a Collect quest. Any other case turns
        // the flag back off.
        bool _questAtDestination = _currentQuest != null && _currentQuest.IsAtDestination;
        if( _questAtDestination ){
            bool _isKillQuest = ( _currentQuest.questType == QuestType.Slay ) && _currentQuest.what.ToLower() == monster.name.ToLower();
            bool _isCollectQuest = ( _currentQuest.questType == QuestType.Collect ) && _currentQuest.monstersThatDrop[0] == monster.name;

            if( _isKillQuest ){
                questLabel.text = string.Format( Language.Get( "Quest_Slay_Text", "DynamicDescriptions" ),
                                GameManager.Instance.CurrentQuest.CurrentHowMany, GameManager.Instance.CurrentQuest.howMany );
            } else if( _isCollectQuest ){
                questLabel.text = Language.Get( "Quest_Collect_Text", "DynamicDescriptions" );
            } else {
                _questAtDestination = false;
            }
        }

        questIcon.gameObject.SetActive( _questAtDestination );
        questLabel.gameObject.SetActive( _questAtDestination );

        monsterName.text = monster.CharacterName( 1 );
        // Monsters with scaleMonsterLevel show the game's level average instead of their own
        // level.
        if( monster.scaleMonsterLevel ){
            monsterLevel.text = GameManager.Instance.levelAvg.ToString();
        } else {
            monsterLevel.text = monster.Level.ToString();
        }
        monsterSize.text = monster.enemySize.ToString();
        monsterDescription.text = string.Empty;

        // The preview borrows the atlas of the monster's child named "sprite" and shows its first
        // idle frame.
        monsterSprite.atlas = monster.transform.FindChild( "sprite" ).GetComponent<UISprite>().atlas;
        monsterSprite.spriteName = monster.SpriteName + "-idle-1";

        monsterSprite.MakePixelPerfect();
        UISpriteData _atlasSprite = monsterSprite.GetAtlasSprite();
        // for small sprites gets increased by 150%

        bool _smallEnoughToScaleUp = _atlasSprite.width < scaleUpLimit.x && _atlasSprite.height < scaleUpLimit.y;

        // E.g. with scaleUpLimit (64, 64), a 40x50 sprite is scaled to 1.5, while a 40x70 one
        // stays at 1.
        monsterSprite.transform.localScale = !_smallEnoughToScaleUp ? Vector3.one : new Vector3( 1.5f, 1.5f, 1.5f );
        monsterSprite.transform.localPosition = new Vector3( -42 + monster.BattleScreenOffset.x, -193 + monster.BattleScreenOffset.y, 0 );

        // Add follows the manager's CanAddMonster check. Start needs at least one monster in the
        // group and one living player.
        _addMonsterButton.IsEnabled = GameManager.Instance.monsterManager.CanAddMonster( monster, true );
        _startBattleBtn.IsEnabled = GameManager.Instance.monsterManager.MonstersAlive > 0 && GameManager.Instance.PlayersAlive() > 0;

        // message
        if( GameManager.Instance.monsterManager.MonstersAlive == 0 && messageRemove.activeSelf ){
            messageRemove.SetActive( false );
        } else if( GameManager.Instance.monsterManager.MonstersAlive != 0 && !messageRemove.activeSelf ){
            messageRemove.SetActive( true );
        }
    }

    public void NextMonster() {
        // Mathf.Repeat wraps the index, e.g. with 4 monsters index 3 goes to 0. RoundToInt turns
        // the float back into an int.
        _monsterIndex = Mathf.RoundToInt( Mathf.Repeat( ( _monsterIndex + 1 ), placeMonsters.Count ) );
        UpdateStats();
    }

    public void PreviousMonster() {
        // Going back from 0 with 4 monsters gives Repeat(-1, 4) = 3, the last monster.
        _monsterIndex = Mathf.RoundToInt( Mathf.Repeat( ( _monsterIndex - 1 ), placeMonsters.Count ) );
        UpdateStats();
    }

    void Update() {
        if( ScreenHelper.Instance.CurrentPanelState == PanelStates.CreateBattleMenu ){
            if( InputManager.ActiveDevice.LeftBumper.WasReleased ){
                NextMonster();
            }

            if( InputManager.ActiveDevice.RightBumper.WasReleased ){
                PreviousMonster();
            }

            if( InputManager.ActiveDevice.Action3.WasReleased ){
                StartBattle();
            }

            if( InputManager.ActiveDevice.Action4.WasReleased ){
                AddMonster();
            }
        }
    }

    public void StartBattle() {
        // Picks are cleared whether or not the battle starts, so the next visit begins with an
        // empty group.
        _addedMonsters.Clear();

        if( GameManager.Instance.monsterManager.MonstersAlive > 0 && GameManager.Instance.PlayersAlive() > 0 ){
            // A bar value above 0.5 picks a hard-battle chat line, otherwise an easy one.
            if( difficultyBar.value > 0.5f ){
                ChatManager.Instance.RandomChat( ChatCategory.BattleIsHard );
            } else {
                ChatManager.Instance.RandomChat( ChatCategory.BattlePeaceOfCake );
            }

            StatsCenter.CreatedBattle();
            BattleManager.Instance.StartBattle();
        }
    }

    /// <summary>
    /// Sets the flag before the panel change, so a disable during it keeps the group. The bestiary
    /// opens at the same index.
    /// </summary>
    public void ShowMonsterManual() {
        _showingMonsterManual = true;
        ScreenHelper.Instance.Trigger( PanelStates.Bestiary );
        FindObjectOfType<MonsterManualScreen>().Init( _monsterIndex );
    }

    void OnDisable() {
        if( !MasterManager.Instance.IsInBattleMode && !_showingMonsterManual ){
            Cancel();
        }
    }

    public void Cancel() {
        GameManager.Instance.monsterManager.Reset();
        _addedMonsters.Clear();

        // Only navigates when this menu is still the current panel.
        if( ScreenHelper.Instance.CurrentPanelState == PanelStates.CreateBattleMenu ){
            ScreenHelper.Instance.Trigger( PanelStates.DungeonMasterMenu );
        }
    }

    public void AddMonster() {
        GameManager.Instance.monsterManager.AddMonster( placeMonsters[_monsterIndex] );
        GameManager.Instance.monsterManager.UpdateAllPositions( true );
        _addedMonsters.Add( _monsterIndex );
        UpdateStats();
    }

    /// <summary>
    /// Computes two difficulties. One is for the current group. The other previews the effect of
    /// adding the shown monster, with its power summed in and the count raised by one. The bar fill
    /// animates to the first value, and the background is tinted by the second.
    /// </summary>
    public void UpdateDifficulty() {
        float monsterPower = GameManager.Instance.GetMonsterPowerLevel();
        float playerPower = GameManager.Instance.GetPartyPowerLevel();
        int monsterCount = GameManager.Instance.monsterManager.MonstersAlive;
        int playerCount = GameManager.Instance.GetAlivePlayers().Count;

        float currentDifficulty = GameManager.Instance.GetBattleDifficulty( monsterPower, playerPower, monsterCount );
        monsterPower += placeMonsters[_monsterIndex].PowerLevel;
        monsterCount++;
        float tempDifficulty = GameManager.Instance.GetBattleDifficulty( monsterPower, playerPower, monsterCount );

        // Keeps the bar from reading fully empty or full, e.g. 1.3 shows as 0.98. The preview
        // value is not clamped.
        currentDifficulty = Mathf.Clamp( currentDifficulty, 0.02f, 0.98f );

        // iTween calls TweenDifficultyBarCurrent by name on this GameObject during the 0.2 second
        // tween.
        iTween.ValueTo(gameObject, iTween.Hash(
                "from", difficultyBar.value,
                "to", currentDifficulty,
                "time", 0.2f,
                "onupdate", "TweenDifficultyBarCurrent",
                "easetype", iTween.EaseType.spring));

        UpdateDifficultyBarColor( difficultyBar.foregroundWidget.GetComponent<UISprite>(), currentDifficulty );
        UpdateDifficultyBarColor( difficultyBar.backgroundWidget.GetComponent<UISprite>(), tempDifficulty );
    }

    void ResetDifficulty() {
        UpdateDifficultyBarColor( difficultyBar.foregroundWidget.GetComponent<UISprite>(), 0f );
        UpdateDifficultyBarColor( difficultyBar.backgroundWidget.GetComponent<UISprite>(), 0f );
    }

    /// <summary>
    /// Blends green to yellow over 0 to 0.5 and yellow to the fixed end color over 0.5 to 1. E.g.
    /// 0.25 is halfway between green and yellow, and 0.75 is halfway between yellow and the end
    /// color.
    /// </summary>
    void UpdateDifficultyBarColor(UISprite sprite, float difficulty) {
        if( difficulty <= 0.5f ){
            sprite.color = Color.Lerp( Color.green, Color.yellow, difficulty / 0.5f );
        } else {
            sprite.color = Color.Lerp( Color.yellow, new Color( 0.84f, 0.16f, 0.10f ), ( difficulty - 0.5f ) / 0.5f );
        }
    }

    /// <summary>
    /// Called by name from the iTween hash, so renaming it stops the bar animation.
    /// </summary>
    void TweenDifficultyBarCurrent(float value) {
        difficultyBar.value = value;
    }
}
