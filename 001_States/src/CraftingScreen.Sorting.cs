/*
 * Orders the recipes tab's list by one of two keys, ingredients or result, in either direction,
 * and draws the two sort arrows to match. Each press handler changes the key or the direction and
 * then rebuilds the list through UpdateRecipeTab, which sorts the recipe ids with the comparison
 * from GetCurrentSorter.
 */
using System;
using System.Linq;

using UnityEngine;

public partial class CraftingScreen : MonoBehaviour
{
    /// <summary>
    /// This is checks if we're sorting by ingredients or not.
    /// </summary>
    private bool _sortByIngredients = true;
    /// <summary>
    /// Both keys share one direction, so switching to the other key keeps the current direction.
    /// </summary>
    private bool _ascendingOrder = true;

    //Press IngredientsSortArrow
    public void SortByIngredientsPress()
    {
        // Pressing the arrow of the key already in use flips the direction, while pressing the
        // other arrow only switches the key.
        if (_sortByIngredients)
        {
            _ascendingOrder = !_ascendingOrder;
        }
        else
        {
            _sortByIngredients = true;
        }
        UpdateRecipeTab();
    }

    //Press ResultSortArrow
    public void SortByResultPress()
    {
        if (!_sortByIngredients)
        {
            _ascendingOrder = !_ascendingOrder;
        }
        else
        {
            _sortByIngredients = false;
        }
        UpdateRecipeTab();
    }

    private Comparison<string> GetCurrentSorter()
    {
        // Multiplying a comparison result by -1 reverses it, which gives descending order.
        int sign = _ascendingOrder ? 1 : -1;
        if (_sortByIngredients)
        {
            return (X, Y) => SortByIngredients(X, Y, sign);
        }
        else
        {
            return (X, Y) => SortByResult(X, Y, sign);
        }
    }

    private int SortByIngredients(string r1, string r2, int sign)
    {
        var recipe1 = CraftRecipeStorage.Instance.GetRecipeWithId(r1);
        var recipe2 = CraftRecipeStorage.Instance.GetRecipeWithId(r2);
        // An id with no recipe sorts after all others in both directions, because this result is
        // not multiplied by sign.
        if (recipe1 == null)
        {
            return 1;
        }
        else if (recipe2 == null)
        {
            return -1;
        }

        int unowned1 = CountNumberOfUnOwnedIngredients(recipe1);
        int unowned2 = CountNumberOfUnOwnedIngredients(recipe2);
        // Generic recipes come before all other recipes whatever the direction.
        if ((recipe1 is GenericRecipe) ^ (recipe2 is GenericRecipe))
        {
            return recipe1 is GenericRecipe ? -1 : 1;
        }

        // Ascending order puts recipes with fewer unowned ingredients first. Ties then put recipes
        // with more ingredients first, and any tie left falls back to the result name.
        int value = unowned1.CompareTo(unowned2);
        if (value != 0)
        {
            return sign * value;
        }

        value = -recipe1.Ingredients.Count.CompareTo(recipe2.Ingredients.Count);
        if (value != 0)
        {
            return sign * value;
        }

        return SortByResult(r1, r2, sign);
    }

    private int SortByResult(string r1, string r2, int sign)
    {
        var recipe1 = CraftRecipeStorage.Instance.GetRecipeWithId(r1);
        var recipe2 = CraftRecipeStorage.Instance.GetRecipeWithId(r2);
        if (recipe1 == null)
        {
            return 1;
        }
        else if (recipe2 == null)
        {
            return -1;
        }

        if ((recipe1 is GenericRecipe) ^ (recipe2 is GenericRecipe))
        {
            return recipe1 is GenericRecipe ? -1 : 1;
        }
        // A recipe with no resulting item goes last in ascending order and first in descending
        // order.
        if (recipe1.ResultingItem == null)
        {
            return sign;
        }
        else if (recipe2.ResultingItem == null)
        {
            return -sign;
        }
        return sign * recipe1.ResultingItem.ItemName(1).CompareTo(recipe2.ResultingItem.ItemName(1));
    }

    private void UpdateSortArrows()
    {
        ingredientsSortArrow.spriteName = !_sortByIngredients ? "enchant_recipes_sort_unselected" : "enchant_recipes_sort_selected";
        resultSortArrow.spriteName = !_sortByIngredients ? "enchant_recipes_sort_selected" : "enchant_recipes_sort_unselected";

        // Both arrows turn 180 degrees for descending order, and only the active key's arrow gets
        // the selected sprite.
        var angle = _ascendingOrder ? 0 : 180;
        ingredientsSortArrow.transform.localRotation = Quaternion.Euler(0, 0, angle);
        resultSortArrow.transform.localRotation = Quaternion.Euler(0, 0, angle);
    }
}
