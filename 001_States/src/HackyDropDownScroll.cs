/*
 * Builds a scrolling drop-down by cloning a template button once per name, each clone offset from
 * the one before it. Clicking an item writes its name into labelToSet and hides the list. Show
 * centres the view on the last item only the first time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HackyDropDownScroll : MonoBehaviour
{
    public GameObject selectItem;
    public UIScrollView scrollView;
    public UILabel labelToSet;
    private bool firstView = true;
    
    public void Populate(IEnumerable<string> names)
    {
        foreach (var name in names) {
            Vector3 currentPosition = selectItem.transform.localPosition;
            UIButton newp = selectItem.Instantiate<UIButton>(selectItem.transform.parent);

            UISprite selectitemSprite = newp.GetComponent<UISprite>();
            newp.gameObject.SetActive(true);
            // Each clone starts at the previous item's position, shifted on y by sprite height
            // minus 2; a height of 30 gives +28 per item.
            currentPosition += new Vector3(0f, (int)(selectitemSprite.height - 2));
            newp.isEnabled = true;
            newp.transform.localPosition = currentPosition;
            UILabel textLabel = newp.transform.GetChild(0).GetComponent<UILabel>();
            textLabel.text = name;
            newp.name = name;

            // An item's click handler is attached once the next clone follows it, and the template
            // named "-------" gets none; the line after the loop covers the last item.
            if (selectItem.name != "-------") {
                UIEventListener.Get(selectItem).onClick += SelectItem;
            }
            selectItem = newp.gameObject;
        }

        UIEventListener.Get(selectItem).onClick += SelectItem;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if (firstView) {
            scrollView.CenterScrollViewOnLocalPos(selectItem.transform.localPosition);
            firstView = false;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SelectItem(GameObject sender)
    {
        labelToSet.text = sender.name;
        Hide();
    }

}
