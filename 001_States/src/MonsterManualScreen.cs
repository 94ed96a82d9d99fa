/*
 * Drives a bestiary panel for the monsters of the current place. NextMonster and PreviousMonster
 * move a wrapping index, and Init builds a MonsterManualPage for the monster at that index in a
 * copy of the list sorted by level, then fills every stat label, the sprite, the soft-spot and
 * rumour icons and the ability slots from it. The Show methods then switch the one description
 * label between the monster text, an ability, the soft spot, the rumour or a localised key, all
 * through FormatDescriptionText. Those methods read _monsterPage, so Init must run first.
 * ShowingMonster sorts the list the same way, so the index means the same monster there.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class MonsterManualScreen : MonoBehaviour
{
    /// <summary>
    /// Fetched again on every access and returned unsorted, while _monsterIndex counts positions in
    /// the level-sorted copy.
    /// </summary>
    public List<Character> Monsters { get { return GameLibrary.Instance.GetPlace(GameManager.Instance.Place).GetMonsters(); } }
    /// <summary>
    /// -1 means no monster has been shown yet, so the first NextMonster gives Repeat(0, n) = 0, the
    /// lowest-level monster.
    /// </summary>
    private int _monsterIndex = -1;

    [SerializeField]
    private UILabel _titleLabel;
        
    [SerializeField]
    private UILabel _sizeValue;
    
    [SerializeField]
    private UILabel _levelValue;
    
    [SerializeField]
    private UILabel _damageValue;
    
    [SerializeField]
    private UILabel _healthValue;

    [SerializeField]
    private UILabel _defenceValue;
    
    [SerializeField]
    private UILabel _bodyValue;
    
    [SerializeField]
    private UILabel _sensesValue;
    
    [SerializeField]
    private UILabel _mindValue;

    /// <summary>
    /// Pairs a text label with an icon for one ability slot. The icon's parent object is toggled to
    /// show or hide the whole slot.
    /// </summary>
    [Serializable]
    private class SpecialLabel
    {
        public UILabel Label;
        public UISprite Icon;
    }
    
    [SerializeField]
    private SpecialLabel[] _abilitySlots;

    [SerializeField]
    private UISprite _sprite;
    
    [SerializeField]
    private UILabel _descriptionLabel;

    [SerializeField]
    private UILabel _slayedLabel;

    [SerializeField]
    private UISlider _xpSlider;

    [SerializeField]
    private UISprite _softSpotIcon;

    [SerializeField]
    private UISprite _rumourIcon;

    private readonly string __Sprite_SoftSpot_Enabled = "bestiary_weakness";
    private readonly string __Sprite_SoftSpot_Disabled = "bestiary_weakness_empty";

    private readonly string __Sprite_Rumour_Enabled = "bestiary_rumor";
    private readonly string __Sprite_Rumour_Disabled = "bestiary_rumor_empty";

    private MonsterManualPage _monsterPage;

    private void OnEnable()
    {
        // Runs each time the panel becomes active, not only on first open.
        StatsCenter.BestiaryAccessed();
    }

    private void Update()
    {
        // Bumper input is only handled while the bestiary panel is current. WasReleased fires once
        // per release, so one press moves exactly one monster.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Bestiary)
        {
            if (InputManager.ActiveDevice.LeftBumper.WasReleased)
                PreviousMonster();

            if (InputManager.ActiveDevice.RightBumper.WasReleased)
                NextMonster();
        }
    }

    public void NextMonster()
    {
        // Mathf.Repeat wraps around the end: with 5 monsters, index 4 becomes Repeat(5, 5) = 0.
        // RoundToInt turns the float result back into an index.
        _monsterIndex = Mathf.RoundToInt(Mathf.Repeat(_monsterIndex + 1, Monsters.Count));
        Init(_monsterIndex);
    }

    public void PreviousMonster()
    {
        // Wraps backwards: with 5 monsters, index 0 becomes Repeat(-1, 5) = 4.
        _monsterIndex = Mathf.RoundToInt(Mathf.Repeat(_monsterIndex - 1, Monsters.Count));
        Init(_monsterIndex);
    }

    public void Init(int monsterIndex)
    {
        // The index is not range-checked here, so callers must pass a value from 0 to Count - 1 of
        // the sorted list.
        _monsterIndex = monsterIndex;
        var sorted = new List<Character>(Monsters);
        // Sorts ascending by Level. List.Sort is not stable, so monsters with equal levels may not
        // keep the order in which they were fetched.
        sorted.Sort((x, y) => x.Level - y.Level);

        _monsterPage = new MonsterManualPage(sorted[_monsterIndex].name);
        // A LevelProgress of -1 is shown as a full slider (1).
        _xpSlider.value = _monsterPage.LevelProgress != -1 ? _monsterPage.LevelProgress : 1;
        _slayedLabel.text = string.Format(Language.Get("Bestiary_Kills"), _monsterPage.KillCount);
        // Uses the first idle frame of the monster's picture.
        _sprite.spriteName = _monsterPage.Picture + "-idle-1";
        // Each sorted entry must be a MonsterCharacter. Otherwise the as-cast gives null and
        // reading MonsterManualOffset throws.
        _sprite.transform.localPosition = (sorted[_monsterIndex] as MonsterCharacter).MonsterManualOffset;
        // Runs after the sprite name changes, so the widget is resized to the new sprite's native
        // size.
        _sprite.MakePixelPerfect();
        _sprite.color = Color.white;

        _titleLabel.text = _monsterPage.Name;
       
        _sizeValue.text = _monsterPage.Size;
        _levelValue.text = _monsterPage.Level;
        _healthValue.text = _monsterPage.Health;
        _damageValue.text = _monsterPage.Damage;
        _defenceValue.text = _monsterPage.DamageResistance;
        _bodyValue.text = _monsterPage.Body;
        _sensesValue.text = _monsterPage.Senses;
        _mindValue.text = _monsterPage.Mind;
        _descriptionLabel.text = FormatDescriptionText(_monsterPage.Name, _monsterPage.Description);

        _softSpotIcon.spriteName = _monsterPage.CanShowSoftSpot ? __Sprite_SoftSpot_Enabled : __Sprite_SoftSpot_Disabled;
        _rumourIcon.spriteName = _monsterPage.RumourFound ? __Sprite_Rumour_Enabled : __Sprite_Rumour_Disabled;
        
        // Fills slots in order and hides the rest. With 3 abilities and 4 slots, slots 0 to 2 are
        // shown and slot 3 is hidden. Abilities beyond the slot count are not shown.
        for (int i = 0; i < _abilitySlots.Length; ++i)
        {
            if (i < _monsterPage.SpecialAbilities.Count)
            {
                var label = _abilitySlots[i];
                var icon = _monsterPage.SpecialAbilities[i];

                label.Icon.transform.parent.gameObject.SetActive(true);
                
                label.Label.text = icon.VisualName;
                label.Icon.spriteName = icon.SpriteName;
            }
            else
            {
                _abilitySlots[i].Icon.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// i is a slot index. If no ability fills that slot, the method returns and the current
    /// description stays.
    /// </summary>
    public void ShowAbilityDescription(int i)
    {
        if (i >= _monsterPage.SpecialAbilities.Count)
            return;

        var ability = _monsterPage.SpecialAbilities[i];
        string description = string.Empty;

        if (ability.Type == typeof(Condition)) //Show the description of the condition
        {
            string name = Language.Get(string.Format("Condition_{0}_Name", ability.TranslationKey));
            string desc = Language.Get(string.Format("Condition_{0}_Description", ability.TranslationKey));
            description = FormatDescriptionText(name, desc);
        }
        else if(ability.Type == typeof(Skill)) //Show special ability description
        {
            // Skills take their name from the "Skills" sheet but their description straight from
            // the ability, while conditions localise both name and description.
            string name = Language.Get(string.Format("Skill_Name_{0}", ability.TranslationKey), "Skills");
            string desc = ability.SkillDescription;
            description = FormatDescriptionText(name, desc);
        }
        else
        {
            // For any other type the error is logged and the label is set to an empty string.
            Debug.LogError("Unknown type '" + ability.Type + "' not implemented!");
        }

        _descriptionLabel.text = description;
    }

    public void ShowMonsterDescription()
    {
        ShowDescription(null);
    }

    public void ShowSoftSpotDescription()
    {
        _descriptionLabel.text = FormatDescriptionText(Language.Get("Bestiary_SoftSpot"), _monsterPage.SoftSpotText);
    }
    
    public void ShowRumour()
    {
        _descriptionLabel.text = FormatDescriptionText(Language.Get("Bestiary_Rumour"), _monsterPage.Rumour);
    }

    /// <summary>
    /// A null key falls back to the monster's own name and description.
    /// </summary>
    public void ShowDescription(LocalisationKey loc)
    {
        if (loc != null)
        {
            var title = Language.Get(loc.keyTitle, loc.sheet);
            var description = Language.Get(loc.key, loc.sheet);
            _descriptionLabel.text = FormatDescriptionText(title, description);
        }
        else
        {
            _descriptionLabel.text = FormatDescriptionText(_monsterPage.Name, _monsterPage.Description);
        }
    }

    private string FormatDescriptionText(string title, string content)
    {
        // Uses NGUI colour tags: the title is black, a blank line follows, and the content is
        // white.
        return string.Format("[000000]{0}\n\n[FFFFFF]{1}", title, content);
    }

    public void Close()
    {
        // Leaves the bestiary by switching the panel state.
        ScreenHelper.Instance.Trigger(PanelStates.CreateBattleMenu);
    }

    public string ShowingMonster()
    {
        var sorted = new List<Character>(Monsters);
        sorted.Sort((x, y) => x.Level - y.Level);
        // Needs Init or a Next/Previous call first. At the initial -1 this index is out of range.
        return sorted[_monsterIndex].name;
    }
}
