/*
 * Menu state that adds the search panel to the base panels and whose only permitted transition is
 * back to the previous state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class Search : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-Search"
			});
			return panels;
		}

		public override List<PanelStates> GetPossibleTransitions ()
		{
			List<PanelStates> panels = new List<PanelStates> ();
			panels.Add (PanelStates.Back);
			return panels;
		}
		#endregion
	}
}
