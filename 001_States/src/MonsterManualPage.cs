/*
 * Builds the display strings for one monster's bestiary page from its MonsterManualEntry and the
 * monster's stats. The constructor asks MonsterManual which information the entry level reveals
 * and sets each field either to its value or to "???"; the three attributes are ranked once and
 * resolved lazily in their getters against the reveal flags. When the name has no entry, every
 * property keeps its default value.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterManualPage
{
    /// <summary>
    /// Shared placeholder text, also used by AbilityEntry for hidden abilities.
    /// </summary>
    public static readonly string __Unrevealed = "???";

    private const string __AttrKey_Body = "body";
    private const string __AttrKey_Mind = "mind";
    private const string __AttrKey_Senses = "senses";

    public List<AbilityEntry> SpecialAbilities { get; set; }

    #region Accessors

    /// <summary>
    /// Resolved on each read, so it reflects the CanShow flags even though they are set after the
    /// ranking.
    /// </summary>
    public string Body
    {
        get { return GetAttribute(__AttrKey_Body); }
    }
    public string SoftSpotText { get; set; }
    public string Damage { get; set; }

    public string DamageResistance { get; set; }

    public string Description { get; set; }

    public string Energy { get; set; }

    public string Health { get; set; }

    public string Level { get; set; }

    public string Mind
    {
        get { return GetAttribute(__AttrKey_Mind); }
    }

    public string Name { get; set; }

    public string Picture { get; set; }

    public string Rumour { get; set; }

    public string Senses
    {
        get { return GetAttribute(__AttrKey_Senses); }
    }

    public string Size { get; set; }

    public float LevelProgress { get; set; }

    public bool RumourFound { get; set; }

    public bool CanShowAverageAttribute { get; set; }
    public bool CanShowHighestAttribute { get; set; }
    public bool CanShowLowestAttribute { get; set; }
    public bool CanShowSoftSpot { get; set; }
    public bool CanShowPicture { get; set; }
    public int KillCount { get; set; }

    /// <summary>
    /// Key is the attribute name and value its number as text; set by SetupAndSortAttributes.
    /// </summary>
    private KeyValuePair<string, string> _averageAttribute { get; set; }
    private KeyValuePair<string, string> _highestAttribute { get; set; }
    private KeyValuePair<string, string> _lowestAttribute { get; set; }
    #endregion

    #region Constructors

    /// <summary>
    /// Tie-breaker for equal attribute values: a lower number ranks higher, so Mind beats Senses
    /// beats Body; unknown keys get -1.
    /// </summary>
    private int GetAttributeDrawPriority(string attributeName)
    {
        switch(attributeName)
        {
            case __AttrKey_Mind: return 0;
            case __AttrKey_Senses: return 1;
            case __AttrKey_Body: return 2;
            default: return -1;
        }
    }

    public MonsterManualPage(string name)
    {
        var monsterInfo = MonsterManual.Instance.GetMonsterInfo(name);
        if (monsterInfo != null)
        {
            var monster = monsterInfo.Monster;
            monster.InitializeMonster();

            // Uses the entry's own level, so the page includes everything revealed at that level
            // and below.
            var revealInfo = MonsterManual.Instance.GetRevealedInformation(monsterInfo.EntryLevel);

            KillCount = monsterInfo.KillCount;
            // -1 at the top level, otherwise the fraction of the way to the next level.
            LevelProgress = monsterInfo.Progress;

            #region Setup attributes
            SetupAndSortAttributes(monster);
            #endregion

            CanShowAverageAttribute = revealInfo.Contains(MonsterManual.RevealableInformation.AverageAttribute);
            CanShowSoftSpot = revealInfo.Contains(MonsterManual.RevealableInformation.SoftSpot);
            RumourFound = monsterInfo.RumourCount > 0;
            CanShowHighestAttribute = revealInfo.Contains(MonsterManual.RevealableInformation.HighestAttribute);
            CanShowLowestAttribute = revealInfo.Contains(MonsterManual.RevealableInformation.LowestAttribute);

            // Localized from the "Monsters" table under "Monster_SoftSpot_" plus the monster's
            // name.
            SoftSpotText = !CanShowSoftSpot ? __Unrevealed : Language.Get("Monster_SoftSpot_" + monster.name, "Monsters");

            #region Special abilities/default icons for hidden conditions

            // Hidden abilities still get one placeholder each, so the number of icons shows while
            // names and sprites stay hidden; conditions come before skills, and only damaging
            // conditions look up a damage value.
            SpecialAbilities = new List<AbilityEntry>();
            var bShowCriticalConditions = revealInfo.Contains(MonsterManual.RevealableInformation.CriticalEffects);
            foreach (var curCondition in monster.monsterCriticalConditions)
            {
                if (bShowCriticalConditions)
                    SpecialAbilities.Add(new AbilityEntry(curCondition, curCondition.IsDamagingType ? monster.CriticalConditionDamages[curCondition] : 0));
                else
                    SpecialAbilities.Add(new AbilityEntry());
            }

            var bShowSkills = revealInfo.Contains(MonsterManual.RevealableInformation.SpecialAbilities);
            foreach (var curSkill in monster.monsterSkills)
            {
                if (bShowSkills)
                    SpecialAbilities.Add(new AbilityEntry(curSkill));
                else
                    SpecialAbilities.Add(new AbilityEntry());
            }

            #endregion

            // For example, AttackMin 3 and AttackMax 7 give "3-7".
            var damageText = string.Format("{0}-{1}", monster.AttackMin, monster.AttackMax);
            Damage = !revealInfo.Contains(MonsterManual.RevealableInformation.Damage) ? __Unrevealed : damageText;

            DamageResistance = !revealInfo.Contains(MonsterManual.RevealableInformation.DamageResistance) ? __Unrevealed : monster.ResistDamage.ToString();

            Description = !revealInfo.Contains(MonsterManual.RevealableInformation.Description) ? __Unrevealed : Language.Get("Monster_Desc_" + monster.name, "Monsters");

            Energy = !revealInfo.Contains(MonsterManual.RevealableInformation.Energy) ? __Unrevealed : monster.maxMP.ToString();

            Health = !revealInfo.Contains(MonsterManual.RevealableInformation.Health) ? __Unrevealed : monster.maxHP.ToString();

            Level = !revealInfo.Contains(MonsterManual.RevealableInformation.Level) ? __Unrevealed : monster.Level.ToString();

            // Name and Picture are filled regardless of the reveal level.
            Name = monster.CharacterName();

            Size = !revealInfo.Contains(MonsterManual.RevealableInformation.Size) ? __Unrevealed : monster.enemySize.ToString();

            Picture = monster.spriteName;
            
            // The key stored with the latest rumour is looked up in the "Places" table.
            Rumour = !RumourFound ? __Unrevealed : Language.Get(monsterInfo.RumourTranslationKey, "Places");
        }
    }

    /// <summary>
    /// Ranks body, mind and senses by value, highest first, into _highestAttribute,
    /// _averageAttribute and _lowestAttribute.
    /// </summary>
    private void SetupAndSortAttributes(MonsterCharacter monster)
    {
        var attributes = new List<KeyValuePair<string, int>>();
        attributes.Add(new KeyValuePair<string, int>(__AttrKey_Body, monster.body));
        attributes.Add(new KeyValuePair<string, int>(__AttrKey_Mind, monster.mind));
        attributes.Add(new KeyValuePair<string, int>(__AttrKey_Senses, monster.senses));

        //int attribute sorting, Descending order
        attributes.Sort((x, y) =>
        {
            // Example: with body 5, mind 5 and senses 3, the tie on 5 makes mind highest by draw
            // priority, body average and senses lowest.
            if (x.Value == y.Value)
            {
                var attrX = GetAttributeDrawPriority(x.Key);
                return attrX.CompareTo(GetAttributeDrawPriority(y.Key));
            }
            else
                return y.Value.CompareTo(x.Value);
        });

        _highestAttribute = new KeyValuePair<string, string>(attributes[0].Key, attributes[0].Value.ToString());
        _averageAttribute = new KeyValuePair<string, string>(attributes[1].Key, attributes[1].Value.ToString());
        _lowestAttribute = new KeyValuePair<string, string>(attributes[2].Key, attributes[2].Value.ToString());
    }

    /// <summary>
    /// Finds which rank the key holds and shows its value only when that rank is revealed; a key
    /// matching none logs an error and returns "???".
    /// </summary>
    private string GetAttribute(string key)
    {
        if (key == _highestAttribute.Key)
            return CanShowHighestAttribute ? _highestAttribute.Value : __Unrevealed;
        else if (key == _averageAttribute.Key)
            return CanShowAverageAttribute ? _averageAttribute.Value : __Unrevealed;
        else if (key == _lowestAttribute.Key)
            return CanShowLowestAttribute ? _lowestAttribute.Value : __Unrevealed;

        Debug.LogError("Couldn't find attribute '" + key + "'");
        return __Unrevealed;
    }

    #endregion
}
