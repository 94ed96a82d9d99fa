using System;
using System.Collections;
using UnityEngine;

// The account register popup (Panel-ParadoxRegister): e-mail, password typed twice, "Register" and
// "Cancel". completeDel hears whether an account was made (and logged in).
public class ParadoxRegisterPopup : MonoBehaviour
{
	public UIInput emailInput;
	public UIInput passwordInput;
	public UIInput passwordRepeatInput;
	public UILabel errorLabel;

	public Action<bool> completeDel;

	private bool busy;

	void OnEnable()
	{
		if (errorLabel != null)
			errorLabel.text = string.Empty;
	}

	public void RegisterPressed()
	{
		if (!busy)
			StartCoroutine(RegisterRoutine());
	}

	IEnumerator RegisterRoutine()
	{
		var email = emailInput.value.Trim();
		var password = passwordInput.value;
		if (email.Length == 0 || !email.Contains("@") || password.Length == 0)
		{
			ShowError("Account_Login_Screen_Error_Empty");
			yield break;
		}
		if (passwordRepeatInput != null && passwordRepeatInput.value != password)
		{
			ShowError("Account_Register_Screen_Error_PasswordMismatch");
			yield break;
		}

		busy = true;
		var result = new AsyncValue<ParadoxAccountManager.JsonResponse>();
		yield return StartCoroutine(ParadoxAccountManager.Instance.Register(email, password, result));
		busy = false;

		if (result.data.Ok)
			Complete(true);
		else
			ShowError(ParadoxLoginPopup.ErrorKey(result.data.status.errorCode));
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
	}

	private void ShowError(string key)
	{
		if (errorLabel != null)
			errorLabel.text = Language.Get(key, "Interface");
	}
}
