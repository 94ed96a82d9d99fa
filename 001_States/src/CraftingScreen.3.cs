using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CraftingScreen : MonoBehaviour
{
    private static readonly Dictionary<GenericIngType, string> __genericSprites = new Dictionary<GenericIngType, string>
    {
        { GenericIngType.Equipment, "enchant_recipes_general_equipment" },
        { GenericIngType.Scroll, "enchant_recipes_general_scroll" },
        { GenericIngType.Charm, "enchant_recipes_general_charm" },
        { GenericIngType.Result, "enchant_recipes_general_enchanted" },
    };

    /// <summary>
    /// Fills the recipes tab with a row per recipe the party knows, in the chosen sort order,
    /// a few rows a frame, then puts the list back where it was scrolled.
    /// </summary>
    private IEnumerator UpdateRecipeCoroutine()
    {
        while (recipeScrollViewNest.childCount > 0)
        {
            Transform old = recipeScrollViewNest.GetChild(0);
            old.parent = null;
            Destroy(old.gameObject);
        }
        recipeScrollHighlight.enabled = false;
        _selectedRecipe = null;
        _disablePrevRecipeHightlight = null;
        _craftButton.IsEnabled = false;
        UpdateSortArrows();

        List<string> ids = new List<string>(SaveManager.Instance.CampaignSave.UnlockedRecipes);
        ids.RemoveAll(X => CraftRecipeStorage.Instance.GetRecipeWithId(X) == null);
        ids.Sort(GetCurrentSorter());

        float y = 0f;
        for (int i = 0; i < ids.Count; i++)
        {
            ICraftRecipe recipe = CraftRecipeStorage.Instance.GetRecipeWithId(ids[i]);
            if (recipe is GenericRecipe)
            {
                CreateGenericRecipe(recipe as GenericRecipe, ref y);
            }
            else
            {
                CreateRecipe(recipe, ref y);
            }
            if (i % 10 == 9)
            {
                yield return null;
            }
        }
        recipeScrollView.verticalScrollBar.value = _recipesHelper.ScrollPos;
        _recipeUpdateEnumerator = null;
    }

    /// <summary>
    /// A generic recipe's row shows the kinds of item it takes; tapping one describes that kind.
    /// </summary>
    private void CreateGenericRecipe(GenericRecipe recipe, ref float y)
    {
        var listItem = JalririaExtensions.Instantiate<RecipeListItem>(recipeListPrefab, recipeScrollViewNest, new Vector3(0, y));
        listItem.recipe = recipe;

        var sprites = recipe.GenericIngredients.ConvertAll(X => __genericSprites[X]);
        SetRecipeListItemGfx(listItem, ref y, sprites, __genericSprites[GenericIngType.Result]);
        for (int j = 0; j < recipe.GenericIngredients.Count && j < listItem.ingredients.Count; j++)
        {
            SetGenericRecipeListItemInput(listItem.ingredients[j].gameObject, recipe.GenericIngredients[j]);
        }
        SetGenericRecipeListItemInput(listItem.result.gameObject, GenericIngType.Result);
    }
}
