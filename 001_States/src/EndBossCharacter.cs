/*
 * Boss turn with the same preamble as a regular monster: graphics darkened, player panels hidden,
 * idle animation sped up during the delay. It then always makes its plain attacks, and afterwards
 * keeps using skills while fewer monsters are alive than TrueMaxMonsterCount.
 */
using System;
using System.Collections;
using UnityEngine;

public class EndBossCharacter : MonsterCharacter
{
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
		int oldFps = uisa.framesPerSecond;
		uisa.framesPerSecond *= 4;
		yield return new WaitForSeconds(DelayManager.Instance.MonsterAttackDelay);
		uisa.framesPerSecond = oldFps;
		// Unlike the base Action, these attacks never roll for a skill.
		int attacksCounter = numberOfAttacks;
		while (attacksCounter > 0)
		{
			yield return StartCoroutine(Attack());
			attacksCounter--;
			if (GameManager.Instance.PlayersAlive() <= 0 || isDead)
			{
				break;
			}
		}
		MonsterManager monsterManager = GameManager.Instance.monsterManager;
		// The loop ends only once the monster count reaches the maximum, skills run out, Rage
		// applies, or cantusekill is set.
		while (monsterManager.MonstersAlive < monsterManager.TrueMaxMonsterCount && skills.Count > 0 && !HasCondition(Condition.ConditionType.Rage) && !cantusekill)
		{
			yield return StartCoroutine(UseSkill());
		}
	}
}
