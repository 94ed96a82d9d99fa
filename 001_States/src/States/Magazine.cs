/*
 * Menu state adding the magazine panel to the base panels; it keeps PanelState's transitions
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class Magazine : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-Magazine"
			});
			return panels;
		}
		#endregion


	}
}
