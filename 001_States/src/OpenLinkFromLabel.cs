/*
 * On click, opens the link in the label under the last touch position, if there is one.
 */
using UnityEngine;

public class OpenLinkFromLabel : MonoBehaviour
{
    public UILabel label;

    void OnClick()
    {
        string url = label.GetUrlAtPosition(UICamera.lastWorldPosition);

        if (!string.IsNullOrEmpty(url)) {
            Application.OpenURL(url);
        }
    }
}
