using System.Collections;
using UnityEngine;

// A minion a player's skill calls up. It stands beside its player, hits a random monster at the
// start of each of the player's turns, and goes away when its player takes a hit of at least
// DamageTreshold.
public class PlayerSummon : MonsterCharacter
{
	public Vector3 offsetFromPlayer = new Vector3(-30f, 0f, 0f);
	public string attackEffect = "hit";

	private int _damage;

	public int DamageTreshold { get; private set; }

	public void Setup(Skill skill)
	{
		Initialize();
		name = name.Replace("(Clone)", string.Empty);
		DamageTreshold = skill.SummonDamageThreshold;
		_damage = skill.SummonDamage;
		PlayerCharacter player = skill.caster as PlayerCharacter;
		if (player == null)
		{
			Destroy(gameObject);
			return;
		}
		transform.parent = player.transform.parent;
		transform.localScale = Vector3.one;
		transform.localPosition = player.transform.localPosition + offsetFromPlayer;
		gameObject.SetActive(true);
		player.RegisterSummon(this);
	}

	public IEnumerator AttackRandomTarget()
	{
		Character target = GameManager.Instance.monsterManager.GetRandomAliveMonster();
		if (target == null)
		{
			yield break;
		}
		target.ApplyDamage(_damage, attackEffect, true);
		yield return new WaitForSeconds(DelayManager.Instance.MonsterAttackDelay);
	}

	public override IEnumerator Die()
	{
		isDead = true;
		TweenAlpha.Begin(gameObject, 0.5f, 0f);
		yield return new WaitForSeconds(0.5f);
		Destroy(gameObject);
	}
}
