/*
 * Menu state adding the daily challenge panel to the base panels; it keeps PanelState's
 * transitions unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class DailyChallenge : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-DailyChallenge"
			});
			return panels;
		}
		#endregion
	}
}
