using System.Collections;
using UnityEngine;

// A condition of a place's battleground (mud, darkness...). Its animation plays when a battle
// starts and, for everyRound effects, every round; the flags change how the battle goes.
public class TerrainEffect : MonoBehaviour
{
	public bool inflictRandomCondition;
	public bool limitAttackRange;
	public bool everyRound;
	public string effect;
	public string icon;

	public string EffectName
	{
		get { return Language.Get("TerrainEffect_Name_" + name, "Places"); }
	}

	public string EffectDescription
	{
		get { return Language.Get("TerrainEffect_Description_" + name, "Places"); }
	}

	// Plays the effect over the battle on the runner's coroutines (this may be a prefab), waiting
	// for its own animation when it has one.
	public IEnumerator Play(MonoBehaviour runner)
	{
		if (string.IsNullOrEmpty(effect))
		{
			yield break;
		}
		Effect prefab = Resources.Load<Effect>("Effects/" + effect);
		if (prefab == null)
		{
			yield break;
		}
		GameObject go = (GameObject)Instantiate(prefab.gameObject);
		go.transform.parent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		Effect fx = go.GetComponent<Effect>();
		ICustomAnimationEffect custom = go.GetInterface<ICustomAnimationEffect>();
		if (custom != null)
		{
			yield return runner.StartCoroutine(custom.DoCustomStuff(null, fx));
		}
		else if (fx.DestroyViaLifetime && fx.Lifetime > 0f)
		{
			yield return new WaitForSeconds(fx.Lifetime * 0.33f);
		}
	}
}
