/*
 * Menu state showing the new-player panel, plus the tavern panel only when it is already active;
 * it may move to the tavern or back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class ResetPlayer : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels ();
			// Uses the panel's live active flag, so the result depends on what is on screen when
			// the list is built.
			if (ScreenHelper.Instance.GetScreen ("Panel-Tavern").activeSelf)
			{
				panels.Add ("Panel-Tavern");
			}

			panels.AddRange (new List<string> {
				"Panel-NewPlayer"
			});
			return panels;
		}

		public override List<PanelStates> GetPossibleTransitions ()
		{
			List<PanelStates> panels = new List<PanelStates> ();
			panels.Add (PanelStates.Tavern);
			panels.Add (PanelStates.Back);
			return panels;
		}
		#endregion
	}
}
