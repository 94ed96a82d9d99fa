/*
 * Quest, travel and camp panel states. QuestMenu shows the running quest or the quest-creation
 * screen, depending on whether GameManager holds a current quest. Map and TravelMode both show
 * Panel-Map but differ in where they may go, and both turn off popup pausing. Rest, Crafting and
 * Enchanter each add one panel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace States {
	public class QuestMenu : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			// Building the panel list has a side effect: with no current quest, the creation
			// screen's QuestMode is first reset to false, so a QuestCreateScreen must exist on
			// Panel-QuestCreate.
			if (GameManager.Instance.CurrentQuest != null) {
				result.Add("Panel-Quest");
			}
			else {
				var screen = ScreenHelper.Instance.GetScreen("Panel-QuestCreate").GetComponent<QuestCreateScreen>();
				screen.QuestMode=false;
				result.Add("Panel-QuestCreate");
			}
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.Background);
			r.Add(PanelStates.DungeonMasterMenu);
			r.Add(PanelStates.Map);
			r.Add(PanelStates.CreateBattleMenu);
			// Victory is reachable straight from the quest menu as well as from battle.
			r.Add(PanelStates.Victory);
			return r;
		}
	}

	public class Map : PanelState {
		public override void Enter() {
			// allowPause is cleared before base.Enter; PopupPanel.Enter and Leave pause or unpause
			// only when ScreenHelper's StateObject has it set.
			this.allowPause = false;
			base.Enter();
		}
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Map",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.DungeonMasterMenu);
			// Map hands off to TravelMode, which shows the same panel but may lead into
			// BattleMode.
			r.Add(PanelStates.TravelMode);
			return r;
		}
	}

	public class TravelMode : PanelState {

		public override void Enter() {
			this.allowPause = false;
			base.Enter();
		}

		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Map",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.DungeonMasterMenu);
			r.Add(PanelStates.BattleMode);
			return r;
		}
	}

	public class Rest : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Rest",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.Back);
			r.Add(PanelStates.BattleMode);
			return r;
		}
	}

	public class Crafting : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Crafting",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.DungeonMasterMenu);
			return r;
		}
	}


	public class Enchanter : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			// This reuses Panel-NewShop, the same panel Shop shows.
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-NewShop",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.DungeonMasterMenu);
			return r;
		}
	}

}
