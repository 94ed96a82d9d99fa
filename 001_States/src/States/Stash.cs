/*
 * Menu state that reuses the shop panel to pick items for the stash and can only lead to the
 * dungeon master menu.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	/// <summary>
	/// simple state to enable shop to select items for stash.
	/// </summary>
	public class Stash : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels();
			panels.AddRange (new List<string> {
				"Panel-NewShop"
			});
			return panels;
		}

		public override List<PanelStates> GetPossibleTransitions ()
		{
			List<PanelStates> panels = new List<PanelStates> ();
			// There is no Back entry, so the dungeon master menu is the only way out of this
			// state.
			panels.Add (PanelStates.DungeonMasterMenu);
			return panels;
		}
		#endregion


	}
}
