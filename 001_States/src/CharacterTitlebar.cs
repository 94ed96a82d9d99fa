/*
 * Shows "name, race, class" and the short level text for the selected character.
 */
using UnityEngine;

public class CharacterTitlebar : MonoBehaviour
{
	public UILabel 	nameLabel;
	public UILabel	levelLabel;

	public void UpdateTitlebar( Character charSelected )
	{
		string str = charSelected.CharacterName(1) + ", " + charSelected.characterRace.TranslatedRaceName + ", " + charSelected.characterClass.TranslatedClassName;
		// Strings over 40 characters are cut to their first 23 plus "...". For example, 45
		// characters give 26.
		nameLabel.text = str.Length <= 40 ? str : str.Substring( 0, 23 ) + "...";
		levelLabel.text = Language.GetWithParams( "Character_Level_Short", "Interface", new System.Object[] { charSelected.Level } );
	}
}
