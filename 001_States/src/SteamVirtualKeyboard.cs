/*
 * Lets a gamepad user fill an NGUI input field through Steam's on-screen keyboard. A click opens
 * the keyboard with the field's text and registers a dismissal callback, which copies submitted
 * text into the field and then unregisters.
 */
using UnityEngine;
using Steamworks;

public class SteamVirtualKeyboard : MonoBehaviour
{
    public UIInput textField;
    protected Callback<GamepadTextInputDismissed_t> m_OnGamepadTextSubmitted;

	void OnEnable()
	{
	}

	void OnClick()
	{
		// Mouse or touch clicks, and runs without Steam, do nothing here and leave normal text
		// entry.
		if (UICamera.currentScheme == UICamera.ControlScheme.Controller && SteamManager.Initialized)
		{
			Debug.Log("About to open virtual keyboard");
			EGamepadTextInputMode inputMode = EGamepadTextInputMode.k_EGamepadTextInputModeNormal;
			EGamepadTextInputLineMode lineInputMode = EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine;


			// Input is capped at 100 characters and starts from the field's current value.
			bool open = SteamUtils.ShowGamepadTextInput(inputMode, lineInputMode, "Enter code", 100, textField.value);

			if (open)
			{
				Debug.Log("Virtual keyboard is opening");
				m_OnGamepadTextSubmitted = Callback<GamepadTextInputDismissed_t>.Create(OnGamepadTextSubmitted);
			}

		}
	}

    private void OnGamepadTextSubmitted(GamepadTextInputDismissed_t pCallback)
    {
        Debug.Log("OnGamepadTextSubmitted()");
        if (pCallback.m_bSubmitted)
        {
            Debug.Log("pCallback.m_bSubmitted");
            var textSize = SteamUtils.GetEnteredGamepadTextLength();
            string text;
            // The buffer size is one more than the reported length, leaving room beyond the text
            // itself.
            var isSuccessful = SteamUtils.GetEnteredGamepadTextInput(out text, textSize + 1);
            if (isSuccessful)
            {
                Debug.Log("SteamUtils.GetEnteredGamepadTextInput returns true");
                Debug.Log(string.Format("Received \"{0}\" of length {1}", text, textSize));
                textField.value = text;
				

            }
        }
        // Runs whether or not text was submitted, so cancelling also releases the callback.
        m_OnGamepadTextSubmitted.Unregister();
        m_OnGamepadTextSubmitted = null;
    }



}
