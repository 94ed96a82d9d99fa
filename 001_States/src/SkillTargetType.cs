/// <summary>
/// Whom a skill targets: one enemy, enemies, self, party, or others.
/// </summary>
public enum SkillTargetType
{
	TargetEnemy,
	TargetEnemies,
	TargetSelf,
	TargetParty,
	TargetOthers,
}
