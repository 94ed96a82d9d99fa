/*
 * Keeps a battle's turn order as a list of characters plus a cursor into that list. Reset must run
 * before any characters are added. Roll then sorts them, and each NextTurn moves the cursor past
 * dead characters, flags a finished round and refreshes the battle HUD.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InitiativeRoll
{
    private List<Character> initiative;
    /// <summary>
    /// Starts at -1 so the first NextTurn moves to index 0; CharWithTurn is only valid after that
    /// call.
    /// </summary>
    private int currentTurn = -1;
    public bool roundOver = false;

    public InitiativeRoll()
    {
    }

    public  Character CharWithTurn
    {
        get { return initiative[currentTurn]; }
    }

	public Character NextCharWithTurn
	{
		// Looks ahead without moving the cursor.
		get { return initiative[GetNextTurnNumber()]; }
	}

    public void ReplaceCharacter(Character newcharacter)
    {
        initiative[currentTurn] = newcharacter;
    }

    public int NextTurn()
    {
        int lastTurn = currentTurn;

        currentTurn = GetNextTurnNumber();
        // A wrap to an earlier index marks the end of a round: with four entries, moving from 3 to
        // 0 sets roundOver.
        roundOver = lastTurn > currentTurn;

		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateBattleHUDs(CharWithTurn);

        return currentTurn;
    }

    private int GetNextTurnNumber()
    {
        int newTurnNumber = currentTurn;

        do
        {
            // Loops until it finds a living character, so at least one must be alive.
            newTurnNumber = Mathf.RoundToInt(Mathf.Repeat(newTurnNumber + 1, initiative.Count));
        } 
        while (initiative[newTurnNumber].isDead);

        return newTurnNumber;
    }

    public void Reset()
    {
        initiative = new List<Character>();
        currentTurn = -1;
    }

    public void AddCharacters(IEnumerable<Character> chars)
    {
        initiative.AddRange(chars);
    }

    public void AddCharacter(Character character)
    {
        initiative.Add(character);
    }

    //roll initiative
    public void Roll()
    {
        // Each character gets its initiative plus 1 to 20, because the int Range excludes 21; the
        // comparison then sorts the highest total first.
        initiative.ForEach(c1 => c1.auxInitiative = c1.initiative + UnityEngine.Random.Range(1, 21));

        initiative.Sort( (c1,c2) => {
            return (c2.auxInitiative - c1.auxInitiative);
        } );
    }

    public Character GetInitiativeCharacterAt(int position)
    {
        foreach (Character character in initiative)
        {
            // Matches player characters by their Position, not by their place in the list.
            if (character as PlayerCharacter != null && character.Position == position)
            {
                return character;
            }
        }
        return null;
    }

    public int GetInitiativePosition( int position )
    {
        int index = 0;
        foreach (Character character in initiative)
        {
            if (character as PlayerCharacter != null)
            {
                // Counts only player characters, so position 1 is the second player in turn order;
                // returns -1 when there are fewer.
                if (index == position)
                {
                    return character.Position;
                }
                index++;
            }
        }
        return -1;
    }

    public IEnumerable<Character> Characters
    {
        get { return initiative; }
    }

}
