/*
 * Holds inspector references to the sprites and labels of a gold product button.
 */
using UnityEngine;

public class GetGoldButton : MonoBehaviour
{
	public UISprite background;
	public UISprite icon;
	public UILabel productName;
	public UILabel productPrice;
}
