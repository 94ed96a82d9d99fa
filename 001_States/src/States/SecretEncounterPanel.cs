/*
 * Menu state that shows the secret encounter panel on top of the base panel list; the only
 * transition it allows is going back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States
{
	public class SecretEncounterPanel : PanelState
	{
		#region implemented abstract members of PanelState
		protected override List<string> GetSpecificEnabledPanels ()
		{
			List<string> panels = base.GetSpecificEnabledPanels ();
			panels.AddRange (new List<string> {
				"Panel-SecretEncounter"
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
