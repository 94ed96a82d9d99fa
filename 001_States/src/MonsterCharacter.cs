/*
 * Battle behaviour and sprite animation for enemy characters. InitializeMonster must run first: it
 * grabs the sprite components every animation method uses, clones skill prefabs as children,
 * builds critical-condition damage and sets level and stats. On its turn Action chooses per attack
 * between a skill and a plain attack, with skill odds rising each turn; targets come from an
 * aggro-weighted lottery or, when confused, from everyone alive. PlayAttackAnimation times the hit
 * to the damage frame, and Die ends with Blink.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterCharacter : Character
{
	/// <summary>
	/// Seconds the colour tween takes in SetSpriteDark.
	/// </summary>
	private const float colorFadeLength = 0.3f;

	public Vector2 MonsterManualOffset = Vector2.zero;

	public Vector2 BattleScreenOffset = Vector2.zero;

	public List<Item> ItemDrops = new List<Item>();

	public List<Skill> Vulnerabilities = new List<Skill>();

	[Tooltip("Only needs to be manually set for kopp1 enemies")]
	public float attackTimeBefore = 0.1f;

	[Tooltip("Only needs to be manually set for kopp1 enemies")]
	public float attackTime = 0.5f;

	public float HudOffset;

	public string minionType;

	public UISpriteAnimation uisa;

	public UISprite uis;

	[Tooltip("How fast to play the idle animation")]
	public int idleFramerate = 2;

	[Tooltip("How fast to play the attack animation")]
	public int attackFramerate = 2;

	[Tooltip("During which frame attack animation should target take damage")]
	public int damageFrame = 2;

	public int numberOfAttacks = 1;

	public List<Character> shapes = new List<Character>();

	/// <summary>
	/// Turns since the last skill; raises skill odds in Action and is reset by UseSkill.
	/// </summary>
	protected int turnCounter;

	public List<Skill> monsterSkills;

	/// <summary>
	/// Paired by index with the skill source list, so it needs at least as many entries or
	/// InitializeMonster throws.
	/// </summary>
	public List<int> monsterSkillLevels;

	public List<Condition> monsterCriticalConditions;

	public List<int> monsterCriticalConditionsLevels;

	public bool useSkillsFromClass;

	public bool onlyOneAttackFrame;

	public bool isKopp2Boss;

	public Condition.ConditionType cantHealFrom;

	public bool scaleMonsterLevel;

	public bool scaleMonsterAttributes;

	/// <summary>
	/// When within the range of activable skills, forces that skill instead of a random one.
	/// </summary>
	[HideInInspector]
	public int useSkillIndex = -1;

	public bool Targetable = true;

	/// <summary>
	/// Forces a skill attempt in Action whatever the roll.
	/// </summary>
	[HideInInspector]
	public bool useskill;

	[HideInInspector]
	public bool cantusekill;

	public int ChatIndex
	{
		get;
		set;
	}

	/// <summary>
	/// Objects whose name contains that literal are never moved; otherwise the monster goes to the
	/// slot's position plus spriteOffset and takes the slot index as Position. No slot found leaves
	/// it unchanged.
	/// </summary>
	public void SnapToSlot(MonsterManager.Place slot = null)
	{
		if (!base.name.Contains("Tarraskyy"))
		{
			if (slot == null)
			{
				slot = GameManager.Instance.monsterManager.GetSlotForMonster(this);
			}
			if (slot != null)
			{
				base.gameObject.transform.localPosition = slot.monsterSlot.localPosition + spriteOffset;
				Position = slot.index;
			}
		}
	}

	protected virtual void Awake()
	{
	}

	public void InitializeMonster()
	{
		Initialize();
		_basebody = 0;
		_basesenses = 0;
		_basemind = 0;
		if (isKopp2Boss)
		{
			isElite = true;
		}
		isDead = false;
		turnCounter = 0;
		GameObject spriteObject = base.transform.FindChild("sprite").gameObject;
		uis = spriteObject.GetComponent<UISprite>();
		uisa = spriteObject.GetComponent<UISpriteAnimation>();
		uisa.namePrefix = SpriteName + "-idle";
		skills = new List<Skill>();
		int index = 0;
		// Class skills are used when useSkillsFromClass is set; each is cloned so caster and level
		// apply to this monster only.
		foreach (Skill item in (!useSkillsFromClass) ? monsterSkills : characterClass.skills)
		{
			GameObject skillObject = (GameObject)UnityEngine.Object.Instantiate(item.gameObject);
			skillObject.name = item.name;
			skillObject.transform.parent = base.transform;
			skills.Add(skillObject.GetComponent<Skill>());
			skillObject.GetComponent<Skill>().caster = this;
			skillObject.GetComponent<Skill>().level = monsterSkillLevels[index];
			index++;
		}
		criticalConditions = new List<Condition>();
		CriticalConditionDamages = new Dictionary<Condition, int>();
		index = 0;
		foreach (Condition monsterCriticalCondition in monsterCriticalConditions)
		{
			if (monsterCriticalCondition.IsDamagingType)
			{
				// Damage is BaseDamage times the paired level, e.g. base 3 at level 4 gives 12;
				// non-damaging conditions are still listed.
				CriticalConditionDamages.Add(monsterCriticalCondition, monsterCriticalCondition.BaseDamage * monsterCriticalConditionsLevels[index]);
			}
			criticalConditions.Add(monsterCriticalCondition);
			index++;
		}
		if (!scaleMonsterLevel)
		{
			Level = level;
		}
		else
		{
			// Scaling takes the average party level from GameManager.
			Level = GameManager.Instance.levelAvg;
		}
		if (scaleMonsterAttributes)
		{
			// Each attribute is 1 + round(Level / 3): level 7 gives 3, level 8 gives 4; max HP and
			// MP are recomputed from them.
			body = 1 + Mathf.RoundToInt((float)Level / 3f);
			mind = 1 + Mathf.RoundToInt((float)Level / 3f);
			senses = 1 + Mathf.RoundToInt((float)Level / 3f);
			UpdateMaxHP();
			UpdateMaxMP();
		}
		hp = 1;
		mp = 0;
		hpTarget = maxHP;
		mpTarget = 0;
	}

	public int RandomAggro()
	{
		return RandomAggro(true);
	}

	/// <summary>
	/// Weighted lottery: each living player adds its Position once per aggro point, so aggros 3 and
	/// 1 pick the first three times in four. Players under cover are excluded first; if no tickets
	/// remain the call repeats ignoring cover, and returns 0 if still empty.
	/// </summary>
	public int RandomAggro(bool considerUnderCover)
	{
		List<int> list = new List<int>();
		foreach (Character value in GameManager.Instance.players.Values)
		{
			if (!value.isDead && ((!value.underCover) || considerUnderCover == false))
			{
				for (int ticket = value.aggro; ticket > 0; ticket--)
				{
					list.Add(value.Position);
				}
			}
		}
		if (list.Count == 0)
		{
			return considerUnderCover ? RandomAggro(false) : 0;
		}
		int randomItem = list.GetRandomItem();
		if (list.Count == 0)
		{
			return RandomAggro(false);
		}
		return randomItem;
	}

	public override void PrepareAction()
	{
	}

	public override IEnumerator Action()
	{
		GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(true);
		turnCounter++;
		ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
		ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
		ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").SetActive(false);
		if (Cheats.DisableEnemyAI || isDead)
		{
			yield break;
		}
		// The idle animation plays four times faster during the pre-attack delay, then its speed
		// is restored.
		int oldFPS = uisa.framesPerSecond;
		uisa.framesPerSecond *= 4;
		yield return new WaitForSeconds(DelayManager.Instance.MonsterAttackDelay);
		uisa.framesPerSecond = oldFPS;
		int atacksCounter = numberOfAttacks;
		while (atacksCounter > 0)
		{
			float rand = UnityEngine.Random.Range(0f, 1f);
			// Skill chance is 25% per turn since the last skill: turn 1 gives 25%, turn 4 onward
			// always. Skills are blocked by Rage or cantusekill, and useskill bypasses the roll.
			if (skills.Count > 0 && (rand > 1f - (float)turnCounter * 0.25f || useskill) && !HasCondition(Condition.ConditionType.Rage) && !cantusekill)
			{
				uisa.enabled = false;
				yield return StartCoroutine(UseSkill());
				uisa.enabled = true;
			}
			else
			{
				yield return StartCoroutine(Attack());
			}
			atacksCounter--;
			if (GameManager.Instance.PlayersAlive() <= 0 || isDead)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Scripted hit for the tutorial, finished before the animation returns to idle; a null target
	/// is only logged.
	/// </summary>
	public IEnumerator TutorialActionAttack(Character target, int damage, bool crit = false)
	{
		if (target == null)
		{
			UnityEngine.Debug.LogError("Tutorial attack taget not set!");
		}
		string effect = string.Empty;
		Condition cond = monsterCriticalConditions.GetRandomItem();
		effect = ((!(cond != null)) ? GetPunchEffect(Condition.ConditionType.None) : GetPunchEffect(cond.condition));
		IEnumerator attackCoroutine = TutorialAttackTarget(target, damage, crit, effect, string.Empty);
		yield return StartCoroutine(PlayAttackAnimation(attackCoroutine, true, string.Empty));
	}

	/// <summary>
	/// When confused, the roll spans alive players plus alive monsters, so with 3 players and 2
	/// monsters a monster is hit two times in five. Otherwise the aggro position is stepped with
	/// GetNextPlayer until it names a living player, covering the 0 fallback.
	/// </summary>
	protected virtual Character GetRandomTarget()
	{
		if (HasCondition(Condition.ConditionType.Confusion))
		{
			int roll = UnityEngine.Random.Range(0, GameManager.Instance.GetAlivePlayers().Count + GameManager.Instance.monsterManager.MonstersAlive);
			if (roll < GameManager.Instance.GetAlivePlayers().Count)
			{
				return GameManager.Instance.GetAlivePlayers().GetRandomItem();
			}
			return GameManager.Instance.monsterManager.GetRandomAliveMonster();
		}
		int position = RandomAggro();
		while (!GameManager.Instance.players.ContainsKey(position) || GameManager.Instance.players[position].isDead)
		{
			position = Helper.GetNextPlayer(position, true);
		}
		return GameManager.Instance.players[position];
	}
    
    public IEnumerator Attack(Character target = null)
    {
        if (target == null)
        {
            target = GetRandomTarget();
        }
        yield return StartCoroutine(AttackSpecificTarget(target));
    }

	private IEnumerator AttackSpecificTarget(Character target)
	{
		// Damage multiplier between 0.75 and 1.25, passed to AttackTarget.
		float damage = UnityEngine.Random.Range(0.75f, 1.25f);
		string effect = string.Empty;
		Condition cond = monsterCriticalConditions.GetRandomItem();
		effect = ((!(cond != null)) ? GetPunchEffect(Condition.ConditionType.None) : GetPunchEffect(cond.condition));
		string audioEffect = string.Empty;
		if (effect == "punch" || effect == "hit")
		{
			audioEffect = "character-attack";
		}
		else
		{
			audioEffect = "hit-slash";
		}
		// The hit runs detached; PlayAttackAnimation waits on Attacking before returning.
		yield return StartCoroutine(PlayAttackAnimation(AttackTarget(target, damage, effect, string.Empty, true), false, audioEffect));
	}

	/// <summary>
	/// Waits (damageFrame - 1) / attackFramerate seconds so the hit lands on the damage frame:
	/// framerate 2 and frame 2 give 0.5 seconds. The wait overwrites attackTimeBefore, and an empty
	/// audioEffect plays the default attack sound.
	/// </summary>
	public IEnumerator PlayAttackAnimation(IEnumerator attackCoroutine = null, bool yieldAttackCoroutine = true, string audioEffect = "")
	{
		uisa.namePrefix = SpriteName + "-attack";
		uisa.framesPerSecond = attackFramerate;
		uisa.loop = false;
		uisa.enabled = true;
		uisa.ResetToBeginning();
		float secondsPerFrame = 1f / (float)attackFramerate;
		attackTimeBefore = secondsPerFrame * (float)(damageFrame - 1);
		yield return new WaitForSeconds(attackTimeBefore);
		if (audioEffect.Length > 0)
		{
			MediaLibrary.Instance.PlayAudio(audioEffect, 0f);
		}
		else
		{
			MediaLibrary.Instance.PlayCharacterAttackSound();
		}
		if (attackCoroutine != null)
		{
			if (yieldAttackCoroutine)
			{
				yield return StartCoroutine(attackCoroutine);
			}
			else
			{
				StartCoroutine(attackCoroutine);
			}
		}
		// Waits for the non-looping attack animation to end, unless onlyOneAttackFrame is set.
		while (uisa.enabled && uisa.isPlaying && !onlyOneAttackFrame)
		{
			yield return null;
		}
		uisa.namePrefix = SpriteName + "-idle";
		uisa.framesPerSecond = idleFramerate;
		uisa.loop = true;
		uisa.ResetToBeginning();
		// A detached hit may still be running, so the caller is held until Attacking clears.
		if (!yieldAttackCoroutine && attackCoroutine != null)
		{
			while (Attacking)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Only activable skills are eligible; with none, or no matching target rule, a plain attack
	/// runs. Rules are checked in order: self, confusion, enemies, then party, which picks the
	/// allied monster with the lowest hp since the sort is ascending.
	/// </summary>
	protected IEnumerator UseSkill()
	{
		List<Skill> attackskills = skills.FindAll((Skill X) => X.IsActivable);
		if (attackskills.Count == 0)
		{
			yield return StartCoroutine(Attack());
			yield break;
		}
		Skill skill = attackskills.GetRandomItem();
		if (useSkillIndex >= 0 && useSkillIndex < attackskills.Count)
		{
			skill = attackskills[useSkillIndex];
		}
		if (skill.TargetsSelf)
		{
			target = this;
		}
		else if (HasCondition(Condition.ConditionType.Confusion))
		{
			target = GameManager.Instance.GetRandomTarget();
		}
		else if (skill.TargetsEnemies)
		{
			target = GetRandomTarget();
		}
		else if (skill.TargetsParty)
		{
			List<Character> auxMonsters = GameManager.Instance.monsterManager.GetAllMonsters(false);
			auxMonsters.Sort((Character x, Character y) => x.hp - y.hp);
			target = auxMonsters[0];
		}
		else
		{
			yield return StartCoroutine(Attack(null));
			yield break;
		}
		// The first attack frame is shown for the skill, then UpdateSprite restores idle and
		// turnCounter drops to 0.
		uisa.namePrefix = SpriteName + "-attack";
		uis.spriteName = SpriteName + "-attack-1";
		uis.MakePixelPerfect();
		yield return StartCoroutine(skill.UseSkill());
		UpdateSprite();
		turnCounter = 0;
	}

	public IEnumerator Blink()
	{
		List<UISprite> sprites = new List<UISprite>();
		sprites.AddRange(GetComponentsInChildren<UISprite>());
		// Six cycles hide sprites for 0.05 seconds, then show them for 0.05 × i seconds, shrinking
		// from 0.3 to 0.05; the loop ends with them hidden.
		for (int i = 6; i > 0; i--)
		{
			sprites.ForEach(delegate(UISprite obj)
			{
				if (obj != null)
				{
					obj.enabled = false;
				}
			});
			yield return new WaitForSeconds(0.05f);
			sprites.ForEach(delegate(UISprite obj)
			{
				if (obj != null)
				{
					obj.enabled = true;
				}
			});
			yield return new WaitForSeconds(0.05f * i);
		}
		sprites.ForEach(delegate(UISprite obj)
		{
			if (obj != null)
			{
				obj.enabled = false;
			}
		});
	}

	public override IEnumerator Die()
	{
		// Stats and BattleManager are notified before the base death sequence runs.
		StatsCenter.KilledMonster(this);
		BattleManager.Instance.MonsterKilled(this);
		yield return StartCoroutine(base.Die());
		yield return StartCoroutine(Blink());
	}

	public override void UpdateSprite()
	{
		uisa.namePrefix = SpriteName + "-idle";
		uis.spriteName = SpriteName + "-idle-1";
		uis.MakePixelPerfect();
	}

	/// <summary>
	/// Darkened monsters can't be targeted, and the tint fades to gray or back to white.
	/// </summary>
	public void SetSpriteDark(bool dark)
	{
		Targetable = !dark;
		Color c = (!dark) ? Color.white : Color.gray;
		TweenColor.Begin(base.gameObject, colorFadeLength, c);
	}

	/// <summary>
	/// The localization key is the object's name with a singular or plural prefix; any count above
	/// 1 uses the plural.
	/// </summary>
	public override string CharacterName(int howMany = 1)
	{
		string key;
		if (howMany > 1)
		{
			key = "Monster_Plural_" + base.name;
		}
		else
		{
			key = "Monster_Name_" + base.name;
		}
		return Language.Get(key, "Monsters");
	}
}
