/*
 * Holds the crafting recipes in a ScriptableObject asset that is loaded lazily from Resources, and
 * resolves a list of placed items to a recipe. Lookup first tries exact-item CraftRecipe entries,
 * then falls back to GenericRecipe entries that match items by category. Unlock state lives in the
 * campaign save as a list of recipe Ids, and both recipe kinds contribute their start-unlocked
 * Ids. A GenericRecipe fills its ingredient list from the GameManager inventory and derives its
 * result from those items, caching both until SetIngredients resets them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftRecipeStorage : ScriptableObject 
{
    [SerializeField]
    private List<GenericRecipe> _genericRecipes;

    [SerializeField]
    private List<CraftRecipe> _recipes;

    private static CraftRecipeStorage instance;

    public static CraftRecipeStorage Instance
    {
        get 
        {
            // Loaded on first access from a Resources asset named "CraftRecipeStorage"; if the
            // load returns null, the next access tries again.
            if (instance == null)
            {
                instance = Resources.Load<CraftRecipeStorage>("CraftRecipeStorage");
            }
            return CraftRecipeStorage.instance; 
        }
    }

    public bool HasBeenRevealed(Item resultingItem)
    {
        // Only exact CraftRecipe entries are checked; the first one whose result equals the item
        // decides, and its Id must be in the campaign save's unlocked list.
        if (resultingItem == null) return false;
        var recipe = this._recipes.Find(x => x.ResultingItem == resultingItem);
        if (recipe == null) return false;
        return SaveManager.Instance.CampaignSave.UnlockedRecipes.Contains(recipe.Id);
    }

    public ICraftRecipe GetRecipeWithIngredients(List<Item> ingredients)
    {
        // Exact recipes take priority over generic ones; the result is null when neither kind
        // matches.
        ICraftRecipe crafting = GetRecipeWithCondition(X => X.IngredientsMatch(ingredients));
        if (crafting == null)
        {
            crafting = GetGenericRecipe(ingredients);
        }
        return crafting;
    }

    private ICraftRecipe GetGenericRecipe(List<Item> ingredients)
    {
        ICraftRecipe retVal = null;
        foreach (GenericRecipe recipe in _genericRecipes)
        {
            // Greedy match: for each category in recipe order, the first remaining item of that
            // category is taken and removed, so one item can't fill two slots.
            List<GenericIngType> generics = new List<GenericIngType>(recipe.GenericIngredients);
            int matchCounter = 0;
            List<Item> remaining = new List<Item>(ingredients);
            foreach (GenericIngType generic in generics)
            {
                foreach (Item item in remaining)
                {
                    if (generic == GetItemGenericType(item))
                    {
                        matchCounter += 1;
                        // The break right after Remove is required, because changing the list and
                        // then continuing its enumeration would throw.
                        remaining.Remove(item);
                        break;
                    }
                }
            }
            // Both counts must agree, so every category is filled and no item is left over; the
            // first generic recipe in list order that passes wins. Example: [Equipment, Charm]
            // with [sword, gem] gives 2 = 2 = 2 and matches, while [sword, gem, scroll] gives 2
            // against 3 items and is rejected.
            if (matchCounter == generics.Count && matchCounter == ingredients.Count)
            {
                retVal = recipe;
                break;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Any item type not listed here maps to the Result category.
    /// </summary>
    private GenericIngType GetItemGenericType(Item item)
    {
        switch (item.ItemType)
        {
            case ItemType.CraftGem:
                return GenericIngType.Charm;
            case ItemType.CraftScroll:
                return GenericIngType.Scroll;
            case ItemType.Weapon:
            case ItemType.Shield:
            case ItemType.Armor:
                return GenericIngType.Equipment;
            default:
                return GenericIngType.Result;
        }
    }

    /// <summary>
    /// Collects every matching exact recipe in list order; GetRecipeWithCondition below returns
    /// only the first match.
    /// </summary>
    private List<CraftRecipe> GetRecipesWithCondition(System.Predicate<CraftRecipe> pred)
    {
        List<CraftRecipe> retVal = new List<CraftRecipe>();
        foreach(CraftRecipe recipe in _recipes)
        {
            if(pred(recipe))
            {
                retVal.Add(recipe);
            }
        }
        return retVal;
    }

    private ICraftRecipe GetRecipeWithCondition(System.Predicate<CraftRecipe> pred)
    {
        foreach (CraftRecipe recipe in _recipes)
        {
            if (pred(recipe))
            {
                return recipe;
            }
        }
        return null;
    }

    internal List<string> GetDefaultUnlocks()
    {
        // Generic Ids are added before exact-recipe Ids, and duplicates are kept.
        List<string> unlocks = new List<string>();
        foreach (GenericRecipe recipe in _genericRecipes.FindAll(X => X.StartUnlocked))
        {
            unlocks.Add(recipe.Id);
        }
        foreach (CraftRecipe recipe in _recipes.FindAll(X => X.StartUnlocked))
        {
            unlocks.Add(recipe.Id);
        }
        return unlocks;
    }

    internal ICraftRecipe GetRecipeWithId(string recipeId)
    {
        // Exact recipes are searched first, so an Id shared with a generic recipe resolves to the
        // exact one.
        ICraftRecipe result = _recipes.Find(X => X.Id == recipeId);
        if (result == null) result = _genericRecipes.Find(X => X.Id == recipeId);
        return result;
    }

    internal ICraftRecipe GetRandomLockedRecipe(int maxLevel)
    {
        // Candidates are exact recipes at or below maxLevel whose Id is not yet unlocked; generic
        // recipes are never offered, and the method returns null when nothing qualifies.
        var recipes = _recipes.FindAll(X => X.Level <= maxLevel && !SaveManager.Instance.CampaignSave.UnlockedRecipes.Contains(X.Id));
        if (recipes.Count > 0)
        {
            return recipes.GetRandomItem();
        }
        else return null;
    }
}

[System.Serializable]
public class CraftRecipe : ICraftRecipe
{
    [SerializeField]
    private string id;
    [SerializeField]
    private bool startsUnlocked;
    [SerializeField]
    private Item result;
    [SerializeField]
    private List<Item> ingredients;
    [SerializeField]
    private int level;

    /// <summary>
    /// Compares as a multiset, ignoring order, on a copy so the caller's list is left intact.
    /// Example: the recipe [gem, gem, sword] against [gem, sword, sword] fails on the second gem's
    /// Remove and returns false.
    /// </summary>
    public bool IngredientsMatch(List<Item> other)
    {
        List<Item> otherCopy = new List<Item>(other);
        if (otherCopy.Count != ingredients.Count)
        {
            return false;
        }
        foreach (Item item in ingredients)
        {
            if (!otherCopy.Remove(item))
            {
                return false;
            }
        }
        return true;
    }

    public Item ResultingItem 
    {
        get { return result; }
    }

    public string Id
    {
        get { return id; }
    }
    
    public bool StartUnlocked
    {
        get { return startsUnlocked; }
    }

    public List<Item> Ingredients
    {
        // A fresh copy is returned, so callers cannot change the serialized list.
        get { return new List<Item>(ingredients); }
    }

    public int Level
    {
        get { return level; }
    }
}

/// <summary>
/// A non-serialized recipe with an empty Id, level 0 and no default unlock; its Ingredients getter
/// hands back the list itself.
/// </summary>
public class WeaponRecipe : ICraftRecipe
{
    public Item resultingItem;
    public List<Item> ingredients;

    public string Id
    {
        get { return string.Empty; }
    }

    public Item ResultingItem
    {
        get { return resultingItem; }
    }

    public List<Item> Ingredients
    {
        get { return ingredients; }
    }

    public bool StartUnlocked
    {
        get { return false; }
    }

    public int Level
    {
        get { return 0; }
    }
}

[System.Serializable]
public class GenericRecipe : ICraftRecipe 
{
    public List<GenericIngType> GenericIngredients;
    [SerializeField]
    private bool _startsUnlocked;

    [SerializeField, IdField(showClear = false, showCopy = true, showPaste = false, showGenerate = true)]
    private string _id;
    
    /// <summary>
    /// Runtime caches only; Unity does not serialize these private fields because they lack
    /// SerializeField.
    /// </summary>
    private List<Item> _ingredients;
    private Item _resultingItem;

    public string Id
    {
        get 
        {
            return _id;
        }
    }

    public bool StartUnlocked
    {
        get { return _startsUnlocked; }
    }

    public List<Item> Ingredients
    {
        get 
        {
            // A non-empty cached list is returned as is, whether it came from SetIngredients or
            // from an earlier inventory scan.
            if(_ingredients != null && _ingredients.Count > 0)
            {
                return _ingredients;
            }

            // Prefilled with nulls up to the category count so that slots can be assigned by
            // index.
            _ingredients = new List<Item>(GenericIngredients.Count);
            for(int i = 0; i < _ingredients.Capacity; i++)
            {
                _ingredients.Add(null);
            }
            var index = 0;
            var satisfied = true;

            foreach(var wanted in GenericIngredients)
            {
                foreach(var item in GameManager.Instance.itemInventory)
                {
                    // Takes the first inventory entry of the wanted category whose copies already
                    // chosen here are fewer than the entry's Value, so an item held once can't
                    // fill two slots.
                    if(ItemMatchesGenericType(item.Key, wanted) && _ingredients.FindAll(X => X == item.Key).Count < item.Value)
                    {
                        _ingredients[index] = item.Key;
                        break;
                    }
                }
                if(_ingredients.Count <= index || _ingredients[index] == null)
                {
                    satisfied = false;
                }
                index++;
            }

            if(!satisfied)
            {
                // On failure the cache is dropped and an empty list is returned, so the next read
                // scans the inventory again.
                _ingredients = null;
                return new List<Item>();
            }

            return _ingredients;

        }
    }

    /// <summary>
    /// Drops the cached result so ResultingItem rebuilds from the new items. A null argument clears
    /// the list, which makes the next Ingredients read scan the inventory; otherwise a copy of the
    /// items is stored.
    /// </summary>
    public void SetIngredients(List<Item> items)
    {
        if (_resultingItem != null)
        {
            _resultingItem = null;
        }
        if (items == null)
        {
            if (_ingredients != null) _ingredients.Clear();
        }
        else _ingredients = new List<Item>(items);
    }

    private bool ItemMatchesGenericType(Item item, GenericIngType type)
    {
        switch (type)
        {
            case GenericIngType.Charm:
                return item.ItemType == ItemType.CraftGem;
            case GenericIngType.Scroll:
                return item.ItemType == ItemType.CraftScroll;
            case GenericIngType.Equipment:
                // Equipment must be equipable, of a real item type and unenchanted
                // (EnchantmentLevel 0).
                return item.IsEquipable && item.ItemType != ItemType.Nothing && item.EnchantmentLevel == 0;
            default:
                return false;
        }
    }

    public Item ResultingItem
    {
        get 
        {
            // Computed once and cached until SetIngredients runs. Reading Ingredients may fill
            // _ingredients from the inventory, and a count mismatch, such as the empty list after
            // a failed scan, yields null.
            if(_resultingItem == null)
            {
                if(Ingredients.Count != GenericIngredients.Count)
                {
                    return null;
                }
                // The main item is the first ingredient that is neither gem nor scroll; the copy
                // receives the charm's name, or an empty string, and the scroll's
                // EnchantmentLevel.
                var mainItem = _ingredients.Find(X => X.ItemType != ItemType.CraftGem && X.ItemType != ItemType.CraftScroll);
                var scroll = _ingredients.Find(X => X.ItemType == ItemType.CraftScroll);
                var charm = _ingredients.Find(X => X.ItemType == ItemType.CraftGem);
                _resultingItem = mainItem.GetCopyWithModifiers(charm != null ? charm.name : string.Empty, scroll.EnchantmentLevel);
            }
            return _resultingItem;
        }
    }

    public int Level
    {
        get { return 0; }
    }
}
