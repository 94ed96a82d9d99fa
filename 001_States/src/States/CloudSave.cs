/*
 * Popup state that shows the cloud conflict panel over the previous state's panels and marks that
 * panel as its own after base entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class CloudSave : PopupPanel
	{
		#region implemented abstract members of PopupPanel
		public override void Enter ()
		{
			base.Enter ();
			ownPanel = "Panel-CloudConflict";
		}

		protected override List<string> GetSpecificEnabledPanels ()
		{
			includeAllPanelsFromPreviousState = true;
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-CloudConflict"
			});
			return panels;
		}
		#endregion







	}
}
