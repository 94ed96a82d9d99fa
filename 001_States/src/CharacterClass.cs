/*
 * Data component for a playable class: base attributes, skill list and unlock prerequisites, plus
 * a localized display name.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterClass : MonoBehaviour
{
	public string className;

	public string classSprite = string.Empty;

	public int body;

	public int senses;

	public int mind;

	public bool isBoss;

	public List<Skill> skills;

	public List<string> questPreRequesite;

	public string magazineArticlePreRequisite;

    public string TranslatedClassName 
    { 
        get 
        {
            // The lookup key is the object's name in the Characters table, not className.
            return Language.Get(name, "Characters");
        }
    }

    public bool IsUnlocked
    {
        get
        {
            return true; //Always unlocked
        }
    }
}
