/*
 * Holds the sprites and the optional skill shown by a battle button.
 */
using UnityEngine;

public class PlayerBattle_Button : MonoBehaviour
{
	public UISprite background;
	public UISprite icon;
	public Skill skill = null;
}
