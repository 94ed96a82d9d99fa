/*
 * Sets up the shared shop screen for buying and selling. The item view lists every library item
 * not flagged HideOnStore, and a press from the stash side sells. PressedButton sends a stash
 * press to SellItem and an item-view press to PurchaseItem. Both open a question popup, and gold
 * and inventory change only in the confirm callback. _purchaseInProgress is set before the buy
 * question appears and cleared on confirm, cancel or lack of gold, so further buy presses are
 * ignored while that popup is open.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopSpecialization : ShopCustomization
{
	/// <summary>
	/// Blocks a second PurchaseItem while a buy confirmation is pending; CancelBuyItem,
	/// ConfirmPurchaseItem and the out-of-gold branch each reset it.
	/// </summary>
	private bool _purchaseInProgress;
	
	/// <summary>
	/// Static, so every instance shares it, and Sprites returns this same object on each call.
	/// </summary>
	private static SpriteDefinition spriteDef = new SpriteDefinition
	{
		mainButtonWidth = 58,
		mainButtonX = 69,
			
		itemHighlightPrefix = "shop_slot_highlight-",
		itemViewBg = "shop_bg",
		scrollBarBg = "shop_scroll_bg",
		scrollThumb = "shop_scroll",
		itemBg = "shop_slot",
		itemBgSelected = "shop_slot_selected",
		itemBgOffset = new Vector2(0, -6)
	};

	public override Dictionary<Item, int> Items
	{
		get{
			// Built anew on each get, and every listed item maps to a count of 1.
			Dictionary<Item, int> returnDictionary = new Dictionary<Item, int>();
			foreach(Item item in GameLibrary.Instance.items)
			{
				if(item.HideOnStore) continue;
				// Dictionary.Add throws if the library holds the same item twice.
				returnDictionary.Add(item, 1);
			}
			return returnDictionary;
		}
	}
	
	public override void PressedButton(Item item, ItemOrigin origin)
	{
		switch (origin)
		{
		case ItemOrigin.Stash:
			SellItem(item);
			break;
			
		case ItemOrigin.ItemView:
			PurchaseItem(item);
			break;
		}
	}

	public override SpriteDefinition Sprites
	{
		get
		{
			return spriteDef;
		}
	}
	
	public override string ButtonLabel(Item item, ItemOrigin origin)
	{
		if(item == null)
		{
			// With nothing selected, the sell label gets an empty price and the gold icon tag is
			// stripped, so no amount shows.
			return Language.GetWithParams("Shop_BuyButton_Sell", "Interface", string.Empty).Replace("[icon_gold]", string.Empty);
		}
		
		switch (origin)
		{
		case ItemOrigin.Stash:
			if(item.CanBeSold)
			{
				return Language.GetWithParams("Shop_BuyButton_Sell", item.SellPrice);
			}
			// Unsellable stash items get the same price-less label, and IsButtonActive disables
			// their button.
			return Language.GetWithParams("Shop_BuyButton_Sell", "Interface", string.Empty).Replace("[icon_gold]", string.Empty);
			
		case ItemOrigin.ItemView:
			return Language.GetWithParams("Shop_BuyButton_Buy", item.PriceWithDiscounts);
		}
		// Any other origin gets an empty label.
		return string.Empty;
	}
	
	public override string ButtonIconPrefix(ItemOrigin origin)
	{
		return null;
	}
	
	public override void ModifyItem(ItemEnchanterList iel)
	{
		// Moves the background down 6, matching the -6 y in itemBgOffset.
		iel.background.transform.SetLocalY(-6);
	}

	private void PurchaseItem(Item item)
	{
		if(_purchaseInProgress) return;

		// Rounded to whole gold with Unity's RoundToInt, where halves go to the even neighbour,
		// e.g. 12.5 becomes 12. ConfirmPurchaseItem rounds the same way, so the shown price
		// matches the charged one.
		int finalPrize = Mathf.RoundToInt(item.PriceWithDiscounts);

		// The inventory allows at most 18 distinct items, but an item already in it is let through
		// even at 18 entries.
		if(GameManager.Instance.itemInventory.Count >= 18 && !GameManager.Instance.itemInventory.ContainsKey(item))
		{
			Popup.AlertOptions popupAlertOptions = new Popup.AlertOptions();
			PopupAlert.Show(popupAlertOptions
							.Title(Language.Get("Inventory_Full_Blocked_Title"))
							.Message(Language.Get("Inventory_Full_Blocked_Text")));
			return;
		}

		// Set only after the full-inventory check, so the alert path leaves the flag clear.
		_purchaseInProgress = true;
		if (GameManager.Instance.CanAfford(finalPrize))
		{
			string message = Language.Get("Enchanter_BuyItem");
			// The bracketed hex codes and [-] are NGUI colour tags around the name and price.
			message = message.Replace("[item]", "[22AA22]" + item.ItemName() + "[-]");
			message = message.Replace("[X]", "[F0D209][icon_gold][000000]" + Helper.NumberToHuman(finalPrize) + "[-]");
			
			Popup.QuestionOptions popupQuestionOptions = new Popup.QuestionOptions();
			// The popup answer picks between confirming and cancelling. Both paths clear the flag
			// and reselect the item.
			PopupQuestion.Show(popupQuestionOptions
							   .Title(Language.Get("Enchanter_BuyItem_Title"))
							   .Message(message)
							   .SetDelegate((bool X) => { if(X) { ConfirmPurchaseItem(item); } else { CancelBuyItem(item); } }));
		}
		else 
		{
			Helper.ShowGetMoreGoldQuestion(Language.Get("Enchanter_OutOfGold"));
			// No question popup opens on this path, so the flag is cleared here.
			_purchaseInProgress = false;
		}
	}
	
	private void CancelBuyItem(Item item)
	{
		_purchaseInProgress = false;
		// Reselects the item so the shop view stays on it after the popup closes.
		shopRef.SelectItem(item);
	}
	
	private void ConfirmPurchaseItem(Item item) 
	{
		int finalPrize = Mathf.RoundToInt(item.PriceWithDiscounts);
		
		// If SpendGold fails, nothing is added, but the flag is still reset below.
		if(GameManager.Instance.SpendGold(finalPrize))
		{
			shopRef.somethingWasBought = true;
			GameManager.Instance.AddItemToInventory(item, 1);
			StatsCenter.PartyGainedNewItem(item, 1);
			
			shopRef.inventory.UpdateInventory();
			
			StatsCenter.BoughtItem(item);
		}
		
		_purchaseInProgress = false;
		shopRef.SelectItem(item);
	}
	
	private void SellItem(Item item)
	{
		if(item.CanBeSold)
		{
			// The shown name comes from the inventory's current selection, while the price comes
			// from the item argument.
			string itemName = "[22AA22]" + shopRef.inventory.SelectedItem.ItemName() + "[-]";
			string goldAmount =   "[F0D209][icon_gold][000000]" + Helper.NumberToHuman(item.SellPrice) + "[-]";
			string message = string.Format(Language.Get("Shop_Sell_Message"), itemName, goldAmount);
			
			// Declining closes the popup with no change.
			System.Action<bool> action = (bool X) => { if(X) { ConfirmSellItem(item); } };
				
			Popup.QuestionOptions popupQuestionOptions = new Popup.QuestionOptions();
			PopupQuestion.Show(popupQuestionOptions
							   .Title(Language.Get("Shop_Sell_Title"))
							   .Message(message)
							   .SetDelegate(action));
		}
	}
	
	private void ConfirmSellItem(Item item)
	{
		GameManager.Instance.GainGold(item.SellPrice, false);
		GameManager.Instance.RemoveItemFromInventory (item);
		// UpdateInventory's result is passed straight to ShowStashInfo.
		shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());
		
		UICamera.selectedObject = shopRef.inventory.GetItemObject(item);
		StatsCenter.SoldItem(item);
		
		// When CheckIfLastAndSelect returns true, the stash info is refreshed again and the sold
		// item's object is reselected.
		if(shopRef.inventory.CheckIfLastAndSelect())
		{
			shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());
			UICamera.selectedObject = shopRef.inventory.GetItemObject(item);
		}
	}

	public override bool HasBackground
	{
		get
		{
			return true;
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
			return new Vector3 (45, -54, 0);
		}
	}

	public override BackgroundDecorations.Settings AdjustBgDecoSettings(BackgroundDecorations.Settings bgSettings)
	{
		return bgSettings;
	}

	public override bool IsButtonActive(ItemOrigin selectedItemOrigin, Item item)
	{
		// The stash-side button is active only for a non-null sellable item, and the item-view
		// button is always active.
		return selectedItemOrigin != ItemOrigin.Stash || (item != null && item.CanBeSold);
	}
}
