/*
 * Runs the crafting screen, which has two tabs. On the crafting tab, items from the party
 * inventory go into ingredient slots, and after every change UpdateCraftTab looks up the recipe
 * they match and redraws the result slot. On the recipes tab, unlocked recipes are listed, a row
 * can be picked, and UseRecipe copies that recipe's ingredients into the slots before switching
 * back. A craft runs CraftButtonPress, then StartCrafting (room, gold and confirmation checks),
 * then ConfirmCrafting (pay and swap items), then the CraftingAnimation coroutine. The methods
 * share _selectedRecipe, shownItemPanel and the craftingAnimation handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using InControl;

public partial class CraftingScreen : MonoBehaviour
{
    /// <summary>
    /// NotSet exists so that ChangeTab never skips the first switch to a real tab.
    /// </summary>
    private enum Tab
    {
        NotSet = -1,
        Crafting,
        Recipes,
    }
    [Serializable]
    private class Slot
    {
        public SlotRefHelper gfx;
        [HideInInspector]
        public Item item;
    }

    /// <summary>
    /// Both costs are 5, so CraftCost comes out as 5 whichever branch it takes.
    /// </summary>
    private const int __craftCost = 5;
    private const int __craftCostUnknown = 5;

    public UIScrollView recipeScrollView;
    public Transform recipeScrollViewNest;
    public GameObject recipeListPrefab;
    public float recipeOffsetY;
    public UISprite recipeScrollHighlight;

    public UISprite ingredientsSortArrow;
    public UISprite resultSortArrow;

    public Transform itemStatsHolderCraft;
    public Transform itemStatsHolderRecipes;
    public GameObject itemStatsDisplayPrefab;
    private ItemStatsDisplay itemStatsCraft;
    private ItemStatsDisplay itemStatsRecipes;

    public Transform itemsParent;
    public GameObject inventoryPrefab;
    [HideInInspector]
    public PartyInventory inventory;

    [SerializeField]
    private JalririaSimpleTab _tabCrafting;
    [SerializeField]
    private JalririaSimpleTab _tabIngredients;
    public GameObject tab0Content;
    public GameObject tab1Content;

    [SerializeField]
    private List<Slot> craftSlots;
    [SerializeField]
    private Slot resultSlot;
    [SerializeField]
    private UISpriteAnimation resultAnim;
    [SerializeField]
    private UISprite slotCover;
    [SerializeField]
    private UISpriteAnimation resultExplosion;

    [SerializeField]
    private JalririaSimpleButton _craftButton;

    public GameObject bgDecoPrefab;
    private BackgroundDecorations bgDeco;
    public BackgroundDecorations.Settings bgSettings;

    private Tab tab = Tab.NotSet;

    public bool IsCrafting { get; set; }
    public int CraftCost
    {
        get
        {
            // A recipe counts as known when its result has been revealed or when it is a generic
            // recipe.
            return KnownRecipeSelected ? __craftCost : __craftCostUnknown;
        }
    }

    private bool KnownRecipeSelected
    {
        get
        {
            if (_selectedRecipe == null)
            {
                return false;
            }
            return CraftRecipeStorage.Instance.HasBeenRevealed(_selectedRecipe.ResultingItem)
                || _selectedRecipe is GenericRecipe;
        }
    }

    public Item CurrentResultingItem
    {
        get
        {
            return _selectedRecipe != null ? _selectedRecipe.ResultingItem : null;
        }
    }

    private void Awake()
    {
        if (inventory == null)
        {
            inventory = JalririaExtensions.Instantiate<PartyInventory>(inventoryPrefab, itemsParent);
            // The two strings match the names of handlers below, so keep them in step if either
            // handler is renamed.
            inventory.Init("ShowInventoryInfo", "HandleInventoryDoubleTap", this, SlotCustomization);
        }
        if (itemStatsCraft == null)
        {
            itemStatsCraft = JalririaExtensions.Instantiate<ItemStatsDisplay>(itemStatsDisplayPrefab, itemStatsHolderCraft);
        }
        if (itemStatsRecipes == null)
        {
            itemStatsRecipes = JalririaExtensions.Instantiate<ItemStatsDisplay>(itemStatsDisplayPrefab, itemStatsHolderRecipes);
        }
        if (bgDeco == null)
        {
            bgDeco = JalririaExtensions.Instantiate<BackgroundDecorations>(bgDecoPrefab, transform);
            bgDeco.Init(bgSettings);
        }
        if (_recipesHelper == null)
        {
            _recipesHelper = new JalririaTabHelper("RecipesTabHelper");
        }
        IsCrafting = false;
        ResetSlots();
    }

    private void SlotCustomization(SlotRefHelper slot, int index)
    {
        // Each inventory slot gets a drag component that knows its inventory index and this
        // screen, so an item can be dragged into an ingredient slot.
        var drag = slot.foreground.gameObject.AddComponent<CraftingDragItem>();
        drag.inventoryIndex = index;
        drag.craftingScreen = this;
    }

    private void OnEnable()
    {
        recipeScrollView.verticalScrollBar.value = 0;
        resultAnim.gameObject.SetActive(false);
        resultExplosion.gameObject.SetActive(false);
        // Clearing the tab first stops ChangeTab from returning early when the screen was last
        // closed on the crafting tab.
        tab = Tab.NotSet;
        ChangeTab(Tab.Crafting);
        ResetSlots();

        // This listener is removed again in OnDisable so that a closed screen does not react to
        // rotation.
        JalririaResolutionChange.ScreenOrientationChanged.Listen(ScreenOrientationChanged);
        bgDeco.Reveal(JalririaResolutionChange.IsLandscape());
    }

    private void OnDisable()
    {
        JalririaResolutionChange.ScreenOrientationChanged.Unlisten(ScreenOrientationChanged);
        ResetSlots();
        // Resetting the stored scroll position means the recipe list reopens at the top.
        _recipesHelper.ScrollPos = 0;
    }

    private void ShowInventoryInfo(int index)
    {
        // Passing -1 clears the highlight from every ingredient slot.
        UpdateIngredientSlotGraphics(-1);
        resultSlot.gfx.background.enabled = false;
        inventory.SelectedIndex = index;
        if (_selectedRecipe == null)
        {
            // The dummy recipe's ResultingItem is null, so CurrentResultingItem stays null while
            // it is selected.
            _selectedRecipe = _dummyRecipe;
        }
        // An index of -1 stands for the result slot, so the stats panel shows the recipe's result
        // instead of an inventory item.
        var item = index == -1 ? CurrentResultingItem : inventory.SelectedItem;

        itemStatsCraft.ShowItem(item);
        shownItemPanel = 1;
    }

    private void HandleInventoryDoubleTap(int index)
    {
        // Double taps are ignored while the craft animation runs.
        if (craftingAnimation != null) return;

        inventory.SelectedIndex = index;
        if (inventory.SelectedItem != null && !inventory.SelectedItem.IsUnique)
        {
            // Unique items and craft-only items never go into a slot. Any other item goes into the
            // first empty slot, or replaces slot 0 when every slot is full.
            if (!inventory.SelectedItem.CanOnlyBeCrafted)
            {
                SetIngredientSlotItem(inventory.SelectedItem, GetNextEmptyIngredientSlot());
            }
        }
    }

    public void ChangeTabPress(int i)
    {
        Tab newTab = (Tab)i;
        ChangeTab(newTab);
    }

    private void Update()
    {
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Crafting)
        {
            if (InputManager.ActiveDevice.LeftBumper.WasReleased)
            {
                ChangeTabPress(0);
            }
            if (InputManager.ActiveDevice.RightBumper.WasReleased)
            {
                ChangeTabPress(1);
            }
            // Action3 does what the craft button does on the current tab.
            if (InputManager.ActiveDevice.Action3.WasReleased)
            {
                if (tab == Tab.Crafting)
                {
                    CraftButtonPress();
                }
                else if (tab == Tab.Recipes)
                {
                    UseRecipe();
                }
            }
        }
    }

    private void ChangeTab(Tab newTab)
    {
        if (tab == newTab) return;
        tab = newTab;
        bool isTab0 = tab == Tab.Crafting;
        bool isTab1 = tab == Tab.Recipes;
        tab0Content.SetActive(isTab0);
        tab1Content.SetActive(isTab1);
        _tabCrafting.IsSelected = isTab0;
        _tabIngredients.IsSelected = isTab1;
        if (isTab0)
        {
            // Leaving the recipes tab mid-animation stops the animation, and RestoreSlotPositions
            // then snaps the half-moved slot sprites back.
            if (craftingAnimation != null)
            {
                StopCoroutine(craftingAnimation);
                craftingAnimation = null;
            }
            RestoreSlotPositions();
            UpdateCraftTab();
            // When a recipe matches the slots, -1 shows its result; otherwise the stats show the
            // selected inventory item.
            ShowInventoryInfo(_selectedRecipe != null ? -1 : inventory.SelectedIndex);
            ResetRecipeTab();
        }
        else if (isTab1)
        {
            _recipesHelper.ReturnItems(recipeScrollViewNest);
            UpdateRecipeTab();
            // Clearing the UI selection keeps a control on the hidden crafting tab from staying
            // focused.
            UICamera.selectedObject = null;
        }
    }

    public void UpdateCraftTab()
    {
        if (tab != Tab.Crafting)
        {
            return;
        }

        // The result slot's item is counted too, so a freshly crafted item can take part in the
        // next recipe match.
        var ingredients = GetItemsInAllSlots();
        inventory.UpdateInventory(ingredients);
        _selectedRecipe = GetRecipeForCurrentIngredients();

        int times = NumItemsInSlots();

        // At least two filled ingredient slots are needed before crafting is offered.
        _craftButton.IsEnabled = times >= 2;
        _craftButton.Text = Language.GetWithParams("Crafting_CraftButtonLabel_Crafting", CraftCost);

        var result = CurrentResultingItem;
        UpdateResultSlotGraphics(false, result);
        // shownItemPanel records what the stats panel last showed: 1 is an inventory item, 2 is
        // the result, and 3 is an ingredient slot. Each value restores the matching highlight.
        if (shownItemPanel == 1)
        {
            craftSlots.ForEach(X => X.gfx.background.enabled = false);
            resultSlot.gfx.background.enabled = false;
            itemStatsCraft.ShowItem(inventory.SelectedItem);
        }
        else if (shownItemPanel == 2)
        {
            craftSlots.ForEach(X => X.gfx.background.enabled = false);
            resultSlot.gfx.background.enabled = true;
        }
        else if (shownItemPanel == 3)
        {
            foreach (var item in craftSlots)
            {
                if (item.item != null && item.gfx.background.enabled)
                {
                    itemStatsCraft.ShowItem(item.item);
                    return;
                }
            }
        }
    }

    private ICraftRecipe GetRecipeForCurrentIngredients()
    {
        // The recipe is found from every slot, result included, but a generic recipe is given only
        // the ingredient slots.
        var recipe = CraftRecipeStorage.Instance.GetRecipeWithIngredients(GetItemsInAllSlots());

        if (recipe == null)
        {
            return null;
        }
        if (recipe is GenericRecipe)
        {
            (recipe as GenericRecipe).SetIngredients(GetSelectedIngredients());
        }
        return recipe;
    }

    public void CraftButtonPress()
    {
        if (tab == Tab.Crafting && _craftButton.IsEnabled)
        {
            StartCoroutine(StartCrafting());
        }
        else if (tab == Tab.Recipes)
        {
            UseRecipe();
        }
    }

    private IEnumerator StartCrafting()
    {
        var ingredients = GetSelectedIngredients();

        // A craft needs at least two ingredients, which matches the button's enable rule.
        if (ingredients.Count < 2)
        {
            yield break;
        }

        bool hasRoom = CheckRoomForResultingItem(ingredients);

        if (!hasRoom)
        {
            var okBuilder = new Popup.AlertOptions();
            PopupAlert.Show(okBuilder
                  .Title(Language.Get("Crafting_NoRoomForItem_Title"))
                  .Message(Language.GetWithParams("Crafting_NoRoomForItem_Text", CraftCost)));

            yield break;
        }

        if (GameManager.Instance.CanAfford(CraftCost))
        {
            var builder = new Popup.QuestionOptions();
            var popup = PopupQuestion.Show(
                builder.Title(Language.Get("Crafting_PayForCraft_Title"))
                .Message(Language.GetWithParams("Crafting_PayForCraft_Text", CraftCost)));
            // The coroutine waits until the player answers, and crafting goes ahead only on yes.
            yield return StartCoroutine(popup.Result.Wait);
            if (popup.Result.Value.data.yes)
            {
                yield return StartCoroutine(ConfirmCrafting(ingredients));
            }
        }
        else
        {
            Helper.ShowGetMoreGoldQuestion(Language.Get("Blacksmith_NotEnoughGold", "Interface"));
        }
    }

    private void UseRecipe()
    {
        // The dummy recipe is ruled out first because its Ingredients property throws.
        if (_selectedRecipe == null || _selectedRecipe == _dummyRecipe )
        {
            return;
        }

        if (CountNumberOfUnOwnedIngredients(_selectedRecipe) > 0)
        {
            return;
        }

        var ingredients = _selectedRecipe.Ingredients;

        itemStatsCraft.ShowItem(CurrentResultingItem);
        shownItemPanel = 2;
        // Ingredient i goes to slot i. An index past the last slot is skipped by
        // SetIngredientSlotItem.
        for (int i = 0; i < ingredients.Count; i++)
        {
            SetIngredientSlotItem(ingredients[i], i);
        }
        inventory.SelectedIndex = -1;
        UpdateResultSlotGraphics(true, CurrentResultingItem);

        ChangeTab(Tab.Crafting);
    }

    private IEnumerator ConfirmCrafting(List<Item> ingredients)
    {
        // The cost is read before anything changes so that the amount charged matches the amount
        // the popup showed.
        var cost = CraftCost;

        // The lookup uses only the ingredients, not the result slot. A generic recipe that yields
        // nothing stops here before any gold is spent.
        var recipe = CraftRecipeStorage.Instance.GetRecipeWithIngredients(ingredients);
        if (recipe is GenericRecipe)
        {
            (recipe as GenericRecipe).SetIngredients(ingredients);
            if (recipe.ResultingItem == null)
            {
                yield break;
            }
        }

        if (!GameManager.Instance.SpendGold(cost))
        {
            yield break;
        }
        StatsCenter.CraftedItem(recipe != null ? recipe.ResultingItem : null, KnownRecipeSelected, CraftCost);

        // When no recipe matches, the gold is still spent but the ingredients stay in the
        // inventory, and the animation then shows the failure popup.
        if (recipe != null)
        {
            foreach (var ingredient in ingredients)
            {
                GameManager.Instance.RemoveItemFromInventory(ingredient);
            }

            StatsCenter.PartyGainedNewItem(recipe.ResultingItem, 1);
            GameManager.Instance.AddItemToInventory(recipe.ResultingItem);
            GameManager.Instance.AddRecipeUnlocked(recipe.Id);
        }
        // The handle is stored so that ChangeTab can stop the animation and
        // HandleInventoryDoubleTap can tell that it is running.
        craftingAnimation = CraftingAnimation(recipe);
        StartCoroutine(craftingAnimation);
    }

    private IEnumerator CraftingAnimation(ICraftRecipe recipe)
    {
        MediaLibrary.Instance.PlayAudio("craft-item");
        _craftButton.IsEnabled = false;
        slotCover.gameObject.SetActive(true);
        var resultPos = resultSlot.gfx.foreground.transform.position;
        float time = 0.5f;
        float delay = 0.1f;
        int i = 0;
        while (i < craftSlots.Count)
        {
            // Later slots move faster, so with four slots the moves take 0.5, 0.4, 0.3 and 0.2
            // seconds and all arrive by the 0.5 second wait.
            float moveTime = time - delay * i;
            var sprite = craftSlots[i].gfx.foreground;
            var tween = TweenPosition.Begin(sprite.gameObject, moveTime, resultPos, true);
            tween.method = UITweener.Method.EaseOut;
            i++;
        }

        resultExplosion.gameObject.SetActive(true);

        yield return new WaitForSeconds(time);
        resultExplosion.ResetToBeginning();

        // One third of the explosion's run passes before the slots clear. For example, 12 frames
        // at 24 frames per second last 0.5 seconds, so the wait is about 0.17 seconds.
        float explosionLength_s = (float)resultExplosion.frames / (resultExplosion.framesPerSecond);
        yield return new WaitForSeconds(explosionLength_s / 3);

        ResetSlots();
        if (recipe != null)
        {
            UpdateResultSlotGraphics(true, recipe.ResultingItem);

            // The crafted item now sits in the result slot and counts as an input for the next
            // recipe lookup until it is returned.
            PutItemToSlot(recipe.ResultingItem, resultSlot);

            if (recipe is GenericRecipe)
            {
                (recipe as GenericRecipe).SetIngredients(null);
            }
            resultAnim.gameObject.SetActive(true);
        }
        else
        {
            var okBuilder = new Popup.AlertOptions();
            var popup = PopupAlert.Show(okBuilder
                .Title(Language.Get("Crafting_Failed_Title", "Interface"))
                .Message(Language.Get("Crafting_Failed_Text", "Interface"))
                .ItemSpriteName("crafting_failed_icon"));
            yield return StartCoroutine(popup.Result.Wait);
            UpdateResultSlotGraphics(false, null); 
        }
        // Slot positions, the craft tab and the handle are reset only after every wait, so the
        // animation counts as running until it ends.
        RestoreSlotPositions();
        UpdateCraftTab();
        craftingAnimation = null;
    }

    private static bool CheckRoomForResultingItem(List<Item> ingredients)
    {
        // When the inventory is full, there is room only if some ingredient would be used up
        // entirely. For example, ingredients A, A, B with 2 A held free A's place, so this returns
        // true.
        if (!GameManager.Instance.InventoryFull)
        {
            return true;
        }
        
        var counter = from x in ingredients
                      group x by x into g
                      select new { Ingredient = g.Key, Count = g.Count() };
        foreach (var e in counter)
        {
            int curCount = 0;
            GameManager.Instance.itemInventory.TryGetValue(e.Ingredient, out curCount);

            if (curCount == e.Count)
                return true;
        }
        return false;
    }

    private int GetNextEmptyIngredientSlot()
    {
        for (int i = 0; i < craftSlots.Count; i++)
        {
            if (craftSlots[i].item == null)
            {
                return i;
            }
        }
        // When every slot is full this returns 0, so slot 0's item gets replaced.
        return 0;
    }

    internal void SetIngredientSlotItem(Item item, int ingredientSlotIndex)
    {
        if (item == null)
        {
            // A null item falls back to the selected inventory item. If there is still nothing, no
            // change is made.
            item = inventory.SelectedItem;
        }
        if (item == null)
        {
            return;
        }
        if (ingredientSlotIndex >= 0 && ingredientSlotIndex < craftSlots.Count)
        {
            // A crafted item in the result slot goes back to the inventory before a new ingredient
            // is placed.
            if (resultSlot.item != null)
            {
                ReturnToInventory(-1);
            }
            var slot = craftSlots[ingredientSlotIndex];
            PutItemToSlot(item, slot);
            SetSelectedSlot(ingredientSlotIndex);
        }
        // The craft tab is refreshed even when the index was out of range.
        UpdateCraftTab();
    }

    internal void SetIngredientSlotItem(int inventoryIndex, int ingredientSlotIndex)
    {
        var item = inventory.GetItem(inventoryIndex);
        // Unique items and craft-only items are refused here, the same as for double taps.
        if (!item.IsUnique && !item.CanOnlyBeCrafted)
        {
            SetIngredientSlotItem(item, ingredientSlotIndex);
        }
    }

    private static void PutItemToSlot(Item item, Slot slot)
    {
        slot.item = item;
        // The item must not be null, because its sprite name is read.
        slot.gfx.foreground.spriteName = item.SpriteName;
    }

    public void DoubleClickOnItem(int index)
    {
    }

    int NumItemsInSlots()
    {
        return craftSlots.Count(X => X.item != null);
    }

    List<Item> GetItemsInAllSlots()
    {
        // GetSelectedIngredients returns only the ingredient slots; this list adds the result
        // slot's item.
        var ingredients = GetSelectedIngredients();
        if (resultSlot.item != null)
        {
            ingredients.Add(resultSlot.item);
        }
        return ingredients;
    }

    List<Item> GetSelectedIngredients()
    {
        var list = new List<Item>();
        foreach (var slot in craftSlots)
        {
            if (slot.item != null)
            {
                list.Add(slot.item);
            }
        }
        return list;
    }

    void RestoreSlotPositions()
    {
        foreach (var slot in craftSlots)
        {
            var sprite = slot.gfx.foreground;
            var tween = sprite.GetComponent<TweenPosition>();
            if (tween != null)
            {
                Destroy(tween);
            }
            sprite.transform.localPosition = Vector3.zero;
        }
    }

    void ResetSlots()
    {
        // Resetting also hides the cover that CraftingAnimation shows over the slots.
        slotCover.gameObject.SetActive(false);
        foreach (var slot in craftSlots)
        {
            ResetSlot(slot);
        }
        ResetSlot(resultSlot);
    }

    void ResetSlot(int index)
    {
        var slot = craftSlots[index];
        ResetSlot(slot);
    }

    private void ResetSlot(Slot slot)
    {
        slot.item = null;
        slot.gfx.foreground.spriteName = Helper.EmptySprite;
        slot.gfx.background.enabled = false;
    }

    public void ReturnToInventory(int slotIndex)
    {
        Item item;

        // An index of -1 stands for the result slot, which also hides its animations. An empty
        // result slot is left as it is.
        if (slotIndex == -1)
        {
            item = resultSlot.item;
            if (item == null)
            {
                return;
            }
            ResetSlot(resultSlot);
            resultAnim.gameObject.SetActive(false);
            resultExplosion.gameObject.SetActive(false);
        }
        else
        {
            item = craftSlots[slotIndex].item;
            ResetSlot(slotIndex);
        }
        // The returned item becomes the inventory selection, and the stats panel switches to it.
        inventory.SelectedItem = item;
        shownItemPanel = 1;
        UpdateCraftTab();
    }

    internal void UpdateResultSlotGraphics(bool selected, Item resultingItem = null)
    {
        bool hasResultItem = resultSlot.item != null;

        // When no item is passed and the slot is selected, the current recipe's result is used,
        // then the result slot's item. If both are missing, the error is logged and the slot is
        // blanked.
        if (resultingItem == null)
        {
            if (selected)
            {
                if (_selectedRecipe != null)
                {
                    resultingItem = CurrentResultingItem;
                }
                else if (hasResultItem)
                {
                    resultingItem = resultSlot.item;
                }
                else
                {
                    Debug.LogError("ITEM WAS NULL!");
                    resultSlot.gfx.foreground.spriteName = string.Empty;
                    return;
                }
            }
        }

        // A result is shown only when it is enchanted or already revealed, or when the slot
        // actually holds an item.
        bool hasResult = resultingItem != null && (resultingItem.EnchantmentLevel > 0 || CraftRecipeStorage.Instance.HasBeenRevealed(resultingItem));
        bool show = hasResultItem ? true : hasResult;
        // An unrevealed result shows as a mystery item, but a generic recipe never does.
        bool showQuestionMark = !(_selectedRecipe is GenericRecipe) && resultingItem != null && !CraftRecipeStorage.Instance.HasBeenRevealed(resultingItem);

        resultSlot.gfx.background.enabled = selected;
        // The checks run in order: nothing, then the mystery icon at half alpha, then the slot's
        // real item at full alpha, then a preview at half alpha. For example, an unrevealed result
        // with EnchantmentLevel 0 and an empty slot gives nothing.
        if (!show)
        {
            SetupResultItem(null, 1);
        }
        else if (showQuestionMark)
        {
            SetupResultItem(Item.MysteryResult, 0.5f);
        }
        else if (hasResultItem)
        {
            SetupResultItem(resultSlot.item, 1);
        }
        else if (hasResult)
        {
            SetupResultItem(resultingItem, 0.5f);
        }
    }

    private void SetupResultItem(Item item, float alpha)
    {
        var hasItem = item != null;

        itemStatsCraft.ShowItem(item);
        if (item != null)
        {
            shownItemPanel = 2;
        }

        resultSlot.gfx.foreground.enabled = hasItem;
        resultSlot.gfx.foreground.spriteName = !hasItem ? string.Empty : item.SpriteName;
        resultSlot.gfx.foreground.alpha = alpha;
        // Only a real item at full alpha can be dragged out; a half-alpha preview cannot.
        resultSlot.gfx.foreground.GetComponent<UIDragDropItem>().enabled = alpha == 1;
    }

    public void SetSelectedSlot(int slotIndex)
    {
        inventory.SelectedIndex = -1;
        // A result slot holding an item that matches no recipe shows that item's stats, and the
        // graphics are left untouched.
        if (slotIndex == -1 && resultSlot != null
            && resultSlot.item != null
            && CurrentResultingItem == null)
        {
            shownItemPanel = 3;
            itemStatsCraft.ShowItem(resultSlot.item);
            return;
        }

        UpdateIngredientSlotGraphics(slotIndex);
        var result = CurrentResultingItem;
        // The result slot is drawn as selected only when the index is -1.
        UpdateResultSlotGraphics(slotIndex == -1, result);

        if (slotIndex >= 0)
        {
            var oldIngredient = craftSlots[slotIndex];
            if (oldIngredient.item != null)
            {
                shownItemPanel = 3;
                itemStatsCraft.ShowItem(oldIngredient.item);
            }
        }
    }

    void UpdateIngredientSlotGraphics(int selectedSlot)
    {
        for (int i = 0; i < craftSlots.Count; i++)
        {
            // A slot is highlighted only when it is the chosen one and holds an item, so -1 clears
            // every highlight.
            craftSlots[i].gfx.background.enabled = selectedSlot == i && craftSlots[i].item != null;
        }
    }

    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }

    private void ScreenOrientationChanged(ScreenOrientation orientation)
    {
        bgDeco.Reveal(orientation.IsLandscape(), true);
    }

    #region Recipe Tab
    /// <summary>
    /// Stands for an inventory selection with no recipe. ResultingItem and StartUnlocked return
    /// values, and every other member throws, so code must check for this object before reading
    /// them.
    /// </summary>
    private class DummyRecipe : ICraftRecipe
    {
        public string Id { get { throw new NotSupportedException(); } }

        public Item ResultingItem { get { return null; } }

        public List<Item> Ingredients { get { throw new NotSupportedException(); } }

        public bool StartUnlocked { get { return false; } }

        public int Level { get { throw new NotSupportedException(); } }
    }

    private static DummyRecipe _dummyRecipe = new DummyRecipe();

    IEnumerator craftingAnimation;
    private int shownItemPanel = 0;
    /// <summary>
    /// Resets the previously highlighted recipe row to its normal sprite.
    /// </summary>
    private Action _disablePrevRecipeHightlight;
    private ICraftRecipe _selectedRecipe;
    private JalririaTabHelper _recipesHelper;
    private IEnumerator _recipeUpdateEnumerator;
    private GameObject _selectedGameObject;
    private Item _selectedIngredient;
    private GenericIngType _selectedGenericIngredient = GenericIngType.Result;
    private void ResetRecipeTab()
    {
        StoreRecipes();
    }

    private void StoreRecipes()
    {
        _recipesHelper.ScrollPos = recipeScrollView.verticalScrollBar.value;
        // The loop keeps taking the first child, so it ends only because StoreItem takes that
        // child out of the nest.
        while (recipeScrollViewNest.childCount > 0)
        {
            _recipesHelper.StoreItem(recipeScrollViewNest.GetChild(0));
        }
    }

    private void UpdateRecipeTab()
    {
        // A build still in progress is stopped so that two builds never add rows to the same list.
        if (_recipeUpdateEnumerator != null)
        {
            StopCoroutine(_recipeUpdateEnumerator);
        }

        _recipeUpdateEnumerator = UpdateRecipeCoroutine();
        StartCoroutine(_recipeUpdateEnumerator);
    }

    /// <summary>
    /// Fills the recipes tab with a row per recipe the party knows, in the chosen sort order,
    /// a few rows a frame, then puts the list back where it was scrolled.
    /// </summary>
    private IEnumerator UpdateRecipeCoroutine()
    {
        // The recipe selection is cleared and the craft button disabled until a row is clicked.
        recipeScrollViewNest.DestroyAllChildren();
        recipeScrollHighlight.enabled = false;
        _selectedRecipe = null;
        _disablePrevRecipeHightlight = null;
        _craftButton.IsEnabled = false;
        UpdateSortArrows();

        List<string> ids = new List<string>(SaveManager.Instance.CampaignSave.UnlockedRecipes);
        // Ids with no recipe are removed before sorting, so every row below has a recipe.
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
            // The coroutine pauses after every tenth row, so 25 recipes pause after rows 10 and
            // 20.
            if (i % 10 == 9)
            {
                yield return null;
            }
        }
        // The scroll position saved by StoreRecipes is restored once every row exists.
        recipeScrollView.verticalScrollBar.value = _recipesHelper.ScrollPos;
        _recipeUpdateEnumerator = null;
    }

    private void CreateRecipe(ICraftRecipe recipe, ref float y)
    {
        var ingredients = recipe.Ingredients;
        // The row goes at the current y, and SetRecipeListItemGfx then moves y down by one row for
        // the next one.
        var listItem = JalririaExtensions.Instantiate<RecipeListItem>(recipeListPrefab, recipeScrollViewNest, new Vector3(0, y));
        listItem.recipe = recipe;

        SetRecipeListItemGfx(listItem, ref y, ingredients, recipe.ResultingItem);
        SetRecipeListItemInput(listItem);
    }

    /// <summary>
    /// Every GenericIngType that a generic recipe uses must have an entry here, or the lookups in
    /// CreateGenericRecipe throw.
    /// </summary>
    private static readonly Dictionary<GenericIngType, string> __genericSprites = new Dictionary<GenericIngType, string>
    {
        { GenericIngType.Equipment, "enchant_recipes_general_equipment" },
        { GenericIngType.Scroll, "enchant_recipes_general_scroll" },
        { GenericIngType.Charm, "enchant_recipes_general_charm" },
        { GenericIngType.Result, "enchant_recipes_general_enchanted" },
    };

    /// <summary>
    /// A generic recipe's row shows the kinds of item it takes; tapping one describes that kind.
    /// </summary>
    private void CreateGenericRecipe(GenericRecipe recipe, ref float y)
    {
        var listItem = JalririaExtensions.Instantiate<RecipeListItem>(recipeListPrefab, recipeScrollViewNest, new Vector3(0, y));
        listItem.recipe = recipe;

        var sprites = recipe.GenericIngredients.ConvertAll(X => __genericSprites[X]);
        SetRecipeListItemGfx(listItem, ref y, sprites, __genericSprites[GenericIngType.Result]);
        // The loop stops at whichever runs out first, the recipe's kinds or the row's icons.
        for (int j = 0; j < recipe.GenericIngredients.Count && j < listItem.ingredients.Count; j++)
        {
            SetGenericRecipeListItemInput(listItem.ingredients[j].gameObject, recipe.GenericIngredients[j]);
        }
        SetGenericRecipeListItemInput(listItem.result.gameObject, GenericIngType.Result);
    }

    private void SetRecipeListItemGfx(RecipeListItem listItem, ref float y, List<Item> ingredients, Item result)
    {
        // The result must not be null, because its sprite name is read.
        SetRecipeListItemGfx(listItem, ref y, ingredients.ConvertAll(X => X.SpriteName), result.SpriteName);

        List<Item> checkedItems = new List<Item>();
        for (int i = 0; i < listItem.ingredients.Count; i++)
        {
            int amountInInventory = 0;
            if (i < ingredients.Count)
            {
                var item = ingredients[i];
                GameManager.Instance.itemInventory.TryGetValue(item, out amountInInventory);
                // Repeated ingredients use up the held count in turn. For example, with
                // ingredients A, A and one A held, the first icon is full and the second drops to
                // half alpha.
                amountInInventory = amountInInventory - checkedItems.Count(X => X == item);
                listItem.ingredients[i].alpha = amountInInventory >= 1 ? 1f : .5f;
                checkedItems.Add(item);
            }
        }
    }

    private void SetRecipeListItemGfx(RecipeListItem listItem, ref float y, List<string> ingredientSprites, string resultSprite)
    {
        // The y position moves before the icons are filled, so each row reserves its own offset.
        y += recipeOffsetY;

        for (int j = 0; j < listItem.ingredients.Count; j++)
        {
            // Icons past the recipe's ingredient count get the empty sprite.
            var sprite = Helper.EmptySprite;
            if (j < ingredientSprites.Count)
            {
                sprite = ingredientSprites[j];
            }

            var gameSprite = listItem.ingredients[j];
            gameSprite.spriteName = sprite;
        }

        listItem.result.spriteName = resultSprite;
    }

    private void SetRecipeListItemInput(RecipeListItem listItem)
    {
        var ingredients = listItem.recipe.Ingredients;
        for (int j = 0; j < ingredients.Count; j++)
        {
            // The ingredient is copied into a local so that each click handler keeps its own item
            // instead of the shared loop index.
            var ingredient = ingredients[j];
            var gameSprite = listItem.ingredients[j];
            UIEventListener.Get(gameSprite.gameObject).onClick += (X) =>
            {
                ListItemIngredientClicked(X, ingredient);
            };
        }

        UIEventListener.Get(listItem.result.gameObject).onClick += (X) =>
        {
            ListItemIngredientClicked(X, listItem.recipe.ResultingItem);
        };
    }

    private void SetGenericRecipeListItemInput(GameObject go, GenericIngType type)
    {
        UIEventListener.Get(go).onClick += (X) =>
        {
            ListItemGenericIngredientClicked(X, type);
        };
    }

    private void SelectListItemBg(GameObject sender)
    {
        var listItem = sender.GetComponent<RecipeListItem>();
        _selectedRecipe = listItem.recipe;
        // The dummy check comes first because counting would read the dummy's throwing
        // Ingredients.
        bool hasIngredients = _selectedRecipe != _dummyRecipe && CountNumberOfUnOwnedIngredients(_selectedRecipe) == 0;
        _craftButton.IsEnabled = hasIngredients;

        if (_disablePrevRecipeHightlight != null)
        {
            _disablePrevRecipeHightlight();
        }
        _disablePrevRecipeHightlight = () =>
        {
            listItem.bgHighlight.spriteName = "enchant_recipes_row";
        };
        listItem.bgHighlight.spriteName = "enchant_recipes_rowselection";
    }

    private void ListItemIngredientClicked(GameObject sender, Item item)
    {
        // The icon's parent is the row object that carries the RecipeListItem.
        GameObject bg = sender.transform.parent.gameObject;
        SelectListItemBg(bg);
        _selectedIngredient = item;
        _selectedGameObject = sender;
        recipeScrollHighlight.transform.position = sender.transform.position;
        recipeScrollHighlight.enabled = true;
        itemStatsRecipes.ShowItem(item);
    }

    private void ListItemGenericIngredientClicked(GameObject sender, GenericIngType type)
    {
        // The plain handler selects the row and moves the highlight, and the generic description
        // then replaces the stats it showed.
        ListItemIngredientClicked(sender, null);
        _selectedIngredient = null;
        _selectedGameObject = sender;
        _selectedGenericIngredient = type;

        string sprite, title, text;
        GetGenericDescription(type, out sprite, out title, out text);
        itemStatsRecipes.ShowSpecialInfo(sprite, title, text);
    }

    private void GetGenericDescription(GenericIngType type, out string itemSpriteName, out string title, out string text)
    {
        switch (type)
        {
            case GenericIngType.Equipment:
                itemSpriteName = "enchant_recipes_general_equipment";
                title = Language.Get("Crafting_Generic_Equipment_Title");
                text = Language.Get("Crafting_Generic_Equipment_Text");
                break;
            case GenericIngType.Scroll:
                itemSpriteName = "enchant_recipes_general_scroll";
                title = Language.Get("Crafting_Generic_Scroll_Title");
                text = Language.Get("Crafting_Generic_Scroll_Text");
                break;
            case GenericIngType.Charm:
                itemSpriteName = "enchant_recipes_general_charm";
                title = Language.Get("Crafting_Generic_CharmStone_Title");
                text = Language.Get("Crafting_Generic_CharmStone_Text");
                break;
            case GenericIngType.Result:
                itemSpriteName = "enchant_recipes_general_enchanted";
                title = Language.Get("Crafting_Generic_Result_Title");
                text = Language.Get("Crafting_Generic_Result_Text");
                break;
            default:
                // A kind without a case gets the empty sprite and empty text.
                itemSpriteName = Helper.EmptySprite;
                title = string.Empty;
                text = string.Empty;
                break;
        }
    }


    int CountNumberOfUnOwnedIngredients(ICraftRecipe recipe)
    {
        if (recipe == null)
        {
            return 0;
        }

        // Ingredients are grouped so that repeated items are matched against the held count. For
        // example, A, A, B with 1 A and 3 B held owns min(1, 2) + min(3, 1) = 2, so 1 is unowned.
        var counter = from x in recipe.Ingredients
                      group x by x into g
                      select new { Ingredient = g.Key, Count = g.Count() };
        int result = 0;
        foreach (var e in counter)
        {
            int curCount = 0;
            GameManager.Instance.itemInventory.TryGetValue(e.Ingredient, out curCount);

            result += Mathf.Min(curCount, e.Count);
        }
        return recipe.Ingredients.Count - result;
    }
    #endregion
}
