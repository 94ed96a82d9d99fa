using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class StashItemDrag : JalririaDraggableItem {

	public PlayerStash playerStash;
	public PlayerStash.SlotType slotType = PlayerStash.SlotType.Stash;
	public int trinketIndex = -1;
	public int stashIndex = -1;

	public Item item { get { return playerStash.GetItem(slotType, Index); } }
	int Index { get { return slotType == PlayerStash.SlotType.Stash ? stashIndex : trinketIndex; } }

	void OnEnable() {
		this.collider.enabled = true;
	}
	
	void OnClick() {
		if (!_isDragging) ChooseItem();
	}
	
	protected override void OnDragDropMove(Vector2 delta) {
		if (item == null) return;
		base.OnDragDropMove(delta);
		if (!playerStash.IsSelected(slotType, Index)) {
			Debug.Log("Stash: Selecting dragged item");
			ChooseItem();
		}
	}

	void ChooseItem() {
		int i = Index;
		playerStash.ChooseItem(slotType, i);
	}

	void OnPress(bool isDown) {
		base.OnPress(isDown);
		// If pressed, check if the item is selected, otherwise select it
		if (isDown && !playerStash.IsSelected(slotType, Index)) {
			playerStash.ChooseItem(slotType, Index);
		}
	}
	
	protected override void OnDragDropRelease(GameObject surface) {
		base.OnDragDropRelease(surface);
	}
	
	protected override void DroppedOn(GameObject surface) {
		var targetSlot = surface.GetComponent<StashItemDrag>();
		var player = MasterManager.Instance.playerSelectedGO;
		if (player == null || targetSlot == null) return;
 
		if (item == null) {
			Debug.Log("Item some how null");
			return;
		}
		// if an item is dropped somwhere invalid, don't do anything
		if (!IsDropOk(item.ItemType, targetSlot.slotType)) {
			Debug.Log("Stash: Drop is not valid");
			return;
		}

		// Store where to find the item at the end (in case it is moved to the stash)
		System.Func<int> itemTracker = () => targetSlot.Index;

		// Get a bit ugly - by linking item
		if (slotType != PlayerStash.SlotType.Stash && targetSlot.slotType == PlayerStash.SlotType.Stash) {
			Item storedItem = item;
			itemTracker = () => playerStash.inventory.GetItemIndex(storedItem);
			player.Unequip(item, Index);
		}

		var itemTypeToEquipInWATC = ItemType.Unknown;
		// equip the item if point to a player slot
		if (slotType == PlayerStash.SlotType.Stash && targetSlot.slotType != PlayerStash.SlotType.Stash)
		{
			itemTypeToEquipInWATC = item.ItemType; // remember type so we can e.g. select the right slot in WATC later
			var index = item.SlotRequirement <= 1 ? targetSlot.Index : 0; // in case we equip a sinlge weapon, correct index to 0
			player.Equip(item, index);
		}

		// consume item in case it's a potion and dropped to WATC
		if (targetSlot.slotType == PlayerStash.SlotType.WATC && slotType == PlayerStash.SlotType.Stash && item.ItemType == ItemType.Usable) {
			playerStash.ConsumeItem(item);
		}
		
		// MOVE the item from one place in the player's inventory to another
		if (IsOkToMoveItemBetween(slotType, targetSlot.slotType))
			player.MoveEquipment(item, Index, targetSlot.Index);
		
			
		playerStash.UpdateStash();
		playerStash.UpdatePlayer();

		if (targetSlot.slotType == PlayerStash.SlotType.WATC) {
			if (itemTypeToEquipInWATC == ItemType.Armor)
				playerStash.ChooseItem(PlayerStash.SlotType.Armor, 0);
			else if (itemTypeToEquipInWATC == ItemType.Shield)
				playerStash.ChooseItem(PlayerStash.SlotType.Weapon, 0);
			else if (itemTypeToEquipInWATC == ItemType.Weapon)
				playerStash.ChooseItem(PlayerStash.SlotType.Weapon, 0);
			else if (itemTypeToEquipInWATC == ItemType.Trinket)
				playerStash.ChooseItem(PlayerStash.SlotType.Trinket, 0);
			else
				playerStash.ChooseItem(slotType, Index);
		}
		else
			playerStash.ChooseItem(targetSlot.slotType, itemTracker() );
	}

	bool IsDropOk(ItemType itemType, PlayerStash.SlotType slotType) {
		// if the item can be equipped or used, then only allow targetting the player slots
		if (itemType == ItemType.Armor ||
		    itemType == ItemType.Shield ||
		    itemType == ItemType.Trinket ||
		    itemType == ItemType.Weapon ||
		    itemType == ItemType.Usable ) {
			if (slotType == PlayerStash.SlotType.WATC) return true;
		}

		// crafting items can't be dropped anywhere
		if (itemType == ItemType.CraftGem ||
		    itemType == ItemType.CraftScroll   ) {
			return false;
		}

		if (item.EquipsInHand) {
			if (slotType == PlayerStash.SlotType.Weapon || slotType == PlayerStash.SlotType.OffHand) {
				return true;
			}
		}
		// cases for all movement (we also treat single hand weapons differently)
		// regard this, when doing offhand
		if (itemType == ItemType.Armor && slotType == PlayerStash.SlotType.Armor) return true;
		if (itemType == ItemType.Trinket && slotType == PlayerStash.SlotType.Trinket) return true;
		if (slotType == PlayerStash.SlotType.Stash) return true;
		if (itemType == ItemType.Usable && slotType == PlayerStash.SlotType.Consumable) return true;

		return false;
			
	}

	bool IsOkToMoveItemBetween(PlayerStash.SlotType a, PlayerStash.SlotType b) {
		if (a == PlayerStash.SlotType.Stash) return false;
		if (a == b) return true;
		if ((a == PlayerStash.SlotType.Weapon && b == PlayerStash.SlotType.OffHand) ||
		    (a == PlayerStash.SlotType.OffHand && b == PlayerStash.SlotType.Weapon)) {
			return true;
		}
		return false;
	}
}
