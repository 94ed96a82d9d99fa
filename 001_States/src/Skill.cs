/*
 * Defines one combat skill as a Unity component: its per-level numbers, how it picks targets, and
 * the coroutine that carries it out. Most numeric properties add up the ChildSkill entries of one
 * SkillsEnum type, read at the raw level field. UseSkill runs the whole sequence: an optional
 * prefired skill, then effects, then a per-target pass (buff, attack, damage, conditions, pull,
 * heal), then targetless summons and cover, then callback skills and the passive callback. Linked
 * skills run as nested coroutines while caster.target is temporarily swapped. Descriptions are
 * built by replacing bracketed tags in localized text with values from this skill and its linked
 * skills.
 */
using System;
using System.Text;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Skill : MonoBehaviour {
	[Serializable]
	public class ChildSkill {
		public SkillsEnum skill;
		/// <summary>
		/// Array length also caps the skill: MaxLevel reports the longest of these arrays.
		/// </summary>
		public float[] skillLevelValues = new float[15];
	}
	
	[Serializable]
	public class PassiveBonus {
		public float extraPotionEffect;
		public float lessBlacksmithCost;
		public float lessCraftingTime;
		public float lessResurectCost;
		public float lessPlayerCost;
		public float lessShopCost;
		public float BestiaryXpBonus;
		/// <summary>
		/// Stored as an int but returned as a float through GetPassiveBonus.
		/// </summary>
		public int ShopLevelBonus;
	}

	/// <summary>
	/// Seconds AttackTarget waits after invoking DamageDealt before each attack; UseSkill resets it
	/// to 0 when it finishes.
	/// </summary>
	public float CallbackDamageDelay;
	public Character caster;
	/// <summary>
	/// Set when a party skill launches a callback that steals HP or MP; BuffTarget then sends the
	/// stolen amount here instead of to the caster.
	/// </summary>
	public Character secondaryTarget;
	/// <summary>
	/// Raw level; 0 means not learned. Per-level arrays are read with this value, while Level adds
	/// the caster's passive bonuses.
	/// </summary>
	public int level = 0;
	public string skillName = "";
	public SkillTargetType TargetType;
	public SkillTriggerType TriggerType;
	/// <summary>
	/// Waited in PlayEffectAt after the effect appears and before EffectCreated fires.
	/// </summary>
	public float timeBeforeDamage;
	public float timeBetweenAttack;
	/// <summary>
	/// When set, the DelayManager waits in UseSkill, ApplyEffectOnAllTargets, AttackTarget's effect
	/// steps and ShowSavingThrow are skipped.
	/// </summary>
	public bool _igoreDelays;
	/// <summary>
	/// When true, ApplyEffectOnTarget skips the caster's attack and UseSkill destroys this
	/// GameObject at the end of its run.
	/// </summary>
	public bool ActivatedViaCallback;

	// UI
	public string image;

	// Combat Effects
	public bool HasEffect = true;
	/// <summary>
	/// Effect name handed to CreateEffect; when empty, PassiveAction requests no visual.
	/// </summary>
	public string effect;
	public string audioEffect;
	public string buffAudioEffect;
	public bool ShowWhenAttacking;
	/// <summary>
	/// Only matters for TargetsAll skills: when false, UseSkill creates one shared effect and no
	/// effect is created per target.
	/// </summary>
	public bool ShowEffectOnEveryTarget;
	/// <summary>
	/// Limits PlayEffectAt to one effect per use through _effectPlayed, and limits AttackTarget to
	/// passing the effect name on the first attack only.
	/// </summary>
	public bool PlayEffectOnlyOnce;
	public bool ForceEffectOnCaster;
	
	// Buffs
	public bool CanStack;

	// Attack
	public bool TargetRandomEnemy;
	/// <summary>
	/// Only used with TargetRandomEnemy; when false, the hit count is capped at the number of alive
	/// monsters and targets already hit are re-rolled.
	/// </summary>
	public bool CanAttackSameRandomTarget;
	/// <summary>
	/// Enables the caster attack in AttackTarget; PlayEffectAt then shows its effect only if
	/// ShowWhenAttacking is also set.
	/// </summary>
	public bool performAttack;
	/// <summary>
	/// Makes minDamage and maxDamage both equal Damage.
	/// </summary>
	public bool damageHasNoRange;
	public bool isSpell;
	/// <summary>
	/// CanTargetDead also turns true whenever resurect is set.
	/// </summary>
	public bool _canTargetDead;
	public bool _ignoresStun;

	// Mana Cost
	public int manaCost;
	
	// Counter Attack
	public bool counter;

	// Rows
	public bool canTargetBackRow;
	/// <summary>
	/// When set, GetNextTarget steps two positions at a time on monsters and the target count uses
	/// Range*3 instead of Range*5; with Range 5 or more it starts from the row's default position.
	/// </summary>
	public bool rowTargeting;
	public bool attackDirectionLeftToRight;

	// Lucky
	public int lucky;

	/// <summary>
	/// After each hit, gives the caster's target the look and skills of a random non-boss monster
	/// type.
	/// </summary>
	public bool changeSprite;

	// Summons
	public string summonMinion = string.Empty;
	/// <summary>
	/// Lets dead targets be chosen and revives them at 1 hp in ApplyResurrection.
	/// </summary>
	public bool resurect;

	// Passives Only
	public PassiveBonus passiveBonuses;

	// Follow ups
	public List<GameObject> callbackSkills = new List<GameObject>();
	public List<ChildSkill> childskills = new List<ChildSkill>();
	/// <summary>
	/// Run before this skill's own effects, once the caster's mana display has settled.
	/// </summary>
	public Skill prefiredSkill;
	/// <summary>
	/// Only its skillName is used; the caster's own skill with that name is run after the
	/// callbacks.
	/// </summary>
	public Skill passiveCallBackSkill;

	// Saving throws
	public AttributeRollType attributeRoll = AttributeRollType.none;
	/// <summary>
	/// PlayEffectAt runs only when this matches its flag: ApplyEffectOnTarget passes false, and
	/// DealDamage passes true after a failed saving throw.
	/// </summary>
	public bool showAfterSuccessfulRoll;
	/// <summary>
	/// Makes DealDamage require a failed saving throw, and keeps ApplyEffectOnTarget from playing
	/// the audio up front.
	/// </summary>
	public bool attributeRollDamage;

	// Conditions
	public Condition condition;
	/// <summary>
	/// PassiveAction goes ahead only when the target has this condition.
	/// </summary>
	public Condition.ConditionType activationCondition = Condition.ConditionType.None;
	public Buff.DeactivateCondition buffDeactivateCondition;
	public Condition.ConditionType immuneCondition = Condition.ConditionType.None;

	// State variables
	public List<Condition.ConditionType> _preventUsageConditions = new List<Condition.ConditionType>();
	/// <summary>
	/// Conditions to strip from each character, chosen once per UseSkill; each target's entry is
	/// consumed and removed when ApplyHealingAndStatEffects reaches it.
	/// </summary>
	Dictionary<Character, List<Condition.ConditionType>> _healedConditions = new Dictionary<Character, List<Condition.ConditionType>>();
	/// <summary>
	/// Latest effect from PlayEffectAt; ApplyBuffs hands it to lasting buffs.
	/// </summary>
	GameObject _effectGO;
	/// <summary>
	/// Base damage spread as a fraction; DmgRange adds the GameManager's value to it.
	/// </summary>
	float _dmgRange = 0.1f;
	bool _effectPlayed;
	/// <summary>
	/// Set per monster target when one of its Vulnerabilities has this skillName; it multiplies
	/// direct damage by 1.5 and adds 0.5 to the attack bonus.
	/// </summary>
	bool superEffective;

	[ContextMenu("Upgrade")]
	public void Upgrade() {
	}
	/// <summary>
	/// Recipient of HP and MP taken by StealHp and StealMp.
	/// </summary>
	public Character BuffTarget {
		get {
			// Attacking Buffting
			if (secondaryTarget != null)
				return secondaryTarget;
			else
				return caster;
		}
	}
	public string Description { get { return GetDynamicDescription(false); } }
	public string DescriptionDamage { get { return DynamicDescriptionDamage(); } }
	/// <summary>
	/// Picks the "learn" question at level 0 and the "upgrade" question otherwise, filled with
	/// SkillNameUpgrade.
	/// </summary>
	public string UpgradeQuestion { get { return string.Format(Language.Get((level == 0 ? "Sheet_LearnSkillQuestion" : "Sheet_UpgradeSkillQuestion"), "Interface"), SkillNameUpgrade); } }
	public string UpgradeDescription { get { return GetDynamicDescription(true); } }
	public string SkillName { get { return Language.Get("Skill_Name_" + base.name, "Skills"); } }
	/// <summary>
	/// For passives, keeps the localized name up to the first '(' and drops its last character, so
	/// "Guard (2)" becomes "Guard ". Split removes the '(' and Remove then trims the trailing
	/// space. Active skills return the serialized skillName field instead.
	/// </summary>
	public string SkillNameUpgrade {
		get {
			string skillName = SkillName.Split("(".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[0];
			if (IsPassive) {
				return skillName.Remove(skillName.Length - 1);
			} else {
				return this.skillName;
			}
		}
	}
	public bool IgnoresStun { get { return _ignoresStun; } }
	/// <summary>
	/// Raw level plus the caster's all-skill and per-skill passive increases. For example, level 2
	/// with +1 and +1 gives 4. Without a caster it is just level.
	/// </summary>
	public int Level { get { return level + (caster != null ? caster.PassiveIncreaseAllSkills() + caster.PassiveIncreaseOneSkill(base.name) : 0); } }
    /// <summary>
    /// Longest level array among the child skills. If there are no child skills, it uses those of
    /// the callback prefabs. If there are neither, it is 0.
    /// </summary>
    public int MaxLevel {
        get {
            int result = 0;
            if (childskills.Count > 0) {
                foreach (var cs in childskills)
                    result = cs.skillLevelValues.Length > result ? cs.skillLevelValues.Length : result;
            } else if (callbackSkills.Count > 0) {
                foreach (var cb_go in callbackSkills) {
                    Skill cb = cb_go.GetComponent<Skill>();
                    foreach (var cs in cb.childskills)
                        result = cs.skillLevelValues.Length > result ? cs.skillLevelValues.Length : result;
                }
            }
			return result;
        }
    }
	/// <summary>
	/// Compares the raw level, not Level, so passive increases do not count toward the cap.
	/// </summary>
	public bool IsMaxLevel { get { return this.level == this.MaxLevel; } }
	public bool CanTargetDead { get { return _canTargetDead || resurect; } }
	public float DmgRange {
        get {
            return _dmgRange + GameManager.Instance.dmgRange;
		}
	}
	/// <summary>
	/// Spread around Damage; for example, Damage 20 with DmgRange 0.1 gives 18 to 22.
	/// </summary>
	public int minDamage { get {
			return damageHasNoRange ? Damage : Mathf.RoundToInt(Damage * (1 - DmgRange)); }
	}
	public int maxDamage { get {
            return damageHasNoRange ? Damage : Mathf.RoundToInt(Damage * (1 +  DmgRange)); }
	}

	#region Skill Values
	/// <summary>
	/// A -1 from GetPassiveBonus marks a non-passive stat; a passive bonus actually set to -1 would
	/// therefore be read from the child skills.
	/// </summary>
	public float GetSkillValue(SkillsEnum type) {
		float passiveBonus = this.GetPassiveBonus(type);
		return passiveBonus == -1f ? GetChildSkillValue(type, false) : passiveBonus;
	}

	/// <summary>
	/// Adds every child skill of the type, so duplicate entries add up. When really is false the
	/// result is 0, which is how the summon values read 0 without a summon.
	/// </summary>
	private float GetChildSkillValue(SkillsEnum type, bool getForNextLevel, bool really = true) {
		float result = 0;
		if (!really)
			return 0;
		
		foreach (var cs in childskills)
			if (cs.skill == type)
				result += getForNextLevel ? PerLevelNextLevel(cs) : PerLevel(cs);
		return result;
	}

	/// <summary>
	/// Returns -1 for any type that is not a flat passive bonus.
	/// </summary>
	private float GetPassiveBonus(SkillsEnum skill) {
		switch (skill) {
			case SkillsEnum.PassiveBestiaryXpBonus:
				return this.passiveBonuses.BestiaryXpBonus;
			case SkillsEnum.PassiveExtraPotionEffect:
				return this.passiveBonuses.extraPotionEffect;
			case SkillsEnum.PassiveLessBlacksmithCost:
				return this.passiveBonuses.lessBlacksmithCost;
			case SkillsEnum.PassiveLessCraftingTime:
				return this.passiveBonuses.lessCraftingTime;
			case SkillsEnum.PassiveLessPlayerCost:
				return this.passiveBonuses.lessPlayerCost;
			case SkillsEnum.PassiveLessResurectCost:
				return this.passiveBonuses.lessResurectCost;
			case SkillsEnum.PassiveLessShopCost:
				return this.passiveBonuses.lessShopCost;
			case SkillsEnum.PassiveShopLevelBonus:
				return this.passiveBonuses.ShopLevelBonus;
			default:
				return -1f;
		}
	}

	public int GetChildSkillValueInt(SkillsEnum type, bool getForNextLevel, bool really = true) {
		return Mathf.RoundToInt(GetChildSkillValue(type, getForNextLevel, really));
	}

	/// <summary>
	/// True when any child skill of the type exists, whatever its values, but only once the skill
	/// is learned (level above 0).
	/// </summary>
	public bool GetChildSkillValueBool(SkillsEnum type) {
		if (this.level == 0)
			return false;

		foreach (var cs in childskills)
			if (cs.skill == type)
				return true;
		return false;
	}

	#region Child Skill Actual Values

	#region Float
	public float AttackBonusNextLevel { get { return GetChildSkillValue(SkillsEnum.Attack, true); } }
	public float SummonLevelNextLevel { get { return GetChildSkillValue(SkillsEnum.SummonLevel, true); } }
	/// <summary>
	/// Gold and XP are stored as whole percentages, so 25 becomes 0.25.
	/// </summary>
	public float ExtraGoldNextLevel { get { return GetChildSkillValue(SkillsEnum.ExtraGold, true) / 100f; } }
	public float ExtraXPNextLevel { get { return GetChildSkillValue(SkillsEnum.ExtraXp, true) / 100f; } }
	public float HpStealNextLevel { get { return GetChildSkillValue(SkillsEnum.HpSteal,true); } }
	public float MpStealNextLevel { get { return GetChildSkillValue(SkillsEnum.MpSteal,true); } }
	public float DamageBonusOnConditions { get { return GetChildSkillValue(SkillsEnum.DamageBonusOnConditions,false); } }

	/// <summary>
	/// Multiplier handed to the caster's attack; AttackTarget logs an error when it is -1 or less.
	/// </summary>
	public float AttackBonus { get { return GetChildSkillValue(SkillsEnum.Attack,false); } }
	public float SummonLevel { get { return GetChildSkillValue(SkillsEnum.SummonLevel,false); } }
	public float ExtraGold { get { return GetChildSkillValue(SkillsEnum.ExtraGold,false)/100f; } }
	public float ExtraXP { get { return GetChildSkillValue(SkillsEnum.ExtraXp,false)/100f; } }
	public float HpSteal { get { return GetChildSkillValue(SkillsEnum.HpSteal,false); } }
	public float MpSteal { get { return GetChildSkillValue(SkillsEnum.MpSteal,false); } }
	#endregion

	#region Bool
	public bool IgnoreArmorManaPenalty { get { return GetChildSkillValueBool(SkillsEnum.IgnoreArmorManaPenalty); } }
	public bool CanPullFromBackRow { get { return GetChildSkillValueBool(SkillsEnum.PullFromBackRow); } }
	public bool BlocksAllDamage { get { return GetChildSkillValueBool(SkillsEnum.BlockAllDamage); } }
	public bool CanUseHpAsMp { get { return GetChildSkillValueBool(SkillsEnum.UseHpAsMp); } }
	public bool CanUseMpAsHp { get { return GetChildSkillValueBool(SkillsEnum.UseMpAsHp); } }
	public bool Cover { get { return GetChildSkillValueBool(SkillsEnum.Cover); } }
	#endregion

	#region Int
	public int ExtraDamageToWorseInitiativeNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToWorseInitiative, true); } }
	public int ConditionDependedHealNextLevel { get { return GetChildSkillValueInt(SkillsEnum.SkillDependedHeal,true); } }
	public int ExtraDamageToFullHPNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToFullHP,true); } }
	public int ConditionDamageNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ConditionDamage,true); } }
	public int ConditionRemoveNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ConditionRemove,true); } }
	public int ResistDamageNextLevel { get { return GetChildSkillValueInt(SkillsEnum.DamageResistance,true); } }
	public int AttackStatsNextLevel { get { return GetChildSkillValueInt(SkillsEnum.AttackStat,true); } }
	public int DamageMPPerNextLevel { get { return GetChildSkillValueInt(SkillsEnum.DamageMP,true); } }
	public int ExtraAttackNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ExtraAttack,true); } }
	public int RecoverManaNextLevel { get { return GetChildSkillValueInt(SkillsEnum.ManaRecover,true); } }
	public int InitiativeNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Initiative,true); } }
	public int RollBonusNextLevel { get { return GetChildSkillValueInt(SkillsEnum.RollBonus,true); } }

	public int AggroPerNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Aggro,true); } }
	public int CriticalNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Critical,true); } }
	public int DurationNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Duration,true); } }
	public int DamageNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Damage,true); } }
	public int SensesNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Senses,true); } }
	public int BodyNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Body,true); } }
	public int HealNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Heal,true); } }
	public int MindNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Mind,true); } }
	public int HpNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Hp,true); } }
	public int MpNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Mp,true); } }
	public int SpNextLevel { get { return GetChildSkillValueInt(SkillsEnum.Lucky,true); } }

	public int ExtraDamageToWorseInitiative { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToWorseInitiative,false); } }
	public int RandomDamagingConditionLevel { get { return GetChildSkillValueInt(SkillsEnum.RandomDamagingCondition,false); } }
	public int ConditionDependedHeal { get { return GetChildSkillValueInt(SkillsEnum.SkillDependedHeal,false); } }
	/// <summary>
	/// Reads 0 unless HasSummon, through the really argument.
	/// </summary>
	public int SummonDamageThreshold { get { return GetChildSkillValueInt(SkillsEnum.SummonMinionDamageTreshold,false,HasSummon); } }
	public int RandomConditionLevel { get { return GetChildSkillValueInt(SkillsEnum.RandomCondition,false); } }
	public int ExtraDamageToFullHP { get { return GetChildSkillValueInt(SkillsEnum.ExtraDamageToFullHP,false); } }
	public int ConditionDamage { get { return GetChildSkillValueInt(SkillsEnum.ConditionDamage,false); } }
	public int ConditionRemove { get { return GetChildSkillValueInt(SkillsEnum.ConditionRemove,false); } }
	public int ResistDamage { get { return GetChildSkillValueInt(SkillsEnum.DamageResistance,false); } }
	public int SummonDamage { get { return GetChildSkillValueInt(SkillsEnum.SummonMinionDamage,false,HasSummon); } }
	public int AttackStats { get { return GetChildSkillValueInt(SkillsEnum.AttackStat,false); } }
	public int ExtraAttack { get { return GetChildSkillValueInt(SkillsEnum.ExtraAttack,false); } }
	public int RecoverMana { get { return GetChildSkillValueInt(SkillsEnum.ManaRecover,false); } }
	public int Initiative { get { return GetChildSkillValueInt(SkillsEnum.Initiative,false); } }
	public int RollBonus { get { return GetChildSkillValueInt(SkillsEnum.RollBonus,false); } }

	public int Critical { get { return GetChildSkillValueInt(SkillsEnum.Critical,false); } }
	public int DamageMP { get { return GetChildSkillValueInt(SkillsEnum.DamageMP,false); } }
	public int Duration { get { return GetChildSkillValueInt(SkillsEnum.Duration,false); } }
	public int Damage { get { return GetChildSkillValueInt(SkillsEnum.Damage,false); } }
	public int Senses { get { return GetChildSkillValueInt(SkillsEnum.Senses,false); } }
	public int Aggro { get { return GetChildSkillValueInt(SkillsEnum.Aggro,false); } }
	public int Range  { get { return GetChildSkillValueInt(SkillsEnum.Range,false); } }
	public int Body { get { return GetChildSkillValueInt(SkillsEnum.Body,false); } }
	public int Heal { get { return GetChildSkillValueInt(SkillsEnum.Heal,false); } }
	public int Mind { get { return GetChildSkillValueInt(SkillsEnum.Mind,false); } }
	public int Hp { get { return GetChildSkillValueInt(SkillsEnum.Hp,false); } }
	public int Mp { get { return GetChildSkillValueInt(SkillsEnum.Mp,false); } }
	public int Sp { get { return GetChildSkillValueInt(SkillsEnum.Lucky,false); } }
	/// <summary>
	/// Base cost plus the child ManaCost, then plus Level; for example, 3 + 1 + Level 2 = 6. A
	/// total of 0 stays 0, so free skills gain no cost from level.
	/// </summary>
	public int ManaCost {
		get {
			int manaCost = this.manaCost;
			manaCost += GetChildSkillValueInt(SkillsEnum.ManaCost, false);
			return manaCost != 0 ? manaCost+= Level : 0;
		}
	}
	/// <summary>
	/// Same sum with the next-level child value and Level+1; for example, 3 + 2 + 3 = 8, an
	/// increase of 2 over the example above.
	/// </summary>
	public int ManaCostNextLevel {
		get {
			int manaCost = this.manaCost;
			manaCost += GetChildSkillValueInt(SkillsEnum.ManaCost, true);
			return manaCost != 0 ? manaCost+= Level+1 : 0;
		}
	}
	public int ManaCostIncreaseNextLevel { get { return ManaCostNextLevel - ManaCost; } }
	#endregion
	#endregion

	#region ChildSkill Stuff
	/// <summary>
	/// Range 6 or more means every target.
	/// </summary>
	public bool TargetsAll { get { return Range >= 6; } }
	public bool IsTargetable { get { return !TargetsAll && !TargetsSelf && !TargetRandomEnemy; } }
	public bool IsActivable { get { return !IsPassive && this.Level > 0; } }
	/// <summary>
	/// Any trigger other than selecting a target or a random target counts as passive.
	/// </summary>
	public bool IsPassive { get { return TriggerType != SkillTriggerType.SelectTarget && TriggerType != SkillTriggerType.RandomTarget; } }
	/// <summary>
	/// HP or MP stealing also counts as targeting enemies, whatever TargetType says.
	/// </summary>
	public bool TargetsEnemies { get { return TargetType == SkillTargetType.TargetEnemy || HpSteal > 0 || MpSteal > 0; } }
	public bool TargetsSelf { get { return TargetType == SkillTargetType.TargetSelf; } }
	public bool TargetsParty { get { return TargetType == SkillTargetType.TargetParty || TargetType == SkillTargetType.TargetOthers; } }
	public bool IsBuff { get { return TargetsSelf || TargetsParty; } }

	/// <summary>
	/// Reads entry level-1, so level 1 is the first entry, level 0 also reads the first entry, and
	/// levels past the end reuse the last one; for example, level 3 with 2 entries reads index 1.
	/// </summary>
	public float PerLevel(ChildSkill cs) {
		int index = Mathf.Clamp(level-1, 0, cs.skillLevelValues.Length-1);
        if (cs.skillLevelValues.Length == 1) {
            index = 0;
        }
        if (index < 0) {
            return 0;
        }
        return cs.skillLevelValues[index];
	}

	/// <summary>
	/// Reads entry level, the value for the next level; at the end of the array it repeats the last
	/// value, so the upgrade difference becomes 0.
	/// </summary>
	public float PerLevelNextLevel(ChildSkill cs) {
        int index = Mathf.Clamp(level, 0, cs.skillLevelValues.Length-1);
		return cs.skillLevelValues[index];
	}

	/// <summary>
	/// The string "0" counts as no summon, the same as empty.
	/// </summary>
	public bool HasSummon { get { return !string.IsNullOrEmpty(summonMinion) && summonMinion != "0"; } }
	#endregion
	#endregion

	#region Events And Actions
	/// <summary>
	/// Starting each event with an empty delegate lets it be invoked without null checks.
	/// </summary>
	public static event Action<Skill> SkillUsed = delegate {};
	public static event Action<Skill> EffectCreated = delegate {};
	public static event Action<Skill> SkillEnded = delegate {};
	public static event Action CancelCustomAnimationEffects = delegate {};
	/// <summary>
	/// Receives true when the target failed its saving throw, meaning the damage goes through.
	/// </summary>
	public event Action<bool> DamageThroughSavingThrow = delegate {};
	public event Action DamageDealt = delegate {};

	/// <summary>
	/// Range 0 means the caster's current target only. Otherwise it computes a start position and
	/// steps from it by skillTargetIndex. For a monster target at position 6, Range 1 and no row
	/// targeting, the start is 6 - 2 = 4, so indices 0 to 4 give positions 4 to 8. Player positions
	/// with no entry give null.
	/// </summary>
	private Character GetNextTarget(int skillTargetIndex, bool rowTargetting) {
		if (Range == 0)
			return caster.target;
		Dictionary<int, Character> players = GameManager.Instance.players;
		Character target = null;
		bool playerTargetsPlayers = !TargetsEnemies;
		bool useTarget = rowTargeting && Range >= 5;
		bool targetIsMonster = caster.target is MonsterCharacter;
		bool useRow = targetIsMonster && rowTargetting;

		// default values for mega attacks only
		int defaultPos = rowTargetting ? (caster.target.Position % 2 == 0 ? 0 : 1) : 0;

		// Player-side targets step back Range places and monster targets step back 2*Range;
		// all-target and row-start skills begin at defaultPos instead.
		int pos = !TargetsAll && !useTarget ? caster.target.Position - (Range * (playerTargetsPlayers ? 1 : 2)) : defaultPos;
		int targetPos = pos + (skillTargetIndex * (!useRow ? 1 : 2));
		if (targetIsMonster) {
			target = GameManager.Instance.monsterManager.GetMonster(targetPos);
		} else {
			if (players.ContainsKey(targetPos))
				target = players[targetPos];
		}
		return target;
	}

	/// <summary>
	/// Gathers every condition on alive players, then randomly drops entries until no more than
	/// ConditionRemove remain. For example, 5 conditions with ConditionRemove 2 means three drops.
	/// A character is picked first and then one of its conditions, and a character left with none
	/// is removed from the map.
	/// </summary>
	private Dictionary<Character, List<Condition.ConditionType>> GetHealedConditions() {
		// Cleanse has no effect, return
		if (ConditionRemove == 0)
			return new Dictionary<Character, List<Condition.ConditionType>>();

		Dictionary<Character, List<Condition.ConditionType>> healedConditions = new Dictionary<Character, List<Condition.ConditionType>>();
		int totalConditions = 0;
		foreach (var c in GameManager.Instance.GetAlivePlayers()) {
			foreach (var cond in c.conditions) {
				if (!healedConditions.ContainsKey(c)) {
					healedConditions.Add(c, new List<Condition.ConditionType>());
				}
				healedConditions[c].Add(cond.condition);
				totalConditions++;
			}
		}

		// The loop ends when the total drops to the cleanse amount, so a total already at or below
		// it keeps everything.
		while (totalConditions > ConditionRemove) {
			Character c = healedConditions.ElementAt(UnityEngine.Random.Range(0, healedConditions.Keys.Count)).Key;
			List<Condition.ConditionType> list = healedConditions[c];
			if (list.Count == 1)
				healedConditions.Remove(c);
			else
				list.RemoveAt(list.GetRandomIndex());
			totalConditions--;
		}

		return new Dictionary<Character, List<Condition.ConditionType>>(healedConditions);
	}

    /// <summary>
    /// The order matters: the prefired skill, the shared effect, cleanse selection, per-target
    /// effects, targetless effects, then callbacks, each run to completion before the next step.
    /// </summary>
    public IEnumerator UseSkill() {
        Debug.Log("Skill used: " + this.SkillName);
        SkillUsed(this);
        StatsCenter.UsedSkill(this);

        if (prefiredSkill != null) {
            // Polls every 0.05 s until the caster's displayed mana reaches its target value.
            while (caster.mpTarget != caster.mp)
				yield return new WaitForSeconds(0.05f);
            yield return StartCoroutine(UsePrefiredSkill(prefiredSkill.gameObject));
        }

        // Reset per use so PlayEffectOnlyOnce allows one effect each time the skill is used.
        _effectPlayed = false;
        // Summoning skills show no per-target effect.
        bool applyEffect = !HasSummon;
        if (this.TargetsAll && !this.ShowEffectOnEveryTarget) {
            applyEffect = false;
            // Single effect for all targets; ignoreIfExists skips it while an effect with the same
            // name is already in the effects panel.
            this.CreateEffect(this.effect, false, this.audioEffect, true, true);
        }
        // Chosen before the targets are processed so that each target's share is removed as it is
        // hit.
        _healedConditions = this.GetHealedConditions();
        yield return StartCoroutine(ApplyEffectOnAllTargets(applyEffect));
        // Summons and cover come after all targets have been handled.
        ApplyTargetlessEffects();
        if (!_igoreDelays)
            yield return new WaitForSeconds(DelayManager.Instance.SkillWaitBeforeCBDelay);
        yield return StartCoroutine(UseCallbackSkills());
        yield return StartCoroutine(UsePassiveCallbackSkill());
        // Callback clones remove themselves here; the remaining lines still run this frame because
        // Unity defers Destroy.
        if (ActivatedViaCallback)
            Destroy(this.gameObject);
        CallbackDamageDelay = 0;
		SkillEnded(this);
    }

	/// <summary>
	/// Non-random skills try Range*5 positions (Range*3 with row targeting), clamped to 1 to 7. For
	/// example, Range 1 gives 5, and Range 6 gives 30, clamped to 7. A player caster under
	/// LimitAttackRange gets 1. Random skills hit Range times, capped by the number of alive
	/// monsters when repeats are not allowed.
	/// </summary>
	private IEnumerator ApplyEffectOnAllTargets(bool showVisualEffect) {
		MonsterManager mm = GameManager.Instance.monsterManager;
		List<Character> attackedTargets = new List<Character>();
		Character target = null;
		bool targetIsMonster = caster.target is MonsterCharacter;
		bool limitAttackRange = false;
		int targets = Range;
        if (!TargetRandomEnemy) {
            limitAttackRange = BattleManager.Instance.LimitAttackRange && caster.isPlayer;
            targets = !limitAttackRange ? Range * (!rowTargeting ? 5 : 3) : 1;
            targets = Mathf.Clamp(targets, 1, 7);
        } else {
            if (!CanAttackSameRandomTarget)
                targets = Mathf.Min(targets, mm.MonstersAlive);
        }

		for (int targetIndex = 0; targetIndex < targets; targetIndex++) {
            if (!TargetRandomEnemy) {
                target = GetNextTarget(targetIndex, rowTargeting);
            } else {
                // Stops once every alive monster, or every alive player, has already been hit.
                if (!CanAttackSameRandomTarget && (targetIsMonster ? attackedTargets.Count(c => c != null && !c.isDead) >= mm.MonstersAlive : GameManager.Instance.GetAlivePlayers().All(p => attackedTargets.Contains(p))))
                    break;
                // Re-rolls until an unhit target comes up when repeats are not allowed.
                do  {
                    if (targetIsMonster) {
                        target = mm.GetRandomAliveMonster();
                    } else {
                        target = GameManager.Instance.GetAlivePlayers().GetRandomItem();
                    }
                } while (!CanAttackSameRandomTarget && attackedTargets.Contains(target));
                attackedTargets.Add(target);
			}

			if (target != null) {
				// Dead targets are skipped unless CanTargetDead.
				if (!target.isDead || CanTargetDead) {
                    yield return StartCoroutine(ApplyEffectOnTarget(target, showVisualEffect, true));
                    if (!this._igoreDelays)
                        yield return new WaitForSeconds(DelayManager.Instance.SkillApplyEffectDelay);
				}
			}
		}
	}

    private IEnumerator ApplyEffectOnTarget(Character target, bool createVisualEffect, bool createAudioEffect) {
        if (target is MonsterCharacter) {
            this.superEffective = false;
            (target as MonsterCharacter).Vulnerabilities.ForEach(obj => {
                if (obj.skillName == this.skillName)
                    this.superEffective = true;
            });
        }
        // False only for an attacking callback.
        bool ignoringDelays = !this.performAttack || !this.ActivatedViaCallback;
        if (createVisualEffect) {
            yield return StartCoroutine(PlayEffectAt(target, false));
        }
        ApplyResurrection(target);
        if (!this.attributeRollDamage) {
            // Plays the audio up front unless the damage depends on a saving throw.
            if (ignoringDelays && createAudioEffect && this.audioEffect.Length > 0)
                MediaLibrary.Instance.PlayAudio(this.audioEffect);
        }
        // A Buff is always created on the target; it is deactivated below when it has neither a
        // duration nor a deactivate condition.
        Buff buffGO = ApplyBuffs(target, createVisualEffect);
        // Callbacks skip the caster's attack and only apply their own effects.
        if (!this.ActivatedViaCallback)
            yield return StartCoroutine(AttackTarget(target, createVisualEffect));
        yield return StartCoroutine(DealDamage(target, ignoringDelays && createAudioEffect && this.audioEffect.Length > 0));
        yield return StartCoroutine(ApplyCondition(target));
        yield return StartCoroutine(ApplyRandomCondition(target, RandomConditionLevel, false));
        yield return StartCoroutine(ApplyRandomCondition(target, RandomDamagingConditionLevel, true));
        yield return StartCoroutine(PullTarget(target));
        ApplyHealingAndStatEffects(target);
        if (this.changeSprite) {
            Character switchMonster = null;
            // Keeps drawing random monster types until one is not a boss.
            do {
                switchMonster =  GameLibrary.Instance.monstersTypes.GetRandomItem();
            } while ((switchMonster as MonsterCharacter).isKopp2Boss);
			// The changes go to the caster's target, which may differ from the target argument.
			this.caster.target.spriteName = switchMonster.SpriteName;
			this.caster.target.Atlas = switchMonster.Atlas;
			this.caster.target.UpdateSprite();
			// Keeps the first skill and replaces the rest with clones of the new type's skills.
			this.caster.target.skills.RemoveRange(1,this.caster.target.skills.Count-1);

			foreach (var sk in (switchMonster as MonsterCharacter).monsterSkills) {
				GameObject tempGO = (GameObject)GameObject.Instantiate(sk.gameObject);
				Skill tempSkill = tempGO.GetComponent<Skill>();
				tempGO.transform.parent = this.caster.target.transform;
				this.caster.target.skills.Add(tempSkill);
				tempSkill.caster = this.caster.target;
				// Clones get half the target's level, rounded down; for example, level 7 gives 3.
				tempSkill.level = Mathf.FloorToInt((float)this.caster.target.Level / 2f);

			}
        }
        if (this.Duration <= 0 && buffGO.deactivateCondition == Buff.DeactivateCondition.none) {
            buffGO.Deactivate();
        }
    }

    /// <summary>
    /// Revives a dead target with an hp target of 1 and a death mark, refreshes the HUD, and
    /// replays the initiative indicator for players.
    /// </summary>
    private void ApplyResurrection(Character target) {
        if (this.resurect && target.isDead) {
            target.isDead = false;
            target.hpTarget = 1;
            target.HasDeathMark = true;
            HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
            hud.UpdatePlayerIndicators();
            hud.UpdateBattleHUDs(null);
            if (target.isPlayer)
                hud.PlayInitiative(target.Position, true);
        }
    }

    /// <summary>
    /// The buff lives on its own GameObject under the target and is set up from this skill.
    /// </summary>
    private Buff ApplyBuffs(Character target, bool hasEffect) {
        GameObject GO = new GameObject("buff-"+ base.name);
        Buff bf = GO.AddComponent<Buff>();
        GO.transform.parent = target.transform;
        bf.Setup(this, target);

        if (hasEffect) {
            // The effect is tied to the buff only when the buff lasts, through a duration or a
            // deactivate condition.
            if (this.Duration > 0 || bf.deactivateCondition != Buff.DeactivateCondition.none)
                bf.effect = this._effectGO;
        }

        target.AddBuff(bf, this.CanStack);

        return bf;
    }

    /// <summary>
    /// Runs ExtraAttack+1 attacks, counting down, so ExtraAttack 2 gives 3 attacks. It stops early
    /// once the target's hp target reaches 0. It needs performAttack and an attack-type trigger or
    /// enemy targeting.
    /// </summary>
    private IEnumerator AttackTarget(Character target, bool effectPlayed) {
		if (!this.performAttack || !this.AllowPassiveAttacks)
			yield break;
		bool ignoreEffect = effectPlayed;
		// Waits one frame before the first attack.
		yield return null;
        for (int i = this.ExtraAttack; i >= 0; i--) {
			if (target.hpTarget == 0)
				break;
			if (this.AttackBonus <= -1f)
				Debug.LogError(this.name + " attack bonus <= -1 must be an error!");

            // Subscribers to DamageDealt run before each attack, followed by a CallbackDamageDelay
            // wait; the check is on the delegate's Target object.
            if (this.DamageDealt.Target != null) {
                // Execute last callback and wait
                this.DamageDealt();
                yield return new WaitForSeconds(this.CallbackDamageDelay);
            }

            if (superEffective) {
                target.ShowFloater(Language.Get("Battle_Floater_SuperEffective"), 0f, Color.white, false, true);
                yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);
                // Super-effective hits add 0.5 to the bonus; for example, 1.0 becomes 1.5.
                yield return StartCoroutine(caster.AttackTarget(target, this.AttackBonus + 0.5f, !ignoreEffect ? this.effect : string.Empty, this.audioEffect, false));
			} else {
                yield return StartCoroutine(caster.AttackTarget(target, this.AttackBonus, !ignoreEffect ? this.effect : string.Empty, this.audioEffect, false));
			}
			// After the first attack, later attacks get an empty effect name.
			if (PlayEffectOnlyOnce)
				ignoreEffect = true;
            yield return new WaitForSeconds(timeBetweenAttack);
        }
    }

    /// <summary>
    /// Without attributeRollDamage, damage is dealt directly. With it, a saving throw comes first:
    /// success cancels the damage, and failure plays the post-throw effect and then deals it.
    /// Super-effective damage is 1.5 times, rounded; for example, 10 becomes 15.
    /// </summary>
    private IEnumerator DealDamage(Character target, bool playAudio) {
        if (this.Damage == 0 && this.DamageMP == 0)
            yield break;
        if (!this.attributeRollDamage) {
            if (superEffective) {
                target.ShowFloater(Language.Get("Battle_Floater_SuperEffective"), 0f, Color.white, false, true);
                yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);
                DamageTarget(caster, target, Mathf.RoundToInt(Damage * 1.5f), false);
                DamageTarget(caster, target, Mathf.RoundToInt(DamageMP * 1.5f), true);
			} else {
				DamageTarget(caster, target, Damage, false);
				DamageTarget(caster, target, DamageMP, true);
			}
            yield break;
        }

        bool savingThrowSuccess = false;

        // With no roll type, DoSavingThrow never calls back, so the flag stays false and the
        // damage goes through.
        yield return StartCoroutine(DoSavingThrow(target, (bool x) => { savingThrowSuccess = x; }));

        DamageThroughSavingThrow(!savingThrowSuccess);

        if (savingThrowSuccess)
            yield break;

        yield return StartCoroutine(PlayEffectAt(target, true));

        if (superEffective) {
            target.ShowFloater(Language.Get("Battle_Floater_SuperEffective"), 0f, Color.white, false, true);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);
            DamageTarget(caster, target, Mathf.RoundToInt(Damage * 1.5f), false);
            DamageTarget(caster, target, Mathf.RoundToInt(DamageMP * 1.5f), true);
		} else {
			DamageTarget(caster, target, Damage, false);
			DamageTarget(caster, target, DamageMP, true);
		}
    }

    /// <summary>
    /// Zero damage does nothing. Damage is multiplied by DamageBonusOnConditions when the target
    /// has any condition, then a spell adds the caster's SpellDamageBonus, and the result is
    /// truncated. For example, 10 * 1.5 = 15. Stealing uses the unmodified damage.
    /// </summary>
    private void DamageTarget(Character caster, Character target, int damage, bool damageMP) {
        if (damage == 0)
            return;
		float fDamage = damage;
		// Extra Damage When Target Has Conditions
		if (this.DamageBonusOnConditions > 0) {
			if (target.conditions.Count > 0)
				fDamage *= this.DamageBonusOnConditions;
		}
		// Extra Damage From Spells
		if (this.isSpell)
			fDamage += caster.SpellDamageBonus;
		if (damageMP) {
			target.DamageMP((int)fDamage);
            StealMp(damage);
        } else {
			caster.DamageTarget(target, (int)fDamage, string.Empty);
            StealHp(damage);
        }
    }

    /// <summary>
    /// Skipped when there is no condition or the target already has it; otherwise the condition is
    /// applied only if the target fails the saving throw.
    /// </summary>
    private IEnumerator ApplyCondition(Character target) {
        if (this.condition == null || target.HasCondition(this.condition.condition))
            yield break;

        bool savingThrowSuccess = false;

        yield return StartCoroutine(DoSavingThrow(target, (bool x) => { savingThrowSuccess = x; }));

        if (savingThrowSuccess)
            yield break;

        // Each target gets its own copy, renamed to the source name and linked back to this skill.
        Condition criticCon = Instantiate(this.condition) as Condition;
        criticCon.name = this.condition.name;
        criticCon.transform.parent = target.transform;
        criticCon.skill = this;
        criticCon.Activate(target, -1);
        // Players also get a random library condition when the battle flag InflictRandomCondition
        // is on.
        if (BattleManager.Instance.InflictRandomCondition && target.isPlayer) {
            Condition tempGO = Instantiate(GameLibrary.Instance.conditions.GetRandomItem()) as Condition;
            // Strips the "(Clone)" suffix that Instantiate appends, so the name matches the
            // library entry.
            tempGO.name = tempGO.name.Replace("(Clone)", string.Empty);
            tempGO.transform.parent = target.transform;
            tempGO.Activate(target, 2);
        }
    }

    /// <summary>
    /// Level 0 does nothing. The damaging-only variant keeps damaging types even if the target
    /// already has them; the other variant excludes conditions the target already has.
    /// </summary>
    private IEnumerator ApplyRandomCondition(Character target, int level, bool onlyDamaging) {
        if (level == 0)
            yield break;
        List<Condition> possibleConditions = new List<Condition>(GameLibrary.Instance.conditions);
        if (onlyDamaging) {
            possibleConditions.RemoveAll(X => !X.IsDamagingType);
        } else {
            possibleConditions.RemoveAll(X => target.HasCondition(X.condition));
        }
        if (possibleConditions.Count > 0) {
            Condition tempGO = Instantiate(possibleConditions.GetRandomItem()) as Condition;
            tempGO.name = tempGO.name.Replace("(Clone)", string.Empty);
            tempGO.transform.parent = target.transform;
            tempGO.Activate(target, level);
        }
    }

    /// <summary>
    /// Only monsters can be pulled, and only with CanPullFromBackRow. When the monster manager
    /// refuses the pull, custom animation effects are cancelled instead.
    /// </summary>
    private IEnumerator PullTarget(Character target) {
		if (!CanPullFromBackRow || !(target is MonsterCharacter))
			yield break;
		if (GameManager.Instance.monsterManager.CanPullToFrontRow(target.Position)) {
			bool savingThrowSuccess = false;
			yield return StartCoroutine(DoSavingThrow(target, (bool x) => { savingThrowSuccess = x; }));
			if (savingThrowSuccess)
				yield break;
			ChatManager.Instance.ShowRandomChat(ChatCategory.Thief_GrapplingHook);
			GameManager.Instance.monsterManager.PullToFrontRow(target.Position);
		} else {
            CancelCustomAnimationEffects();
		}
    }

    private void ApplyHealingAndStatEffects(Character target) {
        // Removes this target's share of the cleanse and deletes the entry so it cannot be applied
        // twice in the same use.
        if (_healedConditions.ContainsKey(target)) {
            foreach (var cond in _healedConditions[target])
                target.RemoveCondition(cond);
            _healedConditions.Remove(target);
        }
        // Heal and mana recovery are called every time, even when the values are 0.
        target.Heal(this.Heal);        
        target.RecoverMana(this.RecoverMana);
    }

    private void ApplyTargetlessEffects() {
        // Summons
        if (this.HasSummon) {
            GameManager gm = GameManager.Instance;
            MonsterManager mm = gm.monsterManager;
            // Player summons are set up from this skill. Monster summons need room, go into a free
            // back-row slot, and take SummonLevel when it is above 0.
            if (this.caster is PlayerCharacter) {
                PlayerSummon summon = Instantiate(GameLibrary.Instance.GetMonster(this.summonMinion)) as PlayerSummon;
                summon.Setup(this);

            } else if (this.caster is MonsterCharacter && mm.CanAddMonster(this.summonMinion)) {
                Character summon = GameLibrary.Instance.GetMonster(this.summonMinion);
                int index = mm.TryGetFreeBackRowSlot();
                mm.AddMonsterMidBattle(summon, index);
                // The level and effect are then applied to the character at that slot, not to the
                // library object.
                summon = mm.GetMonsterByFillOrder(index);
                MonsterCharacter mc = (summon as MonsterCharacter);
                if (this.SummonLevel > 0)
                    mc.Level = (int)this.SummonLevel;
                mc.CreateEffect(this.effect);
            }
        }

        if (caster is PlayerCharacter) {
            // Cover
            if (Cover && !caster.underCover) {
                if (MasterManager.Instance.IsInBattleMode &&
                    BattleManager.Instance.Initiative.CharWithTurn == caster) {
                    return;
                }
                if (MasterManager.Instance.IsInBattleMode)
                    (caster as PlayerCharacter).StartCover(false);
            }
        }
    }

    /// <summary>
    /// Each callback prefab is cloned under the current target, given this caster and this skill's
    /// effective Level, run to completion, and then the caster's target is restored.
    /// </summary>
    private IEnumerator UseCallbackSkills() {
        foreach (var s in callbackSkills) {
			GameObject go = (GameObject)GameObject.Instantiate(s);
			go.transform.parent = caster.target.transform;
			Skill callback = go.GetComponent<Skill>();
            callback.caster = caster;
			callback.level = this.Level;
			Character previousTarget = caster.target;
			// Self-targeting callbacks point at the caster. A party skill's stealing callback
			// flips to the first alive player or first targetable monster, and keeps the old
			// target as secondaryTarget to receive the stolen amount.
			if (callback.TargetsSelf) {
				caster.target = caster;
			} else if (this.TargetsParty) {
				if (callback.HpSteal > 0 || callback.MpSteal > 0) {
					Character buffTarget = caster.target;
					caster.target = !(buffTarget is PlayerCharacter) ? GameManager.Instance.GetAlivePlayers()[0] : GameManager.Instance.monsterManager.GetFirstTargetableMonster();
					callback.secondaryTarget = buffTarget;
				}
			}
			yield return StartCoroutine(callback.UseSkill());
			caster.target = previousTarget;
		}
    }

	/// <summary>
	/// Same setup as a callback but for a single prefab; afterwards both caster and target are
	/// restored.
	/// </summary>
	private IEnumerator UsePrefiredSkill(GameObject prefired) {
		Character previousCaster = this.caster;
		Character previousTarget = this.caster.target;
		GameObject go = (GameObject)GameObject.Instantiate(prefired);
		go.transform.parent = this.caster.target.transform;
		Skill callback = go.GetComponent<Skill>();
		callback.caster = this.caster;
		callback.level = this.Level;
		if (callback.TargetsSelf)
			this.caster.target = this.caster;
		else if (this.TargetsParty) {
			if (callback.HpSteal > 0 || callback.MpSteal > 0) {
				Character buffTarget = this.caster.target;
				this.caster.target = !(buffTarget is PlayerCharacter) ? GameManager.Instance.GetAlivePlayers()[0] : GameManager.Instance.monsterManager.GetFirstTargetableMonster();
				callback.secondaryTarget = buffTarget;
			}
		}

		yield return StartCoroutine(callback.UseSkill());
		this.caster = previousCaster;
		this.caster.target = previousTarget;
	}
	
	/// <summary>
	/// Counter skills are skipped. The caster's own copy is found by skillName, so the caster's
	/// learned level decides whether it runs. Self or party skills aimed at an enemy switch to the
	/// caster, and enemy skills aimed at an ally switch to the first targetable monster.
	/// </summary>
	private IEnumerator UsePassiveCallbackSkill() {
        if (passiveCallBackSkill == null || passiveCallBackSkill.counter)
            yield break;
        Skill tempCallBack = this.caster.skills.Find(X => X.skillName == this.passiveCallBackSkill.skillName);
        if (tempCallBack.level > 0) {
            bool targetisEnemy = TargetIsEnemy(caster, caster.target);
            if (tempCallBack.TargetsSelf || tempCallBack.TargetsParty) {
                if (targetisEnemy)
                    caster.target = caster;
            } else if (tempCallBack.TargetsEnemies && !targetisEnemy) {
                this.caster.target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
            }
            yield return StartCoroutine(tempCallBack.UseSkill());
        }
    }

	/// <summary>
	/// A non-player caster's enemies are players; a player caster's enemies are monsters.
	/// </summary>
	private bool TargetIsEnemy(Character caster, Character target) {
		bool isPlayer = caster is PlayerCharacter;
		return !isPlayer ? target is PlayerCharacter : target is MonsterCharacter;
	}

    /// <summary>
    /// Counter and always-on passives do nothing here. Use is blocked if the target had any
    /// preventing condition at the start of its turn. The target must have the activation
    /// condition, and effect and sound are requested only when their names are set.
    /// </summary>
    public IEnumerator PassiveAction(Character target) {
        if (this.counter || this.TriggerType == SkillTriggerType.PassiveAlwaysOn ) {
            yield break;
        }
        foreach (var cond in _preventUsageConditions) {
            if (target.HadConditionStartOfTurn(cond))
                yield break;
        }
        if (!target.HasCondition(activationCondition)) {
            yield break;
        }
        bool playEffect = !string.IsNullOrEmpty(this.effect);
        bool playSound = !string.IsNullOrEmpty(this.audioEffect);
        yield return StartCoroutine(ApplyEffectOnTarget(target, playEffect, playSound));
    }

    /// <summary>
    /// An empty name returns null, and ignoreIfExists returns null when the panel already has a
    /// child named name+"-fx-". The effect is placed at its offset relative to this skill, then
    /// moved into the effects panel. Its local position there becomes the base for path points.
    /// </summary>
    private GameObject CreateEffect(string name, bool loop, string audioEffect = "", bool ignoreIfExists = false, bool dontSetDelay = false) {
        if (string.IsNullOrEmpty(name))
            return null;
		string goName = name + "-fx-";
		Transform fxPanel = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
		if (ignoreIfExists && fxPanel.FindChild(goName) != null)
			return null;

		GameObject obj = Instantiate(MediaLibrary.Instance.GetEffectByName(name)) as GameObject;
		obj.name = goName;
		obj.transform.SetParentKeepingLocalScale(base.transform);
		Effect fx = obj.GetComponent<Effect>();
		Vector3 v3 = fx.offset;
		obj.transform.localPosition = v3;

		if (obj.GetComponent<UISprite>() != null) {
			obj.GetComponent<UISprite>().depth = 100;
		}
		obj.transform.parent = fxPanel;
		v3 = obj.transform.localPosition;

		if (audioEffect.Length > 0) {
			MediaLibrary.Instance.PlayAudioWithDelay(audioEffect, fx.AudioDelay);
		}

		// Path legs are chained MoveTo tweens, each delayed by the sum of the earlier durations;
		// for example, times 0.2 and 0.3 start the second leg at 0.2.
		if (fx.HasPath) {
			float xTween = 0f;
			for (int i = 0; i < fx.points.Count; i++) {
				Vector3 point = fx.points[i];
				Vector3 target = fx.targets[i];
				Vector3 start = v3 + point;
				Vector3 end = v3 + target;
				float duration = fx.times[i];
				iTween.EaseType easing = fx.easings[i];

				if (i == 0)
					obj.transform.localPosition = start;

				iTween.MoveTo(obj, iTween.Hash(
					"position", end,
					"time", duration,
					"easetype", easing,
					"islocal", true,
					"delay", xTween
				));

				xTween += duration;
			}
		}
		
		foreach (UISprite sprite in obj.GetComponentsInChildren<UISprite>())
			sprite.MakePixelPerfect();

		// Looping effects lose their timed-destroy component, so they stay until removed
		// elsewhere.
		if (loop)
			DestroyImmediate(fx.destroyOnTime);

        return obj;
    }

    /// <summary>
    /// Skips when the effect is disabled, when the roll-timing flag does not match, for attacks not
    /// shown on attack, for resurrection on a living target, or after the single allowed play. The
    /// effect sits on the caster when forced, otherwise on the target.
    /// </summary>
    public IEnumerator PlayEffectAt(Character target, bool showOnlyAfterSaveThrow) {
		if (!this.HasEffect || this.showAfterSuccessfulRoll != showOnlyAfterSaveThrow || 
            (this.performAttack && !this.ShowWhenAttacking) ||
            (this.resurect && !target.isDead) ||
            (this.PlayEffectOnlyOnce && _effectPlayed)) {
            yield break;
        }
        if (this.ForceEffectOnCaster)
            this._effectGO = caster.CreateEffect(this.effect, false, string.Empty, false, false, this.caster);
        else
            this._effectGO = target.CreateEffect(this.effect, false, string.Empty, false, false, this.caster);

		// Shared all-target effects get their horizontal position reset: world x is set to 0, then
		// local x is set to the effect's offset x.
		if (this.TargetsAll && !this.ShowEffectOnEveryTarget) {
			_effectGO.transform.position = new Vector3(0, _effectGO.transform.position.y, _effectGO.transform.position.z);
			_effectGO.transform.localPosition = new Vector3(_effectGO.GetComponent<Effect>().offset.x, _effectGO.transform.localPosition.y, _effectGO.transform.localPosition.z);
		}

        _effectPlayed = true;

        yield return new WaitForSeconds(timeBeforeDamage);
        EffectCreated(this);
    }

    private bool AllowPassiveAttacks { get {
			return TriggerType == SkillTriggerType.TriggerOnAttack || 
				TriggerType == SkillTriggerType.TriggerOnDealingDamage ||
				TriggerType == SkillTriggerType.TriggerOnCritical ||
				this.TargetsEnemies;
		} }

    /// <summary>
    /// Does nothing without a roll type, and the callback is never called in that case. On success
    /// it shows a "resisted" floater after the throw visuals.
    /// </summary>
    private IEnumerator DoSavingThrow(Character target, Action<bool> callback = null) {
        if (attributeRoll != AttributeRollType.none) {
            bool savingThrowSuccess = target.SavingThrow(attributeRoll, 0);
            yield return StartCoroutine(ShowSavingThrow(savingThrowSuccess, target));
            if (callback != null)
                callback(savingThrowSuccess);
            if (savingThrowSuccess)
                target.ShowFloater(Language.Get("Battle_Floater_Resisted"), 0f, Color.yellow, false, false);
        }
    }

    /// <summary>
    /// GenericOneDie rolls show no visual. Others show an effect named "sts" or "stf" plus the
    /// lower-case roll name, with a sound delayed by 0.6 s.
    /// </summary>
    private IEnumerator ShowSavingThrow(bool success, Character target) {
        bool showThrow = this.attributeRoll != AttributeRollType.none && this.attributeRoll != AttributeRollType.GenericOneDie;
        string throwFxPrefix = !success ? "stf" : "sts";
		if (showThrow) {
			target.CreateEffect(throwFxPrefix + this.attributeRoll.ToString().ToLower(), false, string.Empty, false, true);
			if (success) {
				MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-success", 0.6f);
			} else {
				MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-fail", 0.6f);
            }
            if (!_igoreDelays)
                yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);
        }
    }

    /// <summary>
    /// HpSteal is a fraction of the damage, truncated; for example, 0.3 * 25 = 7.5 heals 7.
    /// </summary>
    private void StealHp(int damage) {
		if (this.HpSteal > 0) {
			this.BuffTarget.Heal((int)(this.HpSteal * damage));
		}
    }

    private void StealMp(int damage) {
		if (this.MpSteal > 0)
            this.BuffTarget.RecoverMana((int)(this.MpSteal * damage));
    }
	#endregion




	#region Upgrade

	
	/// <summary>
	/// Lets ReplaceTags switch between plain tags and callback tags.
	/// </summary>
	private delegate string GetTagDelegate(ChildSkill cs, Type otherType = null);
	
	/// <summary>
	/// A null child skill with the Condition or AttributeRollType type gives a fixed tag. Some enum
	/// members map to renamed tags; any other member becomes "[Name]".
	/// </summary>
	private string GetTranslationTag(ChildSkill cs, Type otherType = null) {
		if (cs == null) {
			if (otherType == typeof(Condition)) {
				return "[Condition]";
			} else if (otherType == typeof(AttributeRollType)) {
				return "[AttributeRoll]";
			}
		}
		switch (cs.skill) {
			case SkillsEnum.ExtraPotionEffect: return "[ExtraPotion]";
			case SkillsEnum.LessResurrectCost: return "[LessResurectCost]";
			case SkillsEnum.SkillDependedHeal: return "[ConditionDependedHeal]";
			case SkillsEnum.ManaRecover: return "[RecoverMana]";
			case SkillsEnum.Aggro: return "[Threat]";
			case SkillsEnum.Hp: return "[HP]";
			case SkillsEnum.SummonMinionDamage: return "[SummonDamage]";
			case SkillsEnum.SummonMinionDamageTreshold: return "[SummonDamageTreshold]";
			case SkillsEnum.Attack: return "[AttackBonus]";
		}
		return string.Format("[{0}]", cs.skill);
	}
	
	/// <summary>
	/// Turns "[Damage]" into "[cb:Damage]" so callback values fill their own placeholders.
	/// </summary>
	private string GetTranslationTagForCallback(ChildSkill cs, Type otherType = null) {
		string tag = GetTranslationTag(cs, otherType);
		return tag.Insert(1, "cb:");
	}
	
	/// <summary>
	/// Fraction stats are shown as percentages, times 100 except Critical; for example, HpSteal
	/// 0.25 becomes "25%". Upgrades show next-level minus current-level values. The format "#;#;0"
	/// drops the minus sign and prints zero as "0", while RollBonus keeps its sign.
	/// </summary>
	private string GetValueFor(ChildSkill cs, bool isUpgrade) {
		float levelDifference = 0f;
        switch (cs.skill) {
			case SkillsEnum.Critical: case SkillsEnum.HpSteal:
			case SkillsEnum.MpSteal: case SkillsEnum.ExtraPotionEffect: case SkillsEnum.LessBlacksmithCost:
			case SkillsEnum.LessResurrectCost: case SkillsEnum.LessPlayerCost: case SkillsEnum.Attack:
				levelDifference = !isUpgrade ? PerLevel(cs) : PerLevelNextLevel(cs) - PerLevel(cs);
				if (cs.skill != SkillsEnum.Critical)
					levelDifference *= 100f;
				return levelDifference.ToString("#;#;0") + "%";
			case SkillsEnum.RollBonus:
                levelDifference = !isUpgrade ? this.RollBonus : this.RollBonusNextLevel - this.RollBonus;
				return levelDifference.ToString("#;-#;0");
        }
		levelDifference = !isUpgrade ? PerLevel(cs) : PerLevelNextLevel(cs) - PerLevel(cs);
        return levelDifference.ToString("#;#;0");
	}
	
	/// <summary>
	/// A condition gives its localized name, and a roll gives its enum name.
	/// </summary>
	private string GetValueFor(Type valueType) {
		if (valueType == typeof(Condition)) {
			return GetConditionDD();
		} else 
		if (valueType == typeof(AttributeRollType)) {
			return this.attributeRoll.ToString();
		}
		return "[NOT IMPLEMENTED: "+valueType.ToString()+"]";
	}
	
	/// <summary>
	/// Fills the condition, roll and every child skill tag. For upgrades with a mana cost, it also
	/// appends the localized mana-cost sentence and fills [ManaCost] with the increase.
	/// </summary>
	private void ReplaceTags(StringBuilder r, bool isUpgrade, bool isCallback = false) {
		GetTagDelegate getTag = null;
		if (isCallback) {
			getTag = GetTranslationTagForCallback;
		} else {
			getTag = GetTranslationTag;
		}
		if (condition != null) {
			ReplaceTagWithValue(r, getTag(null, typeof(Condition)), GetValueFor(typeof(Condition)), false);
		}
		if (attributeRoll != AttributeRollType.none) {
			ReplaceTagWithValue(r, getTag(null, typeof(AttributeRollType)), GetValueFor(typeof(AttributeRollType)), false);
		}
		foreach (var cs in childskills) {
			ReplaceTagWithValue(r, getTag(cs), GetValueFor(cs, isUpgrade), false);
		}
		if (isUpgrade && this.ManaCost > 0) {
			r.Append(" " + Language.Get("Skill_Upgrade_ManaCost", "Skills"));
			ReplaceTagWithValue(r, "[ManaCost]", ManaCostIncreaseNextLevel.ToString(), false);
		}
	}

	/// <summary>
	/// A level-0 skill is read as level 1 so unlearned skills show first-level values, then set
	/// back to 0. Linked skills temporarily get this skill's Level and caster so their tags use
	/// matching values, then are set to 0 and null.
	/// </summary>
	private string GetDynamicDescription(bool isUpgrade) {
		bool modified = false;
		if (level == 0) {
			modified = true;
			level = 1;
		}
		string tag = null;
		if (isUpgrade){
            tag = "Skill_Upgrade_" + base.name.Replace("(Clone)", string.Empty);
        } else {
            // The Bestiary panel uses the monster description key; other panels use the player
            // key.
            tag = (ScreenHelper.Instance.CurrentPanelState != PanelStates.Bestiary ? "Skill_" : "Skill_Monster_") + base.name.Replace("(Clone)", string.Empty);
        }
		StringBuilder r = new StringBuilder(Language.Get(tag, "Skills"));

		ReplaceTags(r, isUpgrade, false);

		foreach (var c in callbackSkills) {
			Skill cb = c.GetComponent<Skill>();
			cb.level = Level;
			cb.caster = caster;
			cb.ReplaceTags(r, isUpgrade, true);
			cb.level = 0;
			cb.caster = null;
		}

		if (passiveCallBackSkill != null) {
			passiveCallBackSkill.level = Level;
			passiveCallBackSkill.caster = caster;
            passiveCallBackSkill.ReplaceTags(r, isUpgrade, true);
            passiveCallBackSkill.level = 0;
			passiveCallBackSkill.caster = null;
        }

		if (prefiredSkill != null) {
			prefiredSkill.level = Level;
			prefiredSkill.caster = caster;
			prefiredSkill.ReplaceTags(r, isUpgrade, true);
			prefiredSkill.level = 0;
			prefiredSkill.caster = null;
		}

		if (modified)
			level = 0;
		return r.ToString();
	}

	/// <summary>
	/// Values are wrapped in "[30ffa1]" ... "[-]" colour markup; every call here passes false.
	/// </summary>
	private void ReplaceTagWithValue(StringBuilder r, string p1, string p2, bool isCondition = false) {
		if (!isCondition) {
			r.Replace(p1, "[30ffa1]" + p2 + "[-]");
		} else {
			r.Replace(p1, p2);
		}
    }

    private string GetConditionDD() {
		string result = string.Empty;
        if (condition != null) {
			result += Language.Get("Condition_" + condition.condition + "_Name");
		}
        return result;
    }

    /// <summary>
    /// A skill with explicit Damage shows its spread. Attack skills show (attack + AttackStats) *
    /// (1 + ExtraAttack) * AttackBonus; for example, (4 + 2) * 2 * 1.5 = 18. Equal bounds show one
    /// number, and both zero gives an empty string.
    /// </summary>
    private string DynamicDescriptionDamage() {
		int minDmg = 0;
		int maxDmg = 0;
		if (Damage > 0){
            minDmg = minDamage;
            maxDmg = maxDamage;
		} else if (this.performAttack){
            float min = caster.AttackMin+AttackStats;
			min += (min*ExtraAttack);
			min *= AttackBonus;
			minDmg = Mathf.RoundToInt(min);
			float max = caster.AttackMax+AttackStats;
			max += (max*ExtraAttack);
			max *= AttackBonus;
			maxDmg = Mathf.RoundToInt(max);
		}
		string result = null;
        string dmg = minDmg.ToString();
        if (minDmg != maxDmg)
            dmg += "-" + maxDmg;
        if (minDmg == 0 && maxDmg == 0) {
            result = string.Empty;
        } else {
            result = Language.GetWithParams("ChooseTarget_Damage", "Interface", new object[] { dmg});
        }
        return result;
	}

	#endregion
}
