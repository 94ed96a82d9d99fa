/*
 * Builds the town action menu each time it is enabled. Every button is hidden first. A button is
 * then shown and added to a list only when the current place offers that action, a player is alive
 * and any unlock quest is done. The list order goes to AlignButtons, which lays out the rows and
 * centres the menu. With fewer than two players OnEnable leaves the menu empty, and Update instead
 * shows a pop-in chair tip or opens the Tavern panel. OnDisable restores the horizontal position
 * and clears the highlights that OnEnable turns into button animations.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MasterMainMenu : MonoBehaviour {

	public SlotRefHelper		battleBtn;
	public SlotRefHelper		mapBtn;
	public SlotRefHelper		campBtn;
	public SlotRefHelper		innBtn;
	public SlotRefHelper		questBtn;
	public SlotRefHelper		craftingBtn;
	public SlotRefHelper		enchanterBtn;
	public SlotRefHelper		stashBtn;
	public SlotRefHelper		tavernBtn;
	public SlotRefHelper		dungeonBtn;
	public SlotRefHelper		searchBtn;
	public SlotRefHelper		secretEncounterBtn;
	/// <summary>
	/// Spacing between buttons: x is the column step and y the row step used by AlignButtons; z is
	/// not read.
	/// </summary>
	public Vector3				buttonOffset;

	public GameObject			tapOnChairTip;

	/// <summary>
	/// Unlock quests for gated buttons; a null entry means no unlock is needed, and New Game Plus
	/// skips the check for all of these except the tavern quest.
	/// </summary>
	public Quest				mapBtnQuest;
	public Quest				enchanterBtnQuest;
	public Quest				stashBtnQuest;
	public Quest				searchBtnQuest;
	public Quest				tavernBtnQuest;

	void					Update()
	{
		// Nothing changes while time scale is zero, so the tip neither appears nor hides then.
		if(Time.timeScale == 0) return;

		if(GameManager.Instance.IsInStartCutScene && tapOnChairTip.activeSelf) {
			EnableTapOnChairsTip(false);
		} else
		{
			// True only with fewer than two players and MasterManager available; if tavernPlayers
			// is non-empty this opens the Tavern panel instead of showing the tip.
			var canEnableTravelIcon = GameManager.Instance.players.Count < 2 && MasterManager.Instance.IsAvailable;
			if(canEnableTravelIcon && GameManager.Instance.tavernPlayers.Count > 0)
			{
				ScreenHelper.Instance.Trigger(PanelStates.Tavern);
			} else
			{
				EnableTapOnChairsTip (canEnableTravelIcon);
			}
		}
	}

	private void	EnableTapOnChairsTip(bool enabled) {
		// Update calls this every frame, so returning when the state already matches keeps the
		// scale tween from restarting each frame.
		if(enabled == tapOnChairTip.activeSelf) return;
		tapOnChairTip.SetActive(enabled);
		if(enabled) {
			// Starting from zero scale makes the tip grow to full size over 0.25 seconds with a
			// bounce, following time scale.
			tapOnChairTip.transform.localScale = Vector3.zero;
			iTween.ScaleTo(tapOnChairTip, iTween.Hash("scale", Vector3.one, "time", 0.25f, "easetype", iTween.EaseType.easeInBounce, "ignoretimescale", false));
		} else {
			// Stopping the tween on hide keeps an unfinished pop-in from running on the inactive
			// tip.
			iTween.Stop(tapOnChairTip);
		}
	}
	void					OnDisable()
	{
		// Moves the menu back to x and z zero, dropping the centring offset AlignButtons set.
		transform.localPosition = new Vector3(0, transform.localPosition.y, 0);

		if(GameManager.Instance.PlayersAlive() <= 0) {
			ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().PunchPlayerHud();
		}

		// Only these six buttons get their highlight cleared and background restored; the others
		// keep their state.
		ResetHighlight(enchanterBtn);
		ResetHighlight(mapBtn);
		ResetHighlight(searchBtn);
		ResetHighlight(stashBtn);
		ResetHighlight(dungeonBtn);
		ResetHighlight(battleBtn);
	}

	/// <summary>
	/// Turns the highlight off and sets the background back to the standard action button sprite.
	/// </summary>
	private void	ResetHighlight(SlotRefHelper button) {
		button.Highlight = false;
		button.background.spriteName = "town_action_button";
	}

	private void			EnableAllButtons(bool enabled)
	{
		battleBtn.gameObject.SetActive(enabled);
		mapBtn.gameObject.SetActive(enabled);
		campBtn.gameObject.SetActive(enabled);
		innBtn.gameObject.SetActive(enabled);
		questBtn.gameObject.SetActive(enabled);
		craftingBtn.gameObject.SetActive(enabled);
		enchanterBtn.gameObject.SetActive(enabled);
		stashBtn.gameObject.SetActive(enabled);
		tavernBtn.gameObject.SetActive(enabled);
		dungeonBtn.gameObject.SetActive(enabled);
		searchBtn.gameObject.SetActive(enabled);
		secretEncounterBtn.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Places buttons in list order. The first row holds columns buttons, and every later button
	/// goes on the second row, because wrapping happens only while row is 0. With maxColumns -1,
	/// columns is half the count rounded up, at least 2. An odd count shifts the second row right
	/// by half a step. Example: five buttons give columns 3, so the first row sits at 0, 1 and 2
	/// steps and the second at 0.5 and 1.5 steps, one row down. widestRow is then 2 steps.
	/// </summary>
	private void			AlignButtons(List<SlotRefHelper> buttons, int maxColumns = -1)
	{
		int row = 0;
		int cur = 0;
		int columns = 0;
		float widestRow = 0;
		if(maxColumns == -1) {
			columns = Mathf.CeilToInt(buttons.Count / 2.0f);
			columns = Mathf.Max(columns, 2);
		} else {
			columns = maxColumns;
		}
		foreach(SlotRefHelper button in buttons) {
			var extra = 0.5f * buttonOffset.x * row * (buttons.Count % 2);
			button.transform.localPosition = new Vector3(buttonOffset.x * cur + extra, -buttonOffset.y * row, 0);
			widestRow = Mathf.Max(widestRow, buttonOffset.x * cur);
			cur++;
			if(cur % (columns) == 0 && row == 0) {
				row++;
				cur = 0;
			}
		}
		// Shifting left by half the widest first-row span, floored to whole units, centres the
		// first row on x zero; with five buttons that is the floor of one step.
		transform.localPosition = new Vector3(-Mathf.FloorToInt(widestRow / 2.0f), transform.localPosition.y, 0);
	}

	void			OnEnable()
	{
		// Everything starts hidden so only buttons re-enabled below are visible, including after
		// any early return.
		EnableAllButtons(false);

		var newGamePlus = SaveManager.Instance.CampaignSave.NewGamePlus > 0;

		// With fewer than two players nothing is shown. When MasterManager is unavailable the menu
		// disables itself, which runs OnDisable.
		if(GameManager.Instance.players.Count < 2) {
			return;
		} else if(!MasterManager.Instance.IsAvailable) {
			gameObject.SetActive(false);
		} else
		{
			var quest = GameManager.Instance.CurrentQuest;
			if(quest != null) quest.justgot = true;
			else if(GameManager.Instance.HasSecretEncounter()){
				ScreenHelper.Instance.Trigger(PanelStates.Background);
				return;
			}

			if(NPCscreen.Instance.gameObject.activeSelf) NPCscreen.Instance.gameObject.SetActive(false);
			gameObject.transform.localScale = Vector3.one;
			// Scale is set back to one before punching so repeated enables do not compound a
			// leftover punch.
			iTween.PunchScale(gameObject, transform.localScale * 0.1f, 0.6f);

			List<SlotRefHelper> buttons = new List<SlotRefHelper>();

			var place = GameManager.Instance.placeGO;

			var playersAlive = GameManager.Instance.PlayersAlive() > 0;

			// Inside a secret encounter only the encounter and camp buttons are offered, and only
			// while someone is alive; all place-based checks below are skipped.
			if(MasterManager.Instance.inSecretEncounter) {
				if(playersAlive) {
					secretEncounterBtn.gameObject.SetActive(true);
					campBtn.gameObject.SetActive(true);
					buttons.Add(secretEncounterBtn);
					buttons.Add(campBtn);
				}
				AlignButtons(buttons, buttons.Count == 5 ? 3 : 4);
				return;
			}

			var hasMission = place.GetQuests().Count() > 0;
			var hasQuest = quest != null;
			var initialQuestCompleted = GameManager.Instance.isInitialQuestCompleted();

			// The quest button appears when the place has missions, a quest is active or the
			// initial quest is not done, and only while someone is alive.
			var showMissionButton = hasMission || hasQuest || !initialQuestCompleted;
			showMissionButton = playersAlive && showMissionButton;

			questBtn.gameObject.SetActive(showMissionButton);
			if(showMissionButton)
			{
				var missionBackgroundAsset = questBtn.background.GetComponent<UISpriteAnimation>();
				var missionForegroundAsset = questBtn.foreground.GetComponent<UISpriteAnimation>();

				// These highlights are read further down only as each button's background
				// animation switch, and then cleared. Battle also needs one of the place's monster
				// names to contain the quest target, compared in lower case.
				mapBtn.Highlight = hasQuest && quest.ShouldTravel && !quest.questAlert;
				battleBtn.Highlight = hasQuest && quest.NeedsMoreSlaying && !quest.questAlert && quest.IsAtDestination
					&& place.monsters.Find(X => X.ToLower().Contains(quest.what.ToLower())) != null;
				dungeonBtn.Highlight = place is Dungeon && (place as Dungeon).IsQuestDungeon && !quest.questAlert;

				// Because && binds tighter than ||, this is true whenever the initial quest is
				// incomplete; otherwise it needs no destination highlight and an active quest with
				// an alert. Animated buttons restart from frame one; otherwise both sprites show
				// their backToFirst frames.
				var animated = !mapBtn.Highlight && !battleBtn.Highlight && !dungeonBtn.Highlight && (hasQuest != false && quest.questAlert) || !initialQuestCompleted;
				missionBackgroundAsset.enabled = animated;
				missionForegroundAsset.enabled = animated;

				if(animated) {
					missionBackgroundAsset.ResetToBeginning();
					questBtn.foreground.GetComponent<UISprite>().spriteName = missionForegroundAsset.namePrefix + "1";
					missionForegroundAsset.ResetToBeginning();
				} else
				{
					questBtn.background.GetComponent<UISprite>().spriteName = missionBackgroundAsset.backToFirst;
					questBtn.foreground.GetComponent<UISprite>().spriteName = missionForegroundAsset.backToFirst;
				}
				buttons.Add(questBtn);
			}

			// Buttons are added in this order, which fixes their layout: quest, dungeon, battle,
			// map, tavern, crafting, enchanter, stash, search, then inn or camp.
			if(place is Dungeon)
			{
				if(playersAlive && (place as Dungeon).ShowDungeonIcon)
				{
					dungeonBtn.gameObject.SetActive(true);
					// The highlight becomes the animation switch and is then cleared so it does
					// not carry into the next enable.
					dungeonBtn.background.GetComponent<UISpriteAnimation>().enabled = dungeonBtn.Highlight;
					dungeonBtn.Highlight = false;
					buttons.Add(dungeonBtn);
				}
			}


			if(place.elements.canBattle) {
				if(playersAlive == true) {
					battleBtn.gameObject.SetActive(true);
					battleBtn.background.GetComponent<UISpriteAnimation>().enabled = battleBtn.Highlight;
					battleBtn.Highlight = false;
					buttons.Add(battleBtn);
				}
			}

			// A gated button is usable in New Game Plus, when no unlock quest is set, or once that
			// quest is completed; the same rule is reused for enchanter, stash and search.
			var bought_to_use = newGamePlus || mapBtnQuest == null || GameManager.Instance.IsQuestCompleted(mapBtnQuest.name);
			var canTravel = place.elements.canTravel && playersAlive && bought_to_use;
			mapBtn.gameObject.SetActive(canTravel);
			if(canTravel)
			{
				mapBtn.background.GetComponent<UISpriteAnimation>().enabled = mapBtn.Highlight;
				mapBtn.Highlight = false;
				buttons.Add(mapBtn);
			}

			if(place.elements.haveStrangeGuy) {
				if(playersAlive == true) {
					// The tavern button's unlock quest is checked even in New Game Plus.
					if(tavernBtnQuest == null || GameManager.Instance.IsQuestCompleted(tavernBtnQuest.name) == true) {
						tavernBtn.gameObject.SetActive(true);
						buttons.Add(tavernBtn);
					}
				}
			}

			if(place.elements.haveCrafting) {
				if(playersAlive == true) {
					craftingBtn.gameObject.SetActive(true);
					buttons.Add(craftingBtn);
				}
			}

			bought_to_use = newGamePlus || enchanterBtnQuest == null || GameManager.Instance.IsQuestCompleted(enchanterBtnQuest.name);
			var havenchanter = place.elements.haveEnchanter && playersAlive && bought_to_use;
			enchanterBtn.gameObject.SetActive(havenchanter);
			if(havenchanter)
			{
				enchanterBtn.background.GetComponent<UISpriteAnimation>().enabled = enchanterBtn.Highlight;
				enchanterBtn.Highlight = false;
				buttons.Add(enchanterBtn);
			}

			bought_to_use = newGamePlus || stashBtnQuest == null || GameManager.Instance.IsQuestCompleted(stashBtnQuest.name);
			// The stash button also requires the place to have an inn.
			var haveInn = playersAlive && place.elements.haveInn && bought_to_use;
			stashBtn.gameObject.SetActive(haveInn);
			if(haveInn)
			{
				stashBtn.background.GetComponent<UISpriteAnimation>().enabled = stashBtn.Highlight;
				stashBtn.Highlight = false;
				buttons.Add(stashBtn);
			}

			bought_to_use = newGamePlus || searchBtnQuest == null || GameManager.Instance.IsQuestCompleted(searchBtnQuest.name);
			var cansearch = place.elements.canSearch && playersAlive && bought_to_use;
			searchBtn.gameObject.SetActive(cansearch);
			if(cansearch)
			{
				searchBtn.background.GetComponent<UISpriteAnimation>().enabled = searchBtn.Highlight;
				searchBtn.Highlight = false;
				buttons.Add(searchBtn);
			}

			if(place.elements.canRest) {
				if(playersAlive == true) {
					// A resting place shows the inn button if it has an inn and the camp button
					// otherwise, never both.
					if(place.elements.haveInn == true) {
						innBtn.gameObject.SetActive(true);
						buttons.Add(innBtn);
					} else {
						campBtn.gameObject.SetActive(true);
						buttons.Add(campBtn);
					}
				}
			}
			AlignButtons(buttons);

			// Every button above needs a living player, so here the list was empty, AlignButtons
			// put the menu at x zero and the player HUD is punched instead.
			if(!playersAlive) {
				ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().PunchPlayerHud();
			}
		}
	}
}
