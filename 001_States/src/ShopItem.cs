/*
 * Inspector references for a shop item's sprites, hourglass panel and button colour.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour 
{
	public UISprite sprite;
	public UISprite background;
	public GameObject hourglassPanel;
	public UIButtonColor btnColor;
}
