using System.Collections.Generic;
using UnityEngine;

namespace States {
	public abstract class PanelState {

		public PanelStates stateEnum;
		public PanelState prevState; // used to go back to a previous state
		public bool isPopUp = false; // popups appear on top of a normal screen
		// - e.g. error messages, highscores, etc

		public string ownPanel; // we may want to remember what is the main panel for this state
		// - it gets used by those SetPanel functions to disable all other panels whatsoever

		protected bool includeOptionalDefaults = true; // when false, the optional default panels are left out
		protected bool includeAllPanelsFromPreviousState = false; // also show the specific panels of the previous state

		protected bool hideHUD = false; // HUD will never get enabled for this state, if this is true
		public bool allowPause = true;

		// Default panels are included in EVERY state
		private static List<string> _defaultPanels = new List<string>(){
			"Panel-StatusBar",
			"Panel-HUD",
			"Panel-Scene",
			"Panel-Background"
		};
		// Optional Default panels can be excluded by setting the bool
		private static List<string> _optionalDefaultPanels = new List<string>(){ };

		// overridable methods
		public virtual void Enter() { }
		public virtual void Leave() { }
		public virtual List<string> GetEnabledPanels() {
			var r = new List<string>(_defaultPanels);
			r.AddRange(GetSpecificEnabledPanels());

			if (includeOptionalDefaults)
				r.AddRange(_optionalDefaultPanels);
			if(hideHUD)
				r.Remove("Panel-HUD");
			return r;
		}

		protected virtual List<string> GetSpecificEnabledPanels() {
			var r = new List<string>();
			if (includeAllPanelsFromPreviousState && prevState != null) {
				var oldPanels = prevState.GetSpecificEnabledPanels();
				r.AddRange(oldPanels);
			}
			return r;
		}

		public virtual List<PanelStates> GetPossibleTransitions() {
			return new List<PanelStates>();
		}

	}

	public abstract class PopupPanel : PanelState {

		public override void Enter() {
			base.Enter();
			isPopUp = true;
			if (ScreenHelper.Instance.StateObject.allowPause)
				Helper.PauseGame(true);
		}

		public override void Leave() {
			if (ScreenHelper.Instance.StateObject.allowPause)
				Helper.PauseGame(false);
		}
	}
}
