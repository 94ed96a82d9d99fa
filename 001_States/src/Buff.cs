/*
 * Holds a timed stat bonus that a skill places on a character. Setup copies values from the skill
 * and must run before Activate, which registers the buff on the target and grants any HP or MP
 * once. UpdateBuff runs once per turn: it adds per-turn damage, heal and mana to the target's
 * accumulators and counts the timer down only when deactivateCondition is none. Deactivate caps
 * the target's HP and MP targets, unregisters the buff, flags its visual effect and destroys the
 * buff's object. operator + merges one buff's bonuses into another when they stack.
 */
using UnityEngine;

public class Buff : MonoBehaviour
{

    /// <summary>
    /// Only none lets UpdateBuff's timer expire the buff; with any other value the timer is left
    /// alone, so the buff ends only when Deactivate is called from outside.
    /// </summary>
    public enum DeactivateCondition
    {
        none,
        waitForHeal,
        waitForPhysicalDamage,
        never,
        waitForAnyDamage
    };

    public Character target;

    public int timer;
    public int damage;
    public int attack;
    public int heal;
    public int recoverMana;
    public int hp;
    public int mp;
    public int sp;
    public float hpSteal;
    public float mpSteal;
    public int initiative;
    public int aggro;
    public int critical;
    public int damagePerformAttack;

    public float hpPercentage;
    public float mpPercentage;
    public int extraSkillDuration;
    public float attackbonusPercentage;
    public float healbonusPercentage;

    public int burnRollBonus;
    public int bodyRollBonus;
    public int mindRollBonus;
    public int sensesRollBonus;

    public string audioEffect;
    public GameObject effect;
    public DeactivateCondition deactivateCondition = DeactivateCondition.none;

    /// <summary>
    /// Set only by Setup; while it is null, Activate passes false as the stacking flag.
    /// </summary>
    private Skill _skill;
    public Skill Skill
    {
        get { return _skill; }
    }

