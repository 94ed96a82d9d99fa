/*
 * Popup state that overlays the player's handbook panel on the previous state's panels and records
 * that panel as its own.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class Handbook : PopupPanel
	{
		#region implemented abstract members of PanelState
		public override void Enter ()
		{
			base.Enter ();
			ownPanel = "Panel-PlayersHandbook";
		}

		protected override List<string> GetSpecificEnabledPanels ()
		{
			// Set before the base call, so the flag already holds when the base method builds the
			// list.
			includeAllPanelsFromPreviousState = true;
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-PlayersHandbook"
			});
			return panels;
		}
		#endregion


	
	}
}
