/*
 * Prices and performs adding a new character from the tavern through the
 * NewPlayerScreen.Customization interface. The add button's text shows a cost that grows with
 * party size and shrinks by the chosen character's passive. Confirming recomputes that cost for
 * the picked character, charges it and creates the player at the last selected chair.
 */
using System;
using System.Linq;
using UnityEngine;

public class NewPlayerCustomization : NewPlayerScreen.Customization {

	public int	Cost { set; get; }

	//------------------->8--------------<
	//ADD BUTTON API
	//------------------->8--------------<

	void NewPlayerScreen.Customization.UpdateButton(JalririaSimpleButton button, Character selectedChar)
	{
		button.Text = AddButtonText(selectedChar);
		button.ButtonSprite.spriteName = AddButtonSprite;
		button.ButtonSprite.width = AddButtonWidth;
		button.IsEnabled = true;
	}

	public string	AddButtonText(Character selectedChar)
	{
		Cost = NewCharacterCost(selectedChar);

		// Locks adding at three players unless MasterManager allows five; Cost has already been
		// updated either way.
		if(!MasterManager.Instance.canHave5Players && GameManager.Instance.players.Count >= 3){
			return Language.Get("NewPlayer_Locked", "Interface");
		}
		if (Cost > 0){
			return Language.GetWithParams("NewPlayer_Add_Button", "Interface", Helper.NumberToHuman(Cost));
		} else {
			return Language.Get("NewPlayer_Add_Button_Free", "Interface");
		}
	}

	private int		NewCharacterCost(Character selectedChar)
	{
		// Cost is (allPlayers count minus one) cubed times ten, capped at 250, then reduced by the
		// passive fraction and floored at 0. Three players give 80, four give 250 (270 capped),
		// and a 0.25 passive turns 80 into 60.
		Cost = Mathf.Min(Mathf.RoundToInt(Mathf.Pow(GameManager.Instance.allPlayers.Count - 1, 3) * 10), 250);
		Cost = Mathf.Max(Mathf.RoundToInt(Cost - (Cost * selectedChar.PassiveLessPlayerCost())), 0);

		return Cost;
	}

	public int		AddButtonWidth
	{
		get
		{
			return 66;
		}
	}

	public string	AddButtonSprite
	{
		get
		{
			return "window_button_green";
		}
	}

	public bool		AlreadyAddedPlayer(Character character)
	{
		return true;
	}

	public bool		AlreadyAddedClass(CharacterClass c)
	{
		return true;
	}

	public bool		ConfirmAddPlayer(int tavernIndex, int charIndex, int classIndex, int raceIndex)
	{
		int chairIndex = MasterManager.Instance.lastSelectedChair;
		int cost = NewCharacterCost(GameLibrary.Instance.playersTypes[charIndex]);

		// If SpendGold returns false nothing is created and false is returned. The chat category
		// is parsed from the type name with hyphens turned into underscores, so Enum.Parse throws
		// when no member matches.
		if(GameManager.Instance.SpendGold(cost)) {
			GameManager.Instance.CreateNewPlayer(GameLibrary.Instance.playersTypes[charIndex],
				GameLibrary.Instance.playersClass[classIndex], GameLibrary.Instance.playersRaces[raceIndex],chairIndex);
			ChatManager.Instance.RandomChat((ChatCategory)Enum.Parse(typeof(ChatCategory),GameLibrary.Instance.playersTypes[charIndex].name.Replace('-','_')),
				1f,chairIndex);
			TavernScreen.Populate();
			return true;
		} else {
			return false;
		}
	}

	public string	ConfirmMessage
	{
		get
		{
			return "NewPlayer_Confirmation";
		}
	}

	public string	ConfirmTitle
	{
		get
		{
			return "NewPlayer_Confirmation_Title";
		}
	}

	//------------------->8--------------<
	//UNIMPLEMENTED API
	//------------------->8--------------<

	public void	OnEnable(int tavernIndex) {}

	public bool	ShowDeleteButton
	{
		get
		{
			return false;
		}
	}

	public int Level
	{
		get
		{
			return 1;
		}
	}

}
