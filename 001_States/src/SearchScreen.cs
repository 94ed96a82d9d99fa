/*
 * Runs the search panel for the current place: one slot per secret, a clue bar and a search button
 * that costs gold. Pressing search spends the gold and rolls the party's Mind dice through
 * RollPartyDicesScreen. The success count becomes new clues, which are added to the clues saved
 * for the place and capped at the largest secret threshold. Every unfound secret whose threshold
 * the total reaches is granted and marked found, then the slots are revealed one by one.
 * _rolledClues also serves as a state flag that blocks searching and closing while a roll runs.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SearchScreen : MonoBehaviour {

	/// <summary>
	/// Horizontal distance between slot centers.
	/// </summary>
	private const int slotGapX = 52;
	public UILabel secretsStatusLabel;
	public UILabel secretDescriptionLabel;
	public UILabel secretName;
	public GameObject slotPrefab;
	public GameObject secretsNest;
	public UIAtlas itemAtlas;
	public UIAtlas searchAtlas;

    [SerializeField]
    private UIProgressBar _cluesBar;

	[SerializeField]
	private JalririaSimpleButton _startButton;

	[SerializeField]
	private GameObject _clueFoundEffectPrefab;
	[SerializeField]
	private GameObject _clueEffectNest;
	/// <summary>
	/// Five pooled effects, one per party die, reused on every search.
	/// </summary>
	private List<GameObject> _clueFoundEffects;

	private List<SecretSlot> _secretSlots;
	private List<Secret> _secrets;
	private Place _place;
	private int _foundSecrets;
	/// <summary>
	/// A value of -2 means idle and -1 means a roll is running. Zero or more is the success count
	/// received from the dice.
	/// </summary>
	private int _rolledClues;
	/// <summary>
	/// Counts DiceRolled events in the current roll to pick which pooled effect to play.
	/// </summary>
	private int _diceIndex;
	/// <summary>
	/// Largest SuccessRate among the place's secrets; the bar and the label show progress toward
	/// it.
	/// </summary>
	private int _maxClues;

	public static readonly int SearchCost = 5;

	/// <summary>
	/// The clue total is stored by GameManager per place, so it survives the panel closing.
	/// </summary>
	private int CurrentClues
	{
		get
		{
			return GameManager.Instance.GetCluesFound(_place);
		}
		set
		{
			GameManager.Instance.UpdateCluesFound(_place, value);
		}
	}

	private enum SecretStatus
	{
		Remaining,
		NotEnoughCharacters,
		AllFound
	}
	
	void Awake()
	{
		_secretSlots = new List<SecretSlot>();

		_clueFoundEffects = new List<GameObject>();
		for (var i = 0; i < 5; i++)
		{
			var go = NGUITools.AddChild(_clueEffectNest, _clueFoundEffectPrefab);
			go.name = "ClueFoundEffect" + i;
			NGUITools.SetActive(go, false);
			_clueFoundEffects.Add(go);
		}
	}

	/// <summary>
	/// The button text follows the status. The AllFound case leaves the text empty, which hides the
	/// button.
	/// </summary>
	void UpdateSearchButton()
	{

		string result = string.Empty;
		switch(GetSecretStatus())
		{
			case SecretStatus.Remaining:
				result = string.Format(Language.Get("Search_Button_Search", "Interface"), SearchCost);
			break;
			
			case SecretStatus.NotEnoughCharacters:
				result = Language.Get("Search_Button_MoreCharacters", "Interface");
			break;
			
			case SecretStatus.AllFound:
				result = string.Empty;
			break;
		}
		
		_startButton.Text = result;
		_startButton.gameObject.SetActive(!string.IsNullOrEmpty(result));

	}

	/// <summary>
	/// Rebuilds the panel each time it opens: it copies the place's secrets, finds the clue
	/// maximum, recreates the slots destroyed in OnDisable and sets up the button.
	/// </summary>
	void OnEnable()
	{
		_place = GameManager.Instance.placeGO;

		_secrets = new List<Secret>(_place.secrets);

		_maxClues = 0;

		// For example, thresholds of 2, 5 and 4 give a maximum of 5.
		foreach (var secret in _secrets)
		{
			if (secret.SuccessRate > _maxClues)
			{
				_maxClues = secret.SuccessRate;
			}
		}
		
		UpdateCluesBar(CurrentClues, false);
		
		CreateSecretSlots();

		ResetSecretTexts();

		for (var i = 0; i < _secretSlots.Count; i++)
		{
			SelectButton(i, false);
		}

		UpdateSearchButton();

		// The button is shown only when a search is possible and the party can pay for it.
		_startButton.IsEnabled = GetSecretStatus() == SecretStatus.Remaining && GameManager.Instance.CanAfford(SearchCost);
		_startButton.gameObject.SetActive(_startButton.IsEnabled);

		// Marks the panel idle so that Search and Close are allowed.
		_rolledClues = -2;
	}

	void UpdateCluesBar(int count, bool animate)
	{
		// For example, 3 clues out of a maximum of 5 fills the bar to 0.6.
		float value = (float)count / (float)_maxClues;

		if (animate)
		{
			// iTween calls UpdateCluesBarCallback by name on each update with the tweened value.
			iTween.ValueTo(gameObject, iTween.Hash("from", _cluesBar.value, "to", value, "time", 0.5f, "onupdate", "UpdateCluesBarCallback", "easetype", iTween.EaseType.easeInCirc));
		}
		else
		{
			UpdateCluesBarCallback(value);
		}

	}

	void UpdateCluesBarCallback(float value)
	{
		_cluesBar.value = value;
	}

	void OnDisable()
	{
		// Iterates backwards so that RemoveAt does not shift entries still to be visited.
		for (var i = _secretSlots.Count - 1; i > -1; i--)
		{
			Destroy(_secretSlots[i].gameObject);
			_secretSlots.RemoveAt(i);
		}
	}

	void ResetSecretTexts() 
	{
		secretDescriptionLabel.text = secretDescriptionLabel.text = Language.Get("Search_Description", "Interface");
		secretName.text = string.Empty;
	}

	public void CreateSecretSlots()
	{
		// Centers the row: with 3 secrets the offset is -52, so slots land at -52, 0 and 52.
		int secretOffset = (_secrets.Count-1) * -26; // (numOfSecrets - 1) * positionOffset

		_foundSecrets = 0;

		// setup transforms
		int j;
		for (j = 0; j < _secrets.Count; j++)
		{
			SecretSlot sc = ((GameObject)Instantiate(slotPrefab)).GetComponent<SecretSlot>();
			sc.transform.parent = secretsNest.transform;
			sc.transform.localScale = Vector3.one;
			sc.transform.localPosition = new Vector3(secretOffset + j * slotGapX, -2, 0);
			_secretSlots.Add(sc);
		}

		int i = 0;
		foreach (Secret secret in _secrets)
		{
			SecretSlot sc = _secretSlots[i];
			sc.Setup(secret, itemAtlas, searchAtlas);
			// Slot i calls UpdateInfo(i) when pressed, which shows that secret's details.
			sc.SetButtonCallback("UpdateInfo", this, i);
			if (secret.Found)
			{
				_foundSecrets++;
				UpdateInfo(i);
			}
			i++;
		}

		UpdateCluesFoundLabel();
	}

	/// <summary>
	/// Reveals only slots not yet revealed, one every 0.3 seconds. A slot's collider is enabled
	/// only if its secret was found, so only found slots accept presses.
	/// </summary>
	IEnumerator AnimateSecretSlots()
	{
		int i = 0;

		_foundSecrets = 0;

		foreach (Secret secret in _secrets)
		{
			SecretSlot sc = _secretSlots[i];

			bool animate = !sc.Revealed;

			if (animate)
			{
				sc.Reveal(secret.Found);
				sc.SetDifficulty(secret);
				sc.collider.enabled = secret.Found;

				if (secret.Found)
				{
					_foundSecrets++;
					UpdateInfo(i);
				}

				yield return new WaitForSeconds(.3f);
			}
			i++;
		}

		_startButton.IsEnabled = GetSecretStatus() == SecretStatus.Remaining && GameManager.Instance.CanAfford(SearchCost);
		_startButton.gameObject.SetActive(_startButton.IsEnabled);

		UpdateCluesFoundLabel();
		UpdateSearchButton();
	}

	void UpdateCluesFoundLabel()
	{
		secretsStatusLabel.text = string.Format(Language.Get("Search_SecretsFound", "Interface"), CurrentClues, _maxClues);
	}
	
	public void CluesFound(int count)
	{
		_rolledClues = count;
	}

	/// <summary>
	/// Recounts found secrets on every call. If secrets remain but no player is alive, the status
	/// is NotEnoughCharacters.
	/// </summary>
	private SecretStatus GetSecretStatus()
	{
		_foundSecrets = 0;

		foreach (Secret secret in _secrets)
		{
			if (secret.Found)
			{
				_foundSecrets++;
			}
		}

		if (_foundSecrets < _secrets.Count)
		{
			if (GameManager.Instance.PlayersAlive() > 0)
			{
				return SecretStatus.Remaining;
			}
			else
			{
				return SecretStatus.NotEnoughCharacters;
			}
		}
		else
		{
			return SecretStatus.AllFound;
		}
	}

	/// <summary>
	/// Starts a search only when the panel is idle and the gold was spent. Setting -1 first blocks
	/// a second press during the roll.
	/// </summary>
	public void Search()
	{
		ResetSecretTexts();

		if (_rolledClues == -2)
		{
			if (GameManager.Instance.SpendGold(SearchCost))
			{
				_rolledClues = -1;
				StartCoroutine(SearchStuff());
			}
		}
	}

	IEnumerator SearchStuff()
	{
		_startButton.IsEnabled = false;
		_startButton.gameObject.SetActive(_startButton.IsEnabled);

		_diceIndex = 0;

		var rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen> ("Panel-RollPartyDices");
		// CluesFound will receive the party's success count. No target is passed, so each die
		// targets its player's Mind total.
		rollScreen.SetNumber (CluesFound, AttributeRollType.Mind);
		// Subscribed only for this roll, so each die result can trigger a clue effect.
		rollScreen.DiceRolled += PlayClueFoundEffect;
		var rollBonuses = GameManager.Instance.GetBonusToInvestigateRoll ();
		// The positional arguments select counting mode (returnlist false) and turn off the OK and
		// MISS labels.
		yield return StartCoroutine (rollScreen.RollPartyDices (rollBonuses, 0.4f, false, false));
		rollScreen.DiceRolled -= PlayClueFoundEffect;

		var secrets = new List<Secret>(GameManager.Instance.placeGO.secrets);

		// For example, 3 saved clues plus 2 rolled gives 5; with thresholds of 4 and 6, only the
		// first secret unlocks.
		int clues = CurrentClues + _rolledClues;
		clues = Mathf.Clamp(clues, 0, _maxClues);

		bool unlockedSomething = false;
		foreach (var secret in secrets)
		{
			if (clues >= secret.SuccessRate && !secret.Found)
			{
				GetSecret(secret);
					StatsCenter.Searched(secret.SecretKey);
				unlockedSomething = true;
			}
		}

		// A search that unlocks nothing is still recorded, with a null key.
		if (!unlockedSomething) {
			StatsCenter.Searched(null);
		}

		if (clues == _maxClues) {
			StatsCenter.AllSearchCluesFound();
		}

		UpdateCluesBar(clues, true);

		CurrentClues = clues;

		// Started without waiting, so the panel goes back to idle while the slots are still
		// animating.
		StartCoroutine(AnimateSecretSlots());

		_rolledClues = -2;
	}

	/// <summary>
	/// Runs for each DiceRolled event; the index advances on every event, hit or miss.
	/// </summary>
	void PlayClueFoundEffect(DiceHelper dice, bool yes)
	{
		if (yes)
		{
			StartCoroutine(ClueFoundEffect(dice, _diceIndex));
		}
		_diceIndex++;
	}

	/// <summary>
	/// Moves the pooled effect onto the combat effects panel, 40 units above the die. It fades in
	/// while flying from the die, then fades out and is hidden after about 1.2 seconds.
	/// </summary>
	IEnumerator ClueFoundEffect(DiceHelper dice, int index)
	{
		var go = _clueFoundEffects[index];
		go.transform.SetParentKeepingLocalScale(CombatEffectsPanel.Instance.transform);
		go.transform.position = dice.dice.transform.position;
		go.transform.localPosition += Vector3.up * 40f;
		
		TweenAlpha.Begin(go, 0f, 0f);

		NGUITools.SetActive(go, true);

		TweenAlpha.Begin(go, 0.1f, 1f);
		iTween.MoveFrom(go, iTween.Hash("position", dice.dice.transform.position, "time", .6f, "easetype", iTween.EaseType.easeOutCirc));
		yield return new WaitForSeconds(1f);
		TweenAlpha.Begin(go, 0.2f, 0f);
		yield return new WaitForSeconds(.2f);

		NGUITools.SetActive(go, false);
	}

	void GetSecret(Secret secret)
	{
		if (secret == null)
		{
			Debug.LogError("Secret was null! Doing nothing.");
			return;
		}

		// Each type grants its reward. An unknown type shows an error popup and returns before the
		// secret is marked found.
		switch(secret.Type)
		{
			case Secret.SecretType.treasure:
				Item itemToBeAdded = secret.GetItem();

				GameManager.Instance.AddItemToInventory(itemToBeAdded, secret.Amount);
					StatsCenter.PartyGainedNewItem(itemToBeAdded, secret.Amount);
				break;
			case Secret.SecretType.rumor:
				MonsterManual.Instance.IncrementRumours(secret.Parameter, secret.SecretDescriptionKey);
				break;
			case Secret.SecretType.recipe:
				GameManager.Instance.AddRecipeUnlocked(secret.Parameter);
				break;
			case Secret.SecretType.gold:
				GameManager.Instance.GainGold(secret.Amount, false);
				break;
			default:
                PopupAlert.Show( new Popup.AlertOptions().Title( "Error" ).Message( string.Format( "Secret type '{0}' not implemented! Doing nothing.", secret.Type ) ) );
				return;
		}

		GameManager.Instance.AddSecretFound(secret.SecretKey);
	}	

	/// <summary>
	/// Shows the chosen secret's name and description, adding the amount for gold secrets, and
	/// highlights only that secret's slot.
	/// </summary>
	public void UpdateInfo(int index)
	{
		secretDescriptionLabel.text = _secrets[index].SecretDescription;
		if (_secrets[index].Type == Secret.SecretType.gold)
		{
			secretDescriptionLabel.text += " (" + _secrets[index].Amount + " " + Language.Get("Gold", "Interface") + ")";
		}
		secretName.text = _secrets[index].SecretName;
		for (int i = 0; i < _secretSlots.Count; i++)
		{
			SelectButton(i, i == index);
		}
	}

	void SelectButton(int button, bool selected)
	{
		_secretSlots[button].SelectButton(selected);
	}

	/// <summary>
	/// Back navigation is ignored while a search is in progress.
	/// </summary>
	public void Close()
	{
		if (_rolledClues == -2)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Back);
		}
	}
}
