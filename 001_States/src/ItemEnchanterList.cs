/*
 * Backs one entry in a scrolling item list, holding its display data and UI references.
 */
using UnityEngine;

[RequireComponent(typeof(UIDragScrollView))]
public class ItemEnchanterList : MonoBehaviour
{
    public string itemName;
    public string itemGameLibraryName;
    public string itemDescription;
    public UISprite itemSprite;
    public string itemPrice;
    public string itemLevel;
    public UISprite background;
    public UISprite primaryEffect;

    public UILabel price;
    public UILabel count;

    private UIDragScrollView _scrollView;

    /// <summary>
    /// The drag component is cached here, so SetScrollParent must run after Awake. Linking the
    /// scroll view lets a drag on this entry scroll the list.
    /// </summary>
    private void Awake()
    {
        _scrollView = GetComponent<UIDragScrollView>();
    }

    public void SetScrollParent(UIScrollView parent)
    {
        _scrollView.scrollView = parent;
    }

    private void Start()
    {
        PixelPerfect();
    }

    private void PixelPerfect()
    {
        // Sizes the sprite pixel-perfect, then resets its scale to one.
        itemSprite.MakePixelPerfect();
        itemSprite.transform.localScale = Vector3.one;
    }


    private void TweenBgColor()
    {
        // Flashes the background up to full tint in 0.3 s, then back to white over 3 s. iTween
        // calls TweenValue by name with each value, and that method blends white toward a pale
        // yellow.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", 0.3f, "easetype", iTween.EaseType.easeOutExpo,    "onupdate", "TweenValue"));
        iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "delay", 0.3f, "time", 3f, "easetype", iTween.EaseType.easeOutExpo,    "onupdate", "TweenValue"));
    }

    private void TweenValue(float value)
    {
            background.color = Color.Lerp(Color.white, new Color(1f, 0.9f, 0.4f), value);
    }
}
