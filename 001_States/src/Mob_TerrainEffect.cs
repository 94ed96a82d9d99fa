/*
 * Runs a crowd of monsters across the screen when a character is summoned mid-battle, and drops
 * the summon into the first free monster slot. DoCustomStuff parks the mob off to the right and
 * subscribes HandleSummon to the battle's summon event; a null summon only removes the effect.
 * MobCharge starts the run, and MoveSummonToSlot jumps a temporary sprite to the slot and
 * registers the monster. DestroyMob unsubscribes before destroying.
 */
using UnityEngine;
using System.Collections;

public class Mob_TerrainEffect : MonoBehaviour, ICustomAnimationEffect {
	
	[SerializeField]
	private UIAtlas _monsterAtlas;
	
	private int _maxMonsters;
	
	private bool _charging;
	
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		transform.localPosition = new Vector3(500f, -100f);
		BattleManager.Instance.SummonCharacter += HandleSummon;
		_maxMonsters = GameManager.Instance.monsterManager.TrueMaxMonsterCount;
		yield return null;
	}
	
	private void HandleSummon(Character character) {
		// Once a charge is under way, further summon events are ignored.
		if (_charging) return;
		if (character == null) {
			Debug.Log("Summon is null, destroying.");
			DestroyMob();
		} else {
			Debug.Log("Summoning enemy.");
			StartCoroutine(MobCharge(character));
		}
	}

	private void DestroyMob() {
		// Unregister event listener and destroy go
		BattleManager.Instance.SummonCharacter -= HandleSummon;
		Destroy(this.gameObject);
	}
	
	private IEnumerator MobCharge(Character character) {
		_charging = true;
		TweenPosition.Begin(base.gameObject, 2, new Vector3(-500, -100));
		// The summon sets off one second into the two-second charge.
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(MoveSummonToSlot(character));
		DestroyMob();
	}
	
	private IEnumerator MoveSummonToSlot(Character character) {
		// Put thief in first available slot
		MonsterManager mm = GameManager.Instance.monsterManager;
		int monsterIndex = mm.FirstFreeSlot;
		Debug.Log("Thief to slot " + monsterIndex);
		
		// Create new sprite for thief
		GameObject go = Helper.GetMonsterSprite(_monsterAtlas, character);
		go.name = "MobSummon";
		go.transform.localPosition = new Vector3(0, -100);
		Vector3 startPos = go.transform.localPosition;
		Vector3 monsterPos = mm.GetMonsterPos(monsterIndex, true, true);
		Debug.Log("Position = " + monsterPos);
		// The arc peaks three quarters of the way from x 0 to the slot and 50 units above the
		// slot.
		Vector3 peakPos = new Vector3(Mathf.Lerp(0, monsterPos.x, 0.75f), monsterPos.y + 50);
		
		// Tween towards position
		yield return StartCoroutine(go.JumpToPosition(startPos, peakPos, monsterPos, 0.5f, 0.3f));
		mm.AddMonsterMidBattle(character, -1);
		
		// Destroy effect sprite
		yield return new WaitForEndOfFrame();
		Destroy(go);
	}
}
