/*
 * Describes one decorative item that fills a slot, with its sprites, stat bonus and price. Its
 * localised name and description come from the Furniture table, looked up by the GameObject's
 * name.
 */
using UnityEngine;

public class Goodie : MonoBehaviour
{
	public GoodieSlot slot;
	public string spriteName;
	public string iconName;
	public ItemAttribute stats;
	public int price;
	string cachedName;

	public string CachedName
	{
		get 
		{ 
			// The name is cached on first access; an empty name is read again on each call.
			if (string.IsNullOrEmpty(cachedName))
			{
				cachedName = name;
			}
			return cachedName;
		}
	}
	
	public string TranslatedName
	{
		get { return Language.Get(name + "_Name", "Furniture"); }
	}
	
	public string TranslatedDescription
	{
		get 
		{
			// Goodies without a stat share one generic description.
			if (stats.type != ItemAttributeType.Nothing)
			{
				return Language.Get(name + "_Description", "Furniture");
			}
			return Language.Get("GenericDefaultDescription", "Furniture");
		}
	}
}
