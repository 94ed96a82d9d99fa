/*
 * Fills the panel's labels from the reward figures, plays the chosen jingle and switches the panel
 * state machine to Victory. It then holds the calling coroutine until Close clears the showing
 * flag. Each total is the base amount plus every positive bonus, and a group whose total is zero
 * or less is hidden. The same flag also lets ShouldNotBeClosed keep the panel up while other
 * panels are switched off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The victory panel: shows what a battle, quest, treasure or secret encounter brought (experience,
// gold, each with its bonuses, and the items) and waits for the player to close it. The caller hands
// out the rewards itself once ShowAsync returns.
public class VictoryScreen : MonoBehaviour
{
	public class Bonus
	{
		public string key;
		public int amount;

		public Bonus(string key, int amount)
		{
			this.key = key;
			this.amount = amount;
		}
	}

	public UILabel titleLabel;
	public UILabel xpLabel;
	public UILabel goldLabel;
	public UILabel bonusLabel;
	public UILabel itemsLabel;
	public GameObject xpGroup;
	public GameObject goldGroup;
	public GameObject itemsGroup;

	private bool showing;

	/// <summary>
	/// The wait only happens if the caller runs or yields on this coroutine; if the screen is not
	/// found, it ends at once and shows nothing.
	/// </summary>
	public static IEnumerator ShowAsync(int xp, List<Bonus> xpBonuses, int gold, List<Bonus> goldBonuses, List<Item> items, VictoryType type, VictoryJingle jingle)
	{
		var screen = ScreenHelper.Instance.GetScreen<VictoryScreen>("Panel-Victory");
		if (screen == null)
			yield break;

		screen.Fill(xp, xpBonuses, gold, goldBonuses, items, type);
		screen.showing = true;
		MediaLibrary.Instance.PlayMusic(JingleName(jingle), false, true);
		ScreenHelper.Instance.Trigger(PanelStates.Victory);
		screen.gameObject.SetActive(true);

		// This is checked once a frame, and only Close sets the flag back to false.
		while (screen.showing)
			yield return null;
	}

	private static string JingleName(VictoryJingle jingle)
	{
		switch (jingle)
		{
			case VictoryJingle.Boss: return "music-victory-boss";
			case VictoryJingle.Quest: return "music-victory-quest";
			case VictoryJingle.Treasure: return "music-victory-treasure";
			default: return "music-victory";
		}
	}

	private void Fill(int xp, List<Bonus> xpBonuses, int gold, List<Bonus> goldBonuses, List<Item> items, VictoryType type)
	{
		titleLabel.text = Language.Get("Victory_Title_" + type, "Interface");

		// For example, 100 xp with bonuses of 20 and -5 gives 120, because Sum counts a negative
		// bonus as 0.
		int xpTotal = xp + Sum(xpBonuses);
		int goldTotal = gold + Sum(goldBonuses);
		// The labels are still filled when their group is hidden.
		SetActive(xpGroup, xpTotal > 0);
		SetActive(goldGroup, goldTotal > 0);
		xpLabel.text = Language.Get("Victory_Experience", "Interface") + " " + xpTotal;
		goldLabel.text = Language.Get("Victory_Gold", "Interface") + " [icon_gold]" + goldTotal;

		var bonuses = new StringBuilder();
		AppendBonuses(bonuses, xpBonuses, string.Empty);
		AppendBonuses(bonuses, goldBonuses, "[icon_gold]");
		// Each bonus line ends with '\n', so trimming removes the trailing break after the last
		// line.
		bonusLabel.text = bonuses.ToString().TrimEnd('\n');

		var names = new StringBuilder();
		if (items != null)
		{
			foreach (var item in items)
			{
				if (item != null)
					names.Append(item.ItemName()).Append('\n');
			}
		}
		SetActive(itemsGroup, names.Length > 0);
		// For three items where one is null, the label shows the heading followed by the two
		// names, one per line; with no non-null items, the group is hidden and the label is
		// emptied.
		itemsLabel.text = names.Length > 0 ? Language.Get("Victory_Items", "Interface") + "\n" + names.ToString().TrimEnd('\n') : string.Empty;
	}

	private static void AppendBonuses(StringBuilder text, List<Bonus> bonuses, string prefix)
	{
		if (bonuses == null)
			return;
		foreach (var bonus in bonuses)
		{
			// Only positive amounts get a line, matching Sum; a gold bonus of 15 appends its
			// localized key, then " +[icon_gold]15".
			if (bonus.amount > 0)
				text.Append(Language.Get(bonus.key, "Interface")).Append(" +").Append(prefix).Append(bonus.amount).Append('\n');
		}
	}

	private static int Sum(List<Bonus> bonuses)
	{
		int r = 0;
		if (bonuses != null)
		{
			foreach (var bonus in bonuses)
				r += Mathf.Max(bonus.amount, 0);
		}
		return r;
	}

	private static void SetActive(GameObject go, bool active)
	{
		if (go != null)
			go.SetActive(active);
	}

	// While the rewards are on show the panel stays when the state machine switches the other panels off,
	// unless the game leaves for the menu.
	public bool ShouldNotBeClosed(PanelStates trigger)
	{
		return showing && trigger != PanelStates.MainMenu && trigger != PanelStates.GameOver;
	}

	public void Close()
	{
		// Calls after the first do nothing, so the tap sound and Back are sent once per showing.
		if (!showing)
			return;
		showing = false;
		MediaLibrary.Instance.PlayTapSound();
		// Back is only sent while the state machine is still on Victory, so a panel state switched
		// to in the meantime is not undone.
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory)
			ScreenHelper.Instance.Trigger(PanelStates.Back);
		gameObject.SetActive(false);
	}
}
