/*
 * Describes one icon in a monster's special-abilities list, built from a condition, a skill, or
 * nothing; Type records which source was used and stays null for the hidden placeholder.
 */
using UnityEngine;
using System;

public class AbilityEntry
{
    public Type Type { get; set; }
    public string SkillDescription { get; set; }
    public string TranslationKey { get; set; }
    public string SpriteName { get; set; }
    public string VisualName { get; set; }

    public AbilityEntry(Condition condition, int damage)
    {
        Type = typeof(Condition);
        TranslationKey = condition.condition.ToString();
        SpriteName = condition.Sprite;
        VisualName = condition.condition.ToString();

        // A positive damage is appended to the name, so damage 4 adds " 4".
        if (damage > 0)
            VisualName += " " + damage;
    }

    public AbilityEntry(Skill skill)
    {
        Type = typeof(Skill);
        TranslationKey = skill.name;
        SpriteName = "stat_special";
        VisualName = skill.SkillName;
        SkillDescription = skill.Description;
    }

    /// <summary>
    /// Placeholder used while the monster's abilities are unrevealed.
    /// </summary>
    public AbilityEntry()
    {
        Type = null;
        TranslationKey = null;
        SpriteName = "stat_special";
        VisualName = MonsterManualPage.__Unrevealed;
        
    }
}
