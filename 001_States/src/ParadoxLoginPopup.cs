using System;
using System.Collections;
using UnityEngine;

// The account log-in popup (Panel-ParadoxLogin): e-mail and password, "Login", "Register" (opens the
// register popup) and "Cancel". completeDel hears whether the player ended up logged in; with none
// (opened from the main menu), logging in opens the cloud save screen.
public class ParadoxLoginPopup : MonoBehaviour
{
	public UIInput emailInput;
	public UIInput passwordInput;
	public UILabel errorLabel;

	public Action<bool> completeDel;

	private bool busy;

	void OnEnable()
	{
		if (errorLabel != null)
			errorLabel.text = string.Empty;
		var account = SaveManager.Instance.SharedSave.ParadoxAccount;
		if (emailInput != null && !string.IsNullOrEmpty(account.Email))
			emailInput.value = account.Email;
	}

	public void LoginPressed()
	{
		if (!busy)
			StartCoroutine(LoginRoutine());
	}

	IEnumerator LoginRoutine()
	{
		var email = emailInput.value.Trim();
		var password = passwordInput.value;
		if (email.Length == 0 || password.Length == 0)
		{
			ShowError("Account_Login_Screen_Error_Empty");
			yield break;
		}

		busy = true;
		var result = new AsyncValue<ParadoxAccountManager.JsonResponse>();
		yield return StartCoroutine(ParadoxAccountManager.Instance.Login(email, password, result));
		busy = false;

		if (result.data.Ok)
			Complete(true);
		else
			ShowError(ErrorKey(result.data.status.errorCode));
	}

	public void RegisterPressed()
	{
		var popup = KyyExtensions.Instantiate<ParadoxRegisterPopup>(GameLibrary.Instance.paradoxRegisterPopupPrefab, transform.parent, default(Vector3));
		popup.completeDel = (X) =>
		{
			if (X)
				Complete(true);
			else
				gameObject.SetActive(true);
		};
		gameObject.SetActive(false);
	}

	public void Cancel()
	{
		Complete(false);
	}

	private void Complete(bool success)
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

	public static string ErrorKey(string errorCode)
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
