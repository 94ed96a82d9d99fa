/*
 * Picks head and race-overlay sprite names from a saved character's name and race.
 */
using UnityEngine;

public class HeadIcon : MonoBehaviour 
{
    [SerializeField] private UISprite _head;
    [SerializeField] private UISprite _raceModifier;

    public void Setup(SaveData.Character character)
    {            
        // Lowercases the name and replaces "player-" with "head_", so "Player-Goth" becomes
        // "head_goth"; any "surfer" then becomes "surferkid".
        _head.spriteName = character.CharacterName.ToLower().Replace("player-", "head_");
        _head.spriteName = _head.spriteName.Replace("surfer", "surferkid");
        _raceModifier.spriteName = string.Format("head_{0}",GetRaceModifier(character));
    }

    private string GetRaceModifier(SaveData.Character character)
    {
        string mod;
        // Dwarves get "dwarf"; elves get "elf_" plus black, white or normal, chosen by character;
        // any other race returns empty, which leaves the sprite name as "head_".
        switch (character.RaceName)
        {
            case "Race-Dwarf":
                return "dwarf";
            case "Race-Elf":
                mod = "elf_";
                switch (character.CharacterName.ToLower().Replace("player-", ""))
                {
                    case "labrat":
                        mod += "black";
                        break;
                    case "goth":
                        mod += "white";
                        break;
                    default:
                        mod += "normal";
                        break;
                }
                return mod;

        }
        return string.Empty;
    }


}
