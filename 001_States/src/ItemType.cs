/// <summary>
/// Item categories; Nothing is 0 and so is the default value.
/// </summary>
public enum ItemType
{
	Nothing,
	Weapon,
	Shield,
	Armor,
	Trinket,
	Usable,
	Ingredient,
	CraftScroll,
	CraftGem,
	Unknown,
}
