using UnityEngine;

// The panel that describes one item: icon, name, description and what the item does, or, for
// things that are no item (rewards), an icon with a title and a text.
public class ItemStatsDisplay : MonoBehaviour
{
	public UISprite icon;
	public UILabel title;
	public UILabel description;
	public UILabel stats;

	public void ShowItem(Item item)
	{
		if (item == null)
		{
			Show(Helper.EmptySprite, string.Empty, string.Empty, string.Empty);
			return;
		}
		string text = item.Description;
		// a charmed item names its charm (ItemName) and lists the charm's powers after its own
		string stats = item.UseDescription + (item.CharmItem != null ? item.CharmItem.UseDescription : string.Empty);
		Show(item.SpriteName, item.ItemName(), text != null ? text : string.Empty, stats);
	}

	public void ShowSpecialInfo(string spriteName, string titleText, string text)
	{
		Show(spriteName, titleText != null ? titleText : string.Empty, text != null ? text : string.Empty, string.Empty);
	}

	private void Show(string spriteName, string titleText, string descriptionText, string statsText)
	{
		if (icon != null)
		{
			icon.spriteName = spriteName;
		}
		if (title != null)
		{
			title.text = titleText;
		}
		if (description != null)
		{
			description.text = descriptionText;
		}
		if (stats != null)
		{
			stats.text = statsText;
		}
	}
}
