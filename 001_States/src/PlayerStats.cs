/*
 * Drives a character sheet panel for one selected character. It fills the experience, health and
 * magic bars, the stat labels, the skill buttons and the skill description area. SetCharacter
 * stores the character and rebuilds everything through UpdateStats, and Update refreshes the bars
 * every frame, rebuilding again when the character's level changes. The skill list is ordered with
 * the class passive at index 0, the race passive at 1 and the character's own skills from 2, and
 * the skill buttons share that order. SelectSkill and ShowDescription switch the description area
 * between a skill and another sheet element, and UpgradeSkill raises a skill's level after the
 * player confirms in a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    /// <summary>
    /// SelectSkill picks between these description backgrounds depending on whether the selected
    /// skill can be upgraded, which holds for index 2 and up.
    /// </summary>
    const string skillDescriptionBgNoUpgrade = "characterwindow_description";
    const string skillDescriptionBgUpgrade = "characterwindow_description_with_upgrade";
    /// <summary>
    /// Local X positions for the cost holder; the "with upgrade" value is used whenever the
    /// character sheet panel is the current panel.
    /// </summary>
    const int skillCostXWithoutUpgrade = 78;
    const int skillCostXWithUpgrade = 46;

    public UISlider barExperience;
    public UISlider barHealth;
    public UISlider barMagic;
    public UILabel bodyLabel;
	public UILabel sensesLabel;
    public UILabel mindLabel;
    public UILabel attackLabel;
    public UILabel healthLabel;
    public UILabel magicLabel;
    public UILabel aggroLabel;
    public UILabel initiativeLabel;
    public UILabel criticalLabel;
    public UILabel damageResistanceLabel;

    /// <summary>
    /// Element 0 is highlighted whenever skill points are available, and element i + 1 belongs to
    /// the i-th class skill, so the list needs one entry more than the class has skills.
    /// </summary>
    public List<GameObject> availableSkillPointsGos;
    public UILabel availableSkillPointsLabel;

    [SerializeField]
    private JalririaSimpleButton _upgradeSkillButton;

    public UILabel skillNameLabel;
    public UILabel skillDescriptionLabel;
    public UISprite skillDescriptionBg;
    public GameObject skillCostHolder;
    public UILabel skillCost;

    /// <summary>
    /// Must follow the _skills order: class passive, race passive, then the character's skills.
    /// </summary>
    public List<SlotRefHelper> skillsBtns;

    public Transform selectedSkillArrow;
    public UISprite charSprite;

    public UISpriteAnimation bodyExplosion;
	public UISpriteAnimation sensesExplosion;
    public UISpriteAnimation mindExplosion;
    
    /// <summary>
    /// Rebuilt on every UpdateStats call, so indices stay in step with the character's current
    /// skills.
    /// </summary>
    private List<Skill> _skills;
    private Character _charSelected;
    /// <summary>
    /// Level seen at the last rebuild; Update compares it with the current level to detect a
    /// level-up.
    /// </summary>
    private int lastLevel;
    /// <summary>
    /// Index into both _skills and skillsBtns; ClearSelectedSkill sets it to -1 while a non-skill
    /// description is shown.
    /// </summary>
    private int _selectedSkill = 0;

    void OnDisable()
    {
        bodyExplosion.GetComponent<UISprite>().alpha = 0.0f;
		sensesExplosion.GetComponent<UISprite>().alpha = 0.0f;
        mindExplosion.GetComponent<UISprite>().alpha = 0.0f;
    }

    void Update()
    {
        // Nothing is drawn until SetCharacter has supplied a character.
        if (_charSelected == null) return;

        // Fraction of the way to the next level, e.g. 150 experience with 300 needed gives 0.5;
        // ForceUpdate applies the value in the same frame.
        barExperience.value = _charSelected.experience / (float)Helper.ExpToNextLevel(_charSelected.Level);
        barExperience.ForceUpdate();
        barHealth.value = (float)_charSelected.hp / (float)_charSelected.maxHP;
        barHealth.ForceUpdate();
        // Characters with no magic pool get an empty bar, which also avoids dividing by zero.
        if (_charSelected.maxMP > 0)
        {
            barMagic.value = (float)_charSelected.mp / (float)_charSelected.maxMP;
        }
        else
        {
            barMagic.value = 0.0f;
        }
        barMagic.ForceUpdate();

        if (lastLevel != _charSelected.Level)
        {
            // A level change found here rebuilds the sheet, keeping the current selection and
            // playing no effects.
            UpdateStats(-1, false);
        }

        UpdateHealthText();
        UpdateMpText();
    }

    public void SetCharacter(Character character, bool visualFX)
    {
        // A null character is ignored and the previous one stays on screen.
        if(character == null) return;
        
        _charSelected = character;

        UpdateStats(-1, visualFX);
    }

    public void UpdateHealthText()
    {
        healthLabel.text = _charSelected.hp + " / " + _charSelected.maxHP.ToString();
    }

    public void UpdateMpText()
    {
        if (_charSelected.maxMP > 0)
        {
            magicLabel.text = _charSelected.mp + " / " + _charSelected.maxMP.ToString();
        }
        else
        {
            // Without a magic pool only the maximum is shown, e.g. "0", rather than a "current /
            // max" pair.
            magicLabel.text = _charSelected.maxMP.ToString();
        }
    }

    private void UpdateStats(int skillIndex, bool visualFX)
    {
        // -1 means "keep the current selection"; Mathf.Max turns a cleared selection of -1 into 0,
        // the class passive.
        if (skillIndex == -1) skillIndex = Mathf.Max(_selectedSkill, 0);

		_charSelected.levelUpNotice = false;
        lastLevel = _charSelected.Level;

        _skills = new List<Skill>();
        _skills.Add(_charSelected.passiveSkill);
        _skills.Add(_charSelected.passiveRaceSkill);
        _skills.AddRange(_charSelected.skills);

        int i;
        // Stops at the shorter of the two lists, so buttons beyond the skill count keep whatever
        // sprite they had.
        for (i = 0; i < skillsBtns.Count && i < _skills.Count; i++)
        {
            UISpriteAnimation spriteAnimation = skillsBtns[i].foreground.GetComponent<UISpriteAnimation>();
            // Animated buttons are stopped and get the skill image as both frame prefix and
            // sprite, because UpdateSkillButton later derives frame names from the sprite name.
            if (spriteAnimation != null)
            {
                spriteAnimation.enabled = false;
                spriteAnimation.namePrefix = _skills[i].image;
                skillsBtns[i].foreground.spriteName = _skills[i].image;
                skillsBtns[i].foreground.MakePixelPerfect();
            }
            else
            {
                skillsBtns[i].foreground.spriteName = _skills[i].image;
            }
        }

        for(int j = 0; j < skillsBtns.Count; j++)
        {
            // Level numbers appear only on active-skill buttons (index 2 and up) while the
            // character sheet panel is current; every other button gets an empty label.
            if (j > 1 && ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet)
            {
                UILabel labelLevel = skillsBtns[j].label;
                if (labelLevel != null && _skills.Count > j) labelLevel.text = _skills[j].Level.ToString();
            }
            else
            {
                skillsBtns[j].label.text = string.Empty;
            }
        }

        // Runs after the button sprites are set, because GetSkillSprite reads the foreground
        // sprite names just assigned.
        SelectSkill(skillIndex);

        // Maximum health and magic are recomputed before the bars and labels below read them.
        _charSelected.UpdateMaxHP();
        _charSelected.UpdateMaxMP();

        // The explosion only replays when the displayed value actually changes and effects were
        // requested.
        SetMajorStatText(bodyLabel, _charSelected.bodytotal.ToString(), bodyExplosion, visualFX);
		SetMajorStatText(sensesLabel, _charSelected.sensestotal.ToString(), sensesExplosion, visualFX);
        SetMajorStatText(mindLabel, _charSelected.mindtotal.ToString(), mindExplosion, visualFX);

        barExperience.value = _charSelected.experience / (float)Helper.ExpToNextLevel(_charSelected.Level);
        barExperience.ForceUpdate();
        barHealth.value = (float)_charSelected.hp / (float)_charSelected.maxHP;
        barHealth.ForceUpdate();
        if (_charSelected.maxMP > 0)
        {
            barMagic.value = (float)_charSelected.mp / (float)_charSelected.maxMP;
        }
        else
        {
            barMagic.value = 0.0f;
        }
        barMagic.ForceUpdate();

        attackLabel.text = _charSelected.AttackMin + "-" + _charSelected.AttackMax;
        UpdateHealthText();
        UpdateMpText();

        if (_charSelected.isDead)
        {
            // A dead character shows 0% exposure whatever its aggro is.
            aggroLabel.text = string.Format("{0} ({1}%)", _charSelected.aggro, 0);
        }
        else
        {
            // Exposure is a fraction that is scaled to a percentage and rounded by the "0" format,
            // e.g. 0.256 shows as "26".
            var aggroPercent = Helper.Exposure(_charSelected.aggro) * 100f;
            aggroLabel.text = string.Format("{0} ({1}%)", _charSelected.aggro, aggroPercent.ToString("0"));
        }

        initiativeLabel.text = _charSelected.initiative.ToString();

        criticalLabel.text = _charSelected.CriticalChance.ToString() + "%";
        damageResistanceLabel.text = _charSelected.ResistDamage.ToString();

        // Sprite names are the character's sprite name in lower case without spaces, e.g. "Dark
        // Elf" becomes "darkelf".
        charSprite.spriteName = _charSelected.SpriteName.ToLower().Replace(" ", string.Empty);
        charSprite.MakePixelPerfect();
    }

    /// <summary>
    /// Compares against the label's current text, so the same total twice in a row does not restart
    /// the explosion.
    /// </summary>
    private void SetMajorStatText(UILabel statLabel, string newTotal, UISpriteAnimation explosion, bool visualFX)
    {
        if (statLabel.text != newTotal)
        {
            statLabel.text = newTotal;
            if (visualFX)
            {
                explosion.ResetToBeginning();
            }
        }
    }

    /// <summary>
    /// Builds either an animation prefix or a still frame name from the current foreground sprite.
    /// A name with a dash is cut after its first dash, e.g. "fire-3" gives "fire-" when animated
    /// and "fire-1" when still; a name without a dash gets "-" appended when animated and is kept
    /// unchanged otherwise.
    /// </summary>
    private string GetSkillSprite(SlotRefHelper button, bool animated)
    {
        string currentSprite = button.foreground.spriteName;
        string returnSprite = string.Empty;
        if (currentSprite.Contains("-"))
        {
            if (animated)
            {
                returnSprite = currentSprite.Substring(0, currentSprite.IndexOf("-")+1);
            }
            else
            {
                returnSprite = currentSprite.Substring(0, currentSprite.IndexOf("-")+1) + "1";
            }
        }
        else
        {
            if (animated)
            {
                returnSprite = currentSprite + "-";
            }
            else
            {
                returnSprite = currentSprite;
            }
        }
        return returnSprite;
    }

    private void UpdateSkillButton(int skill, bool animated)
    {
        // Out-of-range indices, including the cleared selection -1, are ignored.
        if (skill < 0 || skill >= skillsBtns.Count) return;
        SlotRefHelper button = skillsBtns[skill];
        button.background.spriteName = GetSkillButtonBackgroundGraphic(skill, animated);

        // The selected button's icon sits one unit lower than the others; the foreground must
        // carry a UISpriteAnimation.
        button.foreground.transform.SetLocalY((animated) ? -1 : 1);
        button.foreground.GetComponent<UISpriteAnimation>().enabled = animated;

        if (animated)
        {
            button.foreground.GetComponent<UISpriteAnimation>().namePrefix = GetSkillSprite(button, animated);
        }
        else
        {
            button.foreground.spriteName = GetSkillSprite(button, animated);
        }
    }

    /// <summary>
    /// Turns the old selection back to a still image before animating the new one, then stores the
    /// new index, which must be valid for _skills.
    /// </summary>
    public void SelectSkill(int newSkill)
    {
        UpdateSkillButton(_selectedSkill, false);
        UpdateSkillButton(newSkill, true);
        _selectedSkill = newSkill;

        Skill skill = _skills[_selectedSkill];
        skillDescriptionLabel.text = skill.Description;

        selectedSkillArrow.position = new Vector3(skillsBtns[_selectedSkill].transform.position.x, selectedSkillArrow.position.y, selectedSkillArrow.position.z);
        selectedSkillArrow.gameObject.SetActive(true);
        
        // An unlearned skill is set to level 1 for a moment so the cost shown is its first-level
        // mana cost, then put back to 0.
        bool skillLevelWasNull = false;
        if (skill.level == 0)
        {
            skillLevelWasNull = true;
            skill.level = 1;
        }
        skillCost.text = skill.ManaCost.ToString();
        skillCostHolder.SetActive(skill.ManaCost > 0);
        if (skillLevelWasNull)
        {
            skill.level = 0;
        }
                
        bool isCharacterSheetPanel = (ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet);

        // Only active skills (index 2 and up) can be upgraded, and the button is shown only on the
        // character sheet panel.
        bool canUpgradeSkill = _selectedSkill >= 2;
        bool hasSkillPoints = _charSelected.availableSkillPoints > 0;
        // In battle mode this is always false, so no upgrade can start during a fight.
        bool isNotMaxLevel = !MasterManager.Instance.IsInBattleMode && skill.level < skill.MaxLevel;

        _upgradeSkillButton.gameObject.SetActive(canUpgradeSkill && isCharacterSheetPanel);
        skillDescriptionBg.spriteName = canUpgradeSkill ? skillDescriptionBgUpgrade : skillDescriptionBgNoUpgrade;
        skillCostHolder.transform.SetLocalX(isCharacterSheetPanel ? skillCostXWithUpgrade : skillCostXWithoutUpgrade);

        // The upgrade button is enabled and animated only with skill points left, the skill below
        // its maximum level, and no battle running.
        bool doAnimation = hasSkillPoints && isNotMaxLevel;
        _upgradeSkillButton.IsEnabled = doAnimation;
        _upgradeSkillButton.GetComponent<UISpriteAnimation>().enabled = doAnimation;
        
        skillNameLabel.text = skill.SkillName;

        if (isCharacterSheetPanel)
        {
            bool showPoints = (_charSelected.availableSkillPoints > 0);
            if (showPoints)
            {
                if (_charSelected.availableSkillPoints == 1)
                {
                    // Separate singular and plural texts are chosen for exactly one point versus
                    // more.
                    availableSkillPointsLabel.text = Language.GetWithParams("CharacterStats_Title_Skill_Point", _charSelected.availableSkillPoints);
                }
                else
                {
                    availableSkillPointsLabel.text = Language.GetWithParams("CharacterStats_Title_Skill_Points", _charSelected.availableSkillPoints);
                }
            }

            if (showPoints)
            {
                SkillButtonHighlight(availableSkillPointsGos[0], true);
                for (int i = 0; i < _charSelected.characterClass.skills.Count; ++i)
                {
                    // Each class skill is looked up by name among the character's skills and
                    // expected to be found there; its highlight shows while it can still level up.
                    Skill skillActive = _charSelected.skills.Find(X => X.name == _charSelected.characterClass.skills[i].name);
                    SkillButtonHighlight(availableSkillPointsGos[i + 1], !skillActive.IsMaxLevel);    
                }
            }
            else
            {
                availableSkillPointsGos.ForEach( X => SkillButtonHighlight(X, false));
            }
        }
        else
        {
            availableSkillPointsGos.ForEach(X => SkillButtonHighlight(X, false));
            // Outside the character sheet panel the plain background replaces the upgrade one
            // chosen above.
            skillDescriptionBg.spriteName = skillDescriptionBgNoUpgrade;
        }
    }

    void SkillButtonHighlight(GameObject go, bool active)
    {
        // The highlight stays hidden while the parent's first child sits below local Y 0, whatever
        // state is requested.
        if (go.transform.parent.GetChild(0).localPosition.y < 0.0f)
        {
            go.SetActive(false);
        }
        else
        {
            go.SetActive(active);
        }


    }

    string GetSkillButtonBackgroundGraphic(int index, bool active)
    {
        // Index 0 and 1 use the left and right passive frames and all others the active frame; an
        // active button gets the unpressed sprite and an inactive one the "_pressed" one.
        if (index == 0)
            return active ? "characterwindow_passiveskill_left" : "characterwindow_passiveskill_left_pressed";
        if (index == 1)
            return active ? "characterwindow_passiveskill_right" : "characterwindow_passiveskill_right_pressed";
        return active ? "characterwindow_activeskill" : "characterwindow_activeskill_pressed";
    }

    public void UpgradeSkill()
    {
        StartCoroutine(UpgradeSkillCoroutine());
    }

    private IEnumerator UpgradeSkillCoroutine()
    {
        // Sheet indices are offset by the two passives, e.g. selection 3 is the character's skill
        // 1; this relies on the upgrade button only being shown for selections of 2 and up.
        Skill skill = _charSelected.skills[_selectedSkill - 2];
        var description = skill.UpgradeDescription;
        // An unlearned skill shows its base description instead of the upgrade text.
        if (skill.Level == 0)
        {
            description = skill.Description;
        }

        var options = new Popup.QuestionOptions();
        var popup = PopupQuestion.Show(options.Title(skill.UpgradeQuestion).Message(description));
        yield return StartCoroutine(popup.Result.Wait);
        // Skill points are checked again after the answer, because the popup waits for the player.
        if(popup.Result.Value.data.yes && _charSelected.availableSkillPoints > 0)
        { 
            // After raising the level, the upgrade is reported, saved and the sheet rebuilt with
            // the same skill still selected.
            _skills[_selectedSkill].level++;
            StatsCenter.SkillUpgraded(_skills[_selectedSkill], (PlayerCharacter)_charSelected);
            MediaLibrary.Instance.PlaySpendGoldSound();
            SaveManager.Instance.SaveCharacters();
            UpdateStats(_selectedSkill, false);
        }
    }

    private void ClearSelectedSkill()
    {
        // Returns the selected button to its still image before the selection is cleared to -1.
        UpdateSkillButton(_selectedSkill, false);

        //If the character has skill points then highlight a button that could be upgraded
        bool showPoints = (_charSelected.availableSkillPoints > 0 && ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet);
        if(showPoints)
        {
            SkillButtonHighlight(availableSkillPointsGos[0], true);
            for (int i = 0; i < _charSelected.characterClass.skills.Count; ++i)
            {
                Skill skill = _charSelected.skills.Find(X => X.name == _charSelected.characterClass.skills[i].name);
                SkillButtonHighlight(availableSkillPointsGos[i + 1], !skill.IsMaxLevel);
            }
        }
        else
        {
            availableSkillPointsGos.ForEach(X => SkillButtonHighlight(X, false));
        }
        _selectedSkill = -1;
    }

    /// <summary>
    /// Shows the text of a non-skill sheet element. The current skill selection is cleared, and the
    /// arrow, the upgrade button and the upgrade background are hidden. The title and description
    /// come from the sender's LocalisationKey; without one, the labels keep their previous text.
    /// </summary>
    public void ShowDescription(GameObject sender)
    {
        ClearSelectedSkill();
        selectedSkillArrow.gameObject.SetActive(false);
        NGUITools.SetActive(_upgradeSkillButton.gameObject, false);
        skillDescriptionBg.spriteName = skillDescriptionBgNoUpgrade;

        LocalisationKey localisation = sender.GetComponent<LocalisationKey>();
        if (localisation != null)
        {
            skillNameLabel.text = Language.Get(localisation.keyTitle, localisation.sheet);
            skillDescriptionLabel.text = Language.Get(localisation.key, localisation.sheet);

            skillCostHolder.SetActive(false);
        }
    }
}
