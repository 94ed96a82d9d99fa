using System.Collections.Generic;
using UnityEngine;

// One row of the crafting screen's recipe list: the ingredient icons, the result icon and the
// row background that shows the selection.
public class RecipeListItem : MonoBehaviour
{
	public List<UISprite> ingredients = new List<UISprite>();
	public UISprite result;
	public UISprite bgHighlight;

	[HideInInspector]
	public ICraftRecipe recipe;
}
