/*
 * A UI slot that shows the active goodie for its GoodieSlot and registers with the
 * GoodieShopScreen while enabled. A click in the goodie shop panel starts a blinking highlight and
 * hands the screen EndHighlight as the callback that stops it.
 */
using UnityEngine;
using System.Collections;

public class GoodieSelector : MonoBehaviour {
    public UISprite sprite;
    public GoodieSlot slot;

    private Coroutine highlightRoutine;
    public Color highlightColor = new Color(230f/255f,230f/255f,1);
    private const float colorTweenTime = 0.25f;

	void OnEnable () {
		UpdateGoodieSprite();
        RegisterSelector(true);
	}
	
    void OnDisable()
    {
        RegisterSelector(false);
    }

    void RegisterSelector(bool register)
    {
        var goodieShopScreen = ScreenHelper.Instance.GetScreen<GoodieShopScreen>(Helper.Screens.PanelGoodieShop);
        // When the shop screen is not available, the selector skips registering and unregistering.
        if(goodieShopScreen == null)
        {
            return;
        }
        if(register)
        {
            goodieShopScreen.RegisterSelector(this);
        }else
        {
            goodieShopScreen.UnregisterSelector(this);
        }
    }

    public void UpdateGoodieSprite()
    {
        var goodie = GoodieManager.Instance.GetActiveGoodieForSlot(slot);
        // The goodie's sprite shows when its stat type is not Nothing, and always for Pocket6;
        // otherwise the empty sprite shows.
        sprite.spriteName = (goodie.stats.type != ItemAttributeType.Nothing  
            || goodie.slot == GoodieSlot.Pocket6) ? goodie.spriteName : Helper.EmptySprite;
    }

    public void OnClick()
    {
        // The null check on highlightRoutine stops a second click from starting another blink
        // while one is pending.
        if(ScreenHelper.Instance.CurrentPanelState == PanelStates.GoodieShop && highlightRoutine == null)
        {
            var goodieShopScreen = ScreenHelper.Instance.GetScreen<GoodieShopScreen>(Helper.Screens.PanelGoodieShop);
            highlightRoutine = StartCoroutine(Highlight());
            goodieShopScreen.SelectSlot(this, EndHighlight);
        }
    }

    /// <summary>
    /// Alternates between highlightColor and white every 0.25s until stopped.
    /// </summary>
    IEnumerator Highlight()
    {
        while(true)
        {
            sprite.color = highlightColor;
            yield return new WaitForSeconds(colorTweenTime);
            sprite.color = Color.white;
            yield return new WaitForSeconds(colorTweenTime);
        }
    }

    void EndHighlight()
    {
        // `this != null` uses Unity's destroyed-object check, so a callback that arrives after
        // destruction does nothing; the method also removes any TweenColor on the sprite and
        // resets it to white.
        if(this != null && highlightRoutine != null)
        {
            StopCoroutine(highlightRoutine);
            highlightRoutine = null;
            Destroy(sprite.GetComponent<TweenColor>());
            sprite.color = Color.white;
        }
    }
}
