/// <summary>
/// Penalty kinds: none, damage, damage to MP, or losing gold.
/// </summary>
public enum Penalty
{
	None,
	Damage,
	DamageMP,
	LoseGold,
}
