/*
 * Inspector references for one stash slot's sprites and label, plus its slot type.
 */
using UnityEngine;

public class SlotRefHelper : MonoBehaviour
{
	public PlayerStash.SlotType StashSlotType = PlayerStash.SlotType.None;
	public UISprite foreground;
	public UISprite background;
	public UISprite unique;
    public UILabel  label;

	[HideInInspector]
	public bool Highlight = false;
}
