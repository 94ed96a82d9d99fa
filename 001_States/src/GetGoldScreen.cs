/*
 * Lists in-app gold packs as buttons and starts their purchases. On enable it closes itself on PC
 * or when billing is not initialised, and shows an alert in the second case. Otherwise it rebuilds
 * buttons from the consumable products ordered by local price and subscribes to purchase events,
 * which OnDisable removes. A click shows the loading indicator; completion, cancel, deferral or
 * failure hides it.
 */
using UnityEngine;
using System.Linq;

public class GetGoldScreen:MonoBehaviour
{
    public GameObject buttonPrefab;
    public Transform buttonNest;

    const float ButtonGap = 1f;
    float buttonY;

    void OnEnable()
    {
        if(!Unibiller.Initialised || GameManager.Instance.IsPC)
        {
            Close();
            if(!GameManager.Instance.IsPC)
            {
                PopupAlert.Show(new Popup.AlertOptions().Title(Language.Get("GetGold_Unavailable_Title")).Message(Language.Get("GetGold_Unavailable_Message")));
            }
            return;
        }

        // Resets the layout cursor and destroys old buttons so that re-enabling does not duplicate
        // them.
        buttonY = 0;
        buttonNest.DestroyAllChildren();
        PurchasableItem[] consumables = Unibiller.AllConsumablePurchasableItems;

        foreach (var p in consumables.OrderBy(X => X.priceInLocalCurrency))
        {
            bool avaliable = p.AvailableToPurchase;
            // In the editor every consumable counts as available; only ids that InAppDetails marks
            // as gold purchases get a button.
            avaliable |= Application.isEditor; //hack for testing on PC.
            if (avaliable && InAppDetails.IsGoldPurchase(p.Id))
            {
                AddButton(p.Id, p.localizedPriceString);
            }
        }

        // The early return skips these subscriptions; OnDisable's removals are then no-ops, since
        // removing a handler that was never added does nothing to a C# event.
        Unibiller.onPurchaseCompleteEvent += Unibiller_onPurchaseCompleteEvent;
        Unibiller.onPurchaseCancelled += PurchaseOperationEnded;
        Unibiller.onPurchaseDeferred += PurchaseOperationEnded;
        Unibiller.onPurchaseFailed += PurchaseOperationEnded;
    }

    private void OnDisable()
    {
        Unibiller.onPurchaseCompleteEvent -= Unibiller_onPurchaseCompleteEvent;
        Unibiller.onPurchaseCancelled -= PurchaseOperationEnded;
        Unibiller.onPurchaseDeferred -= PurchaseOperationEnded;
        Unibiller.onPurchaseFailed -= PurchaseOperationEnded;
    }

    void Unibiller_onPurchaseCompleteEvent(PurchaseEvent obj)
    {
        PurchaseOperationEnded(null);
    }

    void PurchaseOperationEnded(PurchasableItem obj)
    {
        ScreenHelper.Instance.GetScreen(Helper.Screens.PanelLoadingIndicator).SetActive(false);
    }

    void AddButton(string id, string price)
    {
        var button = buttonPrefab.Instantiate<GetGoldButton>(buttonNest);
        button.icon.spriteName = InAppDetails.SpriteFor(id);

        var amount = Helper.NumberToHuman(InAppDetails.HowMuchGoldFor(id));
        button.productName.text = Language.GetWithParams("GetGold_PackName", "Interface", amount);
        button.productPrice.text = price;

        button.transform.SetLocalY(buttonY);
        // Buttons stack downward by background height plus ButtonGap; with 80-high backgrounds the
        // positions are y 0, -81, -162.
        buttonY -= button.background.height + ButtonGap;

        // The lambda captures this button's own id.
        UIEventListener.Get(button.gameObject).onClick = X => ButtonClicked(id);
    }

    private void ButtonClicked(string unibill_id)
    {
        ScreenHelper.Instance.GetScreen(Helper.Screens.PanelLoadingIndicator).SetActive(true);
        Unibiller.initiatePurchase(unibill_id, string.Empty);
    }

    internal void StatusBarButtonClicked()
    {
        // Acts as a toggle: opens the GetGold panel, or goes back if that panel is already
        // showing.
        if(ScreenHelper.Instance.CurrentPanelState != PanelStates.GetGold)
        {
        ScreenHelper.Instance.Trigger(PanelStates.GetGold);
        } else Close();

    }

    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }
}
