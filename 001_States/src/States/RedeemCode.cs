/*
 * Menu state that shows the system and redeem-code panels together on top of the base panels, and
 * allows only a transition back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class RedeemCode : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels();
			panels.AddRange(new List<string>{"Panel-System", "Panel-RedeemCode"});
			return panels;
		}

		public override List<PanelStates> GetPossibleTransitions ()
		{
			List<PanelStates> possibleTransitions = new List<PanelStates>{
				PanelStates.Back
			};
			return possibleTransitions;
		}
		#endregion


	}
}
