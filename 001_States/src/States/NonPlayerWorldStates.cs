/*
 * Menu and world panel states outside battle and questing, each choosing which named panels are
 * shown and which states may follow. Most add one panel to the base list. Start and Background add
 * none and so show only the default panels, while Credits replaces the whole list.
 * DungeonMasterMenu is the hub with fifteen destinations, and several screens offer Back rather
 * than a fixed target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace States {
	public class Start : PanelState {

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.MainMenu);
			return r;
		}
	}

	public class Credits : PanelState {

		/// <summary>
		/// Overriding GetEnabledPanels instead of the specific list skips the default panels and
		/// the HUD rule, so the credits show only Panel-Background.
		/// </summary>
		public override List<string> GetEnabledPanels() {
			var r = new List<string>();
			r.Add("Panel-Background");
			return r;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.MainMenu);
			return r;
		}
	}

	public class MainMenu : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			// hideHUD is set here rather than in Enter, and it still works because
			// GetEnabledPanels calls this method before it checks hideHUD; the flag then stays
			// true on this instance.
			this.hideHUD = true;
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Menu",
			});

			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.NewGame);
			r.Add(PanelStates.LoadGame);
			r.Add(PanelStates.Settings);
			r.Add(PanelStates.Shop);
			r.Add(PanelStates.ExitApp);
			return r;
		}
	}

	public class LoadGame : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			this.hideHUD = true;
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-LoadGame",
			});
			return result;
		}
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.MainMenu);
			r.Add(PanelStates.Background);
			return r;
		}
	}

	public class NewGame : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			// When a later state copies this one's panels through prevState, this line sets
			// hideHUD on this instance, not on the later state.
			this.hideHUD = true;
			var result =  base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-OverrideGame",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.MainMenu);
			r.Add(PanelStates.DungeonMasterMenu);
			return r;
		}
	}

	public class Background : PanelState {

		/// <summary>
		/// Background is reached from battle outcomes, quests and loading, and leads on to menus,
		/// character screens and SecretEncounter.
		/// </summary>
		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.MainMenu);
			r.Add(PanelStates.Shop);
			r.Add(PanelStates.DungeonMasterMenu);
			r.Add(PanelStates.CreateCharacter);
			r.Add(PanelStates.CharacterSheet);
			r.Add(PanelStates.SecretEncounter);
			return r;
		}
	}

	public class DungeonMasterMenu : PanelState {

		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Master",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			// This is the hub that Shop, Crafting, Tavern, Map and other states lead back to.
			var r = new List<PanelStates>();
			r.Add(PanelStates.Background);
			r.Add(PanelStates.CharacterSheet);
			r.Add(PanelStates.CreateCharacter);
			r.Add(PanelStates.CreateBattleMenu);
			r.Add(PanelStates.Tavern);
			r.Add(PanelStates.Shop);
			r.Add(PanelStates.Crafting);
			r.Add(PanelStates.Rest);
			r.Add(PanelStates.Settings);
			r.Add(PanelStates.QuestMenu);
			r.Add(PanelStates.Map);
			r.Add(PanelStates.Dungeon);
			r.Add(PanelStates.Search);
			r.Add(PanelStates.Stash);
			r.Add(PanelStates.SecretEncounter);
			return r;
		}
	}

	public class CharacterSheet : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			// Panel-Tavern stays listed only if it is active when the list is built, so opening
			// the sheet from the tavern keeps the tavern visible; CreateCharacter and Inventory
			// make the same check.
			if(ScreenHelper.Instance.GetScreen("Panel-Tavern").activeSelf)
				result.Add("Panel-Tavern");
			result.AddRange(new List<string>() {
				"Panel-PlayerSheet",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			List<PanelStates> r;
			r = new List<PanelStates>();
			r.Add(PanelStates.Inventory);
			// CharacterSheet is entered from BattleMode, Background, DungeonMasterMenu and Tavern,
			// and it leaves only by Inventory or Back.
			r.Add(PanelStates.Back);
			return r;
		}
	}

	public class Tavern : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			result.AddRange(new List<string>() {
				"Panel-Tavern",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.CreateCharacter);
			r.Add(PanelStates.CharacterSheet);
			r.Add(PanelStates.DungeonMasterMenu);
			r.Add(PanelStates.ResetPlayer);
			return r;
		}
	}

	public class CreateCharacter : PanelState {
		
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			if(ScreenHelper.Instance.GetScreen("Panel-Tavern").activeSelf)
				result.Add("Panel-Tavern");
			result.AddRange(new List<string>() {
				"Panel-NewPlayer",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			List<PanelStates> r;
			r = new List<PanelStates>();
			r.Add(PanelStates.Inventory);
			r.Add(PanelStates.Back);
			return r;
		}
	}

	public class Inventory : PanelState {
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			if(ScreenHelper.Instance.GetScreen("Panel-Tavern").activeSelf)
				result.Add("Panel-Tavern");
			result.AddRange(new List<string>() {
				"Panel-PlayerStash",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.Back);
			return r;
		}
	}

	public class Settings : PopupPanel {

		public override void Enter() {
			// base.Enter marks the popup and pauses only if allowPause is set on ScreenHelper's
			// StateObject.
			base.Enter();
			ownPanel = "Panel-System";
		}
		
		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			// The panel name is written out here, so unlike Victory the list does not depend on
			// Enter having set ownPanel.
			result.AddRange(new List<string>() {
				"Panel-System",
			});
			return result;
		}

		public override List<PanelStates> GetPossibleTransitions() {
			var r = new List<PanelStates>();
			r.Add(PanelStates.MainMenu);
			r.Add(PanelStates.RedeemCode);
			r.Add(PanelStates.Back);
			return r;
		}
	}

	public class Shop : PanelState {

		protected override List<string> GetSpecificEnabledPanels() {
			var result = base.GetSpecificEnabledPanels();
			// Panel-NewShop is shared with Enchanter, and both lead only back to
			// DungeonMasterMenu.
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
