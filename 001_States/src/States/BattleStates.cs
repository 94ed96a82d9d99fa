/*
 * Battle-flow panel states. Each one appends its own panel to the list built by the base class,
 * which already holds the previous state's panels when that option is on. Each also names the
 * states it may switch to: CreateBattleMenu leads to BattleMode, then Victory or Defeat, Defeat
 * leads to GameOver, and GameOver leads to GetGold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace States {
	public class CreateBattleMenu : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Battle",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.DungeonMasterMenu);
			r.Add(PanelStates.BattleMode);
			r.Add(PanelStates.Bestiary);
			return r;
		}
	}

	public class BattleMode : PanelState {

		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-CombatEffects",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.Victory);
			r.Add(PanelStates.Defeat);
			// BattleMode may also go to Background or CharacterSheet, not only to an outcome.
			r.Add(PanelStates.Background);
			r.Add(PanelStates.CharacterSheet);
			return r;
		}
	}

	public class Victory : PopupPanel {
		/// <summary>
		/// base.Enter marks this as a popup and may pause the game; the unpause right after keeps
		/// the game running while the Victory panel shows.
		/// </summary>
		public override void Enter() {
			base.Enter();
			Helper.PauseGame(false);
			// ownPanel is assigned only here, so GetSpecificEnabledPanels must run after Enter or
			// it adds a null name.
			ownPanel = "Panel-Victory";
		}

		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				ownPanel,
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.Background);
			r.Add(PanelStates.Settings);
			return r;
		}
	}

	public class Defeat : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Defeat",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.Background);
			r.Add(PanelStates.GameOver);
			return r;
		}
	}

	public class GameOver : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-GameOver",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.Background);
			r.Add(PanelStates.MainMenu);
			r.Add(PanelStates.GetGold);
			return r;
		}
	}

	public class GetGold : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-GetGold",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			// Back is always offered, and Background only when GetGold was reached from GameOver;
			// this reads prevState, which must therefore be set.
			var result = new List <PanelStates>();
			result.Add(PanelStates.Back);
			if (prevState.stateEnum == PanelStates.GameOver)
				result.Add(PanelStates.Background);
			return result;
		}
	}

	public class Dungeon : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Dungeon",
			});
			return result;
		}

		/// <summary>
		/// Dungeon can return with Back or start a battle.
		/// </summary>
		public override List<PanelStates> GetPossibleTransitions() {
			var result = new List<PanelStates>();
			result.Add(PanelStates.Back);
			result.Add(PanelStates.BattleMode);
			return result;
		}
	}
}
