/*
 * PlayerDropDownHelper holds an option's text and three attribute values. NewPlayerDropdownButton
 * displays one: it applies the given pivot, sets the label and shows a dice sprite only for each
 * attribute above zero. Visible dice are placed leftward, one sprite width apart, in the order
 * mind, senses, body.
 */
using UnityEngine;

public class PlayerDropDownHelper
{
    public string text = string.Empty;
    public int body;
    public int senses;
    public int mind;
    
    /// <summary>
    /// Compares all four fields, and other must not be null.
    /// </summary>
    public bool ContentEquals(PlayerDropDownHelper other)
    {
        return 
            text == other.text &&
                   body == other.body &&
                   senses == other.senses &&
                   mind == other.mind;
    }
}

public class NewPlayerDropdownButton : MonoBehaviour
{
    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private UISprite _bodyDice;
    [SerializeField]
    private UISprite _sensesDice;
    [SerializeField]
    private UISprite _mindDice;
    
    public void UpdateButton(UIWidget.Pivot pivot, PlayerDropDownHelper helper)
    {
        GetComponent<UIWidget>().pivot = pivot;
        GetComponent<UIWidget>().ResizeCollider();
        this.transform.SetLocalX(0);

        _label.text = helper.text;

        // Counts only dice actually shown, so a hidden attribute leaves no gap. For example, with
        // mind 2, senses 0, body 1 and width 20, mind sits at x 0 and body at x -20.
        int offset = 0;
        offset = this.SetDice(offset, "mind", helper.mind, _mindDice);
        offset = this.SetDice(offset, "senses", helper.senses, _sensesDice);
        offset = this.SetDice(offset, "body", helper.body, _bodyDice);
    }

    private int SetDice(int offset, string attribute, int value, UISprite sprite)
    {
        bool active = value > 0;
        NGUITools.SetActive(sprite.gameObject, active);

        if (active)
        {
            sprite.transform.SetLocalX(-offset * sprite.width);

            // Builds names such as createcharacter_body_1 from the attribute and its value.
            sprite.spriteName = string.Format("createcharacter_{0}_{1}", attribute, value);
            offset++;
        }

        return offset;
    }
}
