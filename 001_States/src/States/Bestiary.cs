/*
 * Menu state showing the monster manual panel, with two permitted transitions: back, or onward to
 * the battle creation menu.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class Bestiary : PanelState
	{

		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-MonsterManual"
			});
			return panels;
		}

		public override List<PanelStates> GetPossibleTransitions ()
		{
			List<PanelStates> panels = new List<PanelStates> ();
			panels.Add (PanelStates.Back);
			panels.Add (PanelStates.CreateBattleMenu);
			return panels;
		}
		#endregion

	}
}
