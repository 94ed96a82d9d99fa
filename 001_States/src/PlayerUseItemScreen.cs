/*
 * Lists usable inventory items in a scrolling panel and applies the one the player picks. OnEnable
 * rebuilds the list, dims items that cannot be used right now, sizes the slider thumb, and places
 * a close button copied from the battle or player sheet screen. UseItem is a coroutine that waits
 * until SelectItemCoroutine sets confirmedUseItem. In battle, a targetable item then waits for a
 * target, which _ChoosePlayer receives through the "choosePlayer" message, before the item is
 * applied. Cancel stops all these coroutines and goes back one panel.
 */
using System.Collections;
using UnityEngine;

public class PlayerUseItemScreen : MonoBehaviour
{
    /// <summary>
    /// Index into GameManager.Instance.players; it picks the default target and decides which items
    /// are usable on the player sheet.
    /// </summary>
    [HideInInspector]
    public int playerIndex;
    public GameObject listItemPrefab;
    public GameObject nest;
    public GameObject bg;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UISlider _slider;

    public UIWidget SliderThumb
    {
        get { return _slider.thumb.GetComponent<UIWidget>(); }
    }

    /// <summary>
    /// Created on the first enable and only moved on later ones.
    /// </summary>
    GameObject _closeButton = null;

    private Character target;
    /// <summary>
    /// Set by SelectItemCoroutine and polled by UseItem.
    /// </summary>
    private bool confirmedUseItem = false;
    private Item selectedItem;

    /// <summary>
    /// Insets the slider foreground by half the thumb at each end, e.g. a 40 unit thumb leaves 20
    /// units top and bottom, then scrolls back to the start.
    /// </summary>
    private void UpdateForegroundAnchors(float thumbSize)
    {
        float halfThumbHeight = 0.5f * thumbSize;
        _slider.foregroundWidget.bottomAnchor.Set(0, halfThumbHeight);
        _slider.foregroundWidget.topAnchor.Set(1, -halfThumbHeight);
        _slider.foregroundWidget.ResetAndUpdateAnchors();

        _slider.value = 0.0f;
        _slider.ForceUpdate();
    }

    void OnEnable()
    {
        // The list is rebuilt from scratch on every enable, so inventory changes show up.
        JalririaExtensions.DestroyAllChildren(nest.transform);

        int itemCount = -1;
        int initialPosition = 0;
        foreach (Item item in GameManager.Instance.itemInventory.Keys)
        {
            // Non-usable items and the item named "Grindstone" are never listed; items with a
            // duration appear only in battle.
            if(item.ItemType != ItemType.Usable || item.name == "Grindstone")
                continue;
            if(item.Duration > 0 && !MasterManager.Instance.IsInBattleMode)
                continue;

            itemCount++;

            GameObject go = (GameObject)Instantiate(listItemPrefab);
            go.transform.parent = nest.transform;
            go.transform.localPosition = new Vector3(0, initialPosition, 0);
            go.transform.localScale = Vector3.one;

            var dragScrollView = go.AddComponent<UIDragScrollView>();//With components this is necesary
            dragScrollView.scrollView = _scrollView;

            UseItemListPrefab itemUsePrefab = go.GetComponent<UseItemListPrefab>();

            itemUsePrefab.SetItem(item);

            // In battle, resurrect items can be clicked only while at least one player is dead;
            // otherwise they are drawn at half alpha with no click handler.
            if (MasterManager.Instance.IsInBattleMode)
            {
                bool containsResurrect = (item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) >= 0);

                if (!containsResurrect)
                {
                    UIEventListener.Get(itemUsePrefab.gameObject).onClick += SelectItem;
                }
                else
                {
                    if (GameManager.Instance.DeadPlayers() > 0)
                    {
                        UIEventListener.Get(itemUsePrefab.gameObject).onClick += SelectItem;
                    }
                    else
                    {
                        itemUsePrefab.itemSprite.alpha = 0.5f;
                        itemUsePrefab.itemName.alpha = 0.5f;
                        itemUsePrefab.iconBg.alpha = 0.5f;
                        itemUsePrefab.itemDesc.alpha = 0.5f;
                    }
                }
            }
            else
            {
                // PLAYER SHEET
                if (!GameManager.Instance.players[playerIndex].isDead && item.Attributes.FindIndex(X=>X.type == ItemAttributeType.Resurrect) < 0)
                {
                    UIEventListener.Get(itemUsePrefab.gameObject).onClick += SelectItem;
                }
                else if (GameManager.Instance.players[playerIndex].isDead && item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) > -1)
                {
                    UIEventListener.Get(itemUsePrefab.gameObject).onClick += SelectItem;
                }
                else
                {
                    itemUsePrefab.itemSprite.alpha = 0.5f;
                    itemUsePrefab.itemName.alpha = 0.5f;
                    itemUsePrefab.iconBg.alpha = 0.5f;
                    itemUsePrefab.itemDesc.alpha = 0.5f;
                }
            }

