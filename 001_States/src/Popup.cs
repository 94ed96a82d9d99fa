using System;
using System.Collections;

using UnityEngine;
using JalririaGames;

/// <summary>
/// Popup visual options for what they should or shouldnt have.
/// A Popup is actually a MonoBehaviour and has some unity callbacks implemented.
/// </summary>
public abstract class Popup : JalririaBehaviour
{
	public class PopupResult
	{
		public bool yes;
	}

	public class Options
	{
		public Action<bool> responseDelegate;
		public bool destroySelf = true;

		public bool bgButton = true;
		public bool bgDarken = true;
	
		public Popup.Options ManualDestruction()
		{
			destroySelf = false;
			return this;
		}
		
		public Popup.Options DontAcceptBackgroundClicks()
		{
			bgButton = false;
			return this;
		}
		
		public Popup.Options SetDelegate(Action<bool> del)
		{
			responseDelegate = del;
			return this;
		}
		
		public Popup.Options DontDarkenBackground()
		{
			bgDarken = false;
			return this;
		}
	}
	
	void MakeVisible()
	{
		NGUITools.SetActive(gameObject, true);
	}
	
	public class AlertOptions : Popup.Options
	{
		public string title;
		public string message;
		
		public string itemSpriteName;

		public string okButtonText;
		public bool okButton = true;
		
		public Popup.AlertOptions Title(string title)
		{
			this.title = title;
			return this;
		}
		
		public Popup.AlertOptions Message(string msg)
		{
			message = msg;
			return this;
		}
		
		public Popup.AlertOptions DontShowOkButton
		{
			get
			{
				okButton = false;
				return this;
			}
		}
		
		public Popup.AlertOptions OkButtonText(string text)
		{
			okButtonText = text;
			return this;
		}
		
		public Popup.AlertOptions ItemSpriteName(string sName)
		{
			itemSpriteName = sName;
			return this;
		}
	}

	public class QuestionOptions : Popup.Options
	{
		public string title;
		public string subtitle;
		public string message;

		public string spriteName;
		
		public string okButtonText;
		public string cancelButtonText;
		public bool okButton = true;
		public bool cancelButton = true;
		
		public Popup.QuestionOptions Title(string title)
		{
			this.title = title;
			return this;
		}
		
		public Popup.QuestionOptions Subtitle(string subtitle)
		{
			this.subtitle = subtitle;
			return this;
		}
		
		public Popup.QuestionOptions Message(string msg)
		{
			message = msg;
			return this;
		}
		
		public Popup.QuestionOptions DontShowOkButton
		{
			get
			{
				okButton = false;
				return this;
			}
		}
		
		public Popup.QuestionOptions OkButtonText(string text)
		{
			okButtonText = text;
			return this;
		}
		
		public Popup.QuestionOptions DontShowCancelButton
		{
			get
			{
				cancelButton = false;
				return this;
			}
		}
		
		public Popup.QuestionOptions CancelButtonText(string text)
		{
			cancelButton = true;
			cancelButtonText = text;
			return this;
		}
	}

	Popup.Options _options;
	
	public GameObject _buttonBg;
	public GameObject _darkener;
	
	Action<bool> responseDelegate;
	AsyncOperation<Popup.PopupResult> asyncOp;

	/// <summary>
	/// Sets up generic settings that are common across all popup sub types.
	/// </summary>
	/// <param name="options">Options.</param>
	protected void Initialize(Popup.Options options)
	{
		_options = options;
		
		NGUITools.SetActive(_buttonBg, options.bgButton);
		ScreenHelper.Instance.Trigger(PanelStates.Popup);
		NGUITools.SetActive(_darkener, options.bgDarken);
		ShowAsync();
	}

	/// <summary>
	/// Waits until a Yes/No result has been made.
	/// </summary>
	/// <returns>The async.</returns>
	public IEnumerator WaitAsync()
	{
		bool inputBefore = GameManager.InputEnabled;
		GameManager.EnableInput(true);
		yield return StartCoroutine(Result.Wait);
		GameManager.EnableInput(inputBefore);
	}

	public AsyncOperation<Popup.PopupResult> Result
	{
		get
		{
			return asyncOp;
		}
	}

	protected void ShowAsync()
	{
		MakeVisible();
		asyncOp = new AsyncOperation<Popup.PopupResult>();

		responseDelegate = delegate(bool X)
		{
			Popup.PopupResult popRes = new Popup.PopupResult();
			popRes.yes = X;
			
			asyncOp.ResultCallback(popRes);
		};
	}
		
	public void Cancel()
	{
		ButtonPressed(false);
	}

	/// <summary>
	/// General callback when an on screen button was pressed.
	/// Also executes the flow where the popup was asked
	/// for a response from.
	/// </summary>
	/// <param name="ok">If set to <c>true</c> ok.</param>
	public virtual void ButtonPressed(bool ok)
	{
		if(_options.destroySelf)
		{
			Destroy(gameObject);
		}
		
		if(ScreenHelper.Instance.CurrentPanelState == PanelStates.Popup)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Back);
		}
		
		if(responseDelegate != null)
		{
			responseDelegate(ok);
		}

		if(_options.responseDelegate != null)
		{
			_options.responseDelegate(ok);
		}
	}

	void Update()
	{
		if(ScreenHelper.Instance.CurrentPanelState == PanelStates.Popup)
		{
			if(InControl.InputManager.ActiveDevice.Action3.WasReleased)
			{
				ButtonPressed(true);
			}
			else if(InControl.InputManager.ActiveDevice.Action2.WasReleased)
			{
				ButtonPressed(false);
			}
		}
	}

	/// <summary>
	/// Special callback for when the background button is pressed.
	/// Will by default call button pressed with no/false.
	/// </summary>
	public virtual void BackgroundPressed()
	{
		if(_options.bgButton)
		{
			ButtonPressed(false);
		}
	}
}
