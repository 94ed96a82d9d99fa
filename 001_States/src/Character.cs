/*
 * Models one battle participant, either a player character or a monster, as a Unity component: its
 * stats, HP and MP, conditions, buffs, skills and equipment, plus the combat steps that change
 * them. Awake calls Initialize, which creates the lists and the inventory; every equipment change
 * then runs UpdateInventory and UpdateStats, which recompute max HP and MP from level, attributes,
 * items, skills and buffs. A turn runs through PlayCharacterTurn, UpdateCharacter and the
 * overridable Action, and an attack goes AttackTarget, DelayedDamage on the target, then
 * TakeDamage, which may drain MP, trigger passive skills or start Die. HP, MP and XP are changed
 * through hpTarget, mpTarget and gainedXP, whose setters tween the shown values in coroutines,
 * while static events tell listeners about each change. Floating texts and colour blinks go into
 * per-character queues so they play one after another instead of overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    /// <summary>
    /// GetPunchEffect picks index 0 or 1 for plain hits and index 2 or 3 for the wound-like
    /// conditions, so this array needs at least four entries in that order.
    /// </summary>
    public string[] punchEffects = {"punch", "hit", "cut", "slice"};
    /// <summary>
    /// Sprite name returned by WeaponSprite when neither hand holds an item flagged as a weapon.
    /// </summary>
    private const string __noWeaponSprite = "battle_action_fist";

    /// <summary>
    /// Raised with the outcome of each saving throw, including automatic failures; it starts as an
    /// empty lambda so SavingThrow can invoke it without a null check.
    /// </summary>
    public event Action<bool> SavingThrowResult = a => { };

    public CharacterClass characterClass;
    public CharacterRace characterRace;
    public bool isElite;
    public bool isGiant;
    public EnemySize enemySize;
    public string spriteName;
    public Skill passiveSkill;
    public Vector3 hatOffset;
    public Vector3 attackEffectOffset;
    public Vector3 spriteOffset;
    /// <summary>
    /// Used as the death sound by TakeDamage when not empty; players always get
    /// "player-character-death", and an empty value falls back to "character-hit".
    /// </summary>
    public string dieAudioEffect = string.Empty;

    /// <summary>
    /// Set to true by LevelUp each time a level is gained.
    /// </summary>
    public bool levelUpNotice;

    //Pre requesite
    public List<string> questPreRequesite;
    public string magazineArticlePreRequisite;

    /// <summary>
    /// When false, BlinkRed does nothing, so damage and MP loss play without the red flash.
    /// </summary>
    public bool BlinkWithDamage = true;
    
    //Stats
    public Dictionary<Condition, int> CriticalConditionDamages { get; protected set; }
    /// <summary>
    /// Magnitude stored per condition instance: damaging conditions of the same type add into the
    /// existing entry, and waitForHeal conditions use it as the healing still needed before they
    /// clear.
    /// </summary>
    public Dictionary<Condition, int> ConditionDamages { get; protected set; }
    /// <summary>
    /// Per-character addition to the body total; bodytotal also sums the class, base, race and
    /// passive bonuses.
    /// </summary>
    public int body;
    public int senses;
    public int mind;

    /// <summary>
    /// Applied at level 1 on a player critical hit when neither hand supplies a weapon with
    /// critical conditions.
    /// </summary>
    public Condition ConditionUnarmed;
    public int resistDamage; // A Character can resist the first X damages taken each combat turn, no matter the source

    public bool isLevelBasedOnGroup;

    [SerializeField]
    private int _criticalChanceMultiplier = 1;

    /// <summary>
    /// Filled on first use by the Sprite property and reused after that.
    /// </summary>
    protected UISprite _characterSprite;

    /// <summary>
    /// Starting attribute values shared by all characters, exposed read-only through basesenses,
    /// basebody and basemind.
    /// </summary>
    protected int _basesenses = 2;
    protected int _basebody = 2;
    protected int _basemind = 2;

    /// <summary>
    /// Backing value for Position, whose setter also moves player characters onto their chair.
    /// </summary>
    protected int _position;

    /// <summary>
    /// Floaters waiting to be shown; AddToFloaterQueue drains them one at a time.
    /// </summary>
    private readonly List<FloaterInfo> _floaterQueue = new List<FloaterInfo>();
    /// <summary>
    /// Colour blinks waiting to play; AddToBlinkQueue runs them one after another.
    /// </summary>
    private readonly List<BlinkInfo> _blinkQueue = new List<BlinkInfo>();

    // lists
    public List<Condition> criticalConditions { get; set; }
    public List<Condition> conditions { get; set; }
    public List<Skill> skills { get; set; }
    public List<Buff> buffs { get; set; }
    public Character target { get; set; }

    /// <summary>
    /// Copy of the conditions list taken in PlayCharacterTurn, so HadConditionStartOfTurn still
    /// answers after conditions expire or are added during the turn.
    /// </summary>
    private List<Condition> _conditionsAtStartOfTurn = new List<Condition>();

    /// <summary>
    /// Set by CreateEffect to the length of the effect's movement path, and waited for by
    /// DelayedDamage so damage lands when the projectile arrives.
    /// </summary>
    private float _delayedDamageDelayTime;

    /// <summary>
    /// Base spread of random damage as a fraction (0.25 means ±25%); DmgRange adds the global and
    /// passive ranges to it.
    /// </summary>
    private float dmgRange = 0.25f;

    public Skill SelectedSkill { get; protected set; }

    //Local positioning values
    public float tweenPosition { get; set; }

    /// <summary>
    /// Flipped by every CreateEffect call, so successive effects on this character alternate their
    /// facing unless the effect forbids inverting.
    /// </summary>
    private bool _invertEffect;

    public CharacterInventory Equipment { get; private set; }

    /// <summary>
    /// True while AddToFloaterQueue is draining the queue; later calls only enqueue.
    /// </summary>
    private bool _showingFloaters;

    /// <summary>
    /// Guards Initialize against running twice; until it is set, TweenInt applies values at once
    /// instead of animating.
    /// </summary>
    private bool _initialized;

    private bool _deathMark;

    private bool _blinking;

    /// <summary>
    /// HP damage last applied by TakeDamage; it decides whether a summoned minion is lost and
    /// scales reflected damage in UseCallbackSkill.
    /// </summary>
    private int _damageReceived;

    public bool underCover { get; set; }

    public bool isPlayer { get; set; }

    public bool myTurn { get; set; }

    /// <summary>
    /// Per-turn totals reset at the start of UpdateCharacter and applied after every condition has
    /// updated.
    /// </summary>
    public int acuRecoverMana { get; set; }

    public int auxInitiative { get; set; }

    public int experience { get; set; }
    [SerializeField]
    protected int level;

    private bool _isDead;

    public int acuDamage { get; set; }

    public int acuHeal { get; set; }

    /// <summary>
    /// Recomputed by UpdateMaxHP; only the class itself can set it.
    /// </summary>
    public int maxHP { get; private set; }

    public Item[] trinkets { get; private set; }

    /// <summary>
    /// Displayed HP value, stepped frame by frame by the hpTarget tween; combat rules mostly read
    /// hpTarget, which is already the final value.
    /// </summary>
    public int hp { get; set; }

    public Item mainHand { get; private set; }

    public Item offHand { get; private set; }

    public Item armor { get; private set; }

    public int mp { get; set; }

    /// <summary>
    /// Running tween coroutines kept so TweenInt can stop the old one before starting a new one on
    /// the same value.
    /// </summary>
    private IEnumerator _hpTween;
    private int _hpTarget;
    private IEnumerator _mpTween;
    private int _mpTarget;
    private IEnumerator _xpTween;
    private int _xpTarget;

    public int maxMP { get; private set; }

    /// <summary>
    /// Static events shared by every character; listeners get the character that changed, and each
    /// starts with an empty lambda so it never needs a null check.
    /// </summary>
    public static event Action<Character> DamageReceived = a => { };
    public static event Action<Character> HPChanged = a => { };
    public static event Action<Character> MPChanged = a => { };
    public static event Action<PlayerCharacter> XPChanged = a => { };
    public static event Action<Character> ConditionsChanged = a => { };
    public static event Action<Character> DeathStateChanged = a => { };
    public static event Action<PlayerCharacter> LevelChanged = a => { };

    public enum EnemySize
    {
        M = 0,
        L = 1,
        XL = 2,
        XXL = 3,
    }

    /// <summary>
    /// Lowering the level wipes XP progress; every assignment recomputes stats, and player
    /// characters also raise LevelChanged.
    /// </summary>
    public int Level
    {
        get { return level; }
        set
        {
            // When dropping levels, both the stored experience and the pending gain are cleared so
            // progress cannot carry over to a lower level.
            if (value < level)
            {
                experience = 0;
                _xpTarget = 0;
            }
            
            level = value;

            // Max HP and MP depend on the level, so they are rebuilt and the current values are
            // clamped right away.
            UpdateStats();

            if (this is PlayerCharacter)
            {
                FireEvent(LevelChanged, this as PlayerCharacter);
            }
        }
    }

    public bool isDead
    {
        get { return _isDead; }
        // Every assignment raises DeathStateChanged, even when the value does not change.
        set
        {
            _isDead = value;
            FireEvent(DeathStateChanged, this);
        }
    }

    /// <summary>
    /// Final HP that the shown hp value animates toward; the setter caps it at maxHP but not at
    /// zero, so callers clamp the lower end themselves.
    /// </summary>
    public int hpTarget
    {
        get { return _hpTarget; }
        set
        {
            _hpTarget = Mathf.Min(value, maxHP);
            // Starts the tween from the current displayed hp, so a change made during an earlier
            // tween continues from the shown value.
            TweenInt(ref _hpTween, hp, _hpTarget, Y => { hp = Y; });
        }
    }

    /// <summary>
    /// MP counterpart of hpTarget: capped at maxMP and tweened from the current displayed mp.
    /// </summary>
    public int mpTarget
    {
        get { return _mpTarget; }
        set
        {
            _mpTarget = Mathf.Min(value, maxMP);
            TweenInt(ref _mpTween, mp, _mpTarget, Y => { mp = Y; });
        }
    }

    /// <summary>
    /// Reading it gives the XP still waiting to be added; writing starts a 2-second relative tween
    /// that feeds per-frame increments to AddXp. Non-players ignore writes. Because AddXp lowers
    /// _xpTarget as it goes, GainExp's += adds to what is left: 30 still pending plus a gain of 20
    /// restarts the tween from 0 to 50.
    /// </summary>
    public int gainedXP
    {
        get { return _xpTarget; }
        set
        {
            if (this is PlayerCharacter)
            {
                _xpTarget = Mathf.Max(value, 0);
                TweenInt(ref _xpTween, 0, _xpTarget, AddXp, 2f, true);
            }
        }
    }

    /// <summary>
    /// Receives one tween increment, moves it from pending to earned, and levels up once if the
    /// threshold is reached. With 100 needed, 95 earned and an increment of 10, experience becomes
    /// 5 and LevelUp runs; only one level is gained per call, so any larger surplus carries into
    /// the next increment.
    /// </summary>
    private void AddXp(int value)
    {
        _xpTarget = Mathf.Max(_xpTarget - value, 0);
        experience += value;

        int neededXp = Helper.ExpToNextLevel(Level);
        if (experience >= neededXp)
        {
            experience = experience - neededXp;
            LevelUp();
        }
    }

    /// <summary>
    /// The level is raised first so FullHeal refills to the new maxima, and the save happens after
    /// the heal so the stored HP and MP are full.
    /// </summary>
    private void LevelUp()
    {
        Level += 1;

        levelUpNotice = true;

        ChatManager.Instance.RandomChat(ChatCategory.LevelUp, 0.5f, Position);

        // The effect and combat-effects panel are only used when the master manager reports itself
        // available.
        if (MasterManager.Instance.IsAvailable)
        {
            CreateEffect("restorationXP", false);
            ScreenHelper.Instance.GetScreen("Panel-CombatEffects").SetActive(true);
        }

        FullHeal();

        MediaLibrary.Instance.PlayLevelUpSound();

        SaveManager.Instance.SaveCharacters();

        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateSpecificPlayerIndicators(this);

        StatsCenter.CharacterLeveled(this as PlayerCharacter);

        // Open inventory or character-sheet panels have their title bars refreshed so they show
        // the new level.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Inventory)
        {
            ScreenHelper.Instance.GetScreen<PlayerStash>("Panel-PlayerStash").UpdateTitleBar();
        }

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.CharacterSheet)
        {
            ScreenHelper.Instance.GetScreen<PlayerSheet>("Panel-PlayerSheet").UpdateTitleBar();
        }
    }

    /// <summary>
    /// Animates an int from one value to another through a setter delegate. When the object is
    /// inactive or not yet initialized, no coroutine can run, so the final value is written at
    /// once. A tween already running for the same field is stopped first so two coroutines never
    /// write the same value.
    /// </summary>
    private void TweenInt(ref IEnumerator tween, int from, int to, Action<int> updateValueDel, float time = 0.5f, bool relative = false)
    {
        if (!gameObject.activeInHierarchy || !_initialized)
        {
            updateValueDel(to);
            return;
        }

        if (tween != null)
        {
            StopCoroutine(tween);   
        }

        tween = TweenIntCoroutine(from, to, updateValueDel, time, relative);
        StartCoroutine(tween);
    }

    /// <summary>
    /// Absolute mode writes the smoothed value each frame and then writes the exact target, which
    /// removes any rounding left from CeilToInt. Relative mode passes only the per-frame
    /// difference; the first difference is counted from zero, so the increments sum to the ceiling
    /// of the final SmoothStep value, e.g. 0 to 50 hands over 50 in total.
    /// </summary>
    private IEnumerator TweenIntCoroutine(int from, int to, Action<int> updateValueDel, float tweenTime, bool relative)
    {
        float time = 0;
        float t = 0;

        int valueLastFrame = 0;
        int valueCurrentFrame = 0;
        int increment = 0;

        if(relative)
        {
            // t is clamped to 1, so the last frame lands exactly on the end value and the loop
            // stops.
            while(t < 1)
            {
                time += Time.deltaTime;
                t = Mathf.Clamp(time / tweenTime, 0, 1);
                valueLastFrame = valueCurrentFrame;
                valueCurrentFrame = Mathf.CeilToInt(Mathf.SmoothStep(from, to, t));
                increment = valueCurrentFrame - valueLastFrame;
                updateValueDel(increment);
                yield return null;
            }
        }
        else
        {
            while (time < tweenTime)
            {
                time += Time.deltaTime;
                updateValueDel(Mathf.CeilToInt(Mathf.SmoothStep(from, to, time / tweenTime)));
                yield return null;
            }

            updateValueDel(to);
        }
    }

    //select of buffs / conditions
    public void Initialize()
    {
        // Runs once, and not for objects whose name contains the lowercase "(clone)". maxHP and
        // maxMP are set before hpTarget and mpTarget because those setters clamp to the maxima;
        // the inventory is subscribed before UpdateInventory computes the real stats, and
        // _initialized is set last so every change during setup skips tweening.
        if (!_initialized && !name.Contains("(clone)"))
        {
            maxHP = 1;
            maxMP = 1;
            hp = 1;
            mp = 1;
            hpTarget = 1;
            mpTarget = 1;
            conditions = new List<Condition>();
            criticalConditions = new List<Condition>();
            skills = new List<Skill>();
            buffs = new List<Buff>();
            CriticalConditionDamages = new Dictionary<Condition, int>();
            ConditionDamages = new Dictionary<Condition, int>();
            AllowOffensivePassiveActivation = true;

            Equipment = new CharacterInventory(this);
            Equipment.EquipmentChanged += UpdateInventory;
            UpdateInventory();

            _initialized = true;
        }
    }

    /// <summary>
    /// Both targets are set to the current maxima and tweened; the child sprites are also snapped
    /// to pixel-perfect size.
    /// </summary>
    public void FullHeal()
    {
        hpTarget = maxHP;
        mpTarget = maxMP;

        foreach (UISprite sprite in GetComponentsInChildren<UISprite>())
        {
            sprite.MakePixelPerfect();
        }

        FireEvent(HPChanged, this);
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Drops the given instance from the list and its stored magnitude without calling Deactivate,
    /// then recomputes the maxima because conditions can change them.
    /// </summary>
    public void RemoveSpecificCondition(Condition con)
    {
        conditions.Remove(con);
        ConditionDamages.Remove(con);
        UpdateMaxHP();
        UpdateMaxMP();
        FireEvent(ConditionsChanged, this);
    }

    public void RemoveCondition(Condition.ConditionType con)
    {
        // Make a copy because the list is potentially gonna be modified
        List<Condition> conditionsCopy = new List<Condition>(conditions);
        foreach (Condition c in conditionsCopy)
            if (c.condition == con)
                c.Deactivate();

        FireEvent(ConditionsChanged, this);
    }

    /// <summary>
    /// Deactivates every buff whose deactivation rule matches; the copy lets Deactivate change the
    /// buff list while the loop runs.
    /// </summary>
    public void RemoveBuffs(Buff.DeactivateCondition deactivateCondition)
    {
        // Make a copy because the list is potentially gonna be modified
        List<Buff> buffsCopy = new List<Buff>(buffs);
        foreach (Buff c in buffsCopy)
            if (c.deactivateCondition == deactivateCondition)
                c.Deactivate();
        FireEvent(ConditionsChanged, this);
    }

    /// <summary>
    /// Same pattern as RemoveCondition, but it matches the condition's attribute roll type instead
    /// of its condition type.
    /// </summary>
    public void RemoveConditions(Condition.AttributeRollType deactivateCondition)
    {
        // Make a copy because the list is potentially gonna be modified
        List<Condition> conditionsCopy = new List<Condition>(conditions);
        foreach (Condition c in conditionsCopy)
            if (c.attributeRoll == deactivateCondition)
                c.Deactivate();
        FireEvent(ConditionsChanged, this);
    }

    /// <summary>
    /// Buff clean-up runs even when TakeDamage shows "0" and returns early: any hit clears
    /// waitForAnyDamage buffs, and a real physical hit also clears the physical-damage buffs and
    /// conditions.
    /// </summary>
    public void ApplyDamage(int dmg, string effect = "", bool realDamage = false)
    {
       
        TakeDamage(dmg);

        if (effect.Length > 0)
        {
            CreateEffect(effect, false);
        }

        // If it's a physical attack, remove Power Stance since it's used
        if (realDamage)
        {
            RemoveBuffs(Buff.DeactivateCondition.waitForPhysicalDamage);
            RemoveConditions(Condition.AttributeRollType.waitForPhysicalDamage);
        }

        RemoveBuffs(Buff.DeactivateCondition.waitForAnyDamage);
    }

    public void GainExp(int amount)
    {
        // Adds the base amount plus the passive-skill and group-goodie bonuses, each rounded on
        // its own; 100 XP with bonuses of 0.1 and 0.05 queues 115.
        gainedXP += amount + Mathf.RoundToInt(amount * PassiveExtraXP()) + Mathf.RoundToInt(amount * GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupXPBonus, false));

        FireEvent(XPChanged, this as PlayerCharacter);
    }

    /// <summary>
    /// Heals a fraction of maxHP and does nothing when already full or when the fraction is zero.
    /// The amount is rounded up with a minimum of 1, so a maxHP of 45 and a fraction of 0.1 add 5.
    /// </summary>
    public void Heal(float percentageAmount)
    {
        if (hpTarget == maxHP)
        {
            return;
        }

        if (percentageAmount == 0)
        {
            return;
        }

        ShowFloater("+" + (maxHP * percentageAmount).ToString("0"), 0, new Color(0.2f, 0.8f, 0.2f), useHalfBold:true);

        hpTarget += Mathf.Max(Mathf.CeilToInt(maxHP * percentageAmount), 1);
        hpTarget = Mathf.Clamp(hpTarget, 0, maxHP);

        FireEvent(HPChanged, this);
    }

    /// <summary>
    /// Healing first pays off waitForHeal conditions. With 10 still required, a heal of 25 clears
    /// those conditions and 15 goes on; a heal of 4 only lowers the stored value of the first
    /// matching condition by 4 and heals nothing. What is left is raised by the summed heal bonus
    /// of the buffs, so 15 with a bonus of 0.2 heals 18.
    /// </summary>
    public void Heal(int amount)
    {
        RemoveBuffs(Buff.DeactivateCondition.waitForHeal);

        int requiredDamage = GetRequiredDeactivationValue(Condition.AttributeRollType.waitForHeal);
        if (requiredDamage > 0)
        {
            if (amount >= requiredDamage)
            {
                amount -= requiredDamage;
                RemoveConditions(Condition.AttributeRollType.waitForHeal);
            }
            else
            {
                // Only the first waitForHeal condition found is reduced, even though the
                // requirement was summed over all of them.
                Condition c = conditions.Find(X => X.attributeRoll == Condition.AttributeRollType.waitForHeal);
                ConditionDamages[c] -= amount;
                amount = 0;
            }
        }

        // Checked after the waitForHeal handling, so a heal can still lower a pending requirement
        // when HP is already full.
        if (hpTarget == maxHP || amount == 0)
        {
            return;
        }

        float buffsHeal = 0;
        buffs.ForEach(X => buffsHeal += X.healbonusPercentage);
        amount = Mathf.RoundToInt(amount * (1f + buffsHeal));

        ShowFloater("+" + amount, 0, new Color(0.2f, 0.8f, 0.2f), useHalfBold:true);

        hpTarget += amount;
        hpTarget = Mathf.Clamp(hpTarget, 0, maxHP);

        FireEvent(HPChanged, this);
    }
    /// <summary>
    /// Like the fractional Heal, but the amount is rounded to the nearest value instead of up, with
    /// a minimum of 1.
    /// </summary>
    public void RecoverMana(float percentageAmount)
    {
        if (mpTarget == maxMP)
        {
            return;
        }

        if (percentageAmount == 0)
        {
            return;
        }

        ShowFloater("+" + (maxMP * percentageAmount).ToString("0"), 0, new Color(0.4f, 0.4f, 0.9f), useHalfBold: true);

        mpTarget += Mathf.Max(Mathf.RoundToInt(maxMP * percentageAmount), 1);
        mpTarget = Mathf.Clamp(mpTarget, 0, maxMP);

        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Flat mana gain with no bonus; ignored when MP is full or the amount is zero.
    /// </summary>
    public void RecoverMana(int amount)
    {
        if (mpTarget == maxMP)
        {
            return;
        }

        if (amount == 0)
        {
            return;
        }

        ShowFloater("+" + amount, 0, new Color(0.4f, 0.4f, 0.9f), useHalfBold: true);

        mpTarget += amount;
        mpTarget = Mathf.Clamp(mpTarget, 0, maxMP);

        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Spends mana, taking any part of the cost above the displayed mp from HP. With 3 mp and a
    /// cost of 5, hpTarget drops by 2, MP reaches 0 and the out-of-mana passives fire; a cost equal
    /// to mp costs no HP and fires nothing.
    /// </summary>
    public void SpendMana(int amount)
    {
        if (Cheats.IgnoreAllManaCost)
        {
            return;
        }

        int extraHpCost = amount;
        int overflowDamage = 0;

        if (extraHpCost >= mp)
        {
            overflowDamage = extraHpCost - mp;
            extraHpCost = mp;

            hpTarget -= overflowDamage;
            hpTarget = Mathf.Clamp(hpTarget, 0, maxHP);
        }

        mpTarget -= extraHpCost;
        mpTarget = Mathf.Clamp(mpTarget, 0, maxMP);

        if (overflowDamage > 0)
        {
            UseSkills(PassiveTriggerOnOutOfMana);
        }

        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// The flat rest adds the character's body total to the heal and the mind total to the mana;
    /// dead characters get nothing.
    /// </summary>
    public void Rest(int amount)
    {
        if (isDead)
            return;
        
        Heal(bodytotal + amount);
        RecoverMana(mindtotal + amount);
    }
    /// <summary>
    /// Fractional rest: the same fraction of maxHP and maxMP through the percentage overloads.
    /// </summary>
    public void Rest(float amount)
    {
        if (isDead)
            return;
        Heal(amount);
        RecoverMana(amount);
    }

    /// <summary>
    /// Buffs are matched by name. An existing one is merged into the new one when stacking is
    /// allowed, using Buff's + operator, and is then deactivated and replaced, so the list holds at
    /// most one buff per name when added this way.
    /// </summary>
    public void AddBuff(Buff newBuff, bool canStack)
    {
        Buff existingBuff = buffs.Find(obj => obj.name == newBuff.name);

        if (existingBuff != null)
        {
            if (canStack)
                newBuff = newBuff + existingBuff;

            existingBuff.Deactivate();
            buffs.Remove(existingBuff);
        }

        buffs.Add(newBuff);
    }

    /// <summary>
    /// A magnitude of -1 means "use the condition's BaseDamage". Immunity is ignored for
    /// self-inflicted conditions. A repeat of a damaging type only adds its magnitude to the
    /// existing entry and returns before the death check and the ConditionsChanged event.
    /// </summary>
    public void AddCondition(Condition newCondition, bool selfInflicted, int magnitude = -1)
    {
        if (magnitude == -1)
            magnitude = newCondition.BaseDamage;

        if (IsImmuneToCondition(newCondition.condition) && !selfInflicted)
        { 
            ShowFloater(Language.Get("Battle_Floater_Immune", "Interface"), 0);
            return;
        }

        if (newCondition.IsDamagingType)
            ShowFloater(Language.Get(newCondition.ConditionNameKey) + " " + magnitude, 0);
        else
            ShowFloater(Language.Get(newCondition.ConditionNameKey), 0);

        // Conditions are matched by type, not by instance, so two Burn instances count as one
        // condition.
        Condition oldCondition = conditions.Find(X => X.condition == newCondition.condition);

        if (oldCondition != null)
        {
            // If it's a damaging type, we'll add the incomming damage to the old one
            if (oldCondition.IsDamagingType)
            {
                ConditionDamages[oldCondition] += magnitude;
                return;
            }

            // If it's not a damaging type, the oldCondition will be deactivated and removed below,
            // so that the activate/deactivate effect can trigger again.
            oldCondition.Deactivate();
        }
        else
        {
            // If there was no old condition, look for passive triggers
            foreach (Skill skill in PassiveTriggerOnCondition)
                if (skill.activationCondition == newCondition.condition)
                    StartCoroutine(skill.PassiveAction(this));
        }

        conditions.Add(newCondition);
        ConditionDamages.Add(newCondition, magnitude);
        UpdateMaxHP();
        UpdateMaxMP();

        // Holding seven or more conditions at once kills the character on the spot.
        if (conditions.Count >= 7)
        {
            ShowFloater(Language.Get("Battle_Floater_InstantDeath", "Interface"), 0);

            CreateEffect("condition-fx/instantdeath", false);

            StatsCenter.SuddenDeath(this);

            StartCoroutine(Die());
        }

        FireEvent(ConditionsChanged, this);
    }

    /// <summary>
    /// Maps the condition's roll type onto the plain attribute roll; any other value, such as None,
    /// counts as a failed throw and raises the result event.
    /// </summary>
    public bool SavingThrow(Condition.AttributeRollType type, int bonus = 0)
    {
        switch (type)
        {
            case Condition.AttributeRollType.Body:
                return SavingThrow(AttributeRollType.Body, bonus);
            case Condition.AttributeRollType.Mind:
                return SavingThrow(AttributeRollType.Mind, bonus);
            case Condition.AttributeRollType.Senses:
                return SavingThrow(AttributeRollType.Senses, bonus);
        }

        SavingThrowResult(false);

        return false;
    }

    /// <summary>
    /// Rolls 1..20 inclusive (the max of Random.Range is exclusive for ints) and succeeds when the
    /// roll is at most the attribute plus the bonus. A body total of 8 with a bonus of 2 succeeds
    /// on 1..10, half the time. A stunned character always fails.
    /// </summary>
    public bool SavingThrow(AttributeRollType type, int bonus = 0)
    {
        if (HasCondition(Condition.ConditionType.Stun))
        {
            SavingThrowResult(false);
            return false;
        }

        int rand = UnityEngine.Random.Range(1, 21);
        int conditionPenalty = 0;

        switch (type)
        {
            case AttributeRollType.Body:
                conditionPenalty = bodytotal;
                break;
            case AttributeRollType.Mind:
                conditionPenalty = mindtotal;
                break;
            case AttributeRollType.Senses:
                conditionPenalty = sensestotal;
                break;
        }

        // This boss flag doubles the attribute used, which doubles its chance to resist.
        if (this is MonsterCharacter && (this as MonsterCharacter).isKopp2Boss)
        {
            conditionPenalty *= 2;
        }

        bool result = rand <= (conditionPenalty + bonus);
        SavingThrowResult(result);
        return result;
    }

    /// <summary>
    /// Random.Range(2, 4) gives 2 or 3 and Range(0, 2) gives 0 or 1, so these four condition types
    /// use the last two effects and everything else the first two.
    /// </summary>
    public string GetPunchEffect(Condition.ConditionType cond)
    {
        switch (cond)
        {
            case Condition.ConditionType.Wound:
            case Condition.ConditionType.Rage:
            case Condition.ConditionType.Weakness:
            case Condition.ConditionType.Poison:
            return punchEffects[UnityEngine.Random.Range(2, 4)];
        }
        return punchEffects[UnityEngine.Random.Range(0, 2)];
    }

    /// <summary>
    /// Monsters take an extra soft-spot bonus from the monster manual. The attacker also adds its
    /// worse-initiative bonus when it acts before the target this round, and plays the effect of
    /// the first skill giving that bonus.
    /// </summary>
    public void DamageTarget(Character target, int damage, string effect = "")
    {
        if (target is MonsterCharacter)
        {
            MonsterManual monsterManual = MonsterManual.Instance;
            damage += monsterManual.GetSoftSpotBonus(target);
        }
 
        if (AllowOffensivePassiveActivation && DamageBonusToWorseInitiative > 0 && IsSoonerInTurnOrder(target))
        {
            damage += DamageBonusToWorseInitiative;

            Skill passiveDMG = skills.Find(X => X.ExtraDamageToWorseInitiative > 0);
            if (passiveDMG != null)
            {
                this.CreateEffect(passiveDMG.effect, false, passiveDMG.audioEffect);
            }
        }

        target.ApplyDamage(damage, effect, true);
    }

    /// <summary>
    /// Walks the initiative order and answers for whichever of the two comes first; if neither is
    /// found it returns false.
    /// </summary>
    private bool IsSoonerInTurnOrder(Character other)
    {
        foreach (var item in BattleManager.Instance.Initiative.Characters)
        {
            if (item == this)
            {
                return true;
            }
            if (item == other)
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Works on a copy of the condition prefab, with "(Clone)" stripped so its name matches the
    /// source, parented under the target and activated at the given level. When the battle flag is
    /// on and the target is a player, a random condition from the game library is added as well at
    /// level 2.
    /// </summary>
    private void ApplyCriticalToTarget(Character targetChar, Condition cond, int level)
    {
        Condition newCritCondition = Instantiate(cond) as Condition;
        newCritCondition.name = newCritCondition.name.Replace("(Clone)", string.Empty);
        newCritCondition.transform.parent = targetChar.transform;

        newCritCondition.Activate(targetChar, level);
        if (BattleManager.Instance.InflictRandomCondition && targetChar.isPlayer)
        {
            Condition randomEffect = Instantiate(GameLibrary.Instance.conditions.GetRandomItem()) as Condition;
            randomEffect.name = randomEffect.name.Replace("(Clone)", string.Empty);
            randomEffect.transform.parent = targetChar.transform;
            randomEffect.Activate(targetChar, 2); // FORMULA
        }
    }

    /// <summary>
    /// Starts the coroutine without waiting for it, so the caller carries on while the skills play.
    /// </summary>
    protected void UseSkills(List<Skill> skills)
    {
        StartCoroutine(UseSkillsCoroutine(skills));
    }

    /// <summary>
    /// Non-positive damage only shows "0"; it raises no event, plays no sound and triggers no
    /// skills. The hit event and sound still fire when the damage cheat is on, because the cheat
    /// check comes after them.
    /// </summary>
    private void TakeDamage(int dmg)
    {
        if (dmg <= 0)
        {
            ShowFloater("0", 0, true);
            return;
        }

        DamageReceived(this);

        MediaLibrary.Instance.PlayCharacterHitSound();

        if (Cheats.IgnoreAllDamage)
            return;

        // Resistance is applied once here; when the MP-for-HP skill kicks in, the raw damage is
        // resisted again further down with the skills' extra resistance added.
        int resistedDamage = Helper.GetResistedDamage(dmg, ResistDamage);

        int damageToApply = resistedDamage;
        int overflowDamage = 0;

         //If the char doesnt have enought HP, trigger the mp as hp skill
        if (damageToApply >= hpTarget)
        {
            List<Skill> mpToHP = PassiveTriggerOnOutOfHealth;

            Skill mpAsHP = mpToHP.Find(X => X.CanUseMpAsHp);
            if (mpAsHP != null)
            {
                int bonus = 0;
                foreach (var item in mpToHP)
                {
                    bonus += item.ResistDamage;
                }

                // Calculate overflowing damage
                damageToApply = hpTarget - 1;
                overflowDamage = Helper.GetResistedDamage(dmg, ResistDamage + bonus) - damageToApply;
                mpTarget -= overflowDamage;

                // After being drained to 0 mp, trigger the skill
                if (mpTarget > 0)
                {
                    UseSkills(mpToHP);
                }
                else
                {
                    hpTarget = 0;
                    mpTarget = 0;
                }
            }
        }
        
        // Clamped on both ends because damageToApply can be larger than the remaining HP.
        hpTarget = Mathf.Clamp(hpTarget - damageToApply, 0, maxHP);
       
        if (damageToApply > 0)
        {
            ShowFloater("-" + damageToApply, 0, Color.red, useHalfBold:true);
        }
        if (overflowDamage > 0)
        {
            ShowFloater("-" + overflowDamage, 0, Color.blue, useHalfBold:true);
        }

        // Stored after the MP split, so it holds only the HP part of the hit.
        _damageReceived = damageToApply;

        if (!isPlayer)
        {
            StartCoroutine(Shake());
        }
        else
        {
            PlayerCharacter player = this as PlayerCharacter;
            // A summoned minion is dismissed when one hit reaches its damage threshold.
            if (player.HasSummonedMinion && player.Summon.DamageTreshold <= _damageReceived)
            {
                player.ClearSummonedMinions();
            }
        }

        BlinkRed();

        // Low-HP chatter starts below 20% of maxHP, but not at 0.
        if (isPlayer && hpTarget < (maxHP * 0.2f) && hpTarget > 0)
        {
            ChatManager.Instance.RandomChat(ChatCategory.HPLow, 0.5f, Position);
        }

        if (hpTarget > 0)
        {
            // Skills that key off damage being taken (e.g. Counter Attack)
            UseSkills(SkillsTriggerOnReceivingDamage);
        }
        else
        {
            // Die is started before isDead is set here, and Die sets it again at once, so
            // DeathStateChanged is raised twice.
            StartCoroutine(Die());
            string audioUsingForDying = dieAudioEffect.Length > 0 ? dieAudioEffect : "character-hit";
            if (this.isPlayer)
            {
                audioUsingForDying = "player-character-death";
            }
            MediaLibrary.Instance.PlayAudio(audioUsingForDying, 0);
            isDead = true;
        }

        // MP is announced too because the MP-as-HP path may have changed it.
        FireEvent(HPChanged, this);
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Nudges the object sideways, waits for the punch and any screen shake to end, then puts a
    /// monster back into its slot position so the nudge leaves no offset.
    /// </summary>
    private IEnumerator Shake()
    {
        iTween.PunchPosition(gameObject,
            iTween.Hash("x", 0.2f,"time", 0.3f));
        
        yield return new WaitForSeconds(0.3f);

        while(Effect.ScreenShakeActive)
            yield return null;

        if (this is MonsterCharacter)
            (this as MonsterCharacter).SnapToSlot();
    }

    /// <summary>
    /// Takes MP directly with the same floater, shake and blink feedback as HP damage; reaching
    /// exactly 0 MP fires the out-of-mana passives.
    /// </summary>
    public void DamageMP(int dmg)
    {
        if (dmg <= 0)
        {
            ShowFloater("0", 0, true);
            return;
        }

        ShowFloater("-" + dmg, 0, Color.blue, useHalfBold:true);

        mpTarget = Mathf.Clamp(mpTarget - dmg, 0, maxMP);

        if (!isPlayer)
        {
            StartCoroutine(Shake());
        }

        BlinkRed();

        // Reuses the low-HP chat category when MP drops below 20%.
        if (isPlayer && mpTarget < (maxMP * 0.2f) && mpTarget > 0)
        {
            ChatManager.Instance.RandomChat(ChatCategory.HPLow, 0.5f, Position);
        }

        if (mpTarget == 0)
        {
            UseSkills(PassiveTriggerOnOutOfMana);
        }

        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// Setting the mark to true starts the overridable RessurrectedAnim coroutine; clearing it
    /// starts nothing.
    /// </summary>
    public bool HasDeathMark
    {
        get { return _deathMark; }
        set 
        { 
            _deathMark = value;
            if(_deathMark){
                StartCoroutine(RessurrectedAnim());
            }
 
        }
    }
    #region Actions
    
    /// <summary>
    /// Dead or zero-HP characters skip their turn. Every-turn passives run first; a stunned
    /// character then only takes condition damage, loses the stun and ends the turn without acting.
    /// </summary>
    public IEnumerator PlayCharacterTurn()
    {
        if (isDead || hpTarget == 0)
        {
            yield break;
        }

        ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().PlayInitiative(Position, isPlayer);

        _conditionsAtStartOfTurn = new List<Condition>(conditions);

        yield return StartCoroutine(UseSkillsCoroutine(PassiveTriggerEveryTurn));
        
        if (HasCondition(Condition.ConditionType.Stun))
        {
            yield return StartCoroutine(UpdateCharacter(false, true));

            RemoveCondition(Condition.ConditionType.Stun);
            ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().HideInitiative(Position, isPlayer);
            yield break;
        }

        // The snapshot is taken again after the passives so HadConditionStartOfTurn sees any
        // conditions they added or removed.
        _conditionsAtStartOfTurn = new List<Condition>(conditions);

        // Conditions can kill the character here, which is why HP is checked again before the
        // character acts.
        yield return StartCoroutine(UpdateCharacter());

        if (isDead || hpTarget == 0)
        {
            yield break;
        }

        if (isDead || hpTarget == 0)
        {
            yield break;
        }

        // myTurn is true only while the overridable Action coroutine runs.
        myTurn = true;
        yield return StartCoroutine(Action());
        myTurn = false;

        ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().HideInitiative(Position, isPlayer);
    }

    public bool Attacking { get; private set; }

    /// <summary>
    /// Resolves one attack against targetChar: checks for a block or counter, rolls damage and a
    /// critical, waits for the effect and damage, then on a critical applies conditions from
    /// trinkets, one weapon or the unarmed condition, and the character's own critical conditions.
    /// </summary>
    public IEnumerator AttackTarget(Character targetChar, float bonusDmg, string effect, string audioEffect = "", bool basicAttack = false)
    {
        // Buff attack bonuses add to the fractional damage bonus passed in.
        float bonusDmgProp = bonusDmg;
        foreach (var buff in buffs)
        {
            bonusDmgProp += buff.attackbonusPercentage;
        }

        var blockAllAttackBuff = targetChar.buffs.Find(X => X.Skill != null
                && X.Skill.BlocksAllDamage);
        var reactiveFlyAttackBuff = targetChar.buffs.Find(X => X.deactivateCondition == Buff.DeactivateCondition.waitForPhysicalDamage
                         && X.Skill != null
                         && X.Skill.passiveCallBackSkill != null
                         && X.Skill.passiveCallBackSkill.counter);

        // A buff whose skill blocks all damage makes the attack miss with no damage and no
        // critical.
        if (blockAllAttackBuff != null)
        {
            targetChar.ShowFloater(Language.Get("Battle_Floater_Miss"), 0);
            targetChar.CreateEffect("battle-fx/miss", false);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterStandByDelay);
        }
        else
        {
            Attacking = true;

            int dmg = GetRandomAttackValue;
            // Basic attacks crit when CriticalChance is at least a 1..100 roll, so 20 means 20%.
            // Other attacks crit when the roll is below 15, which is 14 chances in 100.
            bool critical = basicAttack ? CriticalChance >= UnityEngine.Random.Range(1, 101) : UnityEngine.Random.Range(1, 101) < 15;
            // With a rolled dmg of 20, a range of 0.25 and a bonus of 0.1, a crit deals round(20 +
            // 5 + 2) - 1 = 26, or round(20 + 2) = 22 when the character always deals full damage.
            // A normal hit rolls a float between 15 and 25, rounds it and adds round(2); with full
            // damage it is 20 + 2.
            int totalDamage = critical ? 
                AlwaysDealsFullDamage? 
                    Mathf.RoundToInt(dmg + dmg * bonusDmgProp):
                    Mathf.RoundToInt((dmg + (dmg * DmgRange)) + dmg * bonusDmgProp)-1
                :
                Mathf.RoundToInt(AlwaysDealsFullDamage? dmg: UnityEngine.Random.Range(dmg-(dmg * DmgRange), dmg+(dmg * DmgRange))) + Mathf.RoundToInt(dmg * bonusDmgProp);

            // The first hit on a monster whose stats are still hidden reveals them, plays a marker
            // effect and adds a short delay before the damage.
            if(targetChar is MonsterCharacter && !MonsterManual.Instance.GetMonsterInfo(targetChar.name).statsRevealed)
            {
                MonsterManual.Instance.GetMonsterInfo(targetChar.name).statsRevealed = true;
                targetChar.CreateEffect("condition-fx/intim", false);
                yield return new WaitForSeconds(DelayManager.Instance.CharacterDelayOnStatReveal);
            }
            
                

            // A target holding a buff that waits for physical damage and carries a counter
            // callback dodges; it casts that callback with this attacker as the target instead of
            // taking damage.
            if (reactiveFlyAttackBuff != null)
            {
                targetChar.ShowFloater(Language.Get("Battle_Floater_Miss"), 0, false);
                targetChar.CreateEffect("battle-fx/miss", false);
                Skill s = reactiveFlyAttackBuff.Skill.passiveCallBackSkill;
                s.caster = targetChar;
                target = this;
                yield return StartCoroutine(s.UseSkill());
            }
            else
            {
                if(criticalConditions.Count > 1)
                {
                    Instantiate(new GameObject(){name = "Critical Con Error: " + name});
                    foreach (var con in criticalConditions)
                    {
                        Instantiate(new GameObject(){name = con.name});
                    }  
                }


                // Waits for the effect's travel time and the damage before any critical follow-up,
                // so conditions land after the hit.
                yield return StartCoroutine(targetChar.DelayedDamage(totalDamage, effect, audioEffect));

                if (critical)
                {
                    targetChar.ShowFloater(Language.Get("Battle_Floater_Critical"), 0);

                    targetChar.CreateEffect("critical", false, "critical-hit");
                    
                    yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);

                    if (isPlayer && criticalConditions.Count > 1)
                    {
                        Debug.LogError("Critical con error: " + name);
                        for (int j = 0; j < criticalConditions.Count; j++)
                        {
                            Debug.LogError(criticalConditions[j].name);
                        }
                    }
                    bool mainHandHasWeapon = mainHand != null && mainHand.CriticalConditions.Count > 0;
                    bool offHandHasWeapon = offHand != null && offHand.CriticalConditions.Count > 0;

                    // Every critical condition of every non-empty trinket slot is applied at level
                    // 1, one after another with a delay.
                    if (trinkets.Length > 0)
                    {
                        List<Condition> conditions = new List<Condition>();
                        foreach (var trinket in trinkets)
                        {
                            if(trinket == null)
                                continue;
                            conditions.AddRange(trinket.CriticalConditions);
                        }

                        foreach (Condition c in conditions)
                        {
                            yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);

                            ApplyCriticalToTarget(targetChar, c, 1);
                        }
                    }
                    //if char is dual wiel both weapon, choose one randomly
                    if (mainHandHasWeapon && offHandHasWeapon)
                    {
                        if(UnityEngine.Random.Range(0,2) < 1)
                        {
                            mainHandHasWeapon = false;
                        }
                        else
                        {
                            offHandHasWeapon = false;
                        }
                    }


                    if (mainHandHasWeapon && !offHandHasWeapon)
                    {
                        yield return StartCoroutine(ApplyWeaponCriticalEffects(mainHand, targetChar));
                    }
                    else if (!mainHandHasWeapon && offHandHasWeapon){
                        yield return StartCoroutine(ApplyWeaponCriticalEffects(offHand, targetChar));
                    }
                    else if(isPlayer && ConditionUnarmed != null)
                    {
                        yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);

                        ApplyCriticalToTarget(targetChar, ConditionUnarmed, 1); // FORMULA
                    }
                    
                    // The character's own critical conditions add one random valid condition on
                    // top of any weapon or trinket ones.
                    Condition con = GetRandomCriticalCondition(criticalConditions);
                    if (con != null)
                    {
                        yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);

                        ApplyCriticalToTarget(targetChar, con, 1); // FORMULA
                    }
                }

            }
        }

        // Also reached after a block or a counter, so Attacking is always false when the coroutine
        // ends.
        Attacking = false;
    }

    /// <summary>
    /// Applies one random valid critical condition at the weapon's critical level, then its
    /// enchantment condition at the enchantment level, each after a delay.
    /// </summary>
    private IEnumerator ApplyWeaponCriticalEffects(Item weapon, Character target)
    {
        Condition cond = GetRandomCriticalCondition(weapon.CriticalConditions);
        if (cond != null)
        {
            yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);
            ApplyCriticalToTarget(target, cond, weapon.CriticalLevel);
        }

        if (weapon.EnchantmentCondition != null)
        {
            yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);

            ApplyCriticalToTarget(target, weapon.EnchantmentCondition, weapon.EnchantmentLevel);
        }
    }

    /// <summary>
    /// Plays each usable on-critical passive in turn, paying its mana first; if the target has
    /// died, the rest are skipped.
    /// </summary>
    private IEnumerator ApplyOnCriticalSkills()
    {
        foreach (Skill skill in PassiveTriggerOnCritical)
        {
            if (CanUseSkill(skill))
            {
                if (target.isDead)
                {
                    yield break;
                }

                yield return new WaitForSeconds(DelayManager.Instance.CharacterCounterDelay);

                SpendMana(skill.ManaCost);
                yield return StartCoroutine(skill.UseSkill());
            }
        }
    }

    /// <summary>
    /// Plays the given skills one after another and skips counters, which only CheckCounter runs.
    /// Players route callback skills through the skill that owns them. Monsters cast each skill on
    /// themselves, with caster and target set before the cast and target cleared after it.
    /// </summary>
    protected IEnumerator UseSkillsCoroutine(List<Skill> skills)
    {
        foreach (Skill skill in skills)
        {
            if (skill.counter)
                continue;

            if (this is PlayerCharacter)
            {
                if (skill.ActivatedViaCallback)
                {
                    // The owner is the first skill whose callback list contains this skill's game
                    // object; when none is found, null is passed on.
                    var invoker = AllSkills.Find(X => X.callbackSkills.Contains(skill.gameObject));
                    yield return StartCoroutine((this as PlayerCharacter).UseCallbackSkill(invoker, skill.gameObject, this));
                }
                else if (skill.IsPassive)
                    yield return StartCoroutine(skill.PassiveAction(this));
                else
                    yield return StartCoroutine((this as PlayerCharacter).UseSkillCoroutine(skill));
            }
            else{
                skill.caster = this;
                target = this;
                if (skill.IsPassive)
                    yield return StartCoroutine(skill.PassiveAction(this));
                else
                    yield return StartCoroutine(skill.UseSkill());
                target = null;
            }
        }
    }

    /// <summary>
    /// hpPercentage is on a 0..100 scale: 50 with maxHP 40 restores 20 HP. Monsters also have their
    /// slots re-laid out, their HUD rebuilt, their sprites shown and their slot enabled; players
    /// only lose the death mark.
    /// </summary>
    public IEnumerator Resurrect(float hpPercentage)
    {
        if (!isPlayer)
        {
            MonsterManager mm = GameManager.Instance.monsterManager;

            isDead = false;
            hpTarget = Mathf.RoundToInt(maxHP * (hpPercentage/100));
            mm.UpdateAllPositions(true);

            ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitSpeficicMonsterHUD(this);

            EnableSprites(true);

            mm.ActivateMonsterSlot(Position);
        }
        else
        {
            HasDeathMark = false;
            isDead = false;
            hpTarget = Mathf.RoundToInt(maxHP * (hpPercentage/100));
        }

        FireEvent(HPChanged, this);
        yield return null;
    }

    #endregion

    /// <summary>
    /// Plays the hit effect first and waits its travel time, which CreateEffect has just stored,
    /// before applying the damage; with no effect the damage lands at once.
    /// </summary>
    private IEnumerator DelayedDamage(int dmg, string effect, string audioEffect)
    {
        if (effect.Length > 0)
        {
            CreateEffect(effect, false, audioEffect);
            yield return new WaitForSeconds(_delayedDamageDelayTime);               
        }

        TakeDamage(dmg);
    }

    /// <summary>
    /// Clears the per-turn totals, then updates buffs and conditions over copies of their lists so
    /// either may change during the update. It stops as soon as the character dies, and otherwise
    /// applies items, then the heal, mana and damage totals in that order, each with a delay.
    /// </summary>
    private IEnumerator UpdateCharacter(bool playerRollSuccess = false, bool doOnlyDamage = false)
    {
        acuDamage = 0;
        acuHeal = 0;
        acuRecoverMana = 0;

        foreach (Buff buff in new List<Buff>(buffs))
            buff.UpdateBuff();
           
        foreach (Condition cond in new List<Condition>(conditions))
        {
            // Each condition may deal damage or add to the totals; doOnlyDamage is passed on for
            // the stunned path of PlayCharacterTurn.
            yield return StartCoroutine(cond.UpdateCondition(playerRollSuccess, ConditionDamages, doOnlyDamage));
            if (isDead || hpTarget == 0)
            {
                // We do not want to use other per-turn effects after the character has died.
                yield break;
            }
        }

        if (isPlayer)
        {
            foreach (Item i in EquippedItemsFilttered)
                if (i != null)
                    i.UseItem(Position);
        }

        if (acuHeal != 0)
        {
            Heal(acuHeal);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPassiveModifiersDelay);
        }

        if (acuRecoverMana != 0)
        {
            RecoverMana(acuRecoverMana);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPassiveModifiersDelay);
        }

        if (acuDamage != 0)
        {
            ApplyDamage(acuDamage);
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPassiveModifiersDelay);
        }
    }

    /// <summary>
    /// Runs after counterCharacter attacks this character. Each passive condition on the equipped
    /// items asks the attacker for a saving throw, and a failed throw gives the attacker that
    /// condition. Each learned skill is then checked for a counter or counter callbacks.
    /// </summary>
    public IEnumerator CheckCounter(Character counterCharacter)
    {
       
        foreach (Item i in EquippedItemsFilttered)
        {
            foreach (ItemConditionHelper ich in i.PassiveConditions)
            {
                // success here means the attacker failed its throw, so the "sts" prefix plays on a
                // successful throw and "stf" on a failed one.
                bool success = !counterCharacter.SavingThrow(ich.rolltype);

                string rollFxPrefix = (!success ? "sts" : "stf");
                counterCharacter.CreateEffect(rollFxPrefix + ich.rolltype.ToString().ToLower(), false, "", false, true);
                if (success)
                {
                    MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-fail", 0.6f);
                }
                else
                {
                    MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-success", 0.6f);
                }

                yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);

                if (success)
                {
                    Condition tempcondition = Instantiate(ich.condition) as Condition;
                    tempcondition.name = tempcondition.name.Replace("(Clone)", string.Empty);
                    tempcondition.transform.parent = counterCharacter.transform;

                    tempcondition.Activate(counterCharacter, ich.level);
                }
            }
        }

        foreach (Skill s in skills)
        {
            // Skip counters if stunned, unless the skill enables you to ignore stuns
            if (HasCondition(Condition.ConditionType.Stun) && !s.IgnoresStun)
                continue;

            // Skip skills that do not apply to this character.
            if (s.level == 0)
                continue;
            
            // Skills that use MP as HP counter only while HP is below 2 and roll nothing; the rest
            // need a Senses saving throw, or the always-counter cheat.
            bool activateOnLowHp = s.CanUseMpAsHp;
            bool hasLowHp = hpTarget < 2;

            bool counterSuccess = activateOnLowHp ? hasLowHp : SavingThrow(AttributeRollType.Senses) || Cheats.AlwaysCounter;

            if (s.counter)
            {
                if (counterSuccess)
                {
                    target = counterCharacter;
                    yield return new WaitForSeconds(DelayManager.Instance.CharacterCounterAttackDelay);

                    yield return StartCoroutine(s.UseSkill());
                }
                // Only skill and callback skill are counters
                continue; 
            }

            // For non-counter skills, only their counter callbacks are played against the
            // attacker.
            foreach (GameObject callback in s.callbackSkills)
                if (callback.GetComponent<Skill>().counter)
                    yield return StartCoroutine(UseCallbackSkill(s, callback, counterCharacter));
        }
    }

    /// <summary>
    /// Casts a fresh copy of the callback prefab from this character at the invoker's level, or
    /// level 1 without an invoker. If the invoker has a ReflectDamage child, every level value of
    /// the callback's Damage child becomes the reflect value at the invoker's level times the last
    /// HP damage taken: 0.5 with 12 damage sets each value to 6.
    /// </summary>
    public IEnumerator UseCallbackSkill(Skill invoker, GameObject callbackPrefab, Character target)
    {
        this.target = target;

        GameObject go = (GameObject)Instantiate(callbackPrefab);
        Skill callback = go.GetComponent<Skill>();
        callback.caster = this;
        callback.level = 1;

        if(invoker != null)
        {
            callback.level = invoker.level;

            Skill.ChildSkill reflect = invoker.childskills.Find(X => X.skill == SkillsEnum.ReflectDamage);
            if (reflect != null)
            {
                Skill.ChildSkill reflectdmg = callback.childskills.Find(X => X.skill == SkillsEnum.Damage);
                for (int i = 0; i < reflectdmg.skillLevelValues.Length; i++)
                {
                    reflectdmg.skillLevelValues[i] = reflect.skillLevelValues[invoker.level-1] * _damageReceived;
                }
            }
        }
        
        // Self-targeting callbacks override the passed target.
        if(callback.TargetsSelf)
        {
            this.target = this;
        }

        yield return StartCoroutine(callback.UseSkill());
    }

    #region virtual

    public virtual string SpriteName
    {
        get
        {
            // With the campaign's pink troglodyte option on, any character whose name contains
            // "Troglodyte" uses the pink sprite.
            if(SaveManager.Instance.CampaignSave.PinkTroglodytes && name.Contains("Troglodyte"))
                return "pink-troglodyte";

            return spriteName;
        }
    }
    /// <summary>
    /// Sums class, base, personal and passive body plus the race value when a race is set; class 3,
    /// base 2, body 1, passive 0 and race 1 give 7.
    /// </summary>
    public virtual int bodytotal
    {
        get
        {
            if(characterRace == null)
                return characterClass.body + basebody + body + PassiveBody();
            return characterClass.body + basebody + body + PassiveBody() + characterRace.body;
        }
    }

    public virtual int mindtotal
    {
        get
        {
            if(characterRace == null)
                return characterClass.mind + basemind + mind + PassiveMind();
            return characterClass.mind + basemind + mind + PassiveMind() + characterRace.mind;
        }
    }
    public virtual int sensestotal
    {
        get
        {
            if(characterRace == null)
                return characterClass.senses + basesenses + senses + PassiveSenses();
            return characterClass.senses + basesenses + senses + PassiveSenses() + characterRace.senses;
        }
    }

    /// <summary>
    /// Subclasses that override Awake must keep this call, or the lists and inventory stay null.
    /// </summary>
    protected virtual void Awake()
    {
        Initialize();
    }

    public virtual void EnableSprites(bool enabled)
    {
        foreach (UISprite a in GetComponentsInChildren<UISprite>())
        {
            a.enabled = enabled;
        }
    }
    /// <summary>
    /// Marks the character dead and removes every condition type, via RemoveCondition and so via
    /// Deactivate, before refreshing the battle HUDs.
    /// </summary>
    public virtual IEnumerator Die()
    {
        isDead = true;
        myTurn = false;

        Condition.ConditionType[] asd = (Condition.ConditionType[]) Enum.GetValues(typeof (Condition.ConditionType));

        foreach (Condition.ConditionType con in asd)
            RemoveCondition(con);

        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateBattleHUDs();
        yield break;
    }

    public virtual void ClearSummonedMinions()
    {
    }

    public virtual void PrepareAction()
    {
    }

    public virtual void UpdateSprite()
    {
    }

    public virtual void StopCover()
    {
    }

    public virtual IEnumerator Action()
    {
        yield break;
    }

    protected virtual IEnumerator RessurrectedAnim(){
        yield break;
    }

    #endregion

    #region Properties
    public UISprite Sprite
    {
        get
        {
            // The first UISprite under the object, inactive children included, is taken to be the
            // character's body sprite.
            if (_characterSprite == null)
                _characterSprite = GetComponentsInChildren<UISprite>(true)[0];
            return _characterSprite;
        }
    }

    public UIAtlas Atlas
    {
        get { return Sprite.atlas; }
        set { Sprite.atlas = value; }
    }

    public virtual string CharacterName(int howMany = 1)
    {
        return string.Empty;
    }

    public bool AllowOffensivePassiveActivation { get; set; }

    public string CurrentSprite{
        get
        {
            return Sprite.spriteName;
        }
    }

    /// <summary>
    /// The main hand wins over the off hand, and items not flagged as weapons, such as shields, are
    /// passed over.
    /// </summary>
    public string WeaponSprite
    {
        get
        {
            if (mainHand != null && mainHand.IsWeapon)
            {
                return mainHand.SpriteName;
            }
            if (offHand != null && offHand.IsWeapon)
            {
                return offHand.SpriteName;
            }
            return __noWeaponSprite;
        }
    }

    /// <summary>
    /// Only players can have this; monsters always roll damage within their range.
    /// </summary>
    public bool AlwaysDealsFullDamage
    {
        get
        {
            if (isPlayer)
            {
                foreach (Item i in EquippedItemsFilttered)
                {
                    if (i.GetBoolAttribute(ItemAttributeType.AllwaysFullDamage))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public bool HasWeapon
    {
        get { return mainHand != null || offHand != null; }
    }

    /// <summary>
    /// Two filled hands count as dual wielding only when neither item is a shield.
    /// </summary>
    public bool IsDualWielding
    {
        get { return HasWeapon && mainHand != null && offHand != null && mainHand.ItemType != ItemType.Shield && offHand.ItemType != ItemType.Shield; }
    }

    //Local positioning values
    public int Position
    {
        get { return _position; }
        // For players outside the tavern, the character is moved under chair min(position, 4), so
        // any position above 4 shares the last chair.
        set
        {
            _position = value;

            if (isPlayer)
            {
                if (GameManager.Instance.tavernPlayers.Contains(this))
                    return;

                Transform chair = GameManager.Instance.Chairs[Mathf.Min(_position, 4)];

                //this is needed to make Camp.unity work... removing it makes the character appear at the center and below inspect the mage
                transform.SetParentKeepingLocalScale(chair);
                transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Players name their body child "Sprite" and monsters "sprite"; the point is the top of that
    /// sprite's bounds plus the attack effect offset.
    /// </summary>
    public Vector3 LocalFXPos
    {
        get
        {
            UISprite sprite = null;
            if (isPlayer)
            {
                sprite = transform.FindChild("Sprite").GetComponent<UISprite>();
            }
            else{
                sprite = transform.FindChild("sprite").GetComponent<UISprite>();
            }

            Vector3 v3 = new Vector3(0, sprite.CalculateBounds(transform).max.y, 0);

            return v3 + attackEffectOffset;
        }
    }

    #endregion
    #region Effects
    public void ShowFloater(string str, float sizeModifier = 0, bool useHalfBold = false)
    {
        ShowFloater(str, sizeModifier, Color.white, useHalfBold);
    }

    /// <summary>
    /// Text is upper-cased and queued only while the object is active, because an inactive object
    /// cannot start the queue coroutine and the floater would be lost.
    /// </summary>
    public void ShowFloater(string str, float sizeModifier, Color color, bool useHalfBold = false, bool enableColorTween = false)
    {
        str = str.ToUpperInvariant();
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddToFloaterQueue(new FloaterInfo(str, sizeModifier, color, useHalfBold, enableColorTween)));
        }
    }

    private void BlinkWithColor(Color color, float duration)
    {
        StartCoroutine(AddToBlinkQueue(new BlinkInfo(color, duration)));
    }

    /// <summary>
    /// A short red flash of 0.1 seconds out and 0.1 seconds back, skipped when BlinkWithDamage is
    /// off.
    /// </summary>
    private void BlinkRed()
    {
        if (!BlinkWithDamage) {
            return;
        }
        BlinkWithColor(Color.red, 0.1f);
    }

    /// <summary>
    /// Resets the targets from the displayed values capped at the new maxima, which replaces any
    /// target still being tweened.
    /// </summary>
    private void ClampHpAndMp()
    {
        hpTarget = Mathf.Min(hp, maxHP);
        mpTarget = Mathf.Min(mp, maxMP);
    }

    /// <summary>
    /// Totals the stored magnitudes of every condition with this roll type; Heal uses it as the
    /// healing needed to clear waitForHeal conditions.
    /// </summary>
    public int GetRequiredDeactivationValue(Condition.AttributeRollType deactivateCondition)
    {
        int damage = 0;
        foreach (Condition c in conditions)
        {
            if (c.attributeRoll == deactivateCondition)
            {
                damage += ConditionDamages[c];
            }
        }
        return damage;
    }

    /// <summary>
    /// Maps the seven condition types that have an item immunity attribute; any other type, such as
    /// None, throws.
    /// </summary>
    private ItemAttributeType CondTypeToAttrType(Condition.ConditionType type)
    {
        switch (type)
        {
            case Condition.ConditionType.Wound:
                return ItemAttributeType.ImmuneToWound;
            case Condition.ConditionType.Stun:
                return ItemAttributeType.ImmuneToStun;
            case Condition.ConditionType.Burn:
                return ItemAttributeType.ImmuneToBurn;
            case Condition.ConditionType.Rage:
                return ItemAttributeType.ImmuneToRage;
            case Condition.ConditionType.Confusion:
                return ItemAttributeType.ImmuneToConfusion;
            case Condition.ConditionType.Weakness:
                return ItemAttributeType.ImmuneToWeakness;
            case Condition.ConditionType.Poison:
                return ItemAttributeType.ImmuneToPoison;
        }
        throw new ArgumentException("Unknown ConditionType");
    }

    /// <summary>
    /// Conditions tied to a skill are only eligible when that skill is learned; callers treat a
    /// null result as "no condition".
    /// </summary>
    private Condition GetRandomCriticalCondition(List<Condition> conditionList)
    {
        List<Condition> validConditions = new List<Condition>();
        foreach (Condition con in conditionList)
        {
            if (con.skill == null || con.skill.level > 0)
            {
                validConditions.Add(con);
            }
        }
        return validConditions.GetRandomItem();
    }

    /// <summary>
    /// Spawns a named effect on this character and returns it, or null for an empty name or when
    /// ignoreIfExists finds one already there. It also resets the stored damage delay, which
    /// DelayedDamage reads right after, so the effect must be created before the damage is awaited.
    /// </summary>
    public GameObject CreateEffect(string name, bool loop = false, string audioEffect = "", bool ignoreIfExists = false, bool dontSetDelay = false, Character caster = null)
    {
        if (name == string.Empty)
        {
            return null;
        }

        string effectName = name + "-fx-" + CharacterName();

        //Camp does not have Panel-CombatEffect!
        Transform containerTransform = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
        
        if(ignoreIfExists && containerTransform.FindChild(effectName) != null)
            return null;

        GameObject fxObj = (GameObject)Instantiate(MediaLibrary.Instance.GetEffectByName(name));
        fxObj.transform.localScale = Vector3.one;
        fxObj.name = effectName;
        // Parented to the character first so the sprite bounds give the right height, then moved
        // under the shared container; its local position is read again in the container's space.
        fxObj.transform.SetParentKeepingLocalScale(transform); //So we get Sprite Height properly

        Effect e = fxObj.GetComponent<Effect>();
        Vector3 sprHeight = new Vector3(0, Sprite.CalculateBounds(transform).max.y, 0) + attackEffectOffset + e.offset;
        fxObj.transform.localPosition = sprHeight;
        fxObj.transform.SetParentKeepingLocalScale(containerTransform);
        sprHeight = fxObj.transform.localPosition;

        if (!e.canNotInvert && _invertEffect)
        {
            fxObj.transform.eulerAngles = new Vector3(0,180,0);
        }

        if (caster != null && e.MirrorWhenUsedOnPlayers && caster != this && isPlayer)
        {
            fxObj.GetComponentsInChildren<UISprite>(true)[0].flip = UIBasicSprite.Flip.Both;
        }

        // Flipped on every call, even when this effect could not invert.
        _invertEffect = !_invertEffect;
        
        if(audioEffect.Length > 0)
            MediaLibrary.Instance.PlayAudioWithDelay(audioEffect, e.AudioDelay);

        _delayedDamageDelayTime = 0f;
        if (e.HasPath)
        {
            float animDelay = 0;

            // Each path segment starts when the previous one ends: with times 0.2 and 0.3, the
            // second move waits 0.2 and the total delay is 0.5. For players the y values are
            // mirrored.
            for (int i = 0; i < e.points.Count; i++)
            {
                Vector3 p = e.points[i];
                Vector3 t = e.targets[i];

                if(isPlayer)
                {
                    p.y = -p.y;
                    t.y = -t.y;
                }

                Vector3 ip = sprHeight + p;
                Vector3 it = sprHeight + t;
                float c = e.times[i];
                iTween.EaseType ea = e.easings[i];

                if (i == 0)
                {
                    fxObj.transform.localPosition = ip;
                }

                iTween.MoveTo(fxObj, iTween.Hash("position", it, "time", c, "easetype", ea, "islocal",true, "delay", animDelay));

                animDelay += c;
            }
            // The effect lives for its whole path; unless dontSetDelay is set, damage is held back
            // for the same time.
            e.Lifetime += animDelay;

            if (!dontSetDelay)
            {
                _delayedDamageDelayTime = animDelay;
            }
        }

        if (fxObj.GetComponent<UISprite>() != null)
        {
            fxObj.GetComponent<UISprite>().depth = 100;

            // Effects without a path are placed at the sprite height and kept on screen.
            if (!e.HasPath)
            {
                fxObj.GetComponent<UISprite>().SetPositionAndClampToScreen(sprHeight);
            }
        }

        foreach (MonoBehaviour mono in fxObj.GetComponentsInChildren<MonoBehaviour>())
        {
            if (mono is ICustomAnimationEffect)
            {
                StartCoroutine(((ICustomAnimationEffect)mono).DoCustomStuff(this, e));
            }
        }

        if (e.tweenCharacterColor)
        {
            BlinkWithColor(e.tweenColor, e.tweenDuration);
        }

        foreach (UISprite sprite in fxObj.GetComponentsInChildren<UISprite>())
        {
            sprite.MakePixelPerfect();
        }

        // Looping effects lose their timed destroy component, so they stay until something else
        // removes them.
        if (loop)
        {
            DestroyImmediate(e.destroyOnTime);
        }

        return fxObj;
    }

    /// <summary>
    /// Only the first caller drains the queue; later callers only add and return, so floaters
    /// appear one after another with FloaterDelay between them. The size is lerped from 1.5 to 1.8
    /// by SizeModifier, which Lerp clamps to 0..1.
    /// </summary>
    private IEnumerator AddToFloaterQueue(FloaterInfo info)
    {
        _floaterQueue.Add(info);

        if (_showingFloaters)
        {
            yield break;
        }
        
        _showingFloaters = true;
        while (_floaterQueue.Count > 0)
        {
            FloaterInfo floater = _floaterQueue[0];
            Helper.CombatLabelEffect(
                floater.Text, transform.position, LocalFXPos,
                Mathf.Lerp(1.5f, 1.8f, floater.SizeModifier),
                floater.Color, floater.UseHalfBold, floater.EnableColorTween);

            _floaterQueue.RemoveAt(0);
            yield return new WaitForSeconds(DelayManager.Instance.FloaterDelay);
        }

        _showingFloaters = false;
    }

    /// <summary>
    /// Holds what ShowFloater was given until the queue reaches it.
    /// </summary>
    private class FloaterInfo
    {
        public FloaterInfo(string text, float sizeModifier, Color color, bool useHalfBold, bool enableColorTween)
        {
            Text = text;
            SizeModifier = sizeModifier;
            Color = color;
            UseHalfBold = useHalfBold;
            EnableColorTween = enableColorTween;
        }

        public string Text { get; private set; }
        public Color Color { get; private set; }
        public float SizeModifier { get; private set; }
        public bool UseHalfBold { get; private set; }
        public bool EnableColorTween { get; private set; }
    }

    /// <summary>
    /// One queued blink: the colour to tint to and the time each way.
    /// </summary>
    private struct BlinkInfo
    {
        public Color color;
        public float duration;

        public BlinkInfo(Color color, float duration)
        {
            this.color = color;
            this.duration = duration;
        }
    }

    /// <summary>
    /// Each blink tints every child sprite whose name lacks "buff" to the colour, holds for the
    /// duration, then tweens back to the colours saved at its start, so one entry takes twice its
    /// duration. A second blink queued meanwhile runs only after the first has faded back.
    /// </summary>
    private IEnumerator AddToBlinkQueue(BlinkInfo info)
    {
        _blinkQueue.Add(info);

        if (_blinking)
        {
            yield break;
        }

        _blinking = true;
        while (_blinkQueue.Count > 0)
        {
            var startColors = new Dictionary<UISprite, Color>();
            var sprites = new List<UISprite>();
            sprites.AddRange(GetComponentsInChildren<UISprite>());

            float duration = _blinkQueue[0].duration;
            Color color = _blinkQueue[0].color;
            _blinkQueue.RemoveAt(0);

            sprites.ForEach(obj =>
            {
                if (obj != null && !obj.gameObject.name.Contains("buff"))
                {
                    startColors.Add(obj, obj.color);
                    TweenColor.Begin(obj.gameObject, duration, color);
                }
            });

            yield return new WaitForSeconds(duration);

            sprites.ForEach(obj =>
            {
                if (obj != null && !obj.gameObject.name.Contains("buff"))
                {
                    TweenColor.Begin(obj.gameObject, duration, startColors[obj]);
                }
            });

            yield return new WaitForSeconds(duration);
        }
        _blinking = false;
    }

    #endregion
    #region Conditions
    public bool HasCondition(Condition.ConditionType con)
    {
        return CheckCondition(con, conditions);
    }

    public bool HadConditionStartOfTurn(Condition.ConditionType con)
    {
        return CheckCondition(con, _conditionsAtStartOfTurn);
    }

    /// <summary>
    /// None always matches, so skills with no activation condition pass the learned-skill filter.
    /// </summary>
    private bool CheckCondition(Condition.ConditionType condition, List<Condition> checkList)
    {
        if (condition == Condition.ConditionType.None)
        {
            return true;
        }

        foreach (Condition con in checkList)
        {
            if (con.condition == condition)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Skills

    /// <summary>
    /// True when an out-of-mana passive lets HP pay for missing mana.
    /// </summary>
    public bool CanUseHpAsMp
    {
        get { return PassiveTriggerOnOutOfMana.Find(X => X.CanUseHpAsMp) != null;  }
    }

    /// <summary>
    /// Missing mana can be paid from HP only if at least 1 HP would remain: 3 mp, a cost of 5 and 3
    /// hp pass (3 - 2 = 1), but 2 hp fail. Uses the displayed mp and hp.
    /// </summary>
    public bool HasEnoughMana(int manaCost)
    {
        if (mp < manaCost)
        {
            if (CanUseHpAsMp)
            {
                // Math to determine if uDrain would still be above zero if it can
                // convert into HP.
                int necessaryHpForManaCost = manaCost - mp;
                return (hp - necessaryHpForManaCost) > 0;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// A skill is usable when it is learned, affordable, not a second summon while a minion is out,
    /// not blocked by its own active buff, and not an activable skill while the character is
    /// enraged.
    /// </summary>
    public bool CanUseSkill(Skill skill)
    {

        if (skill.HasSummon && this is PlayerCharacter && (this as PlayerCharacter).HasSummonedMinion)
        {
            return false;
        }

        bool skillLearned = skill.level > 0;
        // Skills with a buff deactivation rule cannot be recast while a buff whose name contains
        // the skill name is active.
        bool hasBuffIfRequired = skill.buffDeactivateCondition == Buff.DeactivateCondition.none || !buffs.Find(X => X.name.Contains(skill.SkillName));
        bool ableToActivateRageSkills = !HasCondition(Condition.ConditionType.Rage) || !skill.IsActivable;

        if (!skillLearned || !HasEnoughMana(skill.ManaCost) || !hasBuffIfRequired || !ableToActivateRageSkills)
            return false;

        return true;
    }

    /// <summary>
    /// Immunity comes from the class passive, the race passive, any learned skill, or any equipped
    /// item carrying the matching immunity attribute.
    /// </summary>
    private bool IsImmuneToCondition(Condition.ConditionType type)
    {
        //
        // Skills
        //
        List<Skill> allSkills = new List<Skill>();
        allSkills.Add(passiveSkill);
        allSkills.Add(passiveRaceSkill);
        allSkills.AddRange(skills);

        foreach (Skill skill in allSkills)
            if (skill != null && skill.immuneCondition == type) return true;

        //
        // Items
        //
        foreach (Item item in EquippedItemsFilttered)
        {
            // Converted for each item, so a type with no immunity attribute throws only when at
            // least one item is equipped.
            ItemAttributeType AttType = CondTypeToAttrType(type);

            bool isImmune = item.GetBoolAttribute(AttType);
            if (isImmune == true)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Collects every skill and callback skill that matches. Each callback's level is first set to
    /// its owner's level on the prefab's own component, so later level checks see it as learned.
    /// </summary>
    private List<Skill> FindSkills(Predicate<Skill> conditions)
    {
        List<Skill> foundSkills = new List<Skill>();

        foreach (Skill skill in AllSkills)
        {
            if (skill == null)
                continue;

            // First we add any callbacks to the list, since they might also 
            // e.g. be the Always active ones since they are marked passive
            if (conditions(skill))
                foundSkills.Add(skill);

            // Then we add all callbacks that pass the conditions
            foreach (GameObject callback in skill.callbackSkills)
            {
                Skill s = callback.GetComponent<Skill>();
                s.level = skill.level; // manually override the level since it's required to find them

                if (conditions(s))
                    foundSkills.Add(s);
            }
        }
        return foundSkills;
    }

    // Finds skills with specified conditions and constraints; learned + the right condition
    private List<Skill> FindLearnedSkills(Predicate<Skill> conditions)
    {
        // Keeps learned skills whose activation condition is None or currently held by the
        // character.
        return FindSkills(conditions).FindAll(X =>
            X.level > 0 && (X.activationCondition == Condition.ConditionType.None || HasCondition(X.activationCondition))
        );
    }
    
    // Finds skills with the required trigger switches; learned + right trigger type
    protected List<Skill> FindSkillsWithTrigger(SkillTriggerType trigger)
    {
        return FindLearnedSkills(X => X.TriggerType == trigger);
    }

    /// <summary>
    /// Learned skills plus the class and race passives, either of which may be null; FindSkills
    /// skips the nulls.
    /// </summary>
    public List<Skill> AllSkills
    {
        get
        {
            List<Skill> allSkills = new List<Skill>(6);//6 = max number of skills
            allSkills.AddRange(skills);
            allSkills.Add(passiveSkill);
            allSkills.Add(passiveRaceSkill);

            return allSkills;
        }
    }

    /// <summary>
    /// Each trigger list below is built again on every read from the current skills and conditions,
    /// so results reflect conditions added or removed since the last read.
    /// </summary>
    public List<Skill> PassiveAlwaysOn
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.PassiveAlwaysOn);
        }
    }

    public List<Skill> PassiveTriggerOnAttack
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnAttack);
        }
    }

    public List<Skill> PassiveTriggerEveryTurn
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerEveryTurn);
        }
    }

    public List<Skill> PassiveTriggerOnCondition
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnCondition);
        }
    }

    public List<Skill> PassiveTriggerByCallback
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerByCallback);
        }
    }

    public List<Skill> PassiveTriggerOnCritical
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnCritical);
        }
    }

    public List<Skill> PassiveTriggerOnDealingDamage
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnDealingDamage);
        }
    }

    public List<Skill> SkillsTriggerOnReceivingDamage
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnReceivingDamage);
        }
    }

    public List<Skill> PassiveTriggerOnSpendMana
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnSpendMana);

        }
    }

    public List<Skill> PassiveTriggerOnOutOfHealth
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnOutOfHealth);
        }
    }

    public List<Skill> PassiveTriggerOnOutOfMana
    {
        get
        {
            return FindSkillsWithTrigger(SkillTriggerType.TriggerOnOutOfMana);
        }
    }

    public Skill passiveRaceSkill
    {
        get
        {
            if (characterRace != null)
            {
                return characterRace.passiveSkill;
            }
            return null;
        }
    }

    #endregion
    #region Inventory

    public int skillPoints
    {
        get
        {
            // One point per level above 1 plus the Sp of the passives and skills: level 5 with 2
            // Sp gives 6.
            return Level - 1 + GetSP();
        }
    }

    /// <summary>
    /// Points left after the levels already put into skills; it can go negative if skills were
    /// given more levels than earned.
    /// </summary>
    public int availableSkillPoints
    {
        get
        {
            int skillsLearned = 0;
            foreach (Skill skill in skills)
            {
                skillsLearned += skill.level;
            }
            return (skillPoints - skillsLearned);
        }
    }

    public int UsedSkillPoints
    {
        get
        {
            int skillsLearned = 0;
            foreach (Skill skill in skills)
            {
                skillsLearned += skill.level;
            }
            return skillsLearned;
        }
    }

    /// <summary>
    /// May hold null entries for empty slots; EquippedItemsFilttered is the same list without them.
    /// </summary>
    public List<Item> EquippedItems { get; private set; }

    public List<Item> EquippedItemsFilttered { get; private set; }

    #endregion

    #region Inventory

    /// <summary>
    /// Runs on every EquipmentChanged: it copies the slots, rebuilds both item lists, recomputes
    /// stats from the new items and saves items and characters.
    /// </summary>
    private void UpdateInventory()
    {
        trinkets = Equipment.Trinkets;
        mainHand = Equipment.MainHand;
        offHand = Equipment.OffHand;
        armor = Equipment.Armor;
        EquippedItems = Equipment.GetAllEquipedItems();
        EquippedItemsFilttered = EquippedItems.FindAll(X => X != null);

        UpdateStats();

        SaveManager.Instance.SaveItems();
        SaveManager.Instance.SaveCharacters();
    }

    public void Equip(Item item, int itemIndex)
    {
        Equipment.EquipItem(item, itemIndex);
    }

    public void Unequip(Item item, int itemIndex)
    {
        if (item == null)
            return;

        Equipment.UnequipItem(item, itemIndex);
    }

    public void MoveEquipment(Item itemToMove, int itemIndex, int newIndex)
    {
        if (itemIndex == newIndex)
            return;

        Equipment.MoveEquipment(itemToMove, itemIndex, newIndex);
    }

    /// <summary>
    /// Sums one attribute over equipped items; negative MP values are skipped when a learned skill
    /// ignores the armor mana penalty.
    /// </summary>
    private float GetItemBonuses(ItemAttributeType attribute, bool isFloat)
    {
        float bonus = 0;

        bool shouldIgnoreNegativeBonuses = ShouldIgnoreNegativeBonuses(attribute);

        foreach (Item item in EquippedItemsFilttered)
        {
            float v = 0;
            if (isFloat)
            {
                v = item.GetFloatAttribute(attribute);
            }
            else{
                v = item.GetIntAttribute(attribute);
            }

            if (shouldIgnoreNegativeBonuses && v < 0)
            {
                continue;
            }

            bonus += v;
        }

        return bonus;
    }

    private int GetItemBonusesInt(ItemAttributeType attribute)
    {
        return Mathf.RoundToInt(GetItemBonuses(attribute, false));
    }

    private bool ShouldIgnoreNegativeBonuses(ItemAttributeType attribute)
    {
        switch (attribute)
        {
            case ItemAttributeType.ExtraMp:
            case ItemAttributeType.ExtraMpPercentage:
                return FindLearnedSkills(X => X.IgnoreArmorManaPenalty).Count > 0;
        }

        return false;
    }
    
    private bool GetItemBonusesBool(ItemAttributeType attribute)
    {
        foreach (Item i in EquippedItemsFilttered)
        {
            if (i.GetBoolAttribute(attribute))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Sums a skill value over always-on passives and their callbacks, copying the passive's level
    /// onto the callback before reading it.
    /// </summary>
    private float GetPassiveSkillBonuses(SkillsEnum skill)
    {
        float bonus = 0;
        foreach (Skill s in PassiveAlwaysOn)
        {
            bonus += s.GetSkillValue(skill);

            Skill callback = s.passiveCallBackSkill;
            if (callback != null)
            {
                callback.level = s.level;
                bonus += callback.GetSkillValue(skill);
            }
        }
        return bonus;
    }

    private int GetPassiveSkillBonusesInt(SkillsEnum skill)
    {
        return Mathf.RoundToInt(GetPassiveSkillBonuses(skill));
    }

    /// <summary>
    /// True when any always-on passive has this child skill flag set; callbacks are not checked.
    /// </summary>
    private bool GetPassiveSkillBonusesBool(SkillsEnum skill)
    {
        foreach (Skill s in PassiveAlwaysOn)
        {
            if (s.GetChildSkillValueBool(skill))
            {
                return true;
            }
        }
        return false;
    }

    private float GetAllPassiveBonuses(SkillsEnum skill, ItemAttributeType attribute, Condition.AttributeRollType roll = Condition.AttributeRollType.None)
    {
        return GetAllPassiveBonuses(skill, attribute, true, roll);
    }

    private int GetAllPassiveBonusesInt(SkillsEnum skill, ItemAttributeType attribute, Condition.AttributeRollType roll = Condition.AttributeRollType.None)
    {
        return Mathf.RoundToInt(GetAllPassiveBonuses(skill, attribute, false, roll));
    }

    /// <summary>
    /// Buff bonuses count for every character, while skill, item and goodie bonuses count only for
    /// players. The int variant rounds the float sum once at the end.
    /// </summary>
    private float GetAllPassiveBonuses(SkillsEnum skill, ItemAttributeType attribute, bool isFloat, Condition.AttributeRollType roll = Condition.AttributeRollType.None)
    {
        float bonus = 0;

        foreach (Buff buff in buffs)
        {
            bonus += buff.GetBonus(skill, roll);
        }

        if (isPlayer)
        {
            if (skill != SkillsEnum.None)
            {
                bonus += GetPassiveSkillBonuses(skill);
            }

            bonus += GetItemBonuses(attribute, isFloat);
            bonus += (GoodieManager.Instance == null? 0: GoodieManager.Instance.GetPassiveBonus(attribute));
        }

        return bonus;
    }
    
    /// <summary>
    /// True when either an always-on passive or an equipped item sets the flag.
    /// </summary>
    private bool HasPassiveBonus(SkillsEnum skill, ItemAttributeType attribute)
    {
        if (GetPassiveSkillBonusesBool(skill))
        {
            return true;
        }
        if (GetItemBonusesBool(attribute))
        {
            return true;
        }
        return false;
    }

    public int EquippedItemsCount
    {
        get { return EquippedItemsFilttered.Count; }
    }

    /// <summary>
    /// Each filled slot is unequipped, with forced passed on to the inventory.
    /// </summary>
    public void RemoveEquippedItems(bool forced)
    {
        foreach (Item item in EquippedItemsFilttered)
        {
            Equipment.UnequipItem(item, forced:forced);
        }
    }

    #endregion
    #region Tutorial
    /// <summary>
    /// Tutorial turn: shows the initiative marker and updates conditions with a scripted roll
    /// result instead of taking actions.
    /// </summary>
    public IEnumerator TutorialTakeActionRolls(bool playerRollSuccess)
    {

        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.PlayInitiative(Position, isPlayer);
 
        yield return StartCoroutine(UpdateCharacter(playerRollSuccess));

		if(isDead || hpTarget == 0)
		{
			yield break;
		}

        hud.UpdateBattleHUDs();
    }

    /// <summary>
    /// Tutorial action step: a stunned character loses the stun and does not act.
    /// </summary>
    public IEnumerator TutorialTakeAction()
    {
        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.PlayInitiative(Position, isPlayer);

        if (!HasCondition(Condition.ConditionType.Stun))
        {
            myTurn = true;
            yield return StartCoroutine(Action());
            myTurn = false;
        }
        else
        {
            RemoveCondition(Condition.ConditionType.Stun);
        }

        hud.UpdateBattleHUDs();
    }

    /// <summary>
    /// Tutorial attack with fixed damage and a given crit flag instead of rolls; the critical
    /// follow-up follows the same steps as AttackTarget.
    /// </summary>
    public IEnumerator TutorialAttackTarget(Character targetChar, int dmg, bool crit, string effect, string audioEffect = "")
    {
        target = targetChar;

        int TotalDamage = dmg;
       
        yield return StartCoroutine(targetChar.DelayedDamage(TotalDamage, effect, audioEffect));

        if (crit)
        {
            targetChar.ShowFloater(Language.Get("Battle_Floater_Critical"));

            targetChar.CreateEffect("critical", false, "critical-hit");
            yield return new WaitForSeconds(DelayManager.Instance.CharacterCriticalEffectDelay);

            if (isPlayer && criticalConditions.Count > 1)
            {
                Debug.LogError("Critical con error: " + name);
                for (int j = 0; j < criticalConditions.Count; j++)
                {
                    Debug.LogError(criticalConditions[j].name);
                }
            }

            bool mainHandHasWeapon = mainHand != null && mainHand.CriticalConditions.Count > 0;
            bool offHandHasWeapon = offHand != null && offHand.CriticalConditions.Count > 0;

            if (trinkets.Length > 0)
            {
                List<Condition> conditions = new List<Condition>();
                foreach (var trinket in trinkets)
                {
                    if (trinket == null)
                    {
                        continue;
                    }
                    conditions.AddRange(trinket.CriticalConditions);
                }

                foreach (Condition condition in conditions)
                {
                    yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);

                    ApplyCriticalToTarget(targetChar, condition, 1);
                }
            }
            //if char is dual wiel both weapon, choose one randomly
            if (mainHandHasWeapon && offHandHasWeapon)
            {
                if (UnityEngine.Random.Range(0, 2) < 1)
                {
                    mainHandHasWeapon = false;
                }
                else
                {
                    offHandHasWeapon = false;
                }
            }

            if (mainHandHasWeapon && !offHandHasWeapon)
            {
                yield return StartCoroutine(ApplyWeaponCriticalEffects(mainHand, targetChar));
            }
            else if (!mainHandHasWeapon && offHandHasWeapon)
            {
                yield return StartCoroutine(ApplyWeaponCriticalEffects(offHand, targetChar));
            }
            else if (isPlayer && ConditionUnarmed != null)
            {
                yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);
                ApplyCriticalToTarget(targetChar, ConditionUnarmed, 1);
            }
            
            Condition con = GetRandomCriticalCondition(criticalConditions);
            if (con != null)
            {
                yield return new WaitForSeconds(DelayManager.Instance.CharacterConditionDelay);
                ApplyCriticalToTarget(targetChar, con, 1);
            }

        }
    }
    #endregion

    #region PassiveSkillModifiers

    public float BestiaryXpBonus
    {
        get
        {
            return GetAllPassiveBonuses(SkillsEnum.PassiveBestiaryXpBonus, ItemAttributeType.BestiaryXpBonus);
        }
    }

    public float PassiveLessBlacksmithCost(){
        return GetAllPassiveBonuses(SkillsEnum.LessBlacksmithCost, ItemAttributeType.LessBlacksmithCost);
    }

    public float PassiveExtraPotionEffect(){
        return GetAllPassiveBonuses(SkillsEnum.ExtraPotionEffect, ItemAttributeType.ExtraPotionEffect);
    }
    
    public float PassiveLessResurectCost(){
        return GetAllPassiveBonuses(SkillsEnum.PassiveLessResurectCost, ItemAttributeType.LessResurrectCost);
    }
    
    public float PassiveLessPlayerCost(){
        return GetPassiveSkillBonuses(SkillsEnum.LessPlayerCost);
    }

    public float PassiveLessShopCost(){
        return GetPassiveSkillBonuses(SkillsEnum.PassiveLessShopCost);
    }

    public float PassiveExtraGold()
    {
        return GetAllPassiveBonuses(SkillsEnum.ExtraGold, ItemAttributeType.ExtraGold);
    }

    public float HpStealPercent
    {
        get{
            return PassiveHPSteal();
        }
    }

    public float MpStealPercent
    {
        get{
            return PassiveMPSteal();
        }
    }

    public float DmgRange
    {
        // The base 0.25, the global range from the game manager and the passive range are added
        // together.
        get { return dmgRange + GameManager.Instance.dmgRange + PassiveDamageRange(); }
    }

    public bool CanAttackBackRow
    {
        get { return GetItemBonusesBool(ItemAttributeType.CanAttackBackRow); }
    }

    public bool DoubleHp
    {
        get { return GetItemBonusesBool(ItemAttributeType.DoubleHp); }
    }

    public bool DoubleMp
    {
        get { return GetItemBonusesBool(ItemAttributeType.DoubleMp); }
    }

	public int DamageBonusToWorseInitiative {
		get {
			return GetPassiveSkillBonusesInt (SkillsEnum.ExtraDamageToWorseInitiative);
		}
	}

    public int BetterItemDropBonus {
        get {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.BetterItemDropBonus);
        }
    }

    public int IncreasedSecretEncounterChance
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.IncreasedSecretEncounterChance);
        }
    }
    public int PassiveExtraSkillDuration(){
        return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.ExtraSkillDuration);
    }
    
    public int PassiveIncreaseAllSkills()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.IncreaseAllSkills);
    }
    
    public int PassiveIncreaseOneSkill(string name)
    {
        int bonus = 0;
        if (!skills.Exists(X => X.name == name))
        {
            return bonus;
        }

        if(isPlayer)
        {
            foreach (Item i in EquippedItemsFilttered)
            {
                bonus += i.GetStringAttribute(ItemAttributeType.IncreaseOneSkill) == name ? i.GetIntAttribute(ItemAttributeType.IncreaseOneSkill) : 0;
            }
        }

        return bonus;
    }

    public int HpRecoveryAfterBattle
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.HealHpAfterBattle);
        }
    }

    public int MpRecoveryAfterBattle
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.HealMpAfterBattle);
        }
    }

    public int HpRecoveryOnAttack
    {
        get
        {
            return GetItemBonusesInt(ItemAttributeType.HealHpOnAttack);
        }
    }

    public int MpRecoveryOnAttack
    {
        get
        {
            return GetItemBonusesInt(ItemAttributeType.HealMpOnAttack);
        }
    }

    public int ExtraTrinketSlots
    {
        get{
            return GetPassiveSkillBonusesInt(SkillsEnum.ExtraTrinketSlots);
        }
    }

    public int SpellDamageBonus {
        get{
            return GetItemBonusesInt(ItemAttributeType.SpellDamageBonus);
        }
    }

    /// <summary>
    /// The senses total plus passive critical, times the multiplier, clamped to 0..100: 6 + 4 with
    /// a multiplier of 2 gives 20.
    /// </summary>
    public int CriticalChance {
        get{ 
            return Mathf.Clamp(Mathf.RoundToInt(GetCritical() + PassiveCritical()) * _criticalChanceMultiplier, 0, 100);
        }
    }


    public int ExtraHandSlots
    {
        get{
            return GetPassiveSkillBonusesInt(SkillsEnum.ExtraHandSlots);
        }
    }

    public int ShopLevelBonus
    {
        get{
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.ShopLevelBonus);
        }
    }

    public int ResistDamage
    {
        get
        {
            return resistDamage + PassiveResistDamage();
        }
    }

    public int basesenses
    {
        get { return _basesenses; }
    }

    public int basebody
    {
        get { return _basebody;  }
    }

    public int basemind
    {
        get { return _basemind; }
    }

    public int aggro
    {
        get
        {
            // Hidden characters have no aggro; otherwise it is at least 1.
            return !underCover? Mathf.Max(GetAggro() + PassiveAggro(),1) : 0; 
        }
    }

    public int Luck
    {
        get
        {
            return PassiveLuck();
        }
    }

    public int BonusToTravelRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.BonusToTravelRoll);
        }
    }

    public int BonusToRestRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.BonusToRestRoll);
        }
    }

    public int BonusToInvestigateRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.BonusToInvestigateRoll);
        }
    }

    public int BonusToEscapeRoll
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.BonusToEscapeRoll);
        }
    }

    public int ExtraEnemyCount
    {
        get
        {
            return GetAllPassiveBonusesInt(SkillsEnum.None, ItemAttributeType.ExtraEnemyCount);
        }
    }

    private float PassiveHPPercentage()
    {
        return GetAllPassiveBonuses(SkillsEnum.None, ItemAttributeType.ExtraHpPercentage);
    }

    private float PassiveMPPercentage()
    {
        return GetAllPassiveBonuses(SkillsEnum.None, ItemAttributeType.ExtraMpPercentage);
    }

    private float PassiveDamageRange()
    {
        return GetAllPassiveBonuses(SkillsEnum.None, ItemAttributeType.DamageRange);
    }

    private float PassiveHPSteal()
    {
        return GetAllPassiveBonuses(SkillsEnum.HpSteal, ItemAttributeType.HpSteal);
    }

    private float PassiveMPSteal()
    {
        return GetAllPassiveBonuses(SkillsEnum.MpSteal, ItemAttributeType.MpSteal);
    }

    private float PassiveExtraXP()
    {
        return GetAllPassiveBonuses(SkillsEnum.ExtraXp, ItemAttributeType.ExtraXP);
    }

    private int ExtraDamageToFullHP
    {
        get { return GetPassiveSkillBonusesInt(SkillsEnum.ExtraDamageToFullHP); }
    }
    
    private int PassiveResistDamage()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.DamageResistance, ItemAttributeType.ResistDamage);
    }
    
    private int PassiveInitiative()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Initiative, ItemAttributeType.Initiative);
    }
    
    private int PassiveCritical()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Critical, ItemAttributeType.Critical);
    }

    private int PassiveAttack()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.AttackStat, ItemAttributeType.Damage);
    }
    
    private int PassiveSenses()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Senses, ItemAttributeType.Senses);
    }
    
    private int PassiveAggro()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Aggro, ItemAttributeType.Threat);
    }
    
    private int PassiveMaxHP()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Hp, ItemAttributeType.ExtraHP);
    }
    
    private int PassiveMaxMP()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Mp, ItemAttributeType.ExtraMp);
    }
    
    private int PassiveBody()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Body, ItemAttributeType.Body);
    }
    
    private int PassiveMind()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Mind, ItemAttributeType.Mind);
    }

    private int PassiveLuck()
    {
        return GetAllPassiveBonusesInt(SkillsEnum.Lucky, ItemAttributeType.Lucky);
    }

    /// <summary>
    /// The maxima are rebuilt before clamping, so the current values are clamped against the new
    /// limits and then announced.
    /// </summary>
    protected void UpdateStats()
    {
        UpdateMaxHP();
        UpdateMaxMP();
        ClampHpAndMp();

        FireEvent(HPChanged, this);
        FireEvent(MPChanged, this);
    }

    /// <summary>
    /// (base + flat bonus) × (1 + percent bonus), rounded, then doubled by a DoubleHp item: (40 +
    /// 5) × 1.1 = 49.5 rounds to 50, and doubling gives 100. The HP target is cut down if the new
    /// maximum is lower.
    /// </summary>
    public void UpdateMaxHP()
    {
        int baseMax = GetMaxHP(Level, isElite);
        int passiveMax = PassiveMaxHP();
        float statPercent = 1 + PassiveHPPercentage();

        maxHP = Mathf.RoundToInt((baseMax + passiveMax) * statPercent);
        if (DoubleHp)
        {
            maxHP *= 2;
        }

        hpTarget = Mathf.Min(maxHP, hpTarget);
    }

    public void UpdateMaxMP()
    {
        // Monsters have no mana pool.
        if (this is MonsterCharacter)
        {
            maxMP = 0;
            return;
        }

        int baseMax = GetMaxMP(Level, isElite);
        int passiveMax = PassiveMaxMP();
        float statPercent = 1 + PassiveMPPercentage();

        maxMP = Mathf.RoundToInt((baseMax + passiveMax) * statPercent);
        if (DoubleMp)
        {
            maxMP *= 2;
        }

        mpTarget = Mathf.Min(maxMP, mpTarget);
    }

    public int initiative
    {
        get
        {
            return (sensestotal + PassiveInitiative());
        }
    }

    /// <summary>
    /// Rough strength score: max HP, 6 per resist, 3 per body, 2 per mind and 3 per senses point.
    /// Monsters add 20 per skill plus attacks × max attack × 3 × (0.75 + 0.25 × crit multiplier);
    /// players add 3 × max attack.
    /// </summary>
    public float PowerLevel
    {
        get
        {
            float power = 0;

            power += maxHP;
            power += (resistDamage) * 6;
            power += bodytotal * 3;
            power += mindtotal * 2;
            power += sensestotal * 3;
            if (!isPlayer)
            {
                power += skills.Count * 20;

                power += (((MonsterCharacter)this).numberOfAttacks*AttackMax)* 3 * (0.75f + ((MonsterCharacter)this)._criticalChanceMultiplier * 0.25f);
            }
            else
            {
                power += AttackMax * 3;
            }

            return power;
        }
    }

    /// <summary>
    /// Reads the current Level property with the mind and body totals: Level 3, mind 4 and body 5
    /// give 12 + 3 + 5 + 4 = 24, or 36 for elites, with a minimum of 1.
    /// </summary>
    public int GetMaxMP(int level, bool isElite)
    {
        float basemp = 0f;
        basemp += Level * mindtotal + Level + bodytotal + mindtotal;

        if (isElite)
        {
            basemp *= 1.5f;
        }
        return Mathf.RoundToInt(Mathf.Max(basemp, 1f));
    }

    /// <summary>
    /// Same formula with the totals passed in; the level still comes from the Level property.
    /// </summary>
    public int GetMaxMP(int level, bool isElite, int totalbody, int totalmind)
    {
        float basemp = 0f;
        basemp += Level * totalmind + Level + totalbody + totalmind;

        if (isElite)
        {
            basemp *= 1.5f;
        }
        return Mathf.RoundToInt(Mathf.Max(basemp, 1f));
    }

    /// <summary>
    /// The base attack is scaled down by the range, rounded, then raised by passive attack, with a
    /// minimum of 1: base 10 and range 0.3 give 7, plus 2 gives 9. AttackMax scales up instead: 13,
    /// plus 2 gives 15.
    /// </summary>
    public int AttackMin
    {
        get
        {
            float val = GetBaseAttack();
            val *= (1f - DmgRange);
            val = Mathf.RoundToInt(val);
            val += PassiveAttack();
            return Mathf.Max(Mathf.RoundToInt(val), 1);
        }
    }

    public int AttackMax
    {
        get
        {
            float val = GetBaseAttack();
            val *= (1f + DmgRange);
            val = Mathf.RoundToInt(val);
            val += PassiveAttack();
            return Mathf.Max(Mathf.RoundToInt(val), 1);
        }
    }

    public int GetRandomAttackValue
    {
        get
        {
            // The int overload of Range excludes its maximum, so the +1 makes AttackMax reachable.
            return UnityEngine.Random.Range(AttackMin, AttackMax+1);
        }
    }

    private int GetBaseAttack()
    {
        return GetBaseAttack(Level, isElite, bodytotal);
    }
    /// <summary>
    /// Players count only half their level: a player at level 6 with body 7 has 3 + 7 = 10, and an
    /// elite gets 15.
    /// </summary>
    private int GetBaseAttack(int level, bool isElite, int totalbody)
    {
        float att = level;
        
        if (this is PlayerCharacter)
        {
            att *= 0.5f;
        }

        att += totalbody;
        
        if (isElite)
        {
            att *= 1.5f;
        }

        return Mathf.RoundToInt(att);
    }

    /// <summary>
    /// Current Level × body + Level + body + mind, ×1.5 for elites, with a minimum of 1: Level 3,
    /// body 5 and mind 4 give 27.
    /// </summary>
    public int GetMaxHP(int level, bool isElite)
    {
        float basehp = 0f;
        basehp += Level * bodytotal + Level + bodytotal + mindtotal;

        if (isElite)
        {
            basehp *= 1.5f;
        }
        return Mathf.RoundToInt(Mathf.Max(basehp, 1f));
    }

    #region Secondary Stats

    public int GetAggro()
    {
        //low aggro will cause enemies to ignore player characters
        return Mathf.Max(1, bodytotal);
    }

    public int GetCritical()
    {
        return sensestotal;
    }

    /// <summary>
    /// Adds the Sp of both passives and every skill; both passives are read directly, so this needs
    /// a class passive and a race passive.
    /// </summary>
    public int GetSP()
    {
        int count = 0;
        count += passiveSkill.Sp;
        count += passiveRaceSkill.Sp;

        foreach(Skill s in skills){
            count += s.Sp;
        }
        return count;
    }

    #endregion
    #endregion


    /// <summary>
    /// Calls the action only when it is non-null; the static events start as empty lambdas, so for
    /// them the check never skips.
    /// </summary>
    protected void FireEvent<T>(Action<T> action, T args)
    {
        if (action != null)
        {
            action(args);
        }
    }
}
