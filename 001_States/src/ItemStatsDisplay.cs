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
		// a charmed item names its charm (ItemName) and lists after its own powers what the charm gives it: a weapon
		// the charm's condition on a critical hit (EnchantmentCondition), anything else the charm's attributes
		Condition critical = item.EnchantmentCondition;
		string stats = item.UseDescription + (critical != null ? "[icon_" + critical.condition.ToString().ToLower() + "]" + Language.Get(critical.ConditionNameKey, "Interface") + "\n"
			: item.CharmItem != null && !item.IsWeapon ? item.CharmItem.UseDescription : string.Empty);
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
