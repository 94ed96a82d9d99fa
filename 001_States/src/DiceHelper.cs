/*
 * Holds inspector references to a dice sprite, two labels and a shine object.
 */
using UnityEngine;

public class DiceHelper : MonoBehaviour 
{
    public UISprite dice;
    public UILabel diceNumberLabel;

    public UILabel changeLabel;
    public GameObject shine;
}
