using UnityEngine;

// The account log-in popup (Panel-ParadoxLogin): e-mail and password, "Login", "Register" (opens the
// register popup) and "Cancel"; the rest is ParadoxAccountPopup's.
public class ParadoxLoginPopup : ParadoxAccountPopup
{
	protected override void OnEnable()
	{
		base.OnEnable();
		var account = SaveManager.Instance.SharedSave.ParadoxAccount;
		if (emailInput != null && !string.IsNullOrEmpty(account.Email))
			emailInput.value = account.Email;
	}

	public void LoginPressed()
	{
		bool empty = emailInput.value.Trim().Length == 0 || passwordInput.value.Length == 0;
		Submit(empty ? "Account_Login_Screen_Error_Empty" : null, ParadoxAccountManager.Instance.Login);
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
}
