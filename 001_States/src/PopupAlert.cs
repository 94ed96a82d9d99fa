/*
 * Shows an alert popup. Show instantiates the Panel-Alert resource under ScreenHelper, then
 * Initialize runs the shared popup setup and fills the labels. The ok text falls back to the
 * localized Alert_Ok string, and the item sprite replaces the alert icon when itemSpriteName is
 * set.
 */
using UnityEngine;
using JalririaGames;

public class PopupAlert : Popup
{
	public UILabel _textLabel;
	public UILabel _titleLabel;
	
	public UISprite _alertSprite;
	public UISprite _itemSprite;

	public GameObject _buttonOk;
	public UILabel _buttonOkText;

	public static PopupAlert Show(Popup.Options options)
	{
		// Show needs an AlertOptions instance; any other Options type becomes null through this
		// cast.
		Popup.AlertOptions alertOpt = options as Popup.AlertOptions;
        GameObject staticPanelInstance = (GameObject)Instantiate(Resources.Load("Panel-Alert"), Vector3.zero, Quaternion.identity);
		staticPanelInstance.transform.SetParentKeepingLocalScale(ScreenHelper.Instance.transform);

		PopupAlert pAlert = staticPanelInstance.GetComponent<PopupAlert>();
		// Because alertOpt is typed AlertOptions, this picks the overload below, which calls the
		// base Initialize before filling labels.
		pAlert.Initialize(alertOpt);

		return pAlert;
	}

	protected void Initialize(Popup.AlertOptions options)
	{
		base.Initialize(options);

		_titleLabel.text = options.title;
		_textLabel.text = options.message;

		string okButtonText = !string.IsNullOrEmpty(options.okButtonText) ? options.okButtonText : Language.Get("Alert_Ok");
		
		_buttonOkText.text = okButtonText;

		NGUITools.SetActive(_buttonOk.gameObject, options.okButton);

		bool isItem = !string.IsNullOrEmpty(options.itemSpriteName);
		_itemSprite.spriteName = options.itemSpriteName;
		_itemSprite.enabled = isItem;
		_alertSprite.enabled = !isItem;
	}
}
