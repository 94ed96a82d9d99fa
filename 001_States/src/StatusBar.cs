/*
 * Runs the top status bar, which shows gold and a row of buttons whose availability follows the
 * current panel state. Awake registers the singleton and collects six button widgets. Each frame,
 * Update refreshes the gold text and the Everyplay button, then calls SetButtons. SetButtons
 * builds the allowed set for the state, then dims every other collected button to alpha 0.4 and
 * disables its collider. The public methods are click handlers that forward to GameManager,
 * MasterManager or screens fetched from ScreenHelper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatusBar : MonoBehaviour
{
	public UILabel campaignDurationLabel;
	public UILabel goldLabel;
	public UISprite background;
	public UILabel magazineBtnLabel;
	public UISprite magazineBtn;
	public UISprite settingsBtn;
	public UISprite dailyBtn;
	public UISprite everyplayBtn;
	public UISprite shopButton;
	public UISprite handBookButton;

	/// <summary>
	/// everyplayBtn, goldLabel and background are left out, so SetButtons never dims them.
	/// </summary>
	private List<UIWidget> allButtons;

	/// <summary>
	/// Set in Awake, so it stays null until then, and a later StatusBar replaces it.
	/// </summary>
	private static StatusBar instance;

	public static StatusBar Instance
	{
		get{ return instance; }
	}

	void Awake()
	{	
		instance = this;
		allButtons = new List<UIWidget>();
		allButtons.Add(magazineBtnLabel);
		allButtons.Add(magazineBtn);
		allButtons.Add(settingsBtn);
		allButtons.Add(shopButton);
		allButtons.Add(handBookButton);
		allButtons.Add(dailyBtn);
		
		// The shop button exists only off PC, and the gold label anchors to whichever button is
		// shown, the shop button on mobile and the settings button on PC.
		bool isMobile = !GameManager.Instance.IsPC;
		shopButton.gameObject.SetActive(isMobile);
		if(isMobile)
		{
			goldLabel.SetAnchor(shopButton.gameObject, -67, 2, -22, -2);
		}
		else
		{
			goldLabel.SetAnchor(settingsBtn.gameObject, -67, 2, -22, -2);
		}
	}


	void Update()
	{
		goldLabel.text = "[icon_gold]" + Helper.NumberToHuman(SaveManager.Instance.SharedSave.Gold);
		everyplayBtn.gameObject.SetActive(GameManager.Instance.isEveryplayRecording);
		PanelStates state = ScreenHelper.Instance.CurrentPanelState;
		SetButtons(state);
	}


	void SetButtons(PanelStates state)
	{
		// Fixed slots, and unused ones stay null, which matches no widget, so those buttons are
		// dimmed. Slot 4 holds the shop button in the Map and Magazine layouts.
		UIWidget[] buttons = new UIWidget[6];
		switch (state)
		{
		case PanelStates.QuestMenu:
			buttons[0] = handBookButton;
			buttons[1] = settingsBtn;
			break;
		
		case PanelStates.TravelMode:
		case PanelStates.Rest:
		case PanelStates.Victory:
		case PanelStates.Defeat:
		case PanelStates.GameOver:
		case PanelStates.Popup:
			break;

		case PanelStates.Handbook:
			buttons[0] = handBookButton;
			break;
			
		case PanelStates.DailyChallenge:
			buttons[0] = dailyBtn;
			break;

		case PanelStates.BattleMode:
		case PanelStates.Dungeon:
			buttons[0] = handBookButton;
			buttons[1] = settingsBtn;
			break;
			
		case PanelStates.GetGold:
			buttons[0] = shopButton;
			break;

		case PanelStates.Magazine:
			buttons[0] = magazineBtnLabel;
			buttons[1] = magazineBtn;
			buttons[2] = settingsBtn;
			buttons[3] = handBookButton;
			buttons[4] = shopButton;
			break;

		case PanelStates.Settings:
			buttons[0] = settingsBtn;
			break;

		case PanelStates.Map:
		default:
			// The magazine buttons stay dimmed while BattleMode is in the screen history.
			if(!ScreenHelper.Instance.HistoryStackIncludes(PanelStates.BattleMode))
			{
				buttons[0] = magazineBtnLabel;
				buttons[1] = magazineBtn;
			}
			buttons[2] = settingsBtn;
			buttons[3] = handBookButton;
			buttons[4] = shopButton;
			
			if(GameManager.Instance.currentCampaign != null)
			{
				buttons[5] = dailyBtn;
			}
			break;
		}
		
		// During the start cutscene or the tutorial, slot 4 is cleared, which dims the shop button
		// wherever it sat there.
		if(GameManager.Instance.IsInStartCutScene || GameManager.Instance.IsInTutorial)
		{
				buttons[4] = null;
		}

		foreach (UIWidget widget in allButtons)
		{
			bool isVisible = false;
			foreach (UIWidget visibleWidget in buttons)
			{
				if (visibleWidget == widget)
				{
					isVisible = true;
					break;
				}
			}

			// Buttons outside the set are dimmed rather than hidden.
			widget.alpha = isVisible ? 1f : 0.4f;

			Collider collider = widget.collider;
			if (collider != null)
			{
				collider.enabled = isVisible;
			}
		}
	}


	public void OpenPlayersHandBook()
	{
		GameManager.Instance.TogglePlayersHandbook();
	}

	public void SkipIntro()
	{
		if(GameManager.Instance.IsInStartCutScene)
		{
			GameManager.Instance.SkipIntro();
		}
	}
	
	public IEnumerator HighlightPHB()
	{
		int count = 0;
		// Spawns the highlight effect seven times in a row. Each spawn waits until the previous
		// instance is destroyed, which Unity's null check reports. It must be run with
		// StartCoroutine.
		while(count < 7)
		{
			GameObject go = Instantiate(Resources.Load("Effects/ui-fx/hl-phb")) as GameObject;
			go.transform.parent = handBookButton.transform;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = new Vector3(-9, 1, 0);
			go.GetComponent<UISprite>().depth = handBookButton.depth+1;
			while(go != null)
			{
				// Polls about once a frame until the effect object is gone.
				yield return new WaitForSeconds(Time.deltaTime);
			}
			count++;
		}
	}

	public void OpenSystem()
	{
		MasterManager.Instance.System ();
	}

	public void GetGoldButtonClicked()
	{
		var screen = ScreenHelper.Instance.GetScreen<GetGoldScreen>("Panel-GetGold");
		screen.StatusBarButtonClicked();
	}

	public void OpenDailyQuests()
	{
		GameManager.Instance.ToggleDailyQuests();
	}

	public void OpenEveryplay()
	{
		// Sharing opens only while a recording is active.
		if(Everyplay.IsRecording())
		{
			StatsCenter.VideoShare();
			Everyplay.SetMetadata("fake_key", "fake");
			Everyplay.ShowSharingModal();
		}
	}

	public void MagazineButtonClicked()
	{
		var screen = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine");
		screen.StatusBarButtonClicked();
	}

	public float StatusBarHeight
	{
		get
		{
			// Reported as the background sprite's height.
			return background.height;
		}
	}
}
