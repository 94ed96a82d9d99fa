/*
 * Handles dragging an item from the shop's item list. SetValues turns on clone-on-drag. The item's
 * own sprite is hidden during the drag and shown again on release. Dropping on the buy or
 * inventory button, the item list, or a child of a stash slot calls BuyButtonPressed.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ShopItemDrag : JalririaDraggableItem 
{
    public NewShopScreen newShop;
    private ItemEnchanterList iel;
    private UISprite itemsprite;
    public int itemIndex = -1;

    public void SetValues(NewShopScreen newshop, ItemEnchanterList currentItem)
    {
        this.newShop = newshop;
        this.iel = currentItem;
        this.itemsprite = this.iel.itemSprite;
        this.cloneOnDrag = true;
    }

    private void OnEnable()
    {
            this.collider.enabled = true;
    }

    protected override void OnDragDropStart()
    {
        if(this.itemsprite != null)
            this.itemsprite.gameObject.SetActive(false);
        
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

        if(this.itemsprite != null)
            this.itemsprite.gameObject.SetActive(true);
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

	    // After any drop, whether or not a purchase was made, this destroys only the component,
	    // not its game object.
	    Destroy(this);
    }

	/// <summary>
	/// Only the direct parent is checked, so a drop inside a stash slot counts through that slot's
	/// SlotRefHelper.
	/// </summary>
	private void CheckParent(GameObject surface)
	{
		if (surface.name == "ItemList")
        {
			newShop.BuyButtonPressed();
        }
		else if (surface.GetComponent<SlotRefHelper>() != null)
		{
			newShop.BuyButtonPressed();
		}
	}

}