    /// <summary>
    /// Maps a stat to its matching field, widening ints to float. Lucky reads sp, Duration reads
    /// extraSkillDuration, Attack reads attackbonusPercentage while AttackStat reads attack, and
    /// RollBonus hands roll on to GetRollBonus. Any stat not listed gives 0.
    /// </summary>
    public float GetBonus(SkillsEnum skill, Condition.AttributeRollType roll = Condition.AttributeRollType.None)
    {
        switch (skill)
        {
            case SkillsEnum.Damage:
                return damage;
            case SkillsEnum.AttackStat:
                return attack;
            case SkillsEnum.Heal:
                return heal;
            case SkillsEnum.ManaRecover:
                return recoverMana;
            case SkillsEnum.Hp:
                return hp;
            case SkillsEnum.Mp:
                return mp;
            case SkillsEnum.Lucky:
                return sp;
            case SkillsEnum.HpSteal:
                return hpSteal;
            case SkillsEnum.MpSteal:
                return mpSteal;
            case SkillsEnum.Initiative:
                return initiative;
            case SkillsEnum.Aggro:
                return aggro;
            case SkillsEnum.Critical:
                return critical;
            case SkillsEnum.Duration:
                return extraSkillDuration;
            case SkillsEnum.Attack:
                return attackbonusPercentage;
            case SkillsEnum.RollBonus:
                return GetRollBonus(roll);
            default:
                return 0;
        }
    }
    /// <summary>
    /// Only Body, Mind and Senses have a bonus here; every other type gives 0. Burn's bonus is read
    /// straight from burnRollBonus by Condition.
    /// </summary>
    public int GetRollBonus(Condition.AttributeRollType type)
    {
        switch (type)
        {
            case Condition.AttributeRollType.Body:
                return bodyRollBonus;
            case Condition.AttributeRollType.Mind:
                return mindRollBonus;
            case Condition.AttributeRollType.Senses:
                return sensesRollBonus;
            default:
                return 0;
        }
    }
    public void Setup(Skill skill, Character target)
    {
        _skill = skill;

        this.audioEffect = skill.buffAudioEffect;

        // Example: a skill duration of 3 plus a caster passive of 1 gives 4 calls to UpdateBuff
        // before it expires.
        this.timer = skill.Duration + skill.caster.PassiveExtraSkillDuration();
        // The int overload of Random.Range excludes its upper bound, so the +1 makes maxDamage
        // reachable: min 2 and max 4 can roll 2, 3 or 4.
        this.damage = Random.Range(skill.minDamage, skill.maxDamage + 1);
        this.attack = skill.AttackStats;
        this.hp = skill.Hp;
        this.mp = skill.Mp;
        this.initiative = skill.Initiative;
        this.aggro = skill.Aggro;
        this.heal = skill.Heal;
        this.recoverMana = skill.RecoverMana;
        this.critical = skill.Critical;
        this.mpSteal = skill.MpSteal;
        this.hpSteal = skill.HpSteal;
        // Fields not copied here (sp, the percentages, the roll bonuses, damagePerformAttack) keep
        // whatever values they already had.
        this.deactivateCondition = skill.buffDeactivateCondition;

        this.target = target;
    }
    public void Activate(Character target, GameObject effect)
    {
        this.target = target;
        this.effect = effect;
        // The skill's stacking flag tells AddBuff whether to stack; the HP and MP below are
        // granted once here, not every turn.
        target.AddBuff(this, _skill != null ? _skill.CanStack : false);

        if (hp > 0)
        {
            target.Heal(hp);
        }
        if (mp > 0)
        {
            target.RecoverMana(mp);
        }
    }
    public void UpdateBuff()
    {
        // audioEffect is read without a null check, so it must hold at least an empty string.
        if (audioEffect.Length > 0)
        {
            MediaLibrary.Instance.PlayAudio(audioEffect);
        }
        // Amounts are added to the target's acu fields rather than applied directly, so all of a
        // character's buffs sum into the same totals.
        if (this.damage > 0)
        {
            this.target.acuDamage += this.damage;
        }
        if (this.heal > 0)
        {
            this.target.acuHeal += this.heal;
        }
        if (this.recoverMana > 0)
        {
            this.target.acuRecoverMana += this.recoverMana;
        }
        if (damagePerformAttack > 0)
        {
            this.target.acuDamage += this.damagePerformAttack;
        }
        // Example: with timer 2, the first update leaves 1 and the second reaches 0 and
        // deactivates.
        if (deactivateCondition == DeactivateCondition.none)
        {
            timer--;
            if (timer <= 0)
            {
                Deactivate();
            }
        }
    }
    public void Deactivate()
    {
        // If this buff granted HP or MP, the target's pending values are capped at its maximums.
        if (hp > 0)
        {
            target.hpTarget = Mathf.Min(target.hpTarget, target.maxHP);
        }
        if (mp > 0)
        {
            target.mpTarget = Mathf.Min(target.mpTarget, target.maxMP);
        }
        if (target != null && target.buffs != null)//check that effect hasn't already been deactivated.
        {
            target.buffs.Remove(this);
        }
        // Sets the flag that the effect's custom animation loop checks before it ends.
        if (effect != null)
        {
            effect.GetComponent<Effect>().MarkedAsCanDestroy = true;
        }
        if (this != null)
        {
            Destroy(gameObject);//check that effect hadn't already been destroyed
        }
    }
    /// <summary>
    /// Mutates and returns current; addition is left unchanged. Timer, target, effect, audio and
    /// deactivateCondition are not merged. Example: aggro 2 plus aggro 3 leaves current.aggro at 5.
    /// </summary>
    public static Buff operator +(Buff current, Buff addition)
    {
        current.aggro += addition.aggro;
        current.attack += addition.attack;
        current.damage += addition.damage;
        current.heal += addition.heal;
        current.recoverMana += addition.recoverMana;
        current.hp += addition.hp;
        current.mp += addition.mp;
        current.sp += addition.sp;
        current.hpSteal += addition.hpSteal;
        current.mpSteal += addition.mpSteal;
        current.initiative += addition.initiative;
        current.critical += addition.critical;
        current.damagePerformAttack += addition.damagePerformAttack;
        current.hpPercentage += addition.hpPercentage;
        current.mpPercentage += addition.mpPercentage;
        current.extraSkillDuration += addition.extraSkillDuration;
        current.attackbonusPercentage += addition.attackbonusPercentage;
        current.healbonusPercentage += addition.healbonusPercentage;

        current.burnRollBonus += addition.burnRollBonus;
        current.bodyRollBonus += addition.bodyRollBonus;
        current.mindRollBonus += addition.mindRollBonus;
        current.sensesRollBonus += addition.sensesRollBonus;
        return current;
    }

}
