/*
 * Holds tunable delay values for combat, skills, characters and location display, reachable
 * through a static Instance set in Awake. Each value is a serialized field, so values set in the
 * Unity Inspector override the defaults written here, and each has a public property that can
 * change it at runtime. Only four fields have non-zero defaults in code; the rest read 0 unless
 * the Inspector sets them. The class only stores these values and does no timing of its own.
 */
using UnityEngine;

public class DelayManager : MonoBehaviour {

    /// <summary>
    /// Null until Awake runs; if several instances exist, the last one to wake replaces the earlier
    /// ones.
    /// </summary>
    public static DelayManager Instance { get; private set; }

    [SerializeField]
    private float _floaterDelay = 0.25f;
    public float FloaterDelay {
        get { return _floaterDelay; }
        set { _floaterDelay = value; }
    }
    [SerializeField]
    private float _savingThrowDelay;
    public float SavingThrowDelay {
        get { return _savingThrowDelay; }
        set { _savingThrowDelay = value; }
    }
    [SerializeField]
    private float _skillApplyEffectDelay;
    public float SkillApplyEffectDelay {
        get { return _skillApplyEffectDelay; }
        set { _skillApplyEffectDelay = value; }
    }
    [SerializeField]
    private float _skillWaitBeforeCBDelay;
    public float SkillWaitBeforeCBDelay {
        get { return _skillWaitBeforeCBDelay; }
        set { _skillWaitBeforeCBDelay = value; }
    }
    [SerializeField]
    private float _conditionApplyDamageDelay;
    public float ConditionApplyDamageDelay {
        get { return _conditionApplyDamageDelay; }
        set { _conditionApplyDamageDelay = value; }
    }
    [SerializeField]
    private float _characterPassiveModifiersDelay;
    public float CharacterPassiveModifiersDelay {
        get { return _characterPassiveModifiersDelay; }
        set { _characterPassiveModifiersDelay = value; }
    }
    [SerializeField]
    private float _characterCriticalEffectDelay;
    public float CharacterCriticalEffectDelay {
        get { return _characterCriticalEffectDelay; }
        set { _characterCriticalEffectDelay = value; }
    }
    [SerializeField]
    private float _characterConditionDelay;
    public float CharacterConditionDelay {
        get { return _characterConditionDelay; }
        set { _characterConditionDelay = value; }
    }
    [SerializeField]
    private float _characterCounterDelay;
    public float CharacterCounterDelay {
        get { return _characterCounterDelay; }
        set { _characterCounterDelay = value; }
    }
    [SerializeField]
    private float _characterCounterAttackDelay;
    public float CharacterCounterAttackDelay {
        get { return _characterCounterAttackDelay; }
        set { _characterCounterAttackDelay = value; }
    }
    [SerializeField]
    private float _playerNextTurnDelay;
    public float PlayerNextTurnDelay {
        get { return _playerNextTurnDelay; }
        set { _playerNextTurnDelay = value; }
    }
    [SerializeField]
    private float _playerAttackConfusedDelay;
    public float PlayerAttackConfusedDelay
    {
        get { return _playerAttackConfusedDelay; }
        set { _playerAttackConfusedDelay = value; }
    }
    [SerializeField]
    private float _playerAttackConfusedEffectDelay;
    public float PlayerAttackConfusedEffectDelay
    {
        get { return _playerAttackConfusedEffectDelay; }
        set { _playerAttackConfusedEffectDelay = value; }
    }
    [SerializeField]
    private float _monsterAttackDelay;
    public float MonsterAttackDelay {
        get { return _monsterAttackDelay; }
        set { _monsterAttackDelay = value; }
    }
    [SerializeField]
    private float _characterPostActionDelay;
    public float CharacterPostActionDelay {
        get { return _characterPostActionDelay; }
        set { _characterPostActionDelay = value; }
    }
    [SerializeField]
    private float _characterPreActionDelay;
    public float CharacterPreActionDelay
    {
        get { return _characterPreActionDelay; }
        set { _characterPreActionDelay = value; }
    }
    [SerializeField]
    private float _characterStandByDelay = 0.5f;
    public float CharacterStandByDelay {
        get { return _characterStandByDelay; }
        set { _characterStandByDelay = value; }
    }
    [SerializeField]
    private float _characterDelayOnStatReveal = 1f;
    public float CharacterDelayOnStatReveal {
        get { return _characterDelayOnStatReveal; }
        set { _characterDelayOnStatReveal = value; }
    }
    [SerializeField]
    private float _locationNameDisplayDelay = 2f;
    public float LocationNameDisplayDelay {
        get { return _locationNameDisplayDelay; }
        set { _locationNameDisplayDelay = value; }
    }

    /// <summary>
    /// Registers this instance as the shared one; nothing else is done on wake.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }
}
