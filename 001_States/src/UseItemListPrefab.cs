using UnityEngine;

// One row of the use-item list: a usable item of the party with its icon, name and effect.
public class UseItemListPrefab : MonoBehaviour
{
	public UISprite itemSprite;
	public UISprite iconBg;
	public UILabel itemName;
	public UILabel itemDesc;

	[HideInInspector]
	public Item item;

	public void SetItem(Item newItem)
	{
		item = newItem;
		itemSprite.spriteName = item.SpriteName;
		itemName.text = item.ItemName();
		itemDesc.text = item.UseDescription;
	}
}
