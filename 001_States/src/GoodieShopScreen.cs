/*
 * Drives a shop screen where the player browses the goodies for one slot, previews them on that
 * slot's selector, and equips, unequips or buys them. SelectSlot loads the slot's goodie list and
 * both indices, UpdateWindow redraws the grid, labels and button from goodieIndex, and SelectItem
 * or the ConfirmPurchase coroutine change what is active or unlocked. Two stored callbacks undo
 * temporary state: endHighlight ends the previous selector's highlight, and cancelGoodieChange
 * puts back the selector sprite that UpdateWindow overwrote for the preview.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GoodieShopScreen : MonoBehaviour 
{
	public	UILabel											titleLabel;
	public	UILabel											description;
	public	UILabel											buyButtonLabel;
	public	JalririaSimpleButton									buyButton;
	public	List<SlotRefHelper>								slots;
	public	UISprite										selectedSlotHighlight;

	const	string											emptySlotSprite = "inventory_slot";
	const	string											filledSlotSprite = "inventory_slotfilled";
	const	string											selectedSlotSprite = "inventory_slot_selected";

	const	string											buttonBgGreen = "window_button_green";
	const	string											buttonBgRed = "window_button_red";

	/// <summary>
	/// Selectors register themselves here; slotIndex is a position in this list, so GoLeft and
	/// GoRight follow registration order.
	/// </summary>
	List<GoodieSelector>									allSelectors = new List<GoodieSelector>();
	GoodieSelector											selected;
	/// <summary>
	/// Goodies offered for the selected slot, with Nothing-type entries removed. goodieIndex points
	/// into this list, so SelectSlot must run before any browsing or UpdateWindow call.
	/// </summary>
	List<Goodie>											currentList;

	int														goodieIndex;
	int														slotIndex;

	System.Action											endHighlight;
	System.Action											cancelGoodieChange;

	#region Public Methods
	public void												RegisterSelector(GoodieSelector selector) { allSelectors.Add(selector); }
	public void												UnregisterSelector(GoodieSelector selector) { allSelectors.Remove(selector); }

	#endregion

	#region Screen Handling
	void													OnEnable()
	{
		// Portrait rotation is blocked and a portrait device is turned to LandscapeLeft.
		// Auto-rotation is then re-enabled through DelayedAction with zero delay, so only the
		// landscape orientations stay reachable.
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			Screen.orientation = ScreenOrientation.LandscapeLeft;

		this.DelayedAction(delegate {
			Screen.orientation = ScreenOrientation.AutoRotation;
		}, 0f);

		GoodieSelector first = ScreenHelper.Instance.GetScreen("Panel-Scene").GetComponentInChildren<GoodieSelector>();

		first.OnClick();
	}

	void													OnDisable()
	{
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;

		// Ends any remaining highlight and restores the previewed selector sprite, so leaving
		// without equipping undoes the preview.
		StopHighlight(null);
		CancelGoodieChange(null);
	}
	#endregion
	public void												Close()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}

	#region Selector Managemnt
	public void												GoLeft()
	{
		// Wraps around: with three selectors, moving left from 0 gives 2. The list must not be
		// empty.
		slotIndex--;
		if (slotIndex < 0)
		{
			slotIndex = allSelectors.Count - 1;
		}

		allSelectors[slotIndex].OnClick();
	}

	public void												GoRight()
	{
		slotIndex++;
		if (slotIndex >= allSelectors.Count)
		{
			slotIndex = 0;
		}

		allSelectors[slotIndex].OnClick();
	}



	public void												GoodieIndexToRight()
	{
		goodieIndex++;
		if (goodieIndex >= currentList.Count)
		{
			goodieIndex = 0;
		}

		UpdateWindow();
	}

	public void												GoodieIndexToLeft()
	{
		goodieIndex--;
		if (goodieIndex < 0)
		{
			goodieIndex = currentList.Count - 1;
		}

		UpdateWindow();
	}

	public void												SelectGoodieIndex(int index)
	{
		goodieIndex = index;

		UpdateWindow();
	}

	public void												SelectSlot(GoodieSelector selector, System.Action endHighlight)
	{
		StopHighlight(endHighlight);

		selected = selector;
		// Copied into a new list, so RemoveAll below does not change the collection GoodieManager
		// returned.
		currentList = new List<Goodie>(GoodieManager.Instance.GetGoodiesForSlot(selected.slot));

		currentList.RemoveAll(X => X.stats.type == ItemAttributeType.Nothing);

		slotIndex = allSelectors.FindIndex(x => x == selector);

		Goodie currentGoodie = GoodieManager.Instance.GetActiveGoodieForSlot(selected.slot);
		goodieIndex = currentList.FindIndex(X => X.name == currentGoodie.name);

		// Falls back to the first goodie when the active one is not in the filtered list.
		if (goodieIndex < 0) 
		{
			goodieIndex = 0;
		}

		// This must come before UpdateWindow. It captures the selector's sprite before
		// UpdateWindow replaces it with the preview, so the captured name is the one to restore.
		CancelGoodieChange(selector);
		UpdateWindow();
	}

	void													StopHighlight(System.Action newDelegate)
	{
		if (endHighlight != null)
			endHighlight();

		endHighlight = newDelegate;
	}

	void													CancelGoodieChange(GoodieSelector selector)
	{
		// Runs and drops the pending restore first, so at most one selector sprite waits to be
		// restored.
		if (cancelGoodieChange != null)
		{
			cancelGoodieChange();
			cancelGoodieChange = null;
		}

		if (selector != null)
		{
			string	oldSpriteName = selector.sprite.spriteName;
			cancelGoodieChange = delegate {
				selector.sprite.spriteName = oldSpriteName;
			};
		}
	}
	#endregion

	#region Goodie Selection

	public void												SelectItem()
	{
		Goodie currentGoodie = currentList[goodieIndex];
		Goodie activeGoodie = GoodieManager.Instance.GetActiveGoodieForSlot(selected.slot);
		
		// Choosing the already active goodie unequips it. The pending restore is dropped so the
		// refreshed sprite is kept, and selected.OnClick() is called again.
		if (currentGoodie == activeGoodie)
		{
			GoodieManager.Instance.DeactivateGoodieForSlot(selected.slot);
			cancelGoodieChange = null;

			StopHighlight(null);

			selected.UpdateGoodieSprite();
			
			selected.OnClick();
			return;
		}

		if (GoodieManager.Instance.IsGoodieUnlocked(currentGoodie))
		{
			bool success = GoodieManager.Instance.SetGoodieActive(currentGoodie);

			if (success)
			{
				SaveManager.Instance.SaveSharedToDisk(false);

				// let the goodieselector decide if the original is still there

				cancelGoodieChange = null;

				// The restore is dropped before UpdateWindow, and then CancelGoodieChange captures
				// the newly equipped sprite as the state to keep.
				UpdateWindow();
				CancelGoodieChange(selected);
			}
		}
		else
		{
			StartCoroutine(ConfirmPurchase(currentGoodie));
		}
	}



	System.Collections.IEnumerator	ConfirmPurchase(Goodie goodie)
	{
		string	question = Language.Get("Enchanter_BuyItem", "Interface");
		question = question.Replace("[item]", "[22AA22]" + goodie.TranslatedName + "[-]");
		question = question.Replace("[X]", "[F0D209][icon_gold][000000]" + Helper.NumberToHuman(goodie.price) +"[-]");

		Popup.QuestionOptions	option = new Popup.QuestionOptions();
		var	popup = PopupQuestion.Show(option.Title(Language.Get("Enchanter_BuyItem_Title")).Message(question));

		yield return StartCoroutine(popup.Result.Wait);

		if (popup.Result.Value.data.yes == true)
		{
			if (GameManager.Instance.SpendGold(goodie.price))
			{
				// After unlocking, SelectItem takes the unlocked branch and equips the bought
				// goodie.
				UnlockGoodie(goodie);

				SelectItem();
				UpdateWindow();
			}
			else
			{
				Helper.ShowGetMoreGoldQuestion(Language.Get("Furnishing_OutOfGold", "Interface"));
			}
		}
	}

	void													UnlockGoodie(Goodie goodie)
	{
		SaveManager.Instance.SharedSave.Goodies.UnlockedGoodies.Add(goodie.name);
		StatsCenter.UnlockedGoodie(goodie);
		SaveManager.Instance.SaveSharedToDisk(false);
	}

	#endregion

	#region Window Navigation


	void														UpdateWindow()
	{
		Goodie	currentGoodie = currentList[goodieIndex];

		int index = 0;
		foreach (SlotRefHelper slot in slots)
		{
			// Walks currentList alongside the UI slots, skipping Nothing-type entries so each slot
			// shows the next real goodie.
			while (index < currentList.Count && currentList[index].stats.type == ItemAttributeType.Nothing)
				index++;

			if (index < currentList.Count)
			{
				Goodie goodie = currentList[index];

				slot.foreground.spriteName = goodie.iconName;
				slot.background.collider.enabled = true;

				if (goodie == currentGoodie)
				{
					slot.background.spriteName = selectedSlotSprite;
					selectedSlotHighlight.transform.localPosition = slot.background.transform.localPosition;
				}
				else
				{
					slot.background.spriteName = filledSlotSprite;
				}
			}
			else
			{
				// Slots past the end of the list are drawn empty with their collider off, so they
				// take no clicks. With five slots and three goodies, slots 3 and 4 are empty.
				slot.background.spriteName = emptySlotSprite;
				slot.foreground.spriteName = Helper.EmptySprite;
				slot.background.collider.enabled = false;
			}

			index++;
		}

		// The title comes from the slot's default goodie, not from the goodie being browsed.
		titleLabel.text = GoodieManager.Instance.GetDefaultGoodieForSlot(currentGoodie.slot).TranslatedName;
		description.text = currentGoodie.TranslatedDescription;

		bool	equiped = GoodieManager.Instance.IsGoodieActive(currentGoodie);
		if (equiped)
		{
			buyButtonLabel.text = Language.Get("Furniture_Unselect");
			buyButton.ButtonSprite.spriteName = buttonBgRed;
		}
		else
		if (GoodieManager.Instance.IsGoodieUnlocked(currentGoodie))
		{
			buyButtonLabel.text = Language.Get("Furniture_Select");
			buyButton.ButtonSprite.spriteName = buttonBgGreen;
		}
		else
		{
			buyButtonLabel.text = Language.GetWithParams("Shop_BuyButton_Buy", new object[] { currentGoodie.price });
			buyButton.ButtonSprite.spriteName = buttonBgGreen;
		}

		// Previews the browsed goodie on the selector; cancelGoodieChange undoes this unless
		// SelectItem replaces the restore point.
		selected.sprite.spriteName = currentGoodie.spriteName;
	}
	#endregion
}
