/*
 * Menu state that keeps every panel from the previous state and adds the item-use panel over them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class UseItem : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			includeAllPanelsFromPreviousState = true;
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-PlayerUseItem"
			});
			return panels;
		}
		#endregion

	}
}
