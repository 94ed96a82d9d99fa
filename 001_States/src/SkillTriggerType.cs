/// <summary>
/// How a skill fires: chosen or random target, always passive, or on an event.
/// </summary>
public enum SkillTriggerType
{
	SelectTarget,
	RandomTarget,
	PassiveAlwaysOn,
	TriggerOnAttack,
	TriggerOnCritical,
	TriggerOnDealingDamage,
	TriggerOnReceivingDamage,
	TriggerEveryTurn,
	TriggerOnCondition,
	TriggerByCallback,
	TriggerOnSpendMana,
	TriggerOnOutOfHealth,
	TriggerOnOutOfMana,
	TriggerOnCover,
}
