/*
 * Runs a screen that lists items either for sale (shop) or in storage (stash), chosen from
 * ScreenHelper's panel state on each enable. OnEnable picks a ShopCustomization that supplies the
 * item list, sprites, slot layout and button behaviour. UpdateScreen then rebuilds the slot grid
 * in a coroutine from pooled prefabs. A click on a grid slot (ShowInfo) or on a party inventory
 * slot (ShowStashInfo) fills the stats display and sets up the main button. Only one of the two
 * can be selected at a time: purchaseItemIndex and inventory.SelectedIndex use -1 for "none", and
 * each handler clears the other. BuyButtonPressed passes the selected item and where it came from
 * to the customization.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class NewShopScreen : MonoBehaviour {
    #region Constants

    /// <summary>
    /// Local Y of the stats display when the stash section is open (Up) or collapsed (Down); the
    /// Anchor pair is the matching top anchor of statsBackground. ToggleInventory switches between
    /// the two pairs.
    /// </summary>
    private const int statDisplayPosUp = -19;
    private const int statDisplayPosDown = -11;
    private const int statDisplayAnchorUp = 52;
    private const int statDisplayAnchorDown = 72;

    /// <summary>
    /// Clip region centre and height of the scroll panel for the two inventory states.
    /// AlignScrollViewTopWithItem flips between them by exact equality, so the panel must start at
    /// one of these values.
    /// </summary>
    private const int scrollListYCenterLarge = 175;
    private const int scrollListYCenterSmall = 226;
    private const int scrollListYSizeLarge = 188;
    private const int scrollListYSizeSmall = 86;

    /// <summary>
    /// Scrollbar thumb heights for the two inventory states; ToggleInventory swaps them by exact
    /// comparison.
    /// </summary>
    private const int scrollBarFGLarge = 175;
    private const int scrollBarFGSmall = 73;

    #endregion

	/// <summary>
	/// Active tab: 0 equipment, 1 trinkets, 2 consumables, matching ItemBelongsToTab and
	/// CurrentTab. It survives OnDisable; only Close and ChangeTab change it.
	/// </summary>
	private int tab = 0;

	public GameObject subwindow;
    public GameObject stashSection;
    public UISprite statsBackground;
	public UIPanel listPanel;
	public UIScrollView scrollView;
	public GameObject nest;
	public UISlider slider;
    public GameObject listPrefab;
    public UISprite scrollBg;
    public UISprite scrollThumb;
    public UISprite itemViewBackground;

    public GameObject bgDecoPrefab;
    private BackgroundDecorations bgDeco;
    public BackgroundDecorations.Settings bgSettings;

    public GameObject itemStatsDisplayPrefab;
    private ItemStatsDisplay itemStatsDisplay;

    public GameObject inventoryPrefab;
    [HideInInspector]
    public PartyInventory inventory;

    [SerializeField]
    private JalririaSimpleTab _tabEquipment;
    [SerializeField]
    private JalririaSimpleTab _tabTrinkets;
    [SerializeField]
    private JalririaSimpleTab _tabConsumables;

    [SerializeField] private GameObject _stashTitle;
    [SerializeField] private GameObject _tabsParent;

	/// <summary>
	/// Items shown in the grid, in slot order, so currentItems[i] belongs to currentItemsBtns[i].
	/// Empty filler slots follow the items and exist only in currentItemsBtns.
	/// </summary>
	[HideInInspector]
	public List<Item> currentItems;
    private List<GameObject> currentItemsBtns;
    /// <summary>
    /// Index into currentItems of the selected grid slot, or -1 for none. OnDisable sets it to -1,
    /// so a reopened screen starts with no selection.
    /// </summary>
    private int purchaseItemIndex = 0;
    [HideInInspector]
    public bool somethingWasBought = false;
	
	public Transform itemsParent;

	/// <summary>
	/// Number of columns in the grid; IncrementXY wraps the column to 0 when it reaches this value.
	/// </summary>
	public int stashSlotsPerLine;

	public UILabel buyButtonLabel;
    public UISpriteAnimation buyButtonIconAnim;

	public UISpriteAnimation nestHighLight;
    public UISprite inventoryButtonBg;
    public UISprite inventoryButtonIcon;

    public UISprite buyButtonBg;

    private ShopCustomization custom;

    /// <summary>
    /// Only one grid slot holds a ShopItemDrag at a time. ShowInfo destroys it before adding it to
    /// a newly selected slot.
    /// </summary>
    private ShopItemDrag tempShopItemDrag;
    private ShopInventoryDrag tempShopInventoryItemDrag;

    public GameObject Closer;

    /// <summary>
    /// Saved scroll position and selected index for each tab object, written when ChangeTab leaves
    /// a tab and reset in OnDisable.
    /// </summary>
    private Dictionary<JalririaSimpleTab, JalririaTabHelper> _tabHelpers = new Dictionary<JalririaSimpleTab, JalririaTabHelper>();

    #region Init

    private void Awake() {
        // The inventory, the stats display and the background decorations are each built once from
        // their prefabs and parented under this screen. The null checks keep an existing inventory
        // from being replaced.
        if (inventory == null) {
            inventory = (Instantiate(inventoryPrefab) as GameObject).GetComponent<PartyInventory>();
            inventory.transform.SetParentKeepingLocalScale(itemsParent);
            inventory.transform.localPosition = Vector3.zero;
            // The two callbacks are passed by name as strings, so renaming ShowStashInfo or
            // BuyButtonPressed means changing these strings too. SlotCustomization is passed as a
            // delegate.
            inventory.Init("ShowStashInfo", "BuyButtonPressed", this, SlotCustomization);
		    // -1 marks "nothing selected in stash", the value ToggleInventory and BuyButtonPressed
		    // test for.
		    inventory.SelectedIndex = -1;
        }

        if (itemStatsDisplay == null) {
            itemStatsDisplay = (Instantiate(itemStatsDisplayPrefab) as GameObject).GetComponent<ItemStatsDisplay>();
            itemStatsDisplay.transform.SetParentKeepingLocalScale(statsBackground.transform);
            itemStatsDisplay.transform.localPosition = new Vector3(0f, statDisplayPosDown);
        }

        if (bgDeco == null) {
            bgDeco = (Instantiate(bgDecoPrefab) as GameObject).GetComponent<BackgroundDecorations>();
            bgDeco.transform.SetParentKeepingLocalScale(transform);
        }

        _tabHelpers.Clear();
        _tabHelpers.Add(_tabConsumables, new JalririaTabHelper("TabHelper_Consumables"));
        _tabHelpers.Add(_tabEquipment, new JalririaTabHelper("TabHelper_Equipment"));
        _tabHelpers.Add(_tabTrinkets, new JalririaTabHelper("TabHelper_Trinkets"));

        // Prepares the pool that CreateSlot draws from with Spawn and that UpdateScreenCoroutine
        // returns slots to with Recycle.
        listPrefab.CreatePool(30);
    }

    /// <summary>
    /// Called by the inventory with each of its slots. It attaches a ShopInventoryDrag to the
    /// slot's foreground; the field keeps only the last one added.
    /// </summary>
    private void SlotCustomization(SlotRefHelper slot, int index) {
        tempShopInventoryItemDrag = slot.foreground.gameObject.AddComponent<ShopInventoryDrag>();
        tempShopInventoryItemDrag.SetValues(this, slot);
    }

    private void OnEnable() {
        // Any panel state other than Shop or Stash returns here before custom is set, the UI is
        // skinned or the orientation listener is added.
        switch (ScreenHelper.Instance.CurrentPanelState) {
        case PanelStates.Shop:
            custom = new ShopSpecialization();
            _tabsParent.gameObject.SetActive(true);
            _stashTitle.gameObject.SetActive(false);
            break;
        case PanelStates.Stash:
            custom = new StashSpecialization();
            _tabsParent.gameObject.SetActive(false);
            _stashTitle.gameObject.SetActive(true);
            break;
        default:
            return;
        }
        custom.Init(this);

        // Puts the main button into its "no selection" look before anything is selected.
        UpdateBuyButton(null, ShopCustomization.ItemOrigin.ItemView, false);
        somethingWasBought = false;
        SkinInterface();

		// tab is 0 on first open and after Close, so the equipment tab is highlighted and the list
		// scrolled to the top. A screen reopened on another tab keeps its tab.
		if (tab == 0) {
			_tabEquipment.IsSelected = true;
			slider.value = 0;
        }

        nestHighLight.gameObject.SetActive(false);

        UpdateScreen();

        // Added here and removed in OnDisable, so each enable is paired with one removal.
        JalririaResolutionChange.ScreenOrientationChanged.Listen(ScreenOrientationChanged);
        bgDeco.Reveal(JalririaResolutionChange.IsLandscape(), false);
	}

    private void OnDisable() {
        JalririaResolutionChange.ScreenOrientationChanged.Unlisten(ScreenOrientationChanged);

        // Clears the saved scroll position and selection of every tab, so none carries over to the
        // next opening.
        foreach (KeyValuePair<JalririaSimpleTab, JalririaTabHelper> pair in _tabHelpers) {
            pair.Value.ScrollPos = 0f;
            pair.Value.SelectedIndex = 0;
        }

        purchaseItemIndex = -1;
    }

    /// <summary>
    /// Needs custom to be set and initialised first; it takes background decorations, slot and
    /// scrollbar sprites and the main button's position and width from the customization.
    /// </summary>
    private void SkinInterface() {
        bgDeco.Init(custom.AdjustBgDecoSettings(bgSettings));

        nestHighLight.namePrefix = custom.Sprites.itemHighlightPrefix;
        itemViewBackground.spriteName = custom.Sprites.itemViewBg;
        scrollBg.spriteName = custom.Sprites.scrollBarBg;
        scrollThumb.spriteName = custom.Sprites.scrollThumb;
        buyButtonBg.transform.SetLocalX(custom.Sprites.mainButtonX);
        buyButtonBg.width = custom.Sprites.mainButtonWidth;
    }

	#endregion

    #region Methods

	/// <summary>
	/// StopAllCoroutines cancels a rebuild that is still running, so a new one never interleaves
	/// its slot creation with an old one.
	/// </summary>
	public void UpdateScreen() {
		inventory.UpdateInventory();
		StopAllCoroutines();
		StartCoroutine(UpdateScreenCoroutine());
	}

	/// <summary>
	/// Returns a new dictionary and never changes the input. Stash mode copies every entry; shop
	/// mode keeps only items of the current tab. Keys come from a dictionary, so Add never meets a
	/// duplicate.
	/// </summary>
	private Dictionary<Item, int> GetTabItems(Dictionary<Item, int> list) {
        var result = new Dictionary<Item, int>();
		
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Stash) {
            foreach (var item in list.Keys) {
                result.Add(item, list[item]);
            }
            
            return result;
		}

	    foreach (var item in list.Keys) {
	        if (ItemMatchesTab(item)) {
	            result.Add(item, list[item]);
	        }
	    }

	    return result;
	}

    private IEnumerator UpdateScreenCoroutine() {
        // The list panel stays disabled while slots are spawned and is re-enabled at the end of
        // the rebuild.
        if(listPanel != null) listPanel.enabled = false;

		Stopwatch stopwatch = Stopwatch.StartNew();

        if (currentItemsBtns == null) {
            currentItemsBtns = new List<GameObject>();
        }
        // Every slot from the last build goes back to the pool before the new list is built.
        currentItemsBtns.ForEach(b => b.Recycle());
        currentItemsBtns.Clear();

		currentItems.Clear();

        var tabItems = GetTabItems(custom.Items);
        int tabItemsCount = tabItems.Count;

        const int loopSize = 100;
        int loopCount = tabItemsCount / loopSize;

        int i = 0, x = 0, y = 0;

        // Yields one frame after every 100 items. With 250 items it pauses after the 100th and the
        // 200th, and the rest finish in the third frame.
        foreach (KeyValuePair<Item, int> pair in tabItems) {
            CreateNewItem(pair.Key, pair.Value, x, y, scrollView);
            i++;
            IncrementXY(ref x, ref y);
            if (i % loopSize == 0) {
                yield return null;
            }
        }
		
        // Create the rest of slots
        int emptySlots = custom.EmptyStashSlots(tabItems.Count);
        
        if (emptySlots > 0) {
            while (emptySlots > 0) {
                while (emptySlots > 0 && currentItemsBtns.Count > i && i > currentItems.Count) {
                    ItemEnchanterList slot = currentItemsBtns[i].GetComponent<ItemEnchanterList>();
                    slot.itemSprite.enabled = false;
                    slot.primaryEffect.enabled = false;
                    slot.price.enabled = false;
                    slot.count.enabled = false;
                    i++;
                    emptySlots--;
                }
                // Each blank slot takes the next grid position. A frame is yielded whenever the
                // remaining count is a multiple of 100; with 250 blanks that happens when 200 and
                // 100 remain.
                while (emptySlots > 0) {
                    CreateEmptySlot(x, y, i, scrollView);
                    i++;
                    if (emptySlots % loopSize == 0) {
                        yield return null;
                   }
                    emptySlots--;
                    IncrementXY(ref x, ref y);
                }
            }
        }

        // Selects the previous grid selection again if its index still exists after the rebuild.
        if (purchaseItemIndex >= 0 && currentItems.Count > purchaseItemIndex) {
            SelectItem(currentItems[purchaseItemIndex]);
        }

        if (listPanel != null) listPanel.enabled = true;
	}

    /// <summary>
    /// The item is added first, so its index in currentItems is the index the slot's click delegate
    /// carries to ShowInfo.
    /// </summary>
    private ItemEnchanterList CreateNewItem(Item item, int count, int x, int y, UIScrollView parent) {
        currentItems.Add(item);

        var index = currentItems.Count - 1;
		var itemEnchanterList = CreateSlot(x, y, index, true);

		itemEnchanterList.name = item.name;
		itemEnchanterList.itemName = item.ItemName(1);
		itemEnchanterList.itemGameLibraryName = item.name;
		itemEnchanterList.itemDescription = item.Description;
		itemEnchanterList.itemSprite.spriteName = item.SpriteName;
		itemEnchanterList.itemSprite.enabled = true;
		itemEnchanterList.itemPrice = "[icon_gold]" + item.PriceWithDiscounts.NumberToHuman();
		itemEnchanterList.price.text = itemEnchanterList.itemPrice;
		itemEnchanterList.price.enabled = true;
		itemEnchanterList.count.text = "x" + count;
		// The count label is shown only for stacks larger than one, so a single item has no "x1".
		itemEnchanterList.count.enabled = count > 1;
		itemEnchanterList.SetScrollParent(parent);

        var attributes = item.Attributes;

        // The effect icon comes from the first attribute, or if there is none from the first
        // critical condition, or else it is the empty sprite.
        string spriteName;
        if (attributes.Count > 0) {
            spriteName = ItemAttribute.GetSprite(attributes[0].type);
        }
        else if (item.CriticalConditions.Count > 0) {
			spriteName = item.CriticalConditions [0].Sprite;
		} else {
            spriteName = Helper.EmptySprite;
        }

        itemEnchanterList.primaryEffect.spriteName = spriteName;
        itemEnchanterList.primaryEffect.enabled = true;

        // Runs after all the defaults above, so the customization has the last word on the slot.
        custom.ModifyItem(itemEnchanterList);

        return itemEnchanterList;

    }

    /// <summary>
    /// The item parts are hidden after custom.ModifyItem, so a blank slot never shows sprite,
    /// effect, price or count, whatever the customization set.
    /// </summary>
    private void CreateEmptySlot(int x, int y, int i, UIScrollView parent) {
        var itemEnchanterList = CreateSlot(x, y, i, false);

        custom.ModifyItem(itemEnchanterList);

        itemEnchanterList.name = "Empty Slot";
        itemEnchanterList.itemSprite.enabled = false;
        itemEnchanterList.primaryEffect.enabled = false;
        itemEnchanterList.price.enabled = false;
        itemEnchanterList.count.enabled = false;
        itemEnchanterList.SetScrollParent(parent);
    }

    internal void SelectItem(Item item) {
        if (item == null) {
            return;
        }
        // Looks for the slot by GameObject name, which CreateNewItem sets to item.name, and takes
        // the first match. Blank slots are named "Empty Slot".
        UICamera.selectedObject = currentItemsBtns.Find(x => x.name == item.name);
    }

    /// <summary>
    /// Advances row by row. With 4 slots per line, (3,0) becomes (0,1).
    /// </summary>
    private void IncrementXY(ref int x, ref int y) {
        x++;
        if (x == stashSlotsPerLine) {
            y++;
            x = 0;
        }
    }

    /// <summary>
    /// Steps back row by row, the reverse of IncrementXY: with 4 per line, (0,1) becomes (3,0).
    /// </summary>
    private void DecrementXY(ref int x, ref int y) {
        x--;
        if (x < 0) {
            y--;
            x = stashSlotsPerLine - 1;
        }
    }

    private ItemEnchanterList CreateSlot(int x, int y, int index, bool setdelegates = true) {
        GameObject slot = listPrefab.Spawn();

		currentItemsBtns.Add(slot);

		slot.transform.parent = nest.transform;
		// Position is FirstSlotOffset plus SlotOffset times column and row. For x=2, y=1 that is
		// FirstSlotOffset + (2·SlotOffset.x, SlotOffset.y).
		slot.transform.localPosition = custom.FirstSlotOffset + new Vector3(custom.SlotOffset.x * x, custom.SlotOffset.y * y, 0);
		slot.transform.localScale = Vector3.one;

		ItemEnchanterList itemEnchanterList = slot.GetComponent<ItemEnchanterList>();
        itemEnchanterList.background.spriteName = custom.Sprites.itemBg;
        itemEnchanterList.background.MakePixelPerfect();

		JalririaSimpleButton button = itemEnchanterList.GetComponent<JalririaSimpleButton>();
		// Pooled slots can still carry handlers from an earlier spawn, so they are cleared. Item
		// slots get new click (ShowInfo with this index) and double-click (buy) handlers. Blank
		// slots are left with none.
		if (setdelegates) {
			if (gameObject.activeInHierarchy) {
				button.ClearClickDelegates();
				this.DelayedAction(() => {
                    button.SetClickDelegate("ShowInfo",this, index);
                    button.SetDoubleClickDelegate("BuyButtonPressed", this);
                    
				});
			} else {
                button.SetClickDelegate("ShowInfo",this, index);
                button.SetDoubleClickDelegate("BuyButtonPressed", this);
			}
		} else {
			button.ClearClickDelegates();
		}
		// Tells NGUI the slot has a new parent after the manual reparenting above.
		NGUITools.MarkParentAsChanged(slot);

		return itemEnchanterList;
	}

    /// <summary>
    /// Returns true if item belongs to current tab
    /// </summary>
	public bool ItemMatchesTab(Item item) {
		return ItemBelongsToTab(item) == tab;
	}

    /// <summary>
    /// Returns tab number that <paramref name="item"/> belongs to
    /// </summary>
    public int ItemBelongsToTab(Item item) {
        // Trinkets map to tab 1, usables, craft scrolls, craft gems and ingredients to tab 2, and
        // every other type to tab 0.
        switch (item.ItemType) {
            case ItemType.Trinket:
                return 1;
            case ItemType.Usable:
            case ItemType.CraftScroll:
            case ItemType.CraftGem:
            case ItemType.Ingredient:
                return 2;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Changes tab to one specified by <paramref name="i"/>
    /// </summary>
    public void ChangeTab(int i) {
        // Before switching, saves the scroll and selection of the tab being left and hides the
        // highlight, since that tab's slots are rebuilt. Only 0–2 map to a tab in CurrentTab, and
        // other values would give a null key here on the next change.
        if (tab != i) {
            nestHighLight.gameObject.SetActive(false);

            _tabHelpers[CurrentTab].ScrollPos = slider.value;
            _tabHelpers[CurrentTab].SelectedIndex = purchaseItemIndex;

            tab = i;

            EnableTab(i);

            UpdateScreen();
        }
    }

    /// <summary>
    /// Changes current tab to the next one
    /// </summary>
    private void NextTab() {
        // Clamped to 0–2, so "next" on tab 2 or "previous" on tab 0 does nothing.
        var newTab = Mathf.Clamp(tab + 1, 0, 2);
        if (newTab != tab) {
            ChangeTab(newTab);
        }
        
    }

    /// <summary>
    /// Changes current tab to the previous one
    /// </summary>
    private void PreviousTab() {
        var newTab = Mathf.Clamp(tab - 1, 0, 2);
        if (newTab != tab) {
            ChangeTab(newTab);
        }
    }

	void Update () {
		// Controller input is ignored unless the shop or the stash is showing. Each action fires
		// on button release, not on press.
		if (ScreenHelper.Instance.CurrentPanelState != PanelStates.Shop 
            && ScreenHelper.Instance.CurrentPanelState != PanelStates.Stash) {
             
			return;
		}
		// Tabs cycling
        if (InControl.InputManager.ActiveDevice.LeftBumper.WasReleased) {
			PreviousTab();
		}
        if (InControl.InputManager.ActiveDevice.RightBumper.WasReleased) {
			NextTab();
		}
        if (InControl.InputManager.ActiveDevice.Action4.WasReleased) {
            BuyButtonPressed();
		}
        if (InControl.InputManager.ActiveDevice.Action3.WasReleased) {
			ToggleInventory();
		}
	}

    /// <summary>
    /// Highlights tab specified by <paramref name="i"/>
    /// </summary>
	private void EnableTab(int i) {
        // In the stash all three tabs look selected; OnEnable hides the tab bar in that mode.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Stash) {
            _tabEquipment.IsSelected = true;
            _tabTrinkets.IsSelected = true;
            _tabConsumables.IsSelected = true;
        }
        else {
            _tabEquipment.IsSelected = i == 0;
            _tabTrinkets.IsSelected = i == 1;
            _tabConsumables.IsSelected = i == 2;
        }
    }

    /// <summary>
    /// Returns null for any tab value outside 0–2.
    /// </summary>
    private JalririaSimpleTab CurrentTab {
        get {
            switch (tab) {
                case 0:
                    return _tabEquipment;
                case 1:
                    return _tabTrinkets;
                case 2:
                    return _tabConsumables;
                default:
                    return null;
            }
        }
    }

	public void ToggleInventory() {
        // The stash section is collapsed by scaling Y to 0 rather than by deactivating it, so a Y
        // scale under 0.1 counts as closed.
        bool isInventoryClosed = stashSection.transform.localScale.y < 0.1f;
        if (isInventoryClosed) {
		    inventoryButtonIcon.spriteName = "inventory_box_open";
		    stashSection.transform.localScale = new Vector3(1f, 1f, 1f);
            statsBackground.topAnchor.absolute = statDisplayAnchorUp;
            itemStatsDisplay.transform.SetLocalY(statDisplayPosUp);
            // Opening shows the stash selection again in the stats display. Closing clears the
            // display and button if a stash item was selected.
            if (inventory.SelectedIndex != -1) {
                ShowStashInfo(inventory.SelectedIndex);
            }
		} else {
		    inventoryButtonIcon.spriteName = "inventory_box_close";
		    stashSection.transform.localScale = new Vector3(1f, 0f, 1f);
            statsBackground.topAnchor.absolute = statDisplayAnchorDown;
            itemStatsDisplay.transform.SetLocalY(statDisplayPosDown);
            if (inventory.SelectedIndex != -1) {
                itemStatsDisplay.ShowItem(null);
                UpdateBuyButton(null, ShopCustomization.ItemOrigin.ItemView, false);
            }
		}

        if (currentItemsBtns != null && currentItemsBtns.Count > 0) {
        
            // Clamped so that no selection (-1) aligns to the first slot.
            int index = Mathf.Clamp(purchaseItemIndex, 0, currentItemsBtns.Count - 1);
            AlignScrollViewTopWithItem(currentItemsBtns[index]);
        }
        scrollView.RestrictWithinBounds(true);
        // Swaps the scrollbar thumb between the large and small heights to match the resized
        // panel.
        slider.foregroundWidget.height = slider.foregroundWidget.height == scrollBarFGSmall ? scrollBarFGLarge : scrollBarFGSmall;

        scrollView.MoveRelative(Vector3.down * 0.01f);
        scrollView.UpdateScrollbars();
	}

    /// <summary>
    /// Each call flips the clip region between large and small, so it must run exactly once per
    /// inventory toggle. It then scrolls so the given slot sits at the panel top.
    /// </summary>
    private void AlignScrollViewTopWithItem(GameObject mCenteredObject) {
        var panelClip = scrollView.panel.baseClipRegion;
        panelClip.y = panelClip.y == scrollListYCenterLarge ? scrollListYCenterSmall : scrollListYCenterLarge;
        panelClip.w = panelClip.w == scrollListYSizeLarge ? scrollListYSizeSmall : scrollListYSizeLarge;
        scrollView.panel.baseClipRegion = panelClip;

        var corners = scrollView.panel.worldCorners;
        // NGUI's worldCorners order is bottom-left, top-left, top-right, bottom-right, so index 1
        // is the top-left corner.
        var topWorldPoint = corners[1];
        var panTrans = scrollView.panel.cachedTransform;
        var localPointInPanel = panTrans.InverseTransformPoint(mCenteredObject.transform.position);
        var topLocalPointInpanel = panTrans.InverseTransformPoint(topWorldPoint);

        // Moves the target line down by the first slot's Y offset plus 2 units, so the slot lines
        // up where the first row would sit.
        topLocalPointInpanel.y += custom.FirstSlotOffset.y + 2;

        Vector3 delta = localPointInPanel - topLocalPointInpanel;
        delta.x = 0f;
        delta.z = 0f;

        // Moving the panel by -delta while shifting clipOffset by +delta scrolls the content and
        // leaves the visible window in place. X and Z are zeroed, so only vertical scrolling
        // happens.
        panTrans.localPosition -= delta;
	    var co = (Vector4)scrollView.panel.clipOffset;
        co.x += delta.x;
        co.y += delta.y;
        scrollView.panel.clipOffset = (Vector2)co;
    }

	public void Close() {
		// Resets the tab to 0 and clears the highlights before switching to the dungeon master
		// menu, so the next open starts on equipment.
		if (somethingWasBought) {
			ChatManager.Instance.RandomChat(ChatCategory.ExitEnchanterAfterBuying);
		}
        _tabEquipment.IsSelected = false;
        _tabTrinkets.IsSelected = false;
        _tabConsumables.IsSelected = false;
        tab = 0;
        ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}

    private void ShowInfo(int index) {
        // Out-of-range indices return here, so the ternaries below always take their in-range
        // branch.
        bool isIndexWithinBounds = currentItems.Count > index && index > -1;
        if (!isIndexWithinBounds) return;

        Item item = isIndexWithinBounds ? currentItems[index] : null;

        itemStatsDisplay.ShowItem(item);

        // Gives the previously selected slot its normal background back, or the unique background
        // if its item is unique.
        if (purchaseItemIndex > -1 && purchaseItemIndex < currentItemsBtns.Count) {
            if (GameLibrary.Instance.GetItem(currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().itemGameLibraryName).IsUnique) {
                currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
            } else {
                currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBg;
            }
        }

        purchaseItemIndex = isIndexWithinBounds ? index : -1;

        // Clears any stash selection so only the grid selection is active.
        inventory.SelectedIndex = -1;

        if (isIndexWithinBounds) {
            // Unique items use the unique background and highlight animation; others use the
            // customization's selected sprites.
            if (GameLibrary.Instance.GetItem(currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().itemGameLibraryName).IsUnique) {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight_unique-";
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
                
            } else {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = custom.Sprites.itemHighlightPrefix;
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBgSelected;
            }
            nestHighLight.transform.position = currentItemsBtns[index].transform.position;
            nestHighLight.gameObject.SetActive(true);
            nestHighLight.GetComponent<UISpriteAnimation>().ResetToBeginning();

            // Moves the single drag component to the newly selected slot.
            if (tempShopItemDrag != null) {
                Destroy(tempShopItemDrag);
            }
            tempShopItemDrag = currentItemsBtns[index].AddComponent<ShopItemDrag>();
            tempShopItemDrag.SetValues(this, currentItemsBtns[index].GetComponent<ItemEnchanterList>());
        }
        else {
            nestHighLight.gameObject.SetActive(false);
        }

        UpdateBuyButton(item, ShopCustomization.ItemOrigin.ItemView, isIndexWithinBounds);
        // When the click came from the Return key, it buys at once, so Enter selects and buys in
        // one step.
        if (UICamera.currentKey == KeyCode.Return) {
            BuyButtonPressed();
        }
    }

    /// <summary>
    /// Used when player selects item in stash inventory
    /// </summary>
    public void ShowStashInfo(int index) {
        // Undoes any grid selection (background, drag component, highlight) before selecting the
        // stash slot; purchaseItemIndex becomes -1.
        if (currentItemsBtns != null && purchaseItemIndex > -1 && purchaseItemIndex < currentItemsBtns.Count) {
            currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBg;
            if (tempShopItemDrag != null) {
                Destroy(tempShopItemDrag);
            }
        }
        nestHighLight.gameObject.SetActive(false);
        
		inventory.SelectedIndex = index;
        purchaseItemIndex = -1;
        Item item = inventory.SelectedItem;
        
        // The button is active only if the chosen stash slot holds an item.
        UpdateBuyButton(item, ShopCustomization.ItemOrigin.Stash, item != null);

        itemStatsDisplay.ShowItem(item);
	}

    private void UpdateBuyButton(Item item, ShopCustomization.ItemOrigin selectedItemOrigin, bool active) {
        // The icon is shown only when the customization gives a non-empty prefix for this origin.
        string iconPrefix = custom.ButtonIconPrefix(selectedItemOrigin);
        bool shouldShowIcon = !string.IsNullOrEmpty(iconPrefix);
        if (shouldShowIcon) {
            buyButtonIconAnim.namePrefix = iconPrefix;
        }
        buyButtonLabel.text = custom.ButtonLabel(item, selectedItemOrigin);
        buyButtonIconAnim.gameObject.SetActive(shouldShowIcon);
        // The caller's flag is ANDed with the customization's check, so either one can disable the
        // button.
        active &= custom.IsButtonActive(ShopCustomization.ItemOrigin.Stash, item);
        SetBuyButtonState(active);
        buyButtonBg.width = custom.Sprites.mainButtonWidth;
    }

    private void SetBuyButtonState(bool enabled) {
        // Disabling greys the sprite, turns off the collider so clicks are ignored, and stops the
        // icon animation.
        SpriteGrayscaler.SetGrayState(buyButtonBg, !enabled, true);
        buyButtonBg.GetComponent<BoxCollider>().enabled = enabled;
        buyButtonIconAnim.enabled = enabled;
    }

	/// <summary>
	/// Reached from the button, a double-click on a slot, the controller's Action4 and the Return
	/// key in ShowInfo. A stash selection wins over a grid selection, and the grid index is
	/// range-checked first.
	/// </summary>
	public void BuyButtonPressed() {
		if (inventory.SelectedIndex != -1) { // Item is selected in stash inventory window
			if (inventory.SelectedItem != null) {
                custom.PressedButton(inventory.SelectedItem, ShopCustomization.ItemOrigin.Stash);
			}
		}
        else if (purchaseItemIndex >= 0 && purchaseItemIndex < currentItems.Count) { // Item is selected in shop inventory
			custom.PressedButton(currentItems[purchaseItemIndex], ShopCustomization.ItemOrigin.ItemView);
		}
	}

    /// <summary>
    /// Handler for the orientation event added in OnEnable. It reveals the decorations for the new
    /// orientation, passing true where OnEnable passes false.
    /// </summary>
    private void ScreenOrientationChanged(ScreenOrientation orientation) {
        bgDeco.Reveal(orientation.IsLandscape(), true);
    }
    #endregion
}
