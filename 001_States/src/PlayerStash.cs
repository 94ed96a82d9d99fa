/*
 * Drives the inventory screen for the party member held in
 * MasterManager.Instance.playerSelectedGO: it draws that member's portrait, hand, armour and
 * trinket slots, and mirrors a shared PartyInventory stash beside them. Every tap on a slot or
 * stash cell goes to ChooseItem. The first tap selects the item, a quick repeat tap unequips an
 * equipped item, equips a stash item or starts consuming it. Selection is kept only as
 * selectedType plus selectedIndex, and SelectedItem resolves the item from them on each read.
 * After anything changes, the screen refreshes in a fixed order: UpdateInventory for the stash,
 * UpdatePlayer to rebuild the paper doll, then selection and highlight.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class PlayerStash : MonoBehaviour
{
    /// <summary>
    /// Slot categories used for selection; None is -1 so the real categories start at 0, and
    /// SetSelected uses None to mean nothing is chosen.
    /// </summary>
    public enum SlotType
    {
        None = -1,
        Weapon,
        Armor,
        OffHand,
        Trinket,
        Stash,
        Consumable,
        WATC,
        ThirdHand
    }


    // Inspector
    public CharacterTitlebar titlebar = null;
    public SlotRefHelper weapon;
    public SlotRefHelper armor;
    public SlotRefHelper shield;
    public SlotRefHelper ThirdHandSlot;
    public List<SlotRefHelper> playerTrinkets = new List<SlotRefHelper>();
    public Transform background;

    public UISprite itemHighlight = null;
    /// <summary>
    /// Highlight width read in Awake, used as the one-slot base size that SetSelected doubles for
    /// multi-hand items.
    /// </summary>
    int itemHighlightOrigWidth;
    public UISprite leftArrow = null;
    public UISprite rightArrow = null;

    public GameObject itemStatsDisplayPrefab = null;
    /// <summary>
    /// Created on first use by UpdateSelectedItemDescription and reused afterwards.
    /// </summary>
    ItemStatsDisplay itemStatsDisplay;

    public GameObject inventoryPrefab = null;
    public Transform inventoryParent = null;
    public PartyInventory inventory = null;
    public UISprite character = null;
    public UISprite mouth = null;   // the mouth sprite is positioned overtop the main character portrait. If an item is highlighted that the player could consume, this sprite is displayed.
    public GameObject Closer = null;

    // State 
    SlotType selectedType = SlotType.None;
    /// <summary>
    /// Paired with selectedType. It is a stash cell, a hand index or a trinket index depending on
    /// the type, and -1 when none applies.
    /// </summary>
    int selectedIndex = 0;
    bool isDragging = false;
    /// <summary>
    /// Seconds left in the double-tap window. ChooseItem sets it to 0.5 and Update counts it down
    /// to zero.
    /// </summary>
    float doubleClickTimer = 0;

    // Inventory Item tapped to be trashed
    Item trashItem = null;

    // Equipment + SlotRefHelper constants
    private const string equipmentBgSpriteName_Normal = "inventory_slotfilled";
    private const string equipmentBgSpriteName_Unique = "inventory_slotfilled_unique";
    private const string equipmentBgSpriteName_Unique_3H = "inventory_slotfilled_3h_unique";
    private const string equipmentLhSpriteName = "inventory_icon_handl";   // left-hand large
    private const string equipmentRhSpriteName = "inventory_icon_handr";   // right-hand large
    private const string equipmentTwoHandedSpriteName = "inventory_icon_handlr";
    private const string equipmentThreeHandedSpriteName = "inventory_icon_3hands";
    private const string equipmentArmorSpriteName = "inventory_icon_armor";
    private const string equipmentTrinketSpriteName = "inventory_trinket";
    /// <summary>
    /// Layout recorded in Awake so UpdatePlayer can restore the one-handed doll after a two- or
    /// three-handed item has enlarged and moved the slots.
    /// </summary>
    Vector3 weaponOrigPos;
    Vector3 shieldOrigPos;
    Vector3 armorOrigPos;
    int slotOrigWidth;
    int weaponOrigDepth;

    #region Initialization

    void Awake()
    {
        // A stash assigned in the inspector is used as is; otherwise one is spawned under
        // inventoryParent, and SlotCustomization is passed so each stash slot it builds gets a
        // drag handler.
        if (inventory == null)
        {
            inventory = ((GameObject)Instantiate(inventoryPrefab)).GetComponent<PartyInventory>();
            inventory.transform.SetParentKeepingLocalScale(inventoryParent);
            inventory.transform.localPosition = Vector3.zero;
            inventory.Init(string.Empty, string.Empty, null, SlotCustomization);
        }

        // Only these three slots get their type here; SetEquipmentSprite reads StashSlotType to
        // pick the empty-slot placeholder.
        weapon.StashSlotType = SlotType.Weapon;
        armor.StashSlotType = SlotType.Armor;
        shield.StashSlotType = SlotType.OffHand;

        weaponOrigPos = weapon.transform.localPosition;
        shieldOrigPos = shield.transform.localPosition;
        armorOrigPos = armor.transform.localPosition;
        slotOrigWidth = weapon.background.width;
        weaponOrigDepth = weapon.foreground.depth;
        itemHighlightOrigWidth = itemHighlight.width;
        // The highlight starts hidden and is shown only by SetSelected for an equipped item.
        itemHighlight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Callback for each stash slot built by the PartyInventory, tagging its foreground with this
    /// screen and the slot index so StashItemDrag can report back.
    /// </summary>
    private void SlotCustomization(SlotRefHelper slot, int index)
    {
        var drag = slot.foreground.gameObject.AddComponent<StashItemDrag>();
        drag.playerStash = this;
        drag.stashIndex = index;
    }

    private void OnEnable()
    {
        // Order matters: the stash is refreshed before SelectFirstItem, which reads
        // inventory.ItemCount, and the doll is rebuilt before a highlight is placed on it.
        doubleClickTimer = 0;
        DeselectItem();
        inventory.UpdateInventory();
        UpdatePlayer();
        SelectFirstItem();

        var canCycle = Helper.CanCyclePlayer(MasterManager.Instance.lastSelectedChair);
        // When the party can't be cycled the bumper arrows are dimmed to a quarter alpha instead
        // of hidden.
        var bumperColor = canCycle ? Color.white : new Color(1, 1, 1, 0.25f);
        leftArrow.color = bumperColor;
        rightArrow.color = bumperColor;
    }

    /// <summary>
    /// Later checks overwrite earlier ones, so the main hand beats the off-hand, which beats the
    /// stash. index becomes 0 only when the stash has items and stays -1 otherwise, even when an
    /// equipment type wins. With an empty stash and no hand items the result is None, which clears
    /// the selection.
    /// </summary>
    void SelectFirstItem()
    {
        SlotType type = SlotType.None;
        int index = -1;

        Character player = MasterManager.Instance.playerSelectedGO;

        if(inventory.ItemCount > 0)
        {
            type = SlotType.Stash;
            index = 0;
        }
        if(null != player.offHand)
        {
            type = SlotType.OffHand;
        }
        if(null != player.mainHand)
        {
            type = SlotType.Weapon;
        }

        ChooseItem(type, index);
    }
    #endregion


    #region Instance IsDragging
    void Update()
    {
        // Clamped at zero so ChooseItem can test for a positive value to detect a second tap
        // inside the window.
        doubleClickTimer = Mathf.Max(doubleClickTimer - Time.deltaTime, 0);

        // Bumper and Action3 input is read only while the inventory panel is the current state, so
        // other panels that keep this object alive ignore it.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Inventory)
        {
            if (InControl.InputManager.ActiveDevice.LeftBumper.WasReleased) { PreviousPlayer(); }
            if (InControl.InputManager.ActiveDevice.RightBumper.WasReleased) { NextPlayer(); }
            if (InControl.InputManager.ActiveDevice.Action3.WasReleased) { ShowSheet(); }
        }
    }

    void HandleTap(int index)
    {
    }

    #endregion

    #region Public Fields/Methods

    /// <summary>
    /// Double-tap flow. A tap on a slot that isn't selected selects it and clears the timer. A tap
    /// on the selected slot opens a 0.5 s window. A further tap inside that window acts. Example: a
    /// tap at t=0 on the selected weapon sets 0.5, and a tap at t=0.3 sees 0.2 &gt; 0 and unequips.
    /// </summary>
    public void ChooseItem(SlotType type, int i)
    {
        if (IsSelected(type, i))
        {
            // Repeat taps on an empty selected slot do nothing.
            if (SelectedItem == null)
            {
                return;
            }
            if (doubleClickTimer > 0)
            {
                if (MasterManager.Instance.playerSelectedGO == null) { return; }

                Character player = MasterManager.Instance.playerSelectedGO;
                if (IsEquipmentSlot(type))
                {
                    // Unequipping is refused with an alert when the party item inventory already
                    // holds 18 or more entries and doesn't contain this item.
                    if (GameManager.Instance.itemInventory.Count >= 18 && !GameManager.Instance.itemInventory.ContainsKey(SelectedItem))
                    {
                        Popup.AlertOptions a = new Popup.AlertOptions();
                        PopupAlert.Show(a.Title(Language.Get("Inventory_Full_Blocked_Title", "Interface")).Message(Language.Get("Inventory_Full_Blocked_Text", "Interface")));
                    }
                    else { player.Unequip(SelectedItem, selectedIndex); }

                }
                else
                {
                    // Target slot for Equip. Trinkets use the current trinket array length.
                    // Weapons and shields use the first null entry in Weapons, which FindIndex
                    // gives as -1 when every hand is full.
                    int slot = -1;
                    switch (SelectedItem.ItemType)
                    {
                        case ItemType.Trinket:
                            slot = player.trinkets.Length;
                            break;

                        case ItemType.Weapon:
                        case ItemType.Shield:
                            slot = player.Equipment.Weapons.FindIndex(X => X == null);
                            break;
                        case ItemType.Usable:
                            {
                                ConsumeItem(SelectedItem);
                                break;
                            }
                    }
                    player.Equip(SelectedItem, slot);
                }

                // After an equip change the selection is cleared, because the item has moved
                // between doll and stash. Stash, doll and the player sheet are then redrawn.
                DeselectItem();
                inventory.UpdateInventory();
                UpdatePlayer();

                PlayerSheet.UpdateScreen();
            }
            else
            {
                doubleClickTimer = 0.5f;
            }
        }
        else
        {
            doubleClickTimer = 0;
            DeselectItem();
            SetSelected(type, i);
            UpdateSelectedItemDescription(SelectedItem);

            // Moving to an empty slot plays the mouth01 frame, then hides the mouth 0.1 s later
            // through CloseMouth.
            if (SelectedItem == null && mouth.gameObject.activeSelf)
            {
                mouth.spriteName = "mouth01";
                Invoke("CloseMouth", 0.1f);
            }
        }
    }

    private void CloseMouth()
    {
        mouth.gameObject.SetActive(false);
    }


    // highlight the character's mouth when they can use or equip the selected item  
    private void HighlightPaperDoll(Item item)
    {
        // Only usable items light the mouth, and only when they suit the member's state:
        // non-resurrect items for a living member, resurrect items for a dead one. ConsumeItem
        // applies the same two rules.
        if (item.ItemType == ItemType.Usable)
        {
            if (!MasterManager.Instance.playerSelectedGO.isDead && item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) < 0)
            {
                mouth.gameObject.SetActive(true);
                mouth.GetComponent<UISpriteAnimation>().ResetToBeginning();
            }
            if (MasterManager.Instance.playerSelectedGO.isDead && item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) > -1)
            {
                mouth.gameObject.SetActive(true);
                mouth.GetComponent<UISpriteAnimation>().ResetToBeginning();
            }
        }
        else if (mouth.gameObject.activeSelf)
        {
            mouth.spriteName = "mouth01";
            Invoke("CloseMouth", 0.1f);
        }
    }

    /// <summary>
    /// Passing null clears the stats panel; DeselectItem relies on this.
    /// </summary>
    private void UpdateSelectedItemDescription(Item selectedItem)
    {
        if (itemStatsDisplay == null)
        {
            itemStatsDisplay = ((GameObject)Instantiate(itemStatsDisplayPrefab)).GetComponent<ItemStatsDisplay>();
            itemStatsDisplay.transform.SetParentKeepingLocalScale(background);
            itemStatsDisplay.transform.localPosition = Vector3.zero;
        }

        itemStatsDisplay.ShowItem(selectedItem);
    }

    public void DeselectItem()
    {
        // Selecting None makes SelectedItem null, so the on-doll highlight stays hidden.
        SetSelected(SlotType.None);
        UpdateSelectedItemDescription(null);
    }

    public void UpdateStash()
    {
        inventory.UpdateInventory();
    }

    /// <summary>
    /// The highlight is hidden first and re-shown only for an equipped, non-empty slot. The stash
    /// index is set for stash selections and -1 otherwise, so the stash never keeps a stale
    /// highlight after selection moves to the doll.
    /// </summary>
    void SetSelected(SlotType type, int index = -1)
    {
        itemHighlight.gameObject.SetActive(false);

        inventory.SelectedIndex = type == SlotType.Stash ? index : -1;
        selectedType = type;
        selectedIndex = index;

        if (SelectedItem != null)
        {
            // Unique items use a separate highlight sprite and animation prefix.
            itemHighlight.spriteName = !SelectedItem.IsUnique ? "shop_slot_highlight-1" : "shop_slot_highlight_unique-1";
            itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = !SelectedItem.IsUnique ? "shop_slot_highlight-" : "shop_slot_highlight_unique";

            if (selectedType == SlotType.Stash)
            {
                inventory.SelectedIndex = selectedIndex;
                HighlightPaperDoll(SelectedItem);
            }
            else
            {
                if (mouth.gameObject.activeSelf)
                {
                    mouth.spriteName = "mouth01";
                    Invoke("CloseMouth", 0.1f);
                }
                // Sized to match the doll slots: width doubles above one hand and height above
                // two. A two-handed item gets double width by single height; a three-handed item
                // gets a square twice the base size.
                itemHighlight.width = SelectedItem.SlotRequirement <= 1 ? itemHighlightOrigWidth : itemHighlightOrigWidth * 2;
                itemHighlight.height = SelectedItem.SlotRequirement <= 2 ? itemHighlightOrigWidth : itemHighlightOrigWidth * 2;
                itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
                itemHighlight.GetComponent<UISpriteAnimation>().ResetToBeginning();
                itemHighlight.gameObject.SetActive(true);
            }
        }
    }
    #endregion


    /// <summary>
    /// Updates HUD visibility, then triggers the Back panel state twice in a row.
    /// </summary>
    public void Close()
    {
        HUD.UpdatePlayerHudVisibility();
        ScreenHelper.Instance.Trigger(PanelStates.Back);
        ScreenHelper.Instance.Trigger(PanelStates.Back);

    }

    public void ShowSheet()
    {
        ScreenHelper.Instance.Trigger(PanelStates.CharacterSheet);
    }


    /// <summary>
    /// Resizes a doll slot's background frame, moves the slot and sets its icon's draw depth in one
    /// step.
    /// </summary>
    void SetSlotSizeAndPos(SlotRefHelper slot, int width, int height, Vector3 pos, int depth)
    {
        slot.background.width = width;
        slot.background.height = height;
        slot.transform.localPosition = pos;
        slot.foreground.depth = depth;
    }

    public void UpdateTitleBar()
    {
        Character player = MasterManager.Instance.playerSelectedGO;
        // Does nothing when no member is selected.
        if (player != null)
        {
            titlebar.UpdateTitlebar(player);
        }
    }

    public void UpdatePlayer()
    {
        Character player = MasterManager.Instance.playerSelectedGO;
        // With no selected member the whole screen turns itself off rather than drawing an empty
        // doll.
        if (player == null)
        {
            gameObject.SetActive(false);
            return;
        }

        character.spriteName = player.SpriteName;
        character.MakePixelPerfect();

        titlebar.UpdateTitlebar(player);

        // Slots past the member's TrinketSlotCount are hidden; only visible ones get a sprite.
        int numTrinkets = playerTrinkets.Count;
        for (int i = 0; i < numTrinkets; ++i)
		{
            playerTrinkets[i].gameObject.SetActive(i < player.Equipment.TrinketSlotCount);

            if (playerTrinkets[i].gameObject.activeSelf)
            {
                SetEquipmentSprite(playerTrinkets[i], player.Equipment.GetTrinket(i));
            }
        }

        SetEquipmentSprite(weapon, player.mainHand);
        SetEquipmentSprite(armor, player.armor);
        SetEquipmentSprite(shield, player.offHand);

        // The extra hand slot is shown only when the member has more hands than
        // PlayerSheet.MIN_HANDS.
        ThirdHandSlot.gameObject.SetActive(player.Equipment.HandSlotCount > PlayerSheet.MIN_HANDS);
        if (ThirdHandSlot.gameObject.activeSelf)
        {
            SetEquipmentSprite(ThirdHandSlot, player.Equipment.GetWeapon(PlayerSheet.MIN_HANDS));
        }

        // Both hands are checked because either one may hold the multi-hand item.
        bool isTwoHanded = player.mainHand != null && player.mainHand.IsTwoHanded || player.offHand != null && player.offHand.IsTwoHanded;
        bool isThreeHanded = player.mainHand != null && player.mainHand.SlotRequirement > PlayerSheet.MIN_HANDS || player.offHand != null && player.offHand.SlotRequirement > PlayerSheet.MIN_HANDS;

        // Resize Paper Doll hands to fit query for TWO handed and THREE handed items/icons
        Vector3 centerSlotLocation = Vector3.Lerp(weaponOrigPos, shieldOrigPos, 0.5f);
        // The centre point between the original weapon and shield positions, moved halfway up
        // toward armour. Example: weapon (-50,0), shield (50,0), armour (0,100) give a centre of
        // (0,0) and a raised centre of (0,50).
        Vector3 centerSlotLocationUp = new Vector3(centerSlotLocation.x, Mathf.Lerp(centerSlotLocation.y, armorOrigPos.y, 0.5f));

        // Lifts the weapon icon by half its height while a three-handed item is equipped, and
        // resets it to the slot centre otherwise.
        weapon.foreground.transform.localPosition = isThreeHanded ? new Vector3(0, weapon.foreground.height * 0.5f) : Vector3.zero;

        if (isTwoHanded)
        {
            // Set the two-handed weapon item in a centered, wide slot
            bool isMainHandDominant = player.mainHand != null && player.mainHand.IsTwoHanded;
            var wideIcon = isMainHandDominant ? shield : weapon;
            var nopeIcon = isMainHandDominant ? weapon : shield;
            // The enlarged slot gets one more than the original slot depth so it draws over the slot it
            // covers, and the covered slot is blanked.
            SetSlotSizeAndPos(wideIcon, slotOrigWidth * 2, slotOrigWidth, centerSlotLocation, weaponOrigDepth + 1);
            nopeIcon.foreground.spriteName = Helper.EmptySprite;
            nopeIcon.background.spriteName = Helper.EmptySprite;
        }
        else if (isThreeHanded)
        {
            // Set the three-handed weapon item in a centered, large slot
            SetSlotSizeAndPos(weapon, slotOrigWidth * 2, slotOrigWidth * 2, centerSlotLocationUp, weaponOrigDepth + 1);
            shield.foreground.spriteName = Helper.EmptySprite;
            shield.background.spriteName = Helper.EmptySprite;
            ThirdHandSlot.foreground.spriteName = Helper.EmptySprite;
            ThirdHandSlot.background.spriteName = Helper.EmptySprite;
        }
        else
        {
            // Set the one-handed weapon return to it's original slot
            SetSlotSizeAndPos(weapon, slotOrigWidth, slotOrigWidth, weaponOrigPos, weaponOrigDepth);
            SetSlotSizeAndPos(shield, slotOrigWidth, slotOrigWidth, shieldOrigPos, weaponOrigDepth);
            SetSlotSizeAndPos(ThirdHandSlot, slotOrigWidth, slotOrigWidth, ThirdHandSlot.transform.localPosition, weaponOrigDepth);
        }

        if (isThreeHanded)
        {
            // adjust 3-handed item removal collider
            Vector3 threeHandItemColliderSize = (Vector3)weapon.background.localSize * 0.5f;
            weapon.foreground.GetComponent<BoxCollider>().size = threeHandItemColliderSize;
            shield.foreground.GetComponent<BoxCollider>().size = threeHandItemColliderSize;
            ThirdHandSlot.foreground.GetComponent<BoxCollider>().size = threeHandItemColliderSize;
        }
        else
        {
            // reset removal colliders
            weapon.foreground.GetComponent<BoxCollider>().size = weapon.background.localSize;
            shield.foreground.GetComponent<BoxCollider>().size = shield.background.localSize;
        }

        // Re-placed because the slots may have moved while the current selection stayed the same.
        itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
    }

    /// <summary>
    /// A filled slot shows the item icon on a normal, unique or unique three-hand frame. An empty
    /// slot shows the placeholder for the slot's own StashSlotType.
    /// </summary>
    private void SetEquipmentSprite(SlotRefHelper slotHelper, Item item)
    {
        if (item != null)
        {
            slotHelper.foreground.spriteName = item.SpriteName;
            if (item.IsUnique)
            {
                if (item.SlotRequirement == PlayerEquipment.THREE_HANDS_REQUIRED)
                {
                    slotHelper.background.spriteName = equipmentBgSpriteName_Unique_3H;
                }
                else
                {
                    slotHelper.background.spriteName = equipmentBgSpriteName_Unique;
                }
            }
            else
            {
                slotHelper.background.spriteName = equipmentBgSpriteName_Normal;
            }
        }
        else
        {
            slotHelper.foreground.spriteName = Helper.EmptySprite;
            slotHelper.background.spriteName = GetEquipmentBackgroundSpriteName(slotHelper.StashSlotType);
        }
    }


    public void NextPlayer()
    {
        MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, true);
        UpdatePlayerChange();
    }

    public void PreviousPlayer()
    {
        MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, false);
        UpdatePlayerChange();
    }

    private void UpdatePlayerChange()
    {
        inventory.UpdateInventory();
        UpdatePlayer();

        // The stash is shared, so a stash selection carries over to the next member. An equipment
        // selection belonged to the previous member, so it is replaced by SelectFirstItem.
        if (SelectedItem == null || selectedType != SlotType.Stash)
        {
            DeselectItem();
            SelectFirstItem();
        }
        else
        {
            SetSelected(selectedType, selectedIndex);
        }
    }

    public bool IsSelected(SlotType type, int index)
    {
        // Armour and off-hand match on type alone, so any index passed for them counts as the
        // selected slot. Other types must also match the index.
        return type == selectedType && (type == SlotType.Armor || type == SlotType.OffHand || index == selectedIndex);
    }

    bool IsEquipmentSlot(SlotType type)
    {
        // Everything but the stash counts as equipment, including None.
        return type != SlotType.Stash;
    }

    Item SelectedItem
    {
        get
        {
            return GetItem(selectedType, selectedIndex);
        }
    }

    /// <summary>
    /// Resolves against the currently selected member, so the same type and index can give a
    /// different item after a member switch. An out-of-range trinket index gives null.
    /// </summary>
    internal Item GetItem(SlotType slotType, int Index)
    {
        Character player = MasterManager.Instance.playerSelectedGO;
        switch (selectedType)
        {
            case SlotType.Armor:
                return player.armor;
            case SlotType.OffHand:
                return player.offHand;
            case SlotType.ThirdHand:
                return player.Equipment.GetWeapon(PlayerSheet.THIRD_HAND_SLOT);
            case SlotType.Weapon:
                return player.Equipment.GetWeapon(Index);
            case SlotType.Trinket:
                return selectedIndex >= 0 && selectedIndex < player.trinkets.Length ? player.trinkets[selectedIndex] : null;
            case SlotType.Stash:
                return inventory.SelectedItem;
        }
        return null;
    }

    /// <summary>
    /// Weapon and third-hand slots share the right-hand placeholder. Stash, Consumable, WATC,
    /// ThirdHand-free types and None fall through to an empty name.
    /// </summary>
    public static string GetEquipmentBackgroundSpriteName(SlotType type)
    {
        switch (type)
        {
            case SlotType.Weapon:
            case SlotType.ThirdHand:
                return equipmentRhSpriteName;
            case SlotType.Armor:
                return equipmentArmorSpriteName;
            case SlotType.OffHand:
                return equipmentLhSpriteName;
            case SlotType.Trinket:
                return equipmentTrinketSpriteName;
        }

        return string.Empty;
    }

    /// <summary>
    /// Picks a placeholder for an item. Two- and three-hand items get their combined-hand icons.
    /// One-hand weapons map to the right hand and other hand items to the left. Trinkets and armour
    /// reuse the slot mapping, and any other type gets an empty name.
    /// </summary>
    public static string GetEquipmentBackgroundSpriteName(Item item)
    {
        if(item == null)
        {
            return string.Empty;
        }
        else if (item.EquipsInHand)
        {
            if (item.SlotRequirement == PlayerEquipment.TWO_HANDS_REQUIRED) // two-handed weapons take up 2 slots, so return the "both slots" 2H weapon icon
            {
                return equipmentTwoHandedSpriteName; 
            }
            else if (item.SlotRequirement == PlayerEquipment.THREE_HANDS_REQUIRED) // three-handed weapons take up 3 slots, so return the 3H weapon icon
            {
                return equipmentThreeHandedSpriteName;
            }
            else
            {
                return GetEquipmentBackgroundSpriteName(item.IsWeapon ? SlotType.Weapon : SlotType.OffHand);
            }
        }
        else
        {
            switch (item.ItemType)
            {
                case ItemType.Trinket:
                    return GetEquipmentBackgroundSpriteName(SlotType.Trinket);
                case ItemType.Armor:
                    return GetEquipmentBackgroundSpriteName(SlotType.Armor);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Items needing more than one hand are anchored on the weapon slot, which UpdatePlayer
    /// enlarges for three-handed items. One-hand items sit on their own slot. Unmatched types
    /// return the origin.
    /// </summary>
    Vector3 GetSelectedItemSpritePosition()
    {
        switch (selectedType)
        {
            case SlotType.Weapon:
                switch (selectedIndex)
                {
                    case (PlayerSheet.MAIN_HAND_SLOT):
                        return weapon.transform.localPosition;
                    case (PlayerSheet.OFF_HAND_SLOT):
                        return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : shield.transform.localPosition;
                    case (PlayerSheet.THIRD_HAND_SLOT):
                        return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : ThirdHandSlot.transform.localPosition;
                }
                return weapon.transform.localPosition;
            case SlotType.ThirdHand:
                return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : ThirdHandSlot.transform.localPosition;
            case SlotType.Armor:
                return armor.transform.localPosition;
            case SlotType.OffHand:
                return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : shield.transform.localPosition;
            case SlotType.Trinket:
                // selectedIndex is used directly as the trinket slot index.
                return playerTrinkets[selectedIndex].transform.localPosition;
        }

        return Vector3.zero;
    }

    #region Consumable Items

	/// <summary>
	/// Non-null while a consume confirmation is running; ConsumeItem starts nothing new until it
	/// clears.
	/// </summary>
	private IEnumerator _consumeCoroutine = null;

    public void ConsumeItem(Item item)
    {
        // Only two cases start a consume: a living member with a non-resurrect item, or a dead
        // member with a resurrect item. Any other pairing is ignored silently.
        bool playerIsDead = MasterManager.Instance.playerSelectedGO.isDead;
        int resAttributeIndex = item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect);
		if (!playerIsDead && resAttributeIndex < 0 && _consumeCoroutine == null)
		{
            _consumeCoroutine = ConsumeItemCoroutine(item);
            StartCoroutine(_consumeCoroutine);
        }
        if (playerIsDead && resAttributeIndex > -1 && _consumeCoroutine == null)
        {
            _consumeCoroutine = ConsumeItemCoroutine(item);
            StartCoroutine(_consumeCoroutine);
        }
	}
	
	private IEnumerator ConsumeItemCoroutine(Item item)
	{
		// Items usable outside battle ask for confirmation first. Any other item only shows an
		// alert with its sprite, and is never used here.
		if(item.UsableOutsideBattle)
		{
			string title;
			string question;
			LanguageHelper.QuestionUseItem(item, out title, out question);
			
			Popup.QuestionOptions a = new Popup.QuestionOptions();
            PopupQuestion popup = PopupQuestion.Show(a.Title(title).Message(question));

            // Waits for the player to answer before reading the result.
            yield return StartCoroutine(popup.Result.Wait);

            if (popup.Result.Value.data.yes)
            {
                // The item is used on the chair index of the selected member, then the stash is
                // redrawn to show the spent item.
                item.UseItem(MasterManager.Instance.lastSelectedChair);
                inventory.UpdateInventory();
			}
		}
		else
		{
			string title;
			string warning;
			LanguageHelper.AlertItemUseNotPossible(item, out title, out warning);
			Popup.AlertOptions a = new Popup.AlertOptions();
			PopupAlert.Show(a.Title(title).Message(warning).ItemSpriteName(item.SpriteName));
		}
		// Reached on both branches, so a later consume can start once this one ends.
		_consumeCoroutine = null;
	}
	
    #endregion
}
