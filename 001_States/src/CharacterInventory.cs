using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CharacterInventory
{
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

	[NonSerialized]
	private bool _equipBlocked;

	public event Action EquipmentChanged = delegate
	{
	};

	public Item[] Trinkets
	{
		get
		{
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

	public void Init(Character owner)
	{
		this._owner = owner;
		_trinkets = InitList(TrinketSlotCount);
		_weapons = InitList(HandSlotCount);
		_armors = InitList(ArmorSlotCount);
	}

	private List<Item> InitList(int capacity)
	{
		List<Item> list = new List<Item>(capacity);
		for (int i = 0; i < capacity; i++)
		{
			list.Add(null);
		}
		return list;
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
		bool flag = index == -1 || !(index < GetSlotCount(item.ItemType));
		if (flag || !FitsInSlot(item, index, listForItemType))
		{
			index = TryFindFirstEmptySlot(item, listForItemType);
		}
		SetItemToSlot(item, index, listForItemType);
		if (_equipBlocked)
		{
			return;
		}
		if (listForItemType.Find((Item X) => X != null && X.SlotRequirement > 1) != null)
		{
			listForItemType.Sort(SortItems);
		}
		NotifyOfEquipmentChange();
		StatsCenter.EquippedItem(item, _owner);
	}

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
		int num = b.SlotRequirement.CompareTo(a.SlotRequirement);
		if (num == 0)
		{
			return b.name.CompareTo(a.name);
		}
		return num;
	}

	private void SetItemToSlot(Item item, int index, List<Item> itemList)
	{
		_equipBlocked = false;
		List<Item> list = new List<Item>();
		List<Item> list2 = new List<Item>(itemList);
		list2.Capacity = itemList.Capacity;
		if (index == -1)
		{
			index = 0;
		}
		list.AddRange(SetToList(item, index, list2));
		for (int i = 0; i < list.Count; i++)
		{
			Item item2 = list[i];
			if (item2.SlotRequirement > 1)
			{
				break;
			}
			int num = TryFindFirstEmptySlot(item2, list2);
			if (num > -1)
			{
				SetToList(item2, num, list2);
				list.Remove(item2);
				i--;
			}
		}
		if (ScreenHelper.Instance.CurrentPanelState != PanelStates.LoadGame)
		{
			GameManager.Instance.RemoveItemFromInventory(item);
			if (GameManager.Instance.FreeInventorySlots < FilterSlotDuplicatesFromList(list).Count)
			{
				foreach (Item item3 in list)
				{
					if (!GameManager.Instance.CanAddItemToInventory(item3))
					{
						GameManager.Instance.AddItemToInventory(item, 1);
						ShowInventoryFullPopup(item, item3);
						_equipBlocked = true;
						return;
					}
				}
			}
			list.ForEach(delegate(Item X)
			{
				GameManager.Instance.AddItemToInventory(X, 1);
			});
		}
		itemList.Clear();
		itemList.AddRange(list2);
	}

	private List<Item> SetToList(Item item, int index, List<Item> itemList)
	{
		if (item == null)
		{
			return itemList;
		}
		List<Item> list = new List<Item>();
		for (int i = index; i < index + item.SlotRequirement; i++)
		{
			Item item2 = (itemList.Count <= i) ? null : itemList[i];
			if (item2 != null)
			{
				list.Add(item2);
				RemoveItemFromList(item2, itemList, true, i);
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
		return list;
	}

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

	public void MoveEquipment(Item itemToMove, int itemIndex, int newIndex)
	{
		List<Item> listForItemType = GetListForItemType(itemToMove.ItemType);
		List<Item> list = new List<Item>(listForItemType);
		Item item = list[newIndex];
		RemoveItemFromList(item, list, true, newIndex);
		RemoveItemFromList(itemToMove, list, true, itemIndex);
		SetToList(itemToMove, newIndex, list);
		SetToList(item, itemIndex, list);
		if (itemToMove.SlotRequirement > 1 || (item != null && item.SlotRequirement > 1))
		{
			list.RemoveAll((Item X) => X == null);
			list.Sort(SortItems);
			while (list.Count < listForItemType.Count)
			{
				list.Add(null);
			}
		}
		listForItemType.Clear();
		listForItemType.AddRange(list);
		NotifyOfEquipmentChange();
	}

	private void ShowInventoryFullPopup(Item toEquip, Item toRemove)
	{
		string message_title = (!(toEquip != null)) ? Language.Get("Inventory_Full_Blocked_Title") : Language.Get("Inventory_Full_Equip_Title");
		string message_text = (!(toEquip != null)) ? Language.Get("Inventory_Full_Blocked_Text") : Language.GetWithParams("Inventory_Full_Equip_Text", "Interface", new object[2]
		{
			toEquip.ItemName(1),
			toRemove.ItemName(1)
		});
		Popup.AlertOptions alertOptions = new Popup.AlertOptions();
		PopupAlert.Show(alertOptions.Title(message_title).Message(message_text));
	}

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

	private int TryFindFirstEmptySlot(Item item, List<Item> items)
	{
		int num = items.FindIndex((Item X) => X == null);
		if (num > -1 && !FitsInSlot(item, num, items))
		{
			num = -1;
		}
		return num;
	}

	private bool FitsInSlot(Item item, int index, List<Item> slots)
	{
		return index + item.SlotRequirement <= slots.Capacity;
	}

	private List<Item> GetListForItemType(ItemType type)
	{
		ItemType itemType = type;
		switch (itemType)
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
		List<Item> list = new List<Item>();
		list.AddRange(FilterSlotDuplicatesFromList(_trinkets));
		list.AddRange(FilterSlotDuplicatesFromList(_weapons));
		list.AddRange(FilterSlotDuplicatesFromList(_armors));
		return list;
	}

	private List<Item> FilterSlotDuplicatesFromList(List<Item> items)
	{
		List<Item> list = new List<Item>();
		List<Item> list2 = new List<Item>(items);
		while (list2.Count > 0)
		{
			Item item = list2[0];
			list.Add(item);
			if (item == null)
			{
				list2.RemoveAt(0);
				continue;
			}
			RemoveItemFromList(item, list2);
		}
		return list;
	}

	public bool EverySlotInUse()
	{
		bool flag = _weapons.Exists((Item X) => X == null);
		bool flag2 = _armors.Exists((Item X) => X == null);
		bool flag3 = _trinkets.Exists((Item X) => X == null);
		return !flag && !flag2 && !flag3;
	}
}
