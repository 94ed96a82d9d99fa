/*
 * Handles dragging an item out of the shop's stash slots. Starting a drag selects that stash entry
 * and shows its info. Dropping it on the buy button, the inventory button or the item list calls
 * BuyButtonPressed, and so does dropping it inside nest objects within the item list.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ShopInventoryDrag : JalririaDraggableItem 
{
    public NewShopScreen newShop;
    private SlotRefHelper iel;
    private UISprite itemsprite;
    public int itemIndex = -1;

    public void SetValues(NewShopScreen newshop, SlotRefHelper currentItem)
    {
        this.newShop = newshop;
        this.iel = currentItem;
        this.itemsprite = this.iel.foreground;
    }

    private void OnEnable()
    {
            this.collider.enabled = true;
    }

    protected override void OnDragDropStart()
    {
        // The stash index comes from the int parameter on the slot's foreground sprite, so
        // SetValues must run before any drag.
        newShop.inventory.SelectedIndex = iel.foreground.GetComponent<JalririaDelegateDataholder>().intParamValue;
        newShop.ShowStashInfo (newShop.inventory.SelectedIndex);
        base.OnDragDropStart();
    }

    protected override void OnDragDropMove(Vector2 delta)
    {
        base.OnDragDropMove(delta);
    }

    private void OnPress(bool isDown)
    {
        base.OnPress(isDown);
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        base.OnDragDropRelease(surface);
    }

    protected override void DroppedOn(GameObject surface)
    {
        if (surface.name == "Button-Buy")
        {
            newShop.BuyButtonPressed();
        }
        else if (surface.name == "Button-Inventory")
        {
            newShop.BuyButtonPressed();
        }
        else if (surface.name == "ItemList")
        {
            newShop.BuyButtonPressed();
        }
		else
		{
			// i'm a parent
			CheckParent(surface.transform.parent.gameObject);
		}
    }

	/// <summary>
	/// Walks up the parents through objects named nest until it reaches ItemList. Any other name
	/// ends the search without action.
	/// </summary>
	private void CheckParent(GameObject surface)
	{
		if (surface.name == "ItemList")
        {
			newShop.BuyButtonPressed();
        }
		else if (surface.name == "nest")
		{
			CheckParent(surface.transform.parent.gameObject);
		}
	}

}
