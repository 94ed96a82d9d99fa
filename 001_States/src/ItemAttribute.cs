/*
 * Holds one item attribute as a type plus a value. The value is stored in whichever of the bool,
 * int, float or string fields GetValueType picks for that type. Value formats that field for
 * display, and Description passes it to a localized text keyed by the type name. Merge adds
 * another attribute into this one, and the static helpers map a type to its icon sprite or say
 * whether it acts on the whole group.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemAttribute
{
    public ItemAttributeType type;

    public bool boolValue = false;
    public int intValue = 0;
    public float floatValue = 0f;
    public string stringValue;

    public bool forceLarge = false;

    [HideInInspector]
    public bool enchantment = false;

    public ItemAttribute()
    {
    }

    public string Description
    {
        get
        {
            // The key is Item_ plus the enum name, with Value passed as its parameter.
            var d = Language.GetWithParams("Item_" + type, "DynamicDescriptions", Value);

            return d;
        }
    }

    public bool IsNegative
    {
        get
        {
            // Threat is never reported as negative, and neither are bool or string types.
            if (type != ItemAttributeType.Threat)
                switch (GetValueType(type))
                {
                    case ValueType.typeFloat:
                        return floatValue < 0;
                    case ValueType.typeInt:
                        return intValue < 0;
                }
            return false;

        }
    }

    #region Inner Types
    public enum ValueType
    {
        typeInt,
        typeFloat,
        typeString,
        typeBool
    }
    #endregion

    #region helper methods

    /// <summary>
    /// Percentage and cost types are floats, immunities and on/off abilities are bools, and every
    /// unlisted type defaults to int.
    /// </summary>
    public static ValueType GetValueType(ItemAttributeType attribute)
    {
        switch (attribute)
        {
            case ItemAttributeType.ExtraXP:
            case ItemAttributeType.ExtraGold:
            case ItemAttributeType.GroupGoldBonus:
            case ItemAttributeType.GroupXPBonus:
            case ItemAttributeType.ExtraHpPercentage:
            case ItemAttributeType.ExtraMpPercentage:
            case ItemAttributeType.HpSteal:
			case ItemAttributeType.ExtraPotionEffect:
            case ItemAttributeType.LessBlacksmithCost:
			case ItemAttributeType.LessResurrectCost:
			case ItemAttributeType.TravelCost:
            case ItemAttributeType.DamageRange:
                return ValueType.typeFloat;
            case ItemAttributeType.ImmuneToBurn:
            case ItemAttributeType.ImmuneToConfusion:
            case ItemAttributeType.ImmuneToPoison:
            case ItemAttributeType.ImmuneToRage:
            case ItemAttributeType.ImmuneToStun:
            case ItemAttributeType.ImmuneToWeakness:            
            case ItemAttributeType.ImmuneToWound:
            case ItemAttributeType.AllwaysFullDamage:
            case ItemAttributeType.CanAttackBackRow:
            case ItemAttributeType.DoubleHp:
            case ItemAttributeType.DoubleMp:
                return ValueType.typeBool;
            default:
                return ValueType.typeInt;
        }
    }

    public string Value
    {
        get
        {
            switch (GetValueType(type))
            {
                case ValueType.typeFloat:
                    // Floats are fractions shown as signed percents: 0.15 gives +15 and -0.05
                    // gives -5, while zero prints 0 with no sign; ints follow the same rule, so 3
                    // gives +3.
                    return (floatValue * 100).ToString("+#;-#;0");
                case ValueType.typeInt:
                    return intValue.ToString("+#;-#;0");
                case ValueType.typeString:
                    return stringValue;
                case ValueType.typeBool:
                    return boolValue.ToString();
            }

            return string.Empty;
        }
    }

    #endregion

    public static string GetSprite(ItemAttributeType itemAttributeType)
    {
        switch (itemAttributeType)
        {
            case ItemAttributeType.Threat:
                return "stat_threat";
            case ItemAttributeType.Critical:
                return "stat_critical";
            case ItemAttributeType.Damage:
                return "stat_damage";
            case ItemAttributeType.Heal:
            case ItemAttributeType.ExtraHP:
            case ItemAttributeType.ExtraHpPercentage:
                return "stat_health";
            case ItemAttributeType.RecoverMana:
            case ItemAttributeType.ExtraMp:
            case ItemAttributeType.ExtraMpPercentage:
                return "stat_energy";
            case ItemAttributeType.ResistDamage:
                return "stat_armor";
            case ItemAttributeType.Initiative:
                return "stat_initiative";
            case ItemAttributeType.Body:
                return "stat_body";
            case ItemAttributeType.Mind:
                return "stat_mind";
            case ItemAttributeType.Senses:
                return "stat_senses";
            // Types without their own icon use stat_special.
            default:
                return "stat_special";
        }
    }

    public ItemAttribute Clone()
    {
        // A shallow copy is enough here because every field is a value type or a string.
        return MemberwiseClone() as ItemAttribute;
    }

    public bool Merge(ItemAttribute a)
    {
        // String attributes cannot be combined and return false. Otherwise numbers add and flags
        // are ORed together, so 0.1 plus 0.05 gives 0.15.
        if (GetValueType(type) == ValueType.typeString)
            return false;

        boolValue |= a.boolValue;
        intValue += a.intValue;
        floatValue += a.floatValue;
        forceLarge |= a.forceLarge;
        // The merged result is never marked as an enchantment, whatever either input was.
        enchantment = false;

        return true;
    }

    public static bool TypeAffectsGroupAsWhole(ItemAttributeType attribute)
    {
        // Only these four types apply to the group as a whole.
        switch (attribute)
        {
            case ItemAttributeType.BonusToTravelRoll:
            case ItemAttributeType.ExtraEnemyCount:
            case ItemAttributeType.BetterItemDropBonus:
            case ItemAttributeType.IncreasedSecretEncounterChance:
                return true;
            default:
                return false;
        }
    }
}
