/*
 * Shows an option's text with an icon taken from a marker tag in it. The first recognised tag
 * picks the icon and is stripped from the text, and text with no tag gets the empty sprite. The
 * icon and background sprites are exposed read-only for other code to adjust.
 */
using UnityEngine;

public class OptionListItem : MonoBehaviour
{
    [SerializeField] private UILabel _optionText;
    [SerializeField] private UISprite _optionSprite;
    [SerializeField] private UISprite _bgSprite;

    public UISprite optionSprite { get { return _optionSprite; } }
    public UISprite bgSprite { get { return _bgSprite; } }

    public void SetOption(string text)
    {
        _optionText.text = text;

        // Tags are tested in this fixed order, and only the first match is used.
        // "[choice_pay][choice_fight] Go" shows the pay icon and keeps "[choice_fight] Go" as
        // text. Replace removes every copy of the matched tag.
        if (_optionText.text.Contains("[choice_thumbup]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_thumbup]", string.Empty);
            _optionSprite.spriteName = "choice_thumbup";
        }
        else if (_optionText.text.Contains("[choice_thumbdown]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_thumbdown]", string.Empty);
            _optionSprite.spriteName = "choice_thumbdown";
        }
        else if (_optionText.text.Contains("[choice_read]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_read]", string.Empty);
            _optionSprite.spriteName = "choice_read";
        }
        else if (_optionText.text.Contains("[choice_drink]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_drink]", string.Empty);
            _optionSprite.spriteName = "choice_drink";
        }
        else if (_optionText.text.Contains("[choice_reach]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_reach]", string.Empty);
            _optionSprite.spriteName = "choice_reach";
        }
        else if (_optionText.text.Contains("[choice_stop]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_stop]", string.Empty);
            _optionSprite.spriteName = "choice_stop";
        }
        else if (_optionText.text.Contains("[choice_pay]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_pay]", string.Empty);
            _optionSprite.spriteName = "choice_pay";
        }
        else if (_optionText.text.Contains("[choice_fight]"))
        {
            _optionText.text = _optionText.text.Replace("[choice_fight]", string.Empty);
            _optionSprite.spriteName = "choice_fight";
        }
        else
        {
            // Text with no recognised tag clears the icon, so an icon from an earlier option does
            // not carry over.
            _optionSprite.spriteName = Helper.EmptySprite;
        }
    }
}
