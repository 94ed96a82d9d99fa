/*
 * Adapts the new-player screen for resetting an existing character: the character's class, race
 * and type are chosen again while its level and equipped gear are kept. OnEnable(index) must run
 * first, since Cost, Level and the checks all read the character stored there. While the initial
 * party is being formed the character comes from players and the reset is free; otherwise it comes
 * from tavernPlayers and the tavern list is refreshed afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ResetPlayerCustomization : NewPlayerScreen.Customization
{
    private Character playerToReset;

    public void UpdateButton(JalririaSimpleButton button, Character selectedChar)
    {
        button.Text = AddButtonText(selectedChar);
        button.ButtonSprite.spriteName = AddButtonSprite;
        // The button is disabled when the party cannot afford the current cost.
        button.IsEnabled = GameManager.Instance.CanAfford(Cost);
    }

    public int Cost
    {
        // Example: resetting a level 4 tavern character costs 100 gold. The setter ignores
        // assignments.
        get { return GameManager.Instance.FormingInitialParty ? 0 : playerToReset.Level * 25; }
        set { }
    }

    public void OnEnable(int index)
    {
        if (GameManager.Instance.FormingInitialParty)
        {
            playerToReset = GameManager.Instance.players[index];
        }
        else
        {
            playerToReset = GameManager.Instance.tavernPlayers[index];
        }
    }

    public string AddButtonText(Character selectedChar)
    {
        if (GameManager.Instance.FormingInitialParty)
        {
            var text = Language.Get("NewPlayer_Reset_Button");
            // When free, the text is cut at its first "[" so the cost part of the string is
            // dropped.
            return text.Remove(text.IndexOf("["));
        }
        return Language.GetWithParams("NewPlayer_Reset_Button", Cost);
    }

    public int AddButtonWidth
    {
        get { return 66; }
    }

    public string AddButtonSprite
    {
        get { return "window_button_yellow"; }
    }

    public bool AlreadyAddedPlayer(Character character)
    {
        // Returns false only for the character being reset, so it is not reported as already in
        // use.
        if (character.CharacterName() == playerToReset.CharacterName())
        {
            return false;
        }
        return true;
    }

    public bool AlreadyAddedClass(CharacterClass c)
    {
        if (c == playerToReset.characterClass)
        {
            return false;
        }
        return true;
    }

    public bool ConfirmAddPlayer(int index, int charIndex, int classIndex, int raceIndex)
    {
        // SpendGold gates the reset; with a cost of 0 during initial party forming it is free.
        if (GameManager.Instance.SpendGold(Cost))
        {
            // Level and gear are copied before the character's object is destroyed, then handed to
            // the rebuilt character at the same index.
            int level = playerToReset.Level;
            var gear = new List<Item>(playerToReset.EquippedItemsFilttered);

            if (GameManager.Instance.FormingInitialParty)
            {
                UnityEngine.Object.Destroy(GameManager.Instance.players[index].gameObject);
                GameManager.Instance.players.Remove(index);
            }
            else
            {
                UnityEngine.Object.Destroy(GameManager.Instance.tavernPlayers[index].gameObject);
                GameManager.Instance.tavernPlayers.RemoveAt(index);
            }

            GameManager.Instance.CreateResetNewPlayer(GameLibrary.Instance.playersTypes[charIndex],
                GameLibrary.Instance.playersClass[classIndex],
                GameLibrary.Instance.playersRaces[raceIndex],
                gear,
                index, level);

            if (GameManager.Instance.FormingInitialParty)
            {

            }
            else
            {
                TavernScreen.Populate();
            }
            return true;
        }
        
        // Reached only when the gold could not be spent.
        Helper.ShowGetMoreGoldQuestion("");
        return false;
    }

    public string ConfirmMessage
    {
        get { return "ResetPlayer_ConfirmResetingPlayer"; }
    }

    public string ConfirmTitle
    {
        get { return "ResetPlayer_ConfirmResetingPlayer_Title"; }
    }

    public bool ShowDeleteButton
    {
        get { return GameManager.Instance.FormingInitialParty ? false : true; }
    }

    public int Level
    {
        get { return playerToReset.Level; }
    }
} 
