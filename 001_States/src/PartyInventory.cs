using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The party's item bag as a grid of slots: one slot per kind of item in
// GameManager.itemInventory, with its count, and one selected slot. A tap on a slot calls the
// owner's click method with the slot index, a double tap its double tap method.
public class PartyInventory : MonoBehaviour
{
	public GameObject slotPrefab;
	public UIGrid grid;
	public int slotCount = 18;
	public int columns = 6;
	public float slotSize = 40f;
	public UISprite highlight;

	public Dictionary<Item, int> itemsList = new Dictionary<Item, int>();

	private List<Item> _items = new List<Item>();
	private List<SlotRefHelper> _slots = new List<SlotRefHelper>();
	private int _selectedIndex = -1;
	private string _clickMethod;
	private string _doubleTapMethod;
	private MonoBehaviour _target;

	public int ItemCount
	{
		get { return _items.Count; }
	}

	public int SelectedIndex
	{
		get { return _selectedIndex; }
		set
		{
			_selectedIndex = value;
			UpdateHighlight();
		}
	}

	public Item SelectedItem
	{
		get { return GetItem(_selectedIndex); }
		set { SelectedIndex = GetItemIndex(value); }
	}

	public void Init(string clickMethod, string doubleTapMethod, MonoBehaviour target, System.Action<SlotRefHelper, int> slotCustomization)
	{
		_clickMethod = clickMethod;
		_doubleTapMethod = doubleTapMethod;
		_target = target;
		Transform parent = grid != null ? grid.transform : transform;
		for (int i = 0; i < slotCount; i++)
		{
			GameObject go = (GameObject)Instantiate(slotPrefab);
			go.name = "Slot" + (i + 1);
			go.transform.parent = parent;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = new Vector3((i % columns) * slotSize, -(i / columns) * slotSize);
			go.SetActive(true);
			SlotRefHelper slot = go.GetComponent<SlotRefHelper>();
			int index = i;
			GameObject fg = slot.foreground.gameObject;
			JalririaDelegateDataholder data = fg.GetComponent<JalririaDelegateDataholder>();
			if (data == null)
			{
				data = fg.AddComponent<JalririaDelegateDataholder>();
			}
			data.intParamValue = index;
			UIEventListener listener = UIEventListener.Get(fg);
			listener.onClick += X => Call(_clickMethod, index);
			listener.onDoubleClick += X => Call(_doubleTapMethod, index);
			if (slotCustomization != null)
			{
				slotCustomization(slot, index);
			}
			_slots.Add(slot);
		}
		if (grid != null)
		{
			grid.Reposition();
		}
		UpdateInventory();
	}

	public int UpdateInventory()
	{
		return UpdateInventory(null);
	}

	// Rebuilds the slots from the party's items, leaving out one of an item for each time it is
	// in notShown (items lying in the crafting slots). Keeps the selected index as it is.
	public int UpdateInventory(List<Item> notShown)
	{
		itemsList = new Dictionary<Item, int>();
		_items.Clear();
		foreach (KeyValuePair<Item, int> pair in GameManager.Instance.itemInventory)
		{
			int count = pair.Value;
			if (notShown != null)
			{
				count -= notShown.FindAll(X => X == pair.Key).Count;
			}
			if (count > 0)
			{
				itemsList.Add(pair.Key, count);
				_items.Add(pair.Key);
			}
		}
		for (int i = 0; i < _slots.Count; i++)
		{
			SlotRefHelper slot = _slots[i];
			Item item = GetItem(i);
			slot.foreground.spriteName = item != null ? item.SpriteName : Helper.EmptySprite;
			if (slot.label != null)
			{
				slot.label.text = item != null && itemsList[item] > 1 ? itemsList[item].ToString() : string.Empty;
			}
			if (slot.unique != null)
			{
				slot.unique.gameObject.SetActive(item != null && item.IsUnique);
			}
		}
		UpdateHighlight();
		return _selectedIndex;
	}

	// After the selected item ran out, moves the selection to the last item there is.
	public bool CheckIfLastAndSelect()
	{
		if (_items.Count > 0 && _selectedIndex >= _items.Count)
		{
			SelectedIndex = _items.Count - 1;
			return true;
		}
		return false;
	}

	public Item GetItem(int index)
	{
		return index >= 0 && index < _items.Count ? _items[index] : null;
	}

	public int GetItemIndex(Item item)
	{
		return item == null ? -1 : _items.IndexOf(item);
	}

	public GameObject GetItemObject(Item item)
	{
		int index = GetItemIndex(item);
		return index >= 0 && index < _slots.Count ? _slots[index].foreground.gameObject : null;
	}

	private void UpdateHighlight()
	{
		for (int i = 0; i < _slots.Count; i++)
		{
			_slots[i].Highlight = i == _selectedIndex && GetItem(i) != null;
		}
		if (highlight != null)
		{
			bool shown = GetItem(_selectedIndex) != null && _selectedIndex < _slots.Count;
			highlight.gameObject.SetActive(shown);
			if (shown)
			{
				highlight.transform.position = _slots[_selectedIndex].transform.position;
			}
		}
	}

	private void Call(string method, int index)
	{
		if (_target == null || string.IsNullOrEmpty(method))
		{
			return;
		}
		MethodInfo info = _target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (info != null)
		{
			info.Invoke(_target, info.GetParameters().Length == 1 ? new object[] { index } : null);
		}
	}
}
