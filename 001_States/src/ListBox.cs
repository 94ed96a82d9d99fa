/*
 * Shows up to four items as a fixed pool of buttons under a title, highlights the clicked one and
 * passes clicks and double-clicks on to subscribers as item indices. Awake builds the pool and
 * SetItems fills it. Each button's delegates call UpdateSelectedIndex and DoubleClicked by method
 * name, so those two methods must keep their names.
 */
using System.Collections.Generic;
using UnityEngine;


public class ListBox : MonoBehaviour
{
	/// <summary>
	/// Fixed pool size: SetItems never shows more than this many items, and any items past the
	/// fourth are ignored.
	/// </summary>
	private const int ItemCount = 4;
	private const int ItemHeight = 20;

	public UILabel title;
	public Transform itemHolder;
	public GameObject buttonPrefab;

	private List<ListBoxButton> buttons = new List<ListBoxButton>();
	private int selectedIndex = -1;

	/// <summary>
	/// Starts as an empty lambda, so the backing delegate is never null and can be invoked without
	/// a check even when no one has subscribed.
	/// </summary>
	private System.Action<int> myItemDoubleClickedEvent = new System.Action<int>(a => { });

	public event System.Action<int> ItemDoubleClickedEvent
	{
		add
		{
			this.myItemDoubleClickedEvent += value;
		}
		remove
		{
			this.myItemDoubleClickedEvent -= value;
		}
	}

	private System.Action<int> myItemSelectionChangedEvent = new System.Action<int>(a => { });

	public event System.Action<int> ItemSelectionChangedEvent
	{
		add
		{
			this.myItemSelectionChangedEvent += value;
		}
		remove
		{
			this.myItemSelectionChangedEvent -= value;
		}
	}


	void Awake()
	{
		for (int i = 0; i < ItemCount; i++)
		{
			ListBoxButton button = buttonPrefab.Instantiate<ListBoxButton>(itemHolder);
			// Stacks buttons downward by ItemHeight, so button 2 sits at y = -40 and button 3 at y
			// = -60.
			button.transform.localPosition = new Vector3(0f, -ItemHeight * i);
			button.gameObject.SetActive(false);
			buttons.Add(button);
		}
	}

	public void Initialize(string titleText)
	{
		title.text = titleText;
	}

	public void SetItems(List<IListBoxItem> items)
	{
		for (int i = 0; i < buttons.Count; i++)
		{
			ListBoxButton button = buttons[i];
			// Buttons past the item count are hidden but keep the delegates from earlier calls.
			// selectedIndex is left unchanged here.
			bool a = items.Count > i;
			if (a)
			{
				IListBoxItem item = items[i];
				button.icon.spriteName = item.SpriteName;
				button.icon.MakePixelPerfect();
				button.label.text = item.Text;
				button.progressLabel.text = item.Progress;
				button.iconAnim.namePrefix = item.SpriteAnimPrefix;
				button.button.SetClickDelegate("UpdateSelectedIndex", this, i);
				button.button.SetDoubleClickDelegate("DoubleClicked", this, i);
			}
			button.gameObject.SetActive(a);
		}
	}

	public int SelectedIndex { get { return this.selectedIndex; } }

	public void UpdateSelectedIndex(int index)
	{
		// Clicking the item that is already selected skips the restyling loop but still raises the
		// selection event.
		if (index == this.selectedIndex)
		{
			this.myItemSelectionChangedEvent(index);
			return;
		}

		selectedIndex = index;
		for (int i = 0; i < buttons.Count; i++)
		{
			ListBoxButton button = buttons[i];
			bool selected = this.selectedIndex == i;
			button.bg.spriteName = selected ? "quest_selected" : "quest_unselected";
			button.iconAnim.enabled = selected;
		}
		this.myItemSelectionChangedEvent(index);
	}

	public void DoubleClicked(int index)
	{
		this.myItemDoubleClickedEvent(index);
	}


	public interface IListBoxItem
	{
		string Text { get; }
		string Progress { get; }
		string SpriteName { get; }
		string SpriteAnimPrefix { get; }
	}
}
