/*
 * A status condition on a character, such as wound, burn or poison. Activate places a visual
 * effect above the target, registers the condition with scaled damage and plays its sound.
 * UpdateCondition is a coroutine run each turn: a saving throw or a timer countdown decides
 * whether the condition ends, and otherwise its damage grows in a shared dictionary and is
 * applied. Activate must set target before UpdateCondition or Deactivate runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Condition : MonoBehaviour
{
    public enum ConditionType
    {
        None,
        Wound,
        Stun,
        Burn,
        Rage,
        Confusion,
        Weakness,
        Poison
    }

    /// <summary>
    /// Only Body, Senses and Mind trigger a saving throw in UpdateCondition; waitForHeal stops the
    /// timer countdown.
    /// </summary>
    public enum AttributeRollType
    {
        None,
        Body,
        Senses,
        Mind,
        waitForHeal,
        waitForPhysicalDamage,
        waitForMagicalDamage
    }

    [SerializeField]
    private int _timer;
    [SerializeField]
    private int _damageIncreaseOverTime;
    [SerializeField]
    private int _damage;

    public string audioEffect;
    public string effect;
    public Skill skill;
    public Character target
    {
        get;
        set;
    }

    public ConditionType condition;
    public AttributeRollType attributeRoll;

    public int damageIncreaseOverTime
    {
        get { return _damageIncreaseOverTime; }
    }

    public int BaseDamage
    {
        get { return _damage; }
    }


    public int timer
    {
        get { return _timer; }
    }

    public string Sprite
    {
        get { return "condition_" + condition.ToString().ToLower(); }
    }

    public string ConditionNameKey
    {
        get
        {
            return "Condition_"+condition+"_Name";
        }
    }
    public string ConditionDescriptionKey
    {
        get
        {
            return "Condition_" + condition + "_Description";
        }
    }
    public bool IsDamagingType
    {
        get
        {
            switch(condition)
            {
                case ConditionType.Wound:
                case ConditionType.Burn:
                case ConditionType.Poison: return true;
                default: return false;
            }
        }
    }

    public void Activate(Character target, int level)
    {
        // On a null or dead target nothing happens, and target stays unset.
        if (target == null || target.isDead)
            return;

        this.target = target;

        GameObject effect1 = (GameObject)Instantiate(MediaLibrary.Instance.GetEffectByName(effect));
        effect1.transform.parent = target.transform;
        UISprite sprite;
        // The child sprite's name differs in case between player and monster objects, and
        // FindChild matches it exactly.
        if (target.isPlayer)
        {
            sprite = target.transform.FindChild("Sprite").GetComponent<UISprite>();
        }
        else
        {
            sprite = target.transform.FindChild("sprite").GetComponent<UISprite>();
        }
        // The position is worked out in the target's local space: the top of its sprite bounds
        // plus the character's and the effect's offsets. Changing parent afterwards keeps that
        // world position.
        effect1.transform.localPosition = new Vector3(0, sprite.CalculateBounds(target.transform).max.y, 0) + target.attackEffectOffset + effect1.GetComponent<Effect>().offset;
        effect1.transform.localScale = new Vector3(1, 1, 1);
        effect1.GetComponent<UISprite>().spriteName = effect1.GetComponent<UISprite>().spriteName;
        effect1.GetComponent<UISprite>().depth = 100;
        effect1.transform.parent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;

        // The damage passed is the base times the skill's ConditionDamage, or times level when
        // there is no skill: base 3 at level 2 gives 6. The flag is true when the caster targets
        // itself.
        if (skill != null)
        {
            target.AddCondition(this, skill.caster == target, _damage * skill.ConditionDamage);
        }
        else
            target.AddCondition(this, false, _damage * level);

        if (audioEffect.Length > 0)
        {
            MediaLibrary.Instance.PlayAudio(audioEffect);
        }
    }

    /// <summary>
    /// damages must already hold an entry for this condition, or the lookup throws. doOnlyDamage
    /// skips the roll, the timer and the feedback, and only damage can follow. A savingRollSuccess
    /// passed in as true ends a non-rollable condition at once.
    /// </summary>
    public IEnumerator UpdateCondition(bool savingRollSuccess, Dictionary<Condition, int> damages, bool doOnlyDamage)
    {
        int bonus = 0;
        bool rollable = attributeRoll == AttributeRollType.Body || attributeRoll == AttributeRollType.Senses || attributeRoll == AttributeRollType.Mind;
        if (savingRollSuccess)
        {
            bonus = 20;
        }

        if (condition == ConditionType.Burn)
        {
            // A burn sums burnRollBonus over all of the target's buffs.
            target.buffs.ForEach(X => bonus += X.burnRollBonus);
        }

        if (!doOnlyDamage)
        {
            if (rollable)
            {
                target.buffs.ForEach(X => bonus += X.GetRollBonus(attributeRoll));
                // Example: a prior success (20) plus buffs giving Body 5 passes a bonus of 25, and
                // the throw's result replaces the incoming flag.
                savingRollSuccess = target.SavingThrow(attributeRoll, bonus);
            }
            else if (attributeRoll != AttributeRollType.waitForHeal)
            {
                // Non-rollable conditions lose one turn per update, except waitForHeal, which
                // never counts down here.
                _timer--;
            }
            // A monster that cannot heal from this condition never passes the roll, though the
            // timer can still run out.
            if (target is MonsterCharacter && (target as MonsterCharacter).cantHealFrom == condition)
            {
                savingRollSuccess = false;
            }

        }
        if (_timer <= 0 || savingRollSuccess)
        {
            if (!doOnlyDamage)
            {
                target.CreateEffect("sts" + attributeRoll.ToString().ToLower(), false, string.Empty, false, true);
                MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-success", 0.6f);

                yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);
                Deactivate();
            }
        }
        else
        {
            if (!doOnlyDamage)
            {
                if (rollable)
                {
                    target.CreateEffect("stf" + attributeRoll.ToString().ToLower(), false, string.Empty, false, true);
                    MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-fail", 0.6f);

                    yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);
                }
            }
            // Damage grows by the same amount each turn: an entry of 4 with an increase of 2 deals
            // 6, then 8.
            damages[this] += _damageIncreaseOverTime;

            if (IsDamagingType)
            {
                int damage = damages[this];
                if (condition == ConditionType.Burn || condition == ConditionType.Wound)
                {
                    target.ApplyDamage(damage, string.Empty, false);
                }
                else if (condition == ConditionType.Poison)//Poison damage first hits Mana and only hits HP if Mana reaches 0
                {
                    if (target.mp > 0)
                    {
                        target.DamageMP(damage);
                    }
                    else
                        target.ApplyDamage(damage, string.Empty, false);
                }
                // The pause follows only when damage was dealt.
                yield return new WaitForSeconds(DelayManager.Instance.ConditionApplyDamageDelay);
            }
        }
    }

    public void Deactivate()
    {
        // Logs an error instead of throwing when there is no target.
        if (target != null && target.conditions != null)//check that effect hasn't already been deactivated.
        {
            target.RemoveSpecificCondition(this);
        }
        else
            Debug.LogError("Condition without target");

        if (this.gameObject)//check that effect hadn't already been destroyed
        {
            Destroy(gameObject);
        }
        else
            Debug.LogError("Script without gameobject");
    }

}
