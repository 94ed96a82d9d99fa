/*
 * Shows the local shared save next to the cloud copy and lets the player download the cloud copy,
 * upload the local one, or opt out of cloud saving. On enable, `UpdateInfo` resets the two
 * headings, starts the cloud fetch as a coroutine and fills the local panel at once.
 * `CurrentCloudSave` holds the fetched cloud save and switches the download button on or off with
 * it. It is cleared on disable and again at the start of each fetch. Auth errors open a login
 * popup that re-runs the fetch. Known errors are shown in the cloud date label, and any other
 * error shows an alert and closes the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SaveData;

public class CloudSaveScreen : MonoBehaviour
{
	[Serializable]
	public class SaveInfo
	{
		public UILabel date;
		public UILabel numSaves;
		public UILabel gold;
	}

	public SaveInfo localSave;
	public SaveInfo cloudSave;
	
	public JalririaSimpleButton downloadButton;
	public JalririaSimpleButton uploadButton;
	
	public UILabel cloudLabel;
	public UILabel localLabel;

	private SaveManager.SaveFileCollection currentCloudSave = null;
	public SaveManager.SaveFileCollection CurrentCloudSave
	{
		get {return currentCloudSave;}
		set {
			currentCloudSave = value;
			// The download button is enabled exactly while a cloud save is held.
			downloadButton.IsEnabled = value != null;
		}
	}

	void OnEnable()
	{
		UpdateInfo();
	}

	void OnDisable()
	{
		// Clearing on disable means a reopened screen starts with download disabled until a new
		// fetch succeeds.
		CurrentCloudSave = null;
	}

	void UpdateInfo()
	{
		// The trailing space leaves room for the "newer"/"older" text that `FillCloudInfo` appends
		// on success.
		cloudLabel.text = Language.Get("CloudSave_Conflict_Label_Cloud") + " ";
		localLabel.text = Language.Get("CloudSave_Conflict_Label_Local") + " ";

		// The fetch is a coroutine, so the local panel on the next line is filled before any cloud
		// result arrives.
		StartCoroutine(FillCloudInfo());
		FillLocalInfo();
	}
	
	IEnumerator FillCloudInfo()
	{
		// Reset before the request so download stays disabled and old gold and slot values vanish
		// while waiting. The date label is not cleared here.
		CurrentCloudSave = null;
		cloudSave.gold.text = string.Empty;
		cloudSave.numSaves.text = string.Empty;
		
		var result = new AsyncValue<ParadoxAccountManager.GetCloudSaveResult>();
		yield return StartCoroutine(ParadoxAccountManager.Instance.GetCloudSave(result));
		var data = result.data;

		// Only the status "OK" counts as success. Otherwise `errorCode` chooses the branch below.
		bool success = data.status.result == "OK";
		string error = data.status.errorCode;

		if (success)
		{
			CurrentCloudSave = data.files;

			FillInfo(cloudSave, data.files.general);
			// When both times are equal, `cloudIsNewer` is false, so the cloud copy is tagged
			// older and the local copy newer.
			bool cloudIsNewer = data.files.general.LastPlayedTime > SaveManager.Instance.SharedSave.LastPlayedTime;
			
			// The bracketed hex prefixes are NGUI colour tags: red for older, green for newer.
			string olderTxt = "[FF0000]" + Language.Get("CloudSave_Conflict_Older");
			string newerTxt = "[00FF00]" + Language.Get("CloudSave_Conflict_Newer");
			cloudLabel.text += cloudIsNewer ? newerTxt : olderTxt;
			localLabel.text += cloudIsNewer ? olderTxt : newerTxt;
		}
		else
		{
			if (error == "not-authorized" || error == "session-does-not-exist")
			{
				// The popup is parented to this screen. `LoginCompleted` refetches only on
				// success, so a failed login leaves the cloud panel empty.
				var newPrefab = JalririaExtensions.Instantiate<ParadoxLoginPopup>(GameLibrary.Instance.paradoxLoginPopupPrefab, transform, Vector3.zero);
				newPrefab.completeDel = LoginCompleted;
			}
			else if (error == "not-found")
			{
				cloudSave.date.text = Language.Get("CloudSave_Conflict_SaveNotFound", "Interface");
			}
			else if (error == "save-too-new")
			{
				cloudSave.date.text = Language.Get("CloudSave_Conflict_SaveIsNewer", "Interface");
			}
			else if (error == "save-is-corrupt")
			{
				cloudSave.date.text = Language.Get("CloudSave_Conflict_SaveIsCorrupt", "Interface");
			}
			else
			{
				// For an unrecognised error, the alert must be dismissed before the screen closes.
				var options = new Popup.AlertOptions();
				var popup = PopupAlert.Show(options.Title(Language.Get("Error_Popup_Title", "Interface"))
					                            .Message(Language.Get("Account_Login_Screen_Error_Connection", "Interface")));
				yield return StartCoroutine(popup.Result.Wait);
				Close();
			}
		}
	}

	void LoginCompleted(bool success)
	{
		if (success)
		{
			StartCoroutine(FillCloudInfo());
		}
	}

	void FillLocalInfo()
	{
		var shared = SaveManager.Instance.SharedSave;
		FillInfo(localSave, shared);
	}

	void FillInfo(SaveInfo saveInfo, SaveData.General shared)
	{
		saveInfo.date.text = shared.LastPlayedTime.ToString();
		saveInfo.gold.text = Language.GetWithParams("CloudSave_Conflict_Gold", shared.Gold);
		// Shows the used slot count against `SaveManager.SlotCount`.
		saveInfo.numSaves.text = Language.GetWithParams("CloudSave_Conflict_SaveSlots", shared.SaveGameNames.Count, SaveManager.SlotCount);
	}
	
	public void DownloadPressed()
	{
		if (CurrentCloudSave == null) {return;}
	
		// The local account link is captured before `ReplaceSaves` and written back afterwards, so
		// the cloud copy cannot overwrite it.
		var paradoxAccount = SaveManager.Instance.SharedSave.ParadoxAccount;
		SaveManager.Instance.ReplaceSaves(CurrentCloudSave);
		SaveManager.Instance.SharedSave.ParadoxAccount = paradoxAccount;
		
		GameManager.Instance.ExitGame(false);
		Close();
	}

	public void UploadPressed()
	{
		StartCoroutine(UploadSave());
	}

	IEnumerator UploadSave()
	{
		AsyncValue<ParadoxAccountManager.JsonResponse> result = new AsyncValue<ParadoxAccountManager.JsonResponse>();
		yield return StartCoroutine(ParadoxAccountManager.Instance.UploadSavesToCloud(result));
		// On failure, the alert is shown and the screen stays open. Only a successful upload
		// refreshes and closes.
		if (result.data.status.result != "OK")
		{
			var options = new Popup.AlertOptions();
			var popup = PopupAlert.Show(options.Title(Language.Get("Error_Popup_Title", "Interface"))
				                            .Message(Language.Get("Account_Login_Screen_Error_Connection", "Interface")));
			yield return StartCoroutine(popup.Result.Wait);
			yield break;
		}
		UpdateInfo();
		Close();
	}

	public void Cancel()
	{
		StartCoroutine(CancelRoutine());
	}

	IEnumerator CancelRoutine()
	{
		var options = new Popup.QuestionOptions();
		var popup = PopupQuestion.Show(options.Title(Language.Get("CloudSave_Conflict_Warning_Title", "Interface"))
			                               .Message(Language.Get("CloudSave_Conflict_Warning_Message", "Interface")));
		yield return StartCoroutine(popup.Result.Wait);
		// Only a "yes" answer marks the account as opted out and closes. "No" leaves the screen
		// open.
		if (popup.Result.Value.data.yes)
		{
			SaveManager.Instance.SharedSave.ParadoxAccount.OptOut = true;
			Close();
		}
	}

	public void Close()
	{
		// Deactivating triggers `OnDisable`, which clears `CurrentCloudSave`.
		ScreenHelper.Instance.Trigger(PanelStates.Back);
		gameObject.SetActive(false);
	}
}
