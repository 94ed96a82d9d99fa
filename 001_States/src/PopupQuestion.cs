/*
 * Shows a yes/no question popup. Show instantiates the Panel-Question resource under ScreenHelper
 * and runs the typed Initialize, which first does the shared popup setup. It then fills the title,
 * subtitle and message. Button texts fall back to the localized Question_Yes and Question_No
 * strings, and each button is shown or hidden as the options say.
 */
using UnityEngine;
using JalririaGames;

public class PopupQuestion : Popup
{
	public UILabel _titleLabel;
	public UILabel _subtitleLabel;
	public UILabel _textLabel;

	public GameObject _buttonOk;
	public UILabel _buttonOkText;

	public GameObject _buttonCancel;
	public UILabel _buttonCancelText;

	public static PopupQuestion Show(Popup.Options options)
	{
		// Show needs a QuestionOptions instance; any other Options type becomes null through this
		// cast.
		Popup.QuestionOptions questionOpt = options as Popup.QuestionOptions;
        GameObject staticPanelInstance = (GameObject)Instantiate(Resources.Load("Panel-Question"), Vector3.zero, Quaternion.identity);
		staticPanelInstance.transform.SetParentKeepingLocalScale(ScreenHelper.Instance.transform);

		PopupQuestion pQuestion = staticPanelInstance.GetComponent<PopupQuestion>();
		pQuestion.Initialize(questionOpt);

		return pQuestion;
	}

	protected void Initialize(Popup.QuestionOptions options)
	{
		base.Initialize(options);

		_titleLabel.text = options.title;
		_textLabel.text = options.message;
		_subtitleLabel.text = options.subtitle;

		string okButtonText = !string.IsNullOrEmpty(options.okButtonText) ? options.okButtonText : Language.Get("Question_Yes");
		string cancelButtonText = !string.IsNullOrEmpty(options.cancelButtonText) ? options.cancelButtonText : Language.Get("Question_No");

		_buttonOkText.text = okButtonText;
		_buttonCancelText.text = cancelButtonText;

		NGUITools.SetActive(_buttonOk.gameObject, options.okButton);
		NGUITools.SetActive(_buttonCancel.gameObject, options.cancelButton);

		// When only one button is shown, it is centered by setting its local x to 0.
		if(options.cancelButton == false)
		{
			_buttonOk.transform.SetLocalX(0);
		}

		if(options.okButton == false)
		{
			_buttonCancel.transform.SetLocalX(0);
		}
	}
}
