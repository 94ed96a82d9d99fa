/*
 * Data component for a race: base attributes, a passive skill, quest prerequisites and a localized
 * name taken from raceName.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterRace : MonoBehaviour
{
	public List<string> questPreRequesite;

	public string raceName;

	public int body;

	public int senses;

	public int mind;

	public Skill passiveSkill;

    public string TranslatedRaceName
    {
        get
        {
            return Language.Get(raceName, "Characters");
        }
    }
}
