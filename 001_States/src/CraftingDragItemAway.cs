/*
 * When this slot item is dropped onto any inventory drag item, it asks the CraftingScreen to
 * return slot slotIndex to the inventory.
 */
using UnityEngine;

public class CraftingDragItemAway : JalririaDraggableItem {
    public int slotIndex;
    public CraftingScreen craftingScreen;

    protected override void DroppedOn(GameObject surface)
    {
        CraftingDragItem slot = surface.GetComponent<CraftingDragItem>();
        if (slot != null)
        {
            craftingScreen.ReturnToInventory(slotIndex);
        }
    }
}
