/*
 * When this inventory item is dropped on a crafting ingredient slot, it asks the CraftingScreen to
 * put inventory entry inventoryIndex into that slot's index.
 */
using UnityEngine;

public class CraftingDragItem : JalririaDraggableItem {
    public int inventoryIndex;
    public CraftingScreen craftingScreen;

    protected override void DroppedOn(GameObject surface)
    {
        CraftingDragItemAway slot = surface.GetComponent<CraftingDragItemAway>();
        if(slot != null)
        {
            Debug.Log("Slot != null");
            craftingScreen.SetIngredientSlotItem(inventoryIndex, slot.slotIndex);
        }
    }
}