            // Each row takes 38 units, so after the loop this holds the list height, e.g. 5 items
            // give 190.
            initialPosition += 38;
        }

        //Configure slider
        float totalDistance = _scrollView.GetComponent<UIPanel>().GetViewSize().y;
        // The thumb height is the view height squared over the list height, clamped between 16 and
        // the view height; e.g. view 200 and list 400 give 100, while list 5000 gives 8, which is
        // raised to 16.
        float fraction = totalDistance / initialPosition;
        int thumbSize = (int)Mathf.Clamp(fraction * totalDistance, 16, totalDistance);
        SliderThumb.height = thumbSize;
        SliderThumb.Update();
        UpdateForegroundAnchors(thumbSize);
        _scrollView.ResetPosition();

        if (MasterManager.Instance.IsInBattleMode)
        {
            // The close button is a copy of the screen's use-items button set at the same world
            // position, with its button component removed and Cancel attached, and it receives
            // focus.
            GameObject screen = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle");
            PlayerBattleScreen battleScreen = screen.GetComponent<PlayerBattleScreen>();

            if (_closeButton == null)
            {
                _closeButton = Instantiate(battleScreen.useItemsButton.gameObject) as GameObject;
                _closeButton.transform.SetParentKeepingLocalScale(transform);
                _closeButton.transform.position = battleScreen.useItemsButton.transform.position;
                Destroy(_closeButton.GetComponent<JalririaSimpleButton>());
                UIEventListener.Get(_closeButton).onClick += Cancel;
            }
            else
            {
                _closeButton.transform.position = battleScreen.useItemsButton.transform.position;
            }

            UICamera.selectedObject = _closeButton;
        }
        else
        {
            GameObject screen = ScreenHelper.Instance.GetScreen("Panel-PlayerSheet");
            PlayerSheet playerSheet = screen.GetComponent<PlayerSheet>();

            if (_closeButton == null)
            {
                _closeButton = Instantiate(playerSheet.useItemButton) as GameObject;
                _closeButton.transform.SetParentKeepingLocalScale(transform);
                _closeButton.transform.position = playerSheet.useItemButton.transform.position;
                Destroy(_closeButton.GetComponent<JalririaSimpleButton>());
                UIEventListener.Get(_closeButton).onClick += Cancel;
            }
            else
            {
                _closeButton.transform.position = playerSheet.useItemButton.transform.position;
            }

            UICamera.selectedObject = _closeButton;
        }
        ActivateChilds(true);
    }

    /// <summary>
    /// Started by other code; the wait ends quietly if this screen is deactivated before an item is
    /// confirmed.
    /// </summary>
    public IEnumerator UseItem()
    {
        confirmedUseItem = false;
        while(!confirmedUseItem)
        {
            if (!gameObject.activeSelf) yield break;
            yield return null;
        }

        // By default the item is used on the player who owns this screen.
        target = GameManager.Instance.players[playerIndex];

        if (selectedItem.ItemType == ItemType.Usable && selectedItem.Targetable && MasterManager.Instance.IsInBattleMode)
        {
            target = null;

            // While listening, _ChoosePlayer sets target from the target screen's choice.
            Messenger.Listen("choosePlayer", gameObject);

            ActivateChilds(false);
            MasterManager.Instance.showPlayerSheet = false;

            GameObject screen = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget");
            PlayerChooseTarget pctScreen = screen.GetComponent<PlayerChooseTarget>();
            pctScreen.SetupForItem(selectedItem);
            bool resurrect = selectedItem.GetIntAttribute(ItemAttributeType.Resurrect) > 0;
            bool cancel = false;
            if(resurrect)
            {
                pctScreen.label.text = Language.Get("ChooseTarget_AllyDead", "Interface");
            }

            ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").GetComponent<PlayerBattleScreen>().bar.SetActive(false);

            // Waits until a target is set or the target screen closes.
            while (target == null)
            {
                if (!pctScreen.gameObject.activeSelf) break;
                yield return 1;
            }

            cancel = !pctScreen.gameObject.activeSelf;
            pctScreen.gameObject.SetActive(false);

            Messenger.StopListen("choosePlayer", gameObject);
            MasterManager.Instance.showPlayerSheet = true;

            ActivateChilds(true);

            // With no target the selection is dropped, and if this panel is still current it goes
            // back and asks the player to start item use again after 0.1 seconds.
            if(target == null)
            {
                selectedItem = null;
                if (ScreenHelper.Instance.CurrentPanelState == PanelStates.UseItem)
                {
                    Cancel();
                    (GameManager.Instance.players[playerIndex] as PlayerCharacter).Invoke("StartUseItem", 0.1f);
                }
                yield break;
            }
        }

        // The item is applied at the target's position.
        selectedItem.UseItem(target.Position);

        GameManager.Instance.players[playerIndex].GetComponent<PlayerCharacter>().usedItem = true;
        PlayerSheet.UpdateScreen();

        // Outside battle the change is saved right away.
        if(!MasterManager.Instance.IsInBattleMode)
        {
            SaveManager.Instance.SaveCharacters();
        }
        Cancel();
    }

    private void ActivateChilds(bool activate)
    {
        nest.SetActive(activate);
        bg.SetActive(activate);
        _slider.gameObject.SetActive(activate);
    }

    private void SelectItem(GameObject sender)
    {
        StartCoroutine(SelectItemCoroutine(sender));
    }

    private IEnumerator SelectItemCoroutine(GameObject sender)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        MediaLibrary.Instance.PlayTapSound();
        UseItemListPrefab listItem = sender.GetComponent<UseItemListPrefab>();
        selectedItem = listItem.item;

        // Non-targetable items need a "yes" in the popup; a "no" leaves the flag false so UseItem
        // keeps waiting. Targetable items are confirmed at once and get their target in UseItem.
        if (!selectedItem.Targetable)
        {
            string title;
            string question;
            LanguageHelper.QuestionUseItem(selectedItem, out title, out question);

            var options = new Popup.QuestionOptions();
            var popup = PopupQuestion.Show(options.Title(title).Message(question));

            yield return StartCoroutine(popup.Result.Wait);
            if (popup.Result.Value.data.yes)
            {
                confirmedUseItem = true;
            }
        }
        else
        {
            confirmedUseItem = true;
        }
    }

    public void _ChoosePlayer(MessageChoosePlayer msg)
    {
        // A negative index clears the target, and a resurrect item aimed at a living player is
        // rejected the same way, so UseItem keeps waiting.
        if(msg.index >= 0)
        {
            if (selectedItem.GetIntAttribute(ItemAttributeType.Resurrect) > 0 && !GameManager.Instance.players[msg.index].isDead)
            {
                target = null;
            }
            else
            {
                target = GameManager.Instance.players[msg.index];
            }
        }
        else
        {
            target = null;
        }
    }

    /// <summary>
    /// Stops every coroutine of this screen, including a pending UseItem; the optional sender lets
    /// it serve as a click handler.
    /// </summary>
    public void Cancel(GameObject sender = null)
    {
        StopAllCoroutines();
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }
}
