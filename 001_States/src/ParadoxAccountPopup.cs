using System;
using System.Collections;
using UnityEngine;

// What the account popups (ParadoxLoginPopup, ParadoxRegisterPopup) share: e-mail and password, the
// error line, one request to the server at a time, and completeDel, which hears whether the player
// ended up logged in; with none (opened from the main menu), logging in opens the cloud save screen.
public class ParadoxAccountPopup : MonoBehaviour
{
	public UIInput emailInput;
	public UIInput passwordInput;
	public UILabel errorLabel;

	public Action<bool> completeDel;

	private bool busy;

	protected virtual void OnEnable()
	{
		if (errorLabel != null)
			errorLabel.text = string.Empty;
	}

	// Sends the e-mail and password through request, unless a request is under way or error (a message key) refuses them.
	protected void Submit(string error, Func<string, string, AsyncValue<ParadoxAccountManager.JsonResponse>, IEnumerator> request)
	{
		if (busy)
			return;
		if (error != null)
			ShowError(error);
		else
			StartCoroutine(SubmitRoutine(request));
	}

	IEnumerator SubmitRoutine(Func<string, string, AsyncValue<ParadoxAccountManager.JsonResponse>, IEnumerator> request)
	{
		busy = true;
		var result = new AsyncValue<ParadoxAccountManager.JsonResponse>();
		yield return StartCoroutine(request(emailInput.value.Trim(), passwordInput.value, result));
		busy = false;

		if (result.data.Ok)
			Complete(true);
		else
			ShowError(ErrorKey(result.data.status.errorCode));
	}

	public void Cancel()
	{
		Complete(false);
	}

	protected void Complete(bool success)
	{
		var del = completeDel;
		completeDel = null;
		Destroy(gameObject);
		if (del != null)
			del(success);
		else if (success)
			ScreenHelper.Instance.Trigger(PanelStates.CloudSave); // logged in from the main menu: compare the local and cloud saves
	}

	private void ShowError(string key)
	{
		if (errorLabel != null)
			errorLabel.text = Language.Get(key, "Interface");
	}

	private static string ErrorKey(string errorCode)
	{
		switch (errorCode)
		{
			case "wrong-credentials":
			case "not-authorized":
				return "Account_Login_Screen_Error_Credentials";
			case "account-exists":
				return "Account_Login_Screen_Error_Exists";
			default:
				return "Account_Login_Screen_Error_Connection";
		}
	}
}
