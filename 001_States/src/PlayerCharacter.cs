/*
 * A player-controlled combat character that runs its own turn. `Action` lets the summon attack,
 * lifts the sprite, shows the battle menu, listens for monster clicks and then polls every frame
 * until `EndTurn` is set. The player's choices of attack, skill, item, cover or run start
 * coroutines through the `Start*` methods. Each of these ends the turn, or puts the battle menu
 * back when the choice is abandoned. Targeting runs through `Messenger` listens on "chooseMonster"
 * and "choosePlayer", and the `_ChooseMonster` and `_ChoosePlayer` handlers fill the shared
 * `target` field that the skill coroutines wait on. The class also handles sprite setup, fading
 * while resurrected, and clearing buffs and conditions on death.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerCharacter : Character
{
	/// <summary>
	/// Reset before and after `UseItem`, which reads it after the item screen finishes to decide
	/// whether the turn ends.
	/// </summary>
	public bool usedItem = false;
	public bool isFemaleCharacter; //Sent from server, used in pvp screen
	
	private UISprite _classSprite;
	private UISprite _decoSprite;
	
	public PlayerSummon Summon { get; private set; }
	public bool EndTurn { get; private set; }
	/// <summary>
	/// True only while a plain click-to-attack is allowed. `ChooseMonster` clears it before
	/// attacking, so a second click cannot start another attack.
	/// </summary>
	private bool _canAttack = false;

	public bool HasSummonedMinion { get { return null != Summon; } }
	/// <summary>
	/// Example: spriteName "Hero", race "Elf", classSprite "mage" gives "hero_elf_mage". The class
	/// part is not lowercased.
	/// </summary>
	public override string SpriteName { get { return spriteName.ToLower() + "_" + characterRace.raceName.ToLower() + "_" + characterClass.classSprite; } }

	/// <summary>
	/// Handles to the running skill coroutines, kept so `StartUseSkill(null)` can stop them.
	/// </summary>
	private IEnumerator _useSkillCoroutine = null;
	private IEnumerator _targetAndUseSkill = null;
	
	private int rollsuccesses;
	/// <summary>
	/// Seconds before the first random taunt during the start cutscene. After that it is rerolled
	/// to 6–9, because the integer `Random.Range` excludes its upper bound.
	/// </summary>
	private int _tutorialRandomChatDelay = 5;
	
	protected override void Awake()
	{
		// A duplicate name in `allPlayers` returns before `base.Awake`, so none of the setup below
		// runs for this object.
		if (GameManager.Instance.allPlayers.Find(X => X.name == name) != null)
		{
			return;
		}
		
		base.Awake();
		
		isPlayer = true;
		myTurn = false;
		underCover = false;
		_canAttack = false;

		experience = Mathf.Max(experience, 0);
		
		_characterSprite = transform.FindChild("Sprite").GetComponent<UISprite>();
		_classSprite = transform.FindChild("ClassSprite").GetComponent<UISprite>();
		// The additional sprite is optional. `_decoSprite` stays null without it, which is why the
		// tween and sprite code check for null.
		if (transform.FindChild("AdditionalSprite") != null)
		{
			_decoSprite =  transform.FindChild ("AdditionalSprite").GetComponent<UISprite>();
		}

		// `AddMissingComponent` reuses an existing button. Clearing `onClick` leaves
		// `OnClickCallback` as the only handler.
		JalririaSimpleButton button = _classSprite.gameObject.AddMissingComponent<JalririaSimpleButton>();
		button.onClick.Clear();
		button.onClick.Add(new EventDelegate(OnClickCallback));

		_classSprite.autoResizeBoxCollider = true;
	}
	
	public void AllowAttacking(bool allow)
	{
		_canAttack = allow;
		if (allow)
		{
			// Disallowing does not stop listening. Clicks still reach `ChooseMonster`, which
			// attacks only when `_canAttack` is true.
			Messenger.Listen("chooseMonster", gameObject);
		}
	}

	void OnClickCallback()
	{
		MasterManager.Instance.Chair(Position);
	}
	
	public override void ClearSummonedMinions()
	{
		if (HasSummonedMinion)
		{
			// The summon's death runs as a coroutine on this character. The reference is dropped
			// at once, so `HasSummonedMinion` turns false immediately.
			StartCoroutine(Summon.Die());
			Summon = null;
		}
	}

	protected override IEnumerator RessurrectedAnim()
	{
		// First a quick drop to half alpha. The do-while then pulses between 0.75 and 0.5 every
		// second for at least one cycle, until battle mode ends, the death mark goes or hp reaches
		// 0. Full alpha is restored over 0.2 s.
		TweenAlpha(0.2f, 0.5f);
		
		float fadeTime = 1.0f;
		do
		{
			TweenAlpha(fadeTime, 0.75f);
			yield return new WaitForSeconds(fadeTime);
			TweenAlpha(fadeTime, 0.5f);
			yield return new WaitForSeconds(fadeTime);
		}
		while (MasterManager.Instance.IsInBattleMode && HasDeathMark && hp > 0);
		
		TweenAlpha(0.2f, 1.0f);
	}

	void TweenAlpha(float time, float alpha)
	{
		// The `global::` prefix is needed because this method's own name hides the NGUI
		// `TweenAlpha` class.
		global::TweenAlpha.Begin(_characterSprite.gameObject, time, alpha);
		global::TweenAlpha.Begin(_classSprite.gameObject, time, alpha);
		
		if (_decoSprite != null)
		{
			global::TweenAlpha.Begin(_decoSprite.gameObject, time, alpha);
		}
	}

	public void SetToChair()
	{
	}
	
	public void UpdateSprites()
	{
		// Example: spriteName "hero" gives "player_back_hero".
		_characterSprite.spriteName = "player_back_" + spriteName;
		_characterSprite.MakePixelPerfect();
		
		_classSprite.spriteName = "player_back_" + characterClass.classSprite;
		_classSprite.MakePixelPerfect();

		if (_decoSprite != null)
		{
			_decoSprite.MakePixelPerfect();
		}
	}

	public override IEnumerator Die()
	{
		yield return StartCoroutine (base.Die());
		
		// Buffs should not carry over on to new battles
		var aux = new List<Buff>(buffs);
		foreach (var buff in aux)
		{
			if (buff != null)
			{
				buff.Deactivate();
			}
		}
		
		var aux2 = new List<Condition>(conditions);
		foreach (var condition in aux2)
		{
			if (condition != null)
			{
				condition.Deactivate();
			}
		}
	}
	
	public override IEnumerator Action()
	{
		// attack with the party minion, if you have one
		if (HasSummonedMinion)
		{
			yield return StartCoroutine(Summon.AttackRandomTarget());
		}
		
		var monsterManager = GameManager.Instance.monsterManager;
		monsterManager.SetMonsterGraphicsDarkening(CanAttackBackRow);
		
		// The 10-unit lift is undone after the loop, so every action path must set `EndTurn` for
		// the sprite to come back down.
		transform.localPosition += new Vector3(0, 10, 0);
		
		usedItem = false;
		SelectedSkill = null;
		target = null;

		_canAttack = true;
		// With no monsters returned by `GetAllMonsters(false)`, the turn ends without waiting for
		// input.
		EndTurn = monsterManager.GetAllMonsters(false).Count == 0;
				
		float timer = 0.0f;
		
		StopCover();
		ShowBattleMenu(true);

		Messenger.Listen("chooseMonster", gameObject);
		// Polls once per frame until some action coroutine sets `EndTurn`. Random taunts play
		// meanwhile during the start cutscene.
		while (!EndTurn)
		{
			if (GameManager.Instance.IsInStartCutScene)
			{
				timer += Time.deltaTime;
				if (timer > _tutorialRandomChatDelay)
				{
					timer = 0.0f;
					_tutorialRandomChatDelay = UnityEngine.Random.Range(6, 10);
					GameManager.Instance.ShowRandomTaunt();
				}
			}
			yield return null;
		}
		Messenger.StopListen("chooseMonster", gameObject);

		ShowBattleMenu(false);
		transform.localPosition += new Vector3(0, -10, 0);
		
		yield return new WaitForSeconds(DelayManager.Instance.PlayerNextTurnDelay);
	}
	
	public void _ChooseMonster(MessageChooseMonster msg)
	{
		if (SelectedSkill != null)
		{
			// With a skill selected, monster clicks pass on only for a targetable skill that
			// doesn't target the party.
			if (!SelectedSkill.IsTargetable || SelectedSkill.TargetsParty)
			{
				return;
			}
		}
		
		// `int.MaxValue` is the index `UseSkillCoroutine` gives its messages when no monster was
		// clicked. It is ignored here.
		if (msg.index == int.MaxValue) { return; }
		
		StartCoroutine(ChooseMonster(msg));
	}
	
	public IEnumerator ChooseMonster(MessageChooseMonster msg)
	{
		MonsterManager monsterManager = GameManager.Instance.monsterManager;

		target = monsterManager.GetMonster(msg.index);

		// A monster that is not open to attack is rejected unless the character or the skill can
		// reach the back row.
		bool canTargetBackRow = CanAttackBackRow || (SelectedSkill != null && SelectedSkill.canTargetBackRow);
		if (!monsterManager.IsOpenToAttack(msg.index) && !canTargetBackRow)
		{
			target = null;
		}

		// `target` is set even when `_canAttack` is false. That is how a targeted skill gets its
		// monster: `TargetAndUseSkill` waits for `target` to become non-null.
		if (_canAttack && target != null)
		{
			_canAttack = false;
			
			string effect = String.Empty;
			string audioEffect = String.Empty;
			
			if (HasWeapon)
			{
				// A random weapon that has critical conditions supplies a random condition for the
				// hit effect. Without one, the effect is `None`. "punch" and "hit" effects use the
				// attack sound, and all others use the slash sound.
				var weaponsWithConditions = Equipment.Weapons.FindAll(X => X != null ? X.CriticalConditions.Count > 0 : false);
				Item weapon = JalririaExtensions.GetRandomItem<Item>(weaponsWithConditions);
	
				if (weapon != null  && weapon.CriticalConditions.Count > 0)
				{
					Condition con = JalririaExtensions.GetRandomItem<Condition>(weapon.CriticalConditions);
					if (con != null)
					{
						effect = GetPunchEffect(con.condition);
					}
				}
				else
				{
					effect = GetPunchEffect(Condition.ConditionType.None);
				}
			}
			else
			{
				effect = GetPunchEffect(Condition.ConditionType.None);
			}
			
			if (effect == "punch" || effect == "hit")
			{
				audioEffect = "character-attack";
			}
			else
			{
				audioEffect = "hit-slash";
			}

			if (!GameManager.Instance.IsReallyInTutorial)
			{
				yield return StartCoroutine(AttackTarget(target, 1.0f, effect, audioEffect, true));
			}
			else
			{
				yield return StartCoroutine(TutorialAttackTarget(target, 2, false, effect, audioEffect));
			}
			EndTurn = true;
		}
	}
	
	public void _ChoosePlayer(MessageChoosePlayer msg)
	{
		if (SelectedSkill != null)
		{
			if (!SelectedSkill.TargetsParty)
			{
				return;
			}
		}
		
		// Negative indices are ignored. A dead party member is rejected unless the selected skill
		// can target the dead.
		if (msg.index >= 0)
		{
			target = GameManager.Instance.players[msg.index];
			if (target.isDead && (SelectedSkill == null || !SelectedSkill.CanTargetDead))
			{
				target = null;
			}
		}
	}

	public void StartAttack()
	{
		StartCoroutine(Attack());
	}

	public IEnumerator Attack()
	{
		yield return new WaitForEndOfFrame();
		// With exactly one monster alive, the attack targets it directly. Otherwise the target
		// panel opens, and a monster click performs the attack through `ChooseMonster`.
		bool autotarget = GameManager.Instance.monsterManager.MonstersAlive == 1;
		if (autotarget)
		{
			target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
			
			Messenger.StopListen("chooseMonster", gameObject);
			string effect = String.Empty;
			string audioEffect = String.Empty;

			if (HasWeapon)
			{
				System.Predicate<Item> pred = (X => 
				                               X != null ?
			                                   X.CriticalConditions.Count > 0 : false);
				
				var weaponsWithConditions = Equipment.Weapons.FindAll(pred);
				
				Item weapon = JalririaExtensions.GetRandomItem<Item>(weaponsWithConditions);
	
				if (weapon != null  && weapon.CriticalConditions.Count > 0)
				{
					Condition con = JalririaExtensions.GetRandomItem<Condition>(weapon.CriticalConditions);
					if (con != null)
					{
						effect = GetPunchEffect(con.condition);
					}
				}
				else
				{
					effect = GetPunchEffect(Condition.ConditionType.None);
				}
			}
			else
			{
				effect = GetPunchEffect(Condition.ConditionType.None);
			}
			
			if (effect == "punch" || effect == "hit")
			{
				audioEffect = "character-attack";
			}
			else
			{
				audioEffect = "hit-slash";
			}

			if (!GameManager.Instance.IsReallyInTutorial)
			{
				yield return StartCoroutine(AttackTarget(target, 1.0f, effect, audioEffect, true));
			}
			else
			{
				yield return StartCoroutine(TutorialAttackTarget(target, 2, false, effect, audioEffect));
			}
			EndTurn = true;
		}
		else
		{
			var pctScreen = ScreenHelper.Instance.GetScreen<PlayerChooseTarget>("Panel-PlayerChooseTarget");
			pctScreen.SetupForAttack(AttackMin, AttackMax);

			while (target == null)
			{
				// If the player closes the panel without choosing, the battle menu returns and the
				// turn continues.
				if (!pctScreen.gameObject.activeSelf)
				{
					ShowBattleMenu(true);
					yield break;
				}
				yield return 1;
			}

			pctScreen.gameObject.SetActive(false);
		}
	}

	public void StartUseSkill(Skill skill)
	{
		// Only one skill coroutine runs at a time. A non-null skill while one is running is
		// ignored, and null cancels the running one and restores state.
		if (_useSkillCoroutine == null)
		{
			_useSkillCoroutine = UseSkillCoroutine(skill);
			StartCoroutine(_useSkillCoroutine);
		}
		else if (skill == null)
		{
			GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(false);
			if (SelectedSkill != null && SelectedSkill.IsTargetable && SelectedSkill.TargetsParty)
			{
				Messenger.StopListen("choosePlayer", gameObject);
			}
			StopCoroutine(_useSkillCoroutine);
			StopCoroutine(_targetAndUseSkill);
			MasterManager.Instance.showPlayerSheet = true;
			_useSkillCoroutine = null;
			_targetAndUseSkill = null;
			SelectedSkill = null;
		}
	}

	public IEnumerator UseSkillCoroutine(Skill skill)
	{
		if (skill == null)
		{
			_useSkillCoroutine = null;
			yield break;
		}

		SelectedSkill = skill;
		_canAttack = false;

		target = null;
		MasterManager.Instance.showPlayerSheet = false;

		if (SelectedSkill.TargetsSelf)
		{
			target = this;
			// Index `int.MaxValue` marks that no real slot was clicked.
			new MessageChoosePlayer(int.MaxValue);
		}
		else if (SelectedSkill.TargetsParty)
		{
			Messenger.StopListen("chooseMonster", gameObject);
		}
		else
		{
			// Skills with range 6 or more target the first targetable monster without asking.
			if (SelectedSkill.Range >= 6)
			{
				target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
				new MessageChooseMonster(int.MaxValue);
			}
		}

		if (target == null)
		{

			if (_targetAndUseSkill != null)
			{
				StopCoroutine(_targetAndUseSkill);
				_targetAndUseSkill = null;
			}
			_targetAndUseSkill = TargetAndUseSkill(SelectedSkill);
			yield return StartCoroutine(_targetAndUseSkill);
		}
		else
		{
			yield return StartCoroutine(UseSelectedSkill());
		}

		// If no target was chosen (for example, the panel was closed) and the skill is not
		// random-enemy, attacking is re-enabled and the menu returns. Otherwise the turn ends.
		if (!SelectedSkill.TargetRandomEnemy && target == null)
		{
			ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
			SelectedSkill = null;
			ShowBattleMenu(true);
			_canAttack = true;
			Messenger.Listen("chooseMonster", gameObject);
		}
		else
		{
			EndTurn = true;
			Debug.Log("End turn " + "PlayerCharacter.UseSkillCoroutine()");
		}
		SelectedSkill = null;

		MasterManager.Instance.showPlayerSheet = true;
		_useSkillCoroutine = null;
	}
	
	private IEnumerator TargetAndUseSkill(Skill skill)
	{
		var pctScreen = ScreenHelper.Instance.GetScreen<PlayerChooseTarget>("Panel-PlayerChooseTarget");
		pctScreen.SetupForSkill(skill);
		yield return null;

		target = null;
		if (!skill.TargetRandomEnemy)
		{
			if (skill.IsTargetable)
			{
				if (skill.TargetsParty)
				{
					Messenger.Listen("choosePlayer", gameObject);
				}
				else
				{
					GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(SelectedSkill.canTargetBackRow);
					Messenger.Listen("chooseMonster", gameObject);
				}
			}

			// Waits until a click handler sets `target` or the panel is closed.
			while (pctScreen.gameObject.activeSelf && WaitingForTarget)
			{
				yield return null;
			}

			if (skill.IsTargetable)
			{
				if (skill.TargetsParty)
				{
					Messenger.StopListen("choosePlayer", gameObject);
				}
				else
				{
					Messenger.StopListen("chooseMonster", gameObject);
				}
			}
		}
		else
		{
			target = GameManager.Instance.monsterManager.GetFirstTargetableMonster();
		}
		
		pctScreen.gameObject.SetActive(false);
		
		// Confusion replaces any chosen target with a random one, which may be this character.
		if (HasCondition(Condition.ConditionType.Confusion))
		{
			target = GameManager.Instance.GetRandomTarget(); // can target self, too
		}
		
		if (target != null)
		{
			if (target.isPlayer)
			{
				new MessageChoosePlayer(target.Position);
			}
			else
			{
				new MessageChooseMonster(target.Position);
			}
			yield return StartCoroutine(UseSelectedSkill());
		}

		GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(false);
	}
	
	private IEnumerator UseSelectedSkill()
	{
		// Mana is spent before the skill runs.
		SpendMana(SelectedSkill.ManaCost);
		yield return StartCoroutine(SelectedSkill.UseSkill());
	}

	private bool WaitingForTarget
	{
		get { return target == null; }
	}
	
	public void StartUseItem()
	{
		StartCoroutine(UseItem());
	}
	
	public IEnumerator UseItem()
	{
		_canAttack = false;
		
		UICamera.PushSelectedObject();
		var puiScreen = ScreenHelper.Instance.GetScreen<PlayerUseItemScreen>("Panel-PlayerUseItem");
		puiScreen.playerIndex = Position;
		
		ScreenHelper.Instance.Trigger(PanelStates.UseItem);
		
		usedItem = false;
		
		yield return StartCoroutine(puiScreen.UseItem());

		UICamera.PopSelectedObject();
		
		// Outside battle mode, turn state is untouched. In battle, using an item ends the turn,
		// and backing out shows the menu again.
		if (MasterManager.Instance.IsInBattleMode)
		{
			if (usedItem)
			{
				EndTurn = true;
			}
			else
			{
				ShowBattleMenu(true);
			}
		}
		
		usedItem = false;
		_canAttack = true;
	}
	
	public void StartCover(bool endturn = true)
	{
		StartCoroutine(Cover(endturn));
	}
	
	public IEnumerator Cover(bool endturn = true)
	{
		_canAttack = false;
		underCover = true;
		foreach (UISprite sprite in GetComponentsInChildren<UISprite>()) 
		{
			// The grey tint at 0.8 alpha marks cover. `StopCover`, called at the start of the next
			// `Action`, restores opaque white.
			sprite.color = new Color (0.5f, 0.5f, 0.5f, 0.8f);
		}
		// Cover-triggered skills run before `EndTurn` is set. Passing `endturn` false lets the
		// caller keep the turn.
		yield return StartCoroutine(UseSkillsCoroutine(FindSkillsWithTrigger(SkillTriggerType.TriggerOnCover)));
		EndTurn = endturn;
		yield break;
	}

	public override void StopCover()
	{
		underCover = false;
		foreach (UISprite sprite in GetComponentsInChildren<UISprite>()) 
		{
			sprite.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		}
	}
	
	public void StartRun()
	{
		StartCoroutine(Run());
	}

	private void SetSuccess(int successes)
	{
		rollsuccesses = successes;
	}
	
	public IEnumerator Run()
	{
		GameObject chicken = CreateEffect("chicken", true);
		chicken.transform.parent = ScreenHelper.Instance.GetScreen("Panel-RollPartyDices").transform.parent;
		chicken.transform.position = transform.position;
		chicken.transform.localPosition += new Vector3(0, 30, 0);
		
		MasterManager.Instance.IsFleeing = true;
		var rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
		// `SetSuccess` receives the roll result into `rollsuccesses`, which is read after the roll
		// coroutine finishes.
		rollScreen.SetNumber(SetSuccess, AttributeRollType.Body, -1);
		int[] escapeRollBonuses = GameManager.Instance.GetBonusesToEscapeRoll();
		yield return StartCoroutine(rollScreen.RollPartyDicesDamageWhenFailed(escapeRollBonuses, 0.4f, true));
		int rand = rollsuccesses;
		var quest = GameManager.Instance.CurrentQuest;

		// During the "pkfight" cutscene the escape is staged and blocked: the chicken jumps to the
		// centre and an anti-rage-quit effect and chat play, but `runFromBattle` is not set.
		if (GameManager.Instance.IsInCutScene && quest != null && quest.WhatTranslated == "pkfight")
		{
			HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
			Character monster = GameManager.Instance.monsterManager.GetMonster(MonsterManager.FirstSlot);
			Transform monsterParent = monster.transform.parent;
			int effectDepth = monster.Sprite.depth - 1;
			
			Vector3 startPos = chicken.transform.localPosition;
			Vector3 endPos = new Vector3(0, startPos.y);
			// Example: a start of (-200, 30) gives a peak of (-100, 130) and an end of (0, 30).
			Vector3 peakPos = new Vector3(startPos.x * 0.5f, startPos.y + Mathf.Abs(startPos.x * 0.5f));
			
			yield return StartCoroutine(chicken.JumpToPosition(startPos, peakPos, endPos, 0.25f, 0.25f));
			
			yield return new WaitForSeconds(0.5f);
			
			hud.SetDepth(70);
			GameObject effect = monster.CreateEffect("skill-fx/antiragequit", false);
			// The monster moves under the effect's parent so the effect can draw one depth below
			// it. It is moved back afterwards, and the children are toggled to re-run their enable
			// logic.
			monster.transform.parent = effect.transform.parent;
			effect.GetComponent<UISprite>().depth = effectDepth;
			NGUITools.SetActiveChildren(effect.transform.parent.gameObject, false);
			NGUITools.SetActiveChildren(effect.transform.parent.gameObject, true);
			
			Destroy(chicken);
			
			yield return new WaitForSeconds(0.25f);
			
			ChatManager.Instance.ShowRandomChat(ChatCategory.AntiRageQuit);

			yield return new WaitForSeconds(1.0f);
			
			monster.transform.parent = monsterParent;
			NGUITools.SetActive(monster.gameObject, false);
			NGUITools.SetActive(monster.gameObject, true);
			hud.UpdateHUD();
		}
		else
		{
			// `Invoke` finds `PlayChickenAudio` by name, so renaming that method silently stops
			// the sound.
			Invoke("PlayChickenAudio", 1.1f);
			iTween.MoveBy (chicken, iTween.Hash ("amount", new Vector3 (-5, 2.5f, 0), "time", 1.8f,
			        "easetype", iTween.EaseType.linear));
			
			MasterManager.Instance.runFromBattle = true;
			Debug.Log("runFromBattle = true");
			Destroy (chicken, 2.0f);
		}

		MasterManager.Instance.IsFleeing = false;
		EndTurn = true;
	}
	
	public void PlayChickenAudio()
	{
		MediaLibrary.Instance.PlayChickenSound();
	}
	
	public void ShowBattleMenu(bool active)
	{
		// Does nothing outside battle mode.
		if (!MasterManager.Instance.IsInBattleMode)
		{
			return;
		}
		
		GameObject playerBattle = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle");
        
		if (active)
		{
			PlayerBattleScreen script = playerBattle.GetComponent<PlayerBattleScreen>();
			// The screen needs `PlayerIndex` before `EnableStuff` runs.
			script.PlayerIndex = Position;
			script.EnableStuff();
		}

		playerBattle.SetActive (active);
	}
	
	public void RegisterSummon(PlayerSummon summon)
	{
		Summon = summon;
	}
	
	public override string CharacterName(int howMany = 1)
	{
		// `howMany` is ignored. The name is looked up in the "Characters" table.
		return Language.Get(name, "Characters");
	}
}
