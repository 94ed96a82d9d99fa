/*
 * Generic popup state whose overrides only forward to PopupPanel, so it shows exactly what the
 * base popup shows.
 */
using UnityEngine;
using States;
using System.Collections.Generic;

namespace States
{
	public class Popup : PopupPanel
	{
		#region implemented abstract members of PanelState
		public override void Enter ()
		{
			base.Enter ();
		}

		protected override List<string> GetSpecificEnabledPanels ()
		{
			return base.GetSpecificEnabledPanels();
		}
		#endregion


	}
}
