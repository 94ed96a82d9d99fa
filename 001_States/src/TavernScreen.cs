using System.Collections.Generic;
using UnityEngine;

// The tavern: lists the party (seated at the table) and the members waiting in the tavern. A tavern
// member can be hired into a free chair, opened on the character sheet or reset; a party member can
// be dismissed to the tavern; "NewCharacter" creates a new member. Each row is a copy of rowPrefab
// named "Party-<chair>" or "Tavern-<index>" with the buttons "Hire", "Dismiss", "Sheet" and "Reset".
public class TavernScreen : MonoBehaviour
{
	public GameObject rowPrefab;
	public Transform partyNest;
	public Transform tavernNest;
	public UILabel titleLabel;
	public UILabel emptyLabel;

	private static TavernScreen instance;

	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		instance = this;
		Refresh();
	}

	// Redraws the tavern if it is on screen (after a member was created, reset or deleted).
	public static void Populate()
	{
		if (instance != null && instance.gameObject.activeInHierarchy)
			instance.Refresh();
	}

	public void Refresh()
	{
		if (titleLabel != null)
			titleLabel.text = Language.Get("Tavern_Title", "Interface");
		var gm = GameManager.Instance;
		if (gm == null || gm.players == null)
			return;
		partyNest.DestroyAllChildren();
		tavernNest.DestroyAllChildren();

		var chairs = new List<int>(gm.players.Keys);
		chairs.Sort();
		int row = 0;
		foreach (var chair in chairs)
		{
			int chairIndex = chair;
			var go = AddRow(partyNest, "Party-" + chair, gm.players[chair], row++);
			Listen(go, "Dismiss", () => Dismiss(chairIndex));
			Listen(go, "Sheet", () => ShowSheet(chairIndex));
			Hide(go, "Hire");
			Hide(go, "Reset");
		}

		row = 0;
		for (int i = 0; i < gm.tavernPlayers.Count; i++)
		{
			int tavernIndex = i;
			var go = AddRow(tavernNest, "Tavern-" + i, gm.tavernPlayers[i], row++);
			Listen(go, "Hire", () => Hire(tavernIndex));
			Listen(go, "Sheet", () => ShowSheet(tavernIndex + 5));
			Listen(go, "Reset", () => ResetPlayer(tavernIndex));
			Hide(go, "Dismiss");
			// While the first party forms, players are remade from their sheet at the table (NewPlayerScreen counts
			// the index from the chairs then), so a waiting player offers neither sheet nor reset.
			if (gm.FormingInitialParty)
			{
				Hide(go, "Sheet");
				Hide(go, "Reset");
			}
		}

		if (emptyLabel != null)
		{
			emptyLabel.gameObject.SetActive(gm.tavernPlayers.Count == 0);
			emptyLabel.text = Language.Get("Tavern_Empty", "Interface");
		}
	}

	public void Hire(int tavernIndex)
	{
		MediaLibrary.Instance.PlayTapSound();
		// A chair that is on the table (fewer show while only a small party may sit), else the game's first free one.
		var gm = GameManager.Instance;
		int chair = -1;
		for (int i = 0; i < gm.Chairs.Count && chair < 0; i++)
			if (gm.Chairs[i].gameObject.activeSelf && !gm.players.ContainsKey(i))
				chair = i;
		gm.AddCharacterToGroup(chair, tavernIndex);
		Changed();
	}

	public void Dismiss(int chairIndex)
	{
		MediaLibrary.Instance.PlayTapSound();
		var gm = GameManager.Instance;
		if (!gm.players.ContainsKey(chairIndex) || gm.players.Count <= 1)
			return;
		gm.RemoveCharacterFromGroup(chairIndex, gm.tavernPlayers.Count);
		Changed();
	}

	public void ShowSheet(int selectedChair)
	{
		MediaLibrary.Instance.PlayTapSound();
		MasterManager.Instance.lastSelectedChair = selectedChair;
		ScreenHelper.Instance.Trigger(PanelStates.CharacterSheet);
	}

	public void ResetPlayer(int tavernIndex)
	{
		MediaLibrary.Instance.PlayTapSound();
		MasterManager.Instance.lastSelectedChair = tavernIndex + 5;
		ScreenHelper.Instance.Trigger(PanelStates.ResetPlayer);
	}

	public void NewCharacter()
	{
		MediaLibrary.Instance.PlayTapSound();
		MasterManager.Instance.lastSelectedChair = Helper.GetFirstEmptyChair();
		ScreenHelper.Instance.Trigger(PanelStates.CreateCharacter);
	}

	public void Close()
	{
		MediaLibrary.Instance.PlayTapSound();
		SaveManager.Instance.SaveCharacters();
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}

	private void Changed()
	{
		SaveManager.Instance.SaveCharacters();
		HUD.UpdatePlayerHudVisibility();
		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateHUD();
		Refresh();
	}

	private GameObject AddRow(Transform nest, string rowName, Character character, int row)
	{
		var go = Instantiate(rowPrefab) as GameObject;
		go.name = rowName;
		go.transform.parent = nest;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = new Vector3(0f, -row * 40f, 0f);
		go.SetActive(true);
		var label = go.GetComponentInChildren<UILabel>();
		if (label != null)
			label.text = character.CharacterName(1) + " - " + Language.GetWithParams("Character_Level_Short", "Interface", character.Level);
		return go;
	}

	private static void Listen(GameObject row, string button, System.Action action)
	{
		var t = row.transform.Find(button);
		if (t != null)
			UIEventListener.Get(t.gameObject).onClick = X => action();
	}

	private static void Hide(GameObject row, string button)
	{
		var t = row.transform.Find(button);
		if (t != null)
			t.gameObject.SetActive(false);
	}
}
