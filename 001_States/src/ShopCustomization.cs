/*
 * Defines the per-mode behaviour that a NewShopScreen asks for: which items to list, button labels
 * and actions, sprites, slot layout and background settings. Init must run before EmptyStashSlots,
 * which reads the shop's slots per line.
 */
using System.Collections.Generic;
using UnityEngine;
using PowerUnityUI.UGUI;

public abstract class ShopCustomization
{
	public enum ItemOrigin
	{
		Stash,
		ItemView
	}

	public class SpriteDefinition
	{
		public int mainButtonWidth;
		public int mainButtonX;
		public string scrollBarBg;
		public string scrollThumb;
		public string itemViewBg;
		public string itemHighlightPrefix;
		public string itemBg;
		public string itemBgSelected;
		public Vector2 itemBgOffset;
	}

	protected NewShopScreen shopRef;

	public abstract Dictionary<Item, int> Items { get; }

	public abstract void PressedButton( Item item, ItemOrigin origin );

	public abstract SpriteDefinition Sprites { get; }

	public abstract string ButtonLabel( Item item, ItemOrigin origin );

	public abstract string ButtonIconPrefix( ItemOrigin origin );

	public abstract Vector3 FirstSlotOffset { get; }

	public abstract Vector3 SlotOffset { get; }

	public abstract BackgroundDecorations.Settings AdjustBgDecoSettings( BackgroundDecorations.Settings bgSettings );

	public void Init( NewShopScreen shopRef ) {
		this.shopRef = shopRef;
	}

	public virtual void ModifyItem( ItemEnchanterList iel ) {}

	public virtual int MinItemSlots {
		get { return 0; }
	}

	public virtual int ExtraItemLines {
		get { return 0; }
	}

	/// <summary>
	/// Pads the stash to whole lines plus ExtraItemLines, with at least MinItemSlots slots. With 4
	/// per line, 5 items and no extras, that is 2 lines or 8 slots, so 3 are empty; a MinItemSlots
	/// of 12 would give 7. A per-line value below 1 is treated as 1.
	/// </summary>
	public int EmptyStashSlots( int itemCount ) {
		int perLine = Mathf.Max( 1, shopRef.stashSlotsPerLine );
		return Mathf.Max( MinItemSlots, ( ( itemCount + perLine - 1 ) / perLine + ExtraItemLines ) * perLine ) - itemCount;
	}

	public virtual bool HasBackground {
		get { return false; }
	}

	public virtual bool IsButtonActive( ItemOrigin itemOrigin, Item item ) {
		return true;
	}
}
