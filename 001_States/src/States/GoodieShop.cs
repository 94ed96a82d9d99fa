/*
 * Menu state adding the goodie shop panel to the base panels; it keeps PanelState's transitions
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class GoodieShop : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-GoodieShop"
			});
			return panels;
		}
		#endregion



	}
}
