/*
 * Tracks a character's equipped items in three slot lists (trinkets, weapons and shields, armor),
 * each pre-filled with nulls up to its slot count. An item needing several slots fills consecutive
 * entries with the same reference, so readers collapse those copies through
 * FilterSlotDuplicatesFromList. EquipItem validates and picks an index, then SetItemToSlot edits a
 * copy, re-seats or returns displaced items to GameManager's inventory, and commits only if they
 * all fit. Changes raise EquipmentChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CharacterInventory
{
	/// <summary>
	/// Its extra slot counts are added to the base hand and trinket counts.
	/// </summary>
	private Character _owner;

	private List<Item> _trinkets;

	private List<Item> _weapons;

	private List<Item> _armors;

	[SerializeField]
	private int _handSlots = 2;

	[SerializeField]
	private int _armorSlots = 1;

	[SerializeField]
	private int _trinketSlots = 3;

	/// <summary>
	/// Starts with an empty handler.
	/// </summary>
	public event Action EquipmentChanged = delegate
	{
	};

	public Item[] Trinkets
	{
		get
		{
			// A multi-slot trinket appears once here, not once per slot.
			return FilterSlotDuplicatesFromList(_trinkets).ToArray();
		}
	}

	public List<Item> Weapons
	{
		get
		{
			return _weapons;
		}
	}

	public Item MainHand
	{
		get
		{
			return GetWeapon(0);
		}
	}

	public Item OffHand
	{
		get
		{
			return GetWeapon(1);
		}
	}

	public Item Armor
	{
		get
		{
			return (_armors.Count <= 0) ? null : _armors[0];
		}
	}

	public int TrinketSlotCount
	{
		get
		{
			return _trinketSlots + _owner.ExtraTrinketSlots;
		}
	}

	public int ArmorSlotCount
	{
		get
		{
			return _armorSlots;
		}
	}

	public int HandSlotCount
	{
		get
		{
			return _handSlots + _owner.ExtraHandSlots;
		}
	}

	public CharacterInventory(Character owner)
	{
		Init(owner);
	}

	/// <summary>
	/// _owner must be set first because the slot counts read it; lists are sized once here and do
	/// not grow if extra slots change later.
	/// </summary>
	public void Init(Character owner)
	{
		this._owner = owner;
		_trinkets = InitList(TrinketSlotCount);
		_weapons = InitList(HandSlotCount);
		_armors = InitList(ArmorSlotCount);
	}

	/// <summary>
	/// Null marks an empty slot, and the capacity doubles as the slot bound checked by FitsInSlot.
	/// </summary>
	private List<Item> InitList(int capacity)
	{
		List<Item> slots = new List<Item>(capacity);
		for (int i = 0; i < capacity; i++)
		{
			slots.Add(null);
		}
		return slots;
	}

	public Item GetWeapon(int index)
	{
		return GetItem(index, _weapons);
	}

	public Item GetTrinket(int index)
	{
		return GetItem(index, _trinkets);
	}

	private Item GetItem(int index, List<Item> items)
	{
		return (items.Count <= index) ? null : items[index];
	}

	/// <summary>
	/// The requirement must lie between 1 and the type's slot count: with 2 hand slots a two-slot
	/// weapon passes, with 1 it fails. Unhandled types get 0 slots and are always rejected.
	/// </summary>
	private bool CanEquip(Item item)
	{
		return item.SlotRequirement <= GetSlotCount(item.ItemType) && item.SlotRequirement > 0;
	}

	private int GetSlotCount(ItemType itemType)
	{
		ItemType itemType2 = itemType;
		switch (itemType2)
		{
		case ItemType.Armor:
			return ArmorSlotCount;
		case ItemType.Trinket:
			return TrinketSlotCount;
		case ItemType.Shield:
		case ItemType.Weapon:
			return HandSlotCount;
		default:
			return 0;
		}
	}

	private void NotifyOfEquipmentChange()
	{
		if (this.EquipmentChanged != null)
		{
			this.EquipmentChanged();
		}
	}

	public void EquipItem(Item item, int index = -1)
	{
		if (item == null || !item.IsEquipable || !CanEquip(item))
		{
			return;
		}
		List<Item> listForItemType = GetListForItemType(item.ItemType);
		// An index of -1, one past the slot count, or one where a multi-slot item would overflow
		// falls back to the first empty slot; if none fits, -1 goes on and SetItemToSlot treats it
		// as slot 0.
		bool noUsableIndex = index == -1 || !(index < GetSlotCount(item.ItemType));
		if (noUsableIndex || !FitsInSlot(item, index, listForItemType))
		{
			index = TryFindFirstEmptySlot(item, listForItemType);
		}
		if (!SetItemToSlot(item, index, listForItemType))
		{
			return;
		}
		// Sorting groups multi-slot items first so their copies stay adjacent.
		if (listForItemType.Find((Item X) => X != null && X.SlotRequirement > 1) != null)
		{
			listForItemType.Sort(SortItems);
		}
		NotifyOfEquipmentChange();
		StatsCenter.EquippedItem(item, _owner);
	}

	/// <summary>
	/// Nulls go last, larger SlotRequirement first, ties by name in reverse order: [null, Sword(1),
	/// Axe(2), Axe(2)] becomes [Axe, Axe, Sword, null].
	/// </summary>
	public int SortItems(Item a, Item b)
	{
		if (b == null)
		{
			return (a == null) ? 0 : -1;
		}
		if (a == null)
		{
			return 1;
		}
		int order = b.SlotRequirement.CompareTo(a.SlotRequirement);
		if (order == 0)
		{
			return b.name.CompareTo(a.name);
		}
		return order;
	}

	private bool SetItemToSlot(Item item, int index, List<Item> itemList)
	{
		List<Item> displaced = new List<Item>();
		// Edits go to a copy so a failed equip leaves the real list unchanged; the capacity is
		// copied because FitsInSlot reads it.
		List<Item> newSlots = new List<Item>(itemList);
		newSlots.Capacity = itemList.Capacity;
		if (index == -1)
		{
			index = 0;
		}
		displaced.AddRange(SetToList(item, index, newSlots));
		// Each displaced single-slot item is moved to an empty slot if one fits; i-- keeps
		// position after Remove. The loop stops at the first multi-slot item, leaving it and later
		// ones displaced.
		for (int i = 0; i < displaced.Count; i++)
		{
			Item displacedItem = displaced[i];
			if (displacedItem.SlotRequirement > 1)
			{
				break;
			}
			int emptySlot = TryFindFirstEmptySlot(displacedItem, newSlots);
			if (emptySlot > -1)
			{
				SetToList(displacedItem, emptySlot, newSlots);
				displaced.Remove(displacedItem);
				i--;
			}
		}
		if (ScreenHelper.Instance.CurrentPanelState != PanelStates.LoadGame)
		{
			// Taking the new item out of the inventory first frees its slot for the capacity check
			// below.
			GameManager.Instance.RemoveItemFromInventory(item);
			// Duplicates are filtered so a two-slot item counts once. On the first displaced item
			// that cannot be stored, the new item goes back, a popup shows, and itemList stays
			// untouched.
			if (GameManager.Instance.FreeInventorySlots < FilterSlotDuplicatesFromList(displaced).Count)
			{
				foreach (Item toRemove in displaced)
				{
					if (!GameManager.Instance.CanAddItemToInventory(toRemove))
					{
						GameManager.Instance.AddItemToInventory(item, 1);
						ShowInventoryFullPopup(item, toRemove);
						return false;
					}
				}
			}
			displaced.ForEach(delegate(Item X)
			{
				GameManager.Instance.AddItemToInventory(X, 1);
			});
		}
		// Contents are replaced in place so the field keeps the same list object.
		itemList.Clear();
		itemList.AddRange(newSlots);
		return true;
	}

	/// <summary>
	/// Writes the item into slots index through index+SlotRequirement-1, appending past the end;
	/// each occupant is cleared from all its slots and returned. A null item changes nothing and
	/// returns the list itself.
	/// </summary>
	private List<Item> SetToList(Item item, int index, List<Item> itemList)
	{
		if (item == null)
		{
			return itemList;
		}
		List<Item> removed = new List<Item>();
		for (int i = index; i < index + item.SlotRequirement; i++)
		{
			Item occupant = (itemList.Count <= i) ? null : itemList[i];
			if (occupant != null)
			{
				removed.Add(occupant);
				RemoveItemFromList(occupant, itemList, true, i);
			}
			if (itemList.Count > i)
			{
				itemList[i] = item;
			}
			else
			{
				itemList.Add(item);
			}
		}
		return removed;
	}

	/// <summary>
	/// Unless forced, unequipping is refused while the main inventory can't take the item; index -1
	/// locates it by reference.
	/// </summary>
	public void UnequipItem(Item item, int index = -1, bool forced = false, List<Item> itemList = null)
	{
		if (!forced && !GameManager.Instance.CanAddItemToInventory(item))
		{
			ShowInventoryFullPopup(null, item);
			return;
		}
		if (itemList == null)
		{
			itemList = GetListForItemType(item.ItemType);
		}
		RemoveItemFromList(item, itemList, true, index);
		GameManager.Instance.AddItemToInventory(item, 1);
		NotifyOfEquipmentChange();
	}

	/// <summary>
	/// Swaps the items at the two indexes on a copy: weapons [Sword, Dagger] moving Sword from 0 to
	/// 1 clears both, then yields [Dagger, Sword]. With a multi-slot item involved, nulls are
	/// dropped, the list sorted, and nulls padded back to the original length.
	/// </summary>
	public void MoveEquipment(Item itemToMove, int itemIndex, int newIndex)
	{
		List<Item> listForItemType = GetListForItemType(itemToMove.ItemType);
		List<Item> newSlots = new List<Item>(listForItemType);
		Item itemAtNewIndex = newSlots[newIndex];
		RemoveItemFromList(itemAtNewIndex, newSlots, true, newIndex);
		RemoveItemFromList(itemToMove, newSlots, true, itemIndex);
		SetToList(itemToMove, newIndex, newSlots);
		SetToList(itemAtNewIndex, itemIndex, newSlots);
		if (itemToMove.SlotRequirement > 1 || (itemAtNewIndex != null && itemAtNewIndex.SlotRequirement > 1))
		{
			newSlots.RemoveAll((Item X) => X == null);
			newSlots.Sort(SortItems);
			while (newSlots.Count < listForItemType.Count)
			{
				newSlots.Add(null);
			}
		}
		listForItemType.Clear();
		listForItemType.AddRange(newSlots);
		NotifyOfEquipmentChange();
	}

	private void ShowInventoryFullPopup(Item toEquip, Item toRemove)
	{
		// Without an item to equip the generic blocked text is used; otherwise both item names are
		// filled in.
		string message_title = (!(toEquip != null)) ? Language.Get("Inventory_Full_Blocked_Title") : Language.Get("Inventory_Full_Equip_Title");
		string message_text = (!(toEquip != null)) ? Language.Get("Inventory_Full_Blocked_Text") : Language.GetWithParams("Inventory_Full_Equip_Text", "Interface", new object[2]
		{
			toEquip.ItemName(1),
			toRemove.ItemName(1)
		});
		Popup.AlertOptions alertOptions = new Popup.AlertOptions();
		PopupAlert.Show(alertOptions.Title(message_title).Message(message_text));
	}

	/// <summary>
	/// setToNull keeps positions by nulling entries; otherwise entries are removed and the list
	/// shrinks. Multi-slot items are always found by their first occurrence, and each pass handles
	/// one of their SlotRequirement copies.
	/// </summary>
	private void RemoveItemFromList(Item item, List<Item> workList, bool setToNull = false, int index = -1)
	{
		if (item == null)
		{
			return;
		}
		if (index == -1 || item.SlotRequirement > 1)
		{
			index = workList.FindIndex((Item X) => X == item);
		}
		if (index < 0)
		{
			return;
		}
		for (int i = index; i < index + item.SlotRequirement; i++)
		{
			if (setToNull)
			{
				workList[i] = null;
			}
			else
			{
				workList.Remove(workList.Find((Item X) => X == item));
			}
		}
	}

	/// <summary>
	/// Only the first null is tried: weapons [Sword, null] with capacity 2 give -1 for a two-slot
	/// item because 1 + 2 &gt; 2.
	/// </summary>
	private int TryFindFirstEmptySlot(Item item, List<Item> items)
	{
		int index = items.FindIndex((Item X) => X == null);
		if (index > -1 && !FitsInSlot(item, index, items))
		{
			index = -1;
		}
		return index;
	}

	private bool FitsInSlot(Item item, int index, List<Item> slots)
	{
		return index + item.SlotRequirement <= slots.Capacity;
	}

	/// <summary>
	/// EquipItem never reaches the throw, since CanEquip rejects types with zero slots.
	/// </summary>
	private List<Item> GetListForItemType(ItemType type)
	{
		switch (type)
		{
		case ItemType.Armor:
			return _armors;
		case ItemType.Trinket:
			return _trinkets;
		case ItemType.Shield:
		case ItemType.Weapon:
			return _weapons;
		default:
			throw new Exception("NO LIST IMPLEMENTED FOR TYPE '" + type + "'!");
		}
	}

	public List<Item> GetAllEquipedItems()
	{
		List<Item> equipped = new List<Item>();
		equipped.AddRange(FilterSlotDuplicatesFromList(_trinkets));
		equipped.AddRange(FilterSlotDuplicatesFromList(_weapons));
		equipped.AddRange(FilterSlotDuplicatesFromList(_armors));
		return equipped;
	}

	/// <summary>
	/// Each null is kept as an empty slot while an item's copies collapse to one: [Axe, Axe, null]
	/// gives [Axe, null].
	/// </summary>
	private List<Item> FilterSlotDuplicatesFromList(List<Item> items)
	{
		List<Item> filtered = new List<Item>();
		List<Item> remaining = new List<Item>(items);
		while (remaining.Count > 0)
		{
			Item item = remaining[0];
			filtered.Add(item);
			if (item == null)
			{
				remaining.RemoveAt(0);
				continue;
			}
			RemoveItemFromList(item, remaining);
		}
		return filtered;
	}

	/// <summary>
	/// True only when no list holds a null.
	/// </summary>
	public bool EverySlotInUse()
	{
		bool weaponSlotFree = _weapons.Exists((Item X) => X == null);
		bool armorSlotFree = _armors.Exists((Item X) => X == null);
		bool trinketSlotFree = _trinkets.Exists((Item X) => X == null);
		return !weaponSlotFree && !armorSlotFree && !trinketSlotFree;
	}
}
