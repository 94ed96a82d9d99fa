using System.Collections.Generic;

// A crafting recipe: which items go in and which item comes out.
public interface ICraftRecipe
{
	string Id { get; }
	Item ResultingItem { get; }
	List<Item> Ingredients { get; }
	bool StartUnlocked { get; }
	int Level { get; }
}
