// The account register popup (Panel-ParadoxRegister): e-mail, password typed twice, "Register" and
// "Cancel"; completeDel hears whether an account was made (and logged in). The rest is ParadoxAccountPopup's.
public class ParadoxRegisterPopup : ParadoxAccountPopup
{
	public UIInput passwordRepeatInput;

	public void RegisterPressed()
	{
		var email = emailInput.value.Trim();
		var password = passwordInput.value;
		string error = null;
		if (email.Length == 0 || !email.Contains("@") || password.Length == 0)
			error = "Account_Login_Screen_Error_Empty";
		else if (passwordRepeatInput != null && passwordRepeatInput.value != password)
			error = "Account_Register_Screen_Error_PasswordMismatch";
		Submit(error, ParadoxAccountManager.Instance.Register);
	}
}
