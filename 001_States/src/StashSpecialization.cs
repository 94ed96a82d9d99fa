/*
 * Sets up the same shop screen as a stash, where the item view shows GameManager's itemStash
 * directly. A stash-side press deposits one unit and an item-view press withdraws one, with no
 * confirmation popup. Withdrawing keeps the 18-distinct-item inventory limit, while depositing has
 * no limit. Buttons use icon sprites with a blank label, and the price and effect fields are
 * hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class StashSpecialization : ShopCustomization
{
	private static SpriteDefinition spriteDef = new SpriteDefinition
	{
		mainButtonWidth = 40,
		mainButtonX = 79,
			
		itemHighlightPrefix = "stash_slot_highlight-",
		itemViewBg = "stash_bg",
		scrollBarBg = "stash_scroll_bg",
		scrollThumb = "stash_scroll",
		itemBg = "stash_slot",
		itemBgSelected = "stash_slot_selected",
		itemBgOffset = new Vector2(0, -6)
	};


	public override Dictionary<Item, int> Items
	{
		get{
			// Returns the live stash dictionary rather than a copy.
			return GameManager.Instance.itemStash;
		}
	}
	
	public override void PressedButton(Item item, ItemOrigin origin)
	{
		switch (origin)
		{ 
		case ItemOrigin.Stash:
			StoreItem(item);
			break;
			
		case ItemOrigin.ItemView:
			WithdrawItem(item);
			break;
		}
	}
	
	private void StoreItem(Item item)
	{
		GameManager.Instance.AddItemToStash(item, 1);
		GameManager.Instance.RemoveItemFromInventory(item);
		
		// If the deposited item doesn't fit the current tab, the screen switches to the tab the
		// item belongs to; otherwise it redraws in place.
		if (shopRef.ItemMatchesTab(item)) 
		{
			shopRef.UpdateScreen();
		}
		else
		{
			shopRef.ChangeTab(shopRef.ItemBelongsToTab(item));
		}
		
		shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());
		
		// As in selling, a true result triggers a second stash info refresh.
		if(shopRef.inventory.CheckIfLastAndSelect())
		{
			shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());
		}
	}
	
	private void WithdrawItem(Item item)
	{
		// Same 18-distinct-item cap as buying in the shop; an item already held may be withdrawn
		// at 18.
		if(GameManager.Instance.itemInventory.Count >= 18 && !GameManager.Instance.itemInventory.ContainsKey(item))
		{
			Popup.AlertOptions popupAlertOptions = new Popup.AlertOptions();
			PopupAlert.Show(popupAlertOptions
							.Title(Language.Get("Inventory_Full_Blocked_Title"))
							.Message(Language.Get("Inventory_Full_Blocked_Text")));
			return;
		}
		
		GameManager.Instance.AddItemToInventory(item, 1);
		GameManager.Instance.RemoveItemFromStash(item);
		shopRef.UpdateScreen();
	}

	public override SpriteDefinition Sprites
	{
		get
		{
			return spriteDef;
		}
	}

	public override string ButtonIconPrefix(ItemOrigin origin)
	{
		switch (origin)
		{ 
		case ItemOrigin.Stash:
			return "stash_deposit-";
			
		case ItemOrigin.ItemView:
			return "stash_withdraw-";
		}
		// Any other origin gets Helper.EmptySprite.
		return Helper.EmptySprite;
	}
	
	public override string ButtonLabel(Item item, ItemOrigin origin)
	{
		// The label is only spaces for every item and origin, so the button shows no text.
		return "        ";
	}

	public override void ModifyItem(ItemEnchanterList iel)
	{
		// Stash entries show neither price nor primary effect.
		iel.price.enabled = false;
		iel.primaryEffect.enabled = false;
		
		iel.background.transform.SetLocalY(0);
	}

	public override int MinItemSlots
	{
		get
		{
			return 16;
		}
	}
	
	public override int ExtraItemLines
	{
		get
		{
			return 1;
		}
	}
	
	public override Vector3 FirstSlotOffset
	{
		get
		{
			return new Vector3 (-61, -22, 0);
		}
	}
	
	public override Vector3 SlotOffset
	{
		get
		{
			return new Vector3 (45, -45, 0);
		}
	}

	public override BackgroundDecorations.Settings AdjustBgDecoSettings(BackgroundDecorations.Settings bgSettings)
	{
		// Works on a clone, so the settings passed in stay unchanged, and drops the left, right
		// and top-name textures.
		BackgroundDecorations.Settings newSettings = bgSettings.Clone();
		newSettings.texLeft = null;
		newSettings.texRight = null;
		newSettings.texNameTop = null;
		return newSettings;
	}
}
