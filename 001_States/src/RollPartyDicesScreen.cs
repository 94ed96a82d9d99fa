/*
 * Shows and resolves d20 attribute rolls, using either one generic die or one die per party slot,
 * five slots in all. A caller first registers a callback and roll type through SetNumber or
 * SetNumberReturnList. These run Roll and SetupDie, which compute each die's target and store it
 * in _rollingAtributeValues at that die's index. The caller then starts one of the roll
 * coroutines, which run RollDie on each die in turn to draw the face, apply any bonus, raise
 * DiceRolled and report success or failure to the coroutine's tally callbacks. Input is blocked
 * while party dice roll, and the panel hides itself when done.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class RollPartyDicesScreen : MonoBehaviour
{
	public DiceHelper genericDice;
	public DiceHelper dice1;
	public DiceHelper dice2;
	public DiceHelper dice3;
	public DiceHelper dice4;
	public DiceHelper dice5;

	public GameObject partyDiceHolder;

	public Color changeLabelTextColor;

	/// <summary>
	/// Raised with the die and whether it succeeded: after the plain roll when rollBonus is zero or
	/// less, or after the bonus is added when a positive bonus meets a roll above 1.
	/// </summary>
	public Action<DiceHelper, bool> DiceRolled = delegate {};

	/// <summary>
	/// Used only by RollPartyDices with returnlist true; it receives one bool per die that was
	/// actually rolled.
	/// </summary>
	private Action<List<bool>> _listCallback;
	/// <summary>
	/// Receives the success count from party rolls, or the raw face from RollSingleDie.
	/// </summary>
	private Action<int> _callback;

	/// <summary>
	/// Party dice in slot order, filled by SetupPartyDices and left empty for a generic roll. A
	/// party coroutine that finds it empty sets the party dice up itself.
	/// </summary>
	private List<DiceHelper> _dices = new List<DiceHelper>();
	/// <summary>
	/// Target per die, index-aligned with the dice: each SetupDie call adds exactly one entry, and
	/// a hidden die adds 0.
	/// </summary>
	private List<int> _rollingAtributeValues = new List<int>();
	private AttributeRollType _rollType;

	/// <summary>
	/// Results of the current party roll. An inactive die adds nothing, so the list can hold fewer
	/// than five entries.
	/// </summary>
	private List<bool> _successList;

	/// <summary>
	/// Resets the per-roll lists so that targets from an earlier roll never carry over. The roll
	/// type is stored before setup because SetupPartyDices and SetupDie read _rollType.
	/// </summary>
	void Roll(AttributeRollType rollType, int targetNumber = -1)
	{

		transform.localScale = Vector3.one;

		_dices = new List<DiceHelper>();
		_rollingAtributeValues = new List<int>();
		_rollType = rollType;

		// A generic roll is always shown and uses targetNumber directly; the default of -1 is
		// clamped to 1 in SetupDie.
		if (rollType == AttributeRollType.GenericOneDie)
		{
			SetupDie(genericDice, targetNumber, true);
		}
		else
		{
			SetupPartyDices(targetNumber);
		}
	}

	void SetupPartyDices(int targetNumber = -1)
	{
		// add dices
		_dices.Add(dice1);
		_dices.Add(dice2);
		_dices.Add(dice3);
		_dices.Add(dice4);
		_dices.Add(dice5);

		// setup dices
		for (int i = 0; i < 5; i++)
		{
			DiceHelper dice = _dices[i];
			Character character;
			int target = targetNumber;
			bool playerActive = false;
			// A die is shown only for a living player in that slot, and only when no explicit
			// target was passed. In every other case the die is hidden and stores 0.
			if (GameManager.Instance.players.TryGetValue(i, out character) && targetNumber < 0 && !character.isDead)
			{
				// Any roll type other than Body, Senses or Mind reads as 0 here, which gives a
				// target of 20.
				target = _rollType == AttributeRollType.Body ?
					character.bodytotal :
					_rollType == AttributeRollType.Senses ?
						character.sensestotal :
						_rollType == AttributeRollType.Mind ? character.mindtotal : 0;

				// Turns the attribute into the lowest winning d20 face. A body total of 12 gives
				// 20 - 12 = 8, so rolls of 8 to 20 succeed.
				target = 20 - target;

				playerActive = true;
			}

			SetupDie(dice, target, playerActive);
		}
	}

	/// <summary>
	/// Prepares one die for rolling and records its target. A hidden die still records 0 so that
	/// list positions keep matching die slots.
	/// </summary>
	void SetupDie(DiceHelper dice, int attributeValue, bool playerActive)
	{
		dice.changeLabel.color = changeLabelTextColor;

		if (playerActive)
		{
			string dicePrefix = string.Empty;
			string diceSprites = string.Empty;

			switch (_rollType)
			{
				case AttributeRollType.Senses:
					dicePrefix = "dice";
					diceSprites = "dice-";
					break;
				case AttributeRollType.Body:
					dicePrefix = "dice_red";
					diceSprites = "dice_red-";
					break;
				case AttributeRollType.Mind:
					dicePrefix = "dice_blue";
					diceSprites = "dice_blue-";
					break;
				case AttributeRollType.GenericOneDie:
					dicePrefix = "dice_neutral";
					diceSprites = "dice_neutral-";
					break;
			}

			// set target to correct roll number
			attributeValue = Mathf.Max(1, attributeValue);
			attributeValue = Mathf.Min(20, attributeValue);
			dice.changeLabel.text = attributeValue + "-20";
			_rollingAtributeValues.Add(attributeValue);

			dice.dice.spriteName = dicePrefix;
			// The spin animation stays off and the result number stays hidden until a roll
			// coroutine switches the animation on.
			dice.dice.GetComponent<UISpriteAnimation>().namePrefix = diceSprites;
			dice.diceNumberLabel.gameObject.SetActive(false);
			dice.dice.GetComponent<UISpriteAnimation>().enabled = false;
			dice.dice.GetComponent<UISprite>().color = Color.white;
			dice.shine.SetActive(false);
			dice.gameObject.SetActive(true);
		}
		else
		{
			// RollDie skips inactive dice, so a hidden die never triggers callbacks.
			dice.gameObject.SetActive(false);
			_rollingAtributeValues.Add(0);
		}
	}

	/// <summary>
	/// Stores the list callback and prepares the dice; only RollPartyDices with returnlist true
	/// reports through it.
	/// </summary>
	public void SetNumberReturnList(Action<List<bool>> callback, AttributeRollType rollType, int targetNumber = -1)
	{
		_listCallback = callback;
		Roll(rollType, targetNumber);
	}

	/// <summary>
	/// Stores the count or value callback and prepares the dice. It must run before
	/// RollPartyDicesDamageWhenFailed, RollSingleDie or a counting RollPartyDices, since those call
	/// it.
	/// </summary>
	public void SetNumber(Action<int> callback, AttributeRollType rollType, int targetNumber = -1)
	{
		_callback = callback;
		Roll(rollType, targetNumber);
	}

	public void SetColliderActive()
	{
		GetComponent<BoxCollider>().enabled = true;
	}

	public void DisableColliderActive()
	{
		GetComponent<BoxCollider>().enabled = false;
	}

	/// <summary>
	/// Rolls the party dices so that there is a chance for all party members to be damaged if a roll fails
	/// </summary>
	/// <returns>The party dices damage when failed.</returns>
	/// <param name="rollBonuses">Roll bonuses.</param>
	/// <param name="singleDieDuration">Single die duration.</param>
	public IEnumerator RollPartyDicesDamageWhenFailed(int[] rollBonuses, float singleDieDuration = 0.4f, bool useLabelEffects = true)
	{
		// Each failure of a living player lets a random alive, unstunned monster attack that
		// player before the next die rolls. The success count goes to the callback set by
		// SetNumber.
		_successList = new List<bool>();
		if (_dices.Count == 0)
		{
			// no use rolling if there ain't dices
			SetupPartyDices();
		}

		// Blocks input on the first UI camera for the whole sequence; it is turned back on only
		// after the final one-second pause.
		JalririaExtensions.SetInputEnabled(UICamera.list[0], false);
		partyDiceHolder.SetActive(true);
		genericDice.gameObject.SetActive(false);
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}

		Action<int> successCallback;
		Action<int> failsCallback;
		var count = 0;
		
		// Starts all five spin animations together; each one stops when its own RollDie reaches a
		// result.
		for (var i = 0; i < 5; i++)
		{
			_dices[i].dice.GetComponent<UISpriteAnimation>().enabled = true;
		}
		
		// Each success is both counted and recorded, while a failure is only recorded.
		successCallback = (X) => {
			_successList.Add(true);
			count++;
		};
		failsCallback = (X) => {
			_successList.Add(false);
		};
		
		for (var i = 0; i < 5; i++)
		{
			DiceHelper die = _dices[i];

			// Counting entries before the roll shows whether the die really rolled, because
			// RollDie adds no entry for an inactive die.
			var rolls = _successList.Count;
			yield return StartCoroutine(RollDie(die, _rollingAtributeValues[i], rollBonuses[i], singleDieDuration, useLabelEffects, successCallback, failsCallback));

			if (_successList.Count != rolls && !_successList[_successList.Count - 1] && !GameManager.Instance.players[i].isDead)
			{
				yield return new WaitForSeconds(0.1f);
				if (GameManager.Instance.monsterManager.MonstersAlive > 0)
				{
					Character monster = GameManager.Instance.monsterManager.GetRandomAliveUnStunnedMonster();
					if (monster != null)
					{
						// found an alive AND UNSTUNNED monster
						yield return StartCoroutine((monster as MonsterCharacter).Attack(GameManager.Instance.players[i]));
					}
				}

				// A player killed by the attack has their die hidden.
				if (GameManager.Instance.players[i].isDead)
				{
					// badass did not survive
					die.gameObject.SetActive(false);
				}
			}

			yield return new WaitForSeconds(.1f);
		}

		_callback(count);
		yield return new WaitForSeconds(1f);
		JalririaExtensions.SetInputEnabled(UICamera.list[0], true);
		Close();
	}

	// party rolls need the option to return a list of bools so that they can data can be put into arrays and more functions can be performed
	public IEnumerator RollPartyDices(int[] rollBonuses, float singleDieDuration = 0.4f, bool returnlist = false, bool useLabelEffects = true, bool rest = false)
	{
		// A null bonus array becomes five zeros. With returnlist, per-die results go to the list
		// callback; otherwise only successes are counted and failures get no callback.
		if (rollBonuses == null)
		{
			rollBonuses = new int[5];
		}
		_successList = new List<bool>();
		if (_dices.Count == 0)
		{
			// no use rolling if there ain't dices
			SetupPartyDices();
		}

		JalririaExtensions.SetInputEnabled(UICamera.list[0], false);
		partyDiceHolder.SetActive(true);
		genericDice.gameObject.SetActive(false);
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}

		Action<int> successCallback = null;
		Action<int> failsCallback = null;
		var count = 0;
		
		for (var i = 0; i < 5; i++)
		{
			_dices[i].dice.GetComponent<UISpriteAnimation>().enabled = true;
		}
		
		if (returnlist)
		{
			successCallback = (X) => {
				_successList.Add(true);
			};
			failsCallback = (X) => {
				_successList.Add(false);
			};
		}
		else
		{
			successCallback = (X) => {
				count++;
			};
		}
		
		// Dice roll strictly one after another. Each RollDie finishes before the next one starts,
		// with a 0.1 second gap between them.
		for (var i = 0; i < 5; i++)
		{
			DiceHelper die = _dices[i];
			yield return StartCoroutine(RollDie(die, _rollingAtributeValues[i], rollBonuses[i], singleDieDuration, useLabelEffects, successCallback, failsCallback));
			yield return new WaitForSeconds(.1f);
		}
		
		if (returnlist)
		{
			_listCallback(_successList);
		} 
		else 
		{
			_callback(count);
		}

		yield return new WaitForSeconds(1f);
		JalririaExtensions.SetInputEnabled(UICamera.list[0], true);
		Close(); 
	}
	
	/// <summary>
	/// Spins for time_s and draws a face, then after 0.4 seconds adds any bonus. It then shows OK
	/// or MISS, records stats and calls succeeded or failed with the final face.
	/// </summary>
	IEnumerator RollDie(DiceHelper die, int target, int rollBonus, float time_s, bool labelEffects, Action<int> succeeded, Action<int> failed)
	{
		if (!die.gameObject.activeSelf)
		{
			yield break;
		}

		MediaLibrary.Instance.PlayAudio("dice-roll");

		yield return new WaitForSeconds(time_s);
		
		// stop rolling
		die.dice.GetComponent<UISpriteAnimation>().enabled = false;
		
		// The integer overload of Range excludes its upper bound, so this draws 1 to 20.
		int playerRoll = UnityEngine.Random.Range(1, 21);
		if (MasterManager.Instance.cheatRolls > 0)
		{
			playerRoll = MasterManager.Instance.cheatRolls;
		}
		// Checked last, so in the tutorial a draw of 1 to 6 overrides any cheat value.
		if (GameManager.Instance.IsReallyInTutorial)
		{
			playerRoll = UnityEngine.Random.Range(1, 7);
		}

		die.diceNumberLabel.text = playerRoll.ToString();
		die.diceNumberLabel.gameObject.SetActive(true);
		bool success = playerRoll >= target;

		// only signal first roll
		if (rollBonus <= 0 && DiceRolled != null)
		{
			DiceRolled(die, success);
		}

		Color labelColor = Color.white;
		die.dice.GetComponent<UISprite>().spriteName = GetDiceSprite(success, _rollType, out labelColor);
		
		// The result sound plays here only when no bonus will change the outcome, and that
		// includes a natural 1.
		if (rollBonus <= 0 || playerRoll == 1)
		{
			if (success)
			{
				MediaLibrary.Instance.PlayAudio("dice-roll-success");
			}
			else
			{
				MediaLibrary.Instance.PlayAudio("dice-roll-fail");
			}
		}

		yield return new WaitForSeconds(0.4f);
		
		// A natural 1 never receives a bonus. For example, a roll of 7 with bonus 3 against target
		// 9 first shows the failed sprite, then becomes 10 (capped at 20) and succeeds.
		if (rollBonus > 0 && playerRoll > 1)
		{
			playerRoll += rollBonus;
			playerRoll = Mathf.Clamp(playerRoll, 1, 20);
			die.diceNumberLabel.text = playerRoll.ToString();
			success = playerRoll >= target;
			if (DiceRolled != null)
			{
				DiceRolled(die, success);
			}

			die.dice.GetComponent<UISprite>().spriteName = GetDiceSprite(success, _rollType, out labelColor);	
			if (success)
			{
				MediaLibrary.Instance.PlayAudio("dice-roll-success");
			}
			else
			{
				MediaLibrary.Instance.PlayAudio("dice-roll-fail");
			}
			
			yield return new WaitForSeconds(0.1f);
		}

		if (labelEffects)
		{
			string label = success ? "OK!" : "MISS";
			Helper.LabelEffect(label, die.transform.position, 1.5f, new Vector3(0f, 0.5f, 0f), labelColor, true, null);
		}

	    // Stats receive the final face, bonus included.
	    StatsCenter.RolledDice(playerRoll);

		if (success)
		{
			if (succeeded != null)
			{
				succeeded(playerRoll);
			}
		}
		else if (failed != null)
		{
			failed(playerRoll);
		}
	}

	/// <summary>
	/// Returns the roll type's colored sprite and label color on success. On any failure it returns
	/// dice_bw with gray.
	/// </summary>
	string GetDiceSprite(bool success, AttributeRollType rollType, out Color color)
	{
		string dicePrefix = "dice_bw";
		color = Color.gray;
		if (success)
		{
			switch(rollType)
			{
				case AttributeRollType.Body:
					dicePrefix = "dice_red";
					color = Color.red;
					break;
				case AttributeRollType.Senses:
					dicePrefix = "dice";
					color = Color.green;
					break;
				case AttributeRollType.Mind:
					dicePrefix = "dice_blue";
					color = Color.blue;
					break;
				case AttributeRollType.GenericOneDie:
					dicePrefix = "dice_neutral";
					color = Color.white;
					break;
			}
		}

		return dicePrefix;
	}
	
	/// <summary>
	/// Rolls the generic die against the first stored target, so Roll should have run with
	/// GenericOneDie beforehand. The callback gets the face whether it succeeded or failed.
	/// </summary>
	public IEnumerator RollSingleDie(bool labelEffects, int rollBonus, float rollAnimDuration = 1f, float totalTimeVisible = 2f)
	{
		partyDiceHolder.SetActive(false);
		genericDice.gameObject.SetActive(true);
		
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}

		genericDice.dice.GetComponent<UISpriteAnimation>().enabled = true;
		
		yield return StartCoroutine(RollDie(genericDice, _rollingAtributeValues[0], rollBonus, rollAnimDuration, labelEffects, (X) => {_callback(X);}, (X) => {_callback(X);}));

		// The panel closes after a further totalTimeVisible minus rollAnimDuration seconds,
		// counted from when the roll finishes.
		JalririaExtensions.DelayedAction(this, delegate
			{
				Close();
			}, totalTimeVisible - rollAnimDuration);
	}
	
	/// <summary>
	/// Disables the collider, then hides the panel; SetColliderActive must be called to turn the
	/// collider on again.
	/// </summary>
	private void Close()
	{
		DisableColliderActive();
		gameObject.SetActive(false);
	}
}
