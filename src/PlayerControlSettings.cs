/*
 * Holds per-action input bindings for one player, each action keeping a list of integer codes. The
 * constructor and Default share one path: Default empties every list, then passes each list with
 * its key names to Config.SetControls. Which names are used depends on the ControlType.
 * Joypad1_Keyboard and Keyboard get keyboard, mouse and gamepad names. Every other type gets
 * gamepad names only, and several actions are left without bindings.
 */
using System.Collections.Generic;

namespace TALBETRA {
	class PlayerControlSettings {
		/// <summary>
		/// Each action has its own list, so one action can carry several bindings and the same key
		/// name can appear under more than one action.
		/// </summary>
		public List<int> Control_AcceptUse = new List<int>();
		public List<int> Control_Cancel = new List<int>();
		public List<int> Control_Menu = new List<int>();

		public List<int> Control_MoveUp = new List<int>();
		public List<int> Control_MoveLeft = new List<int>();
		public List<int> Control_MoveDown = new List<int>();
		public List<int> Control_MoveRight = new List<int>();

		public List<int> Control_Shoot = new List<int>();
		public List<int> Control_Attack = new List<int>();
		public List<int> Control_Evade = new List<int>();

		public List<int> Control_Chat = new List<int>();
		public List<int> Control_ChatPageUp = new List<int>();
		public List<int> Control_ChatPageDown = new List<int>();

		public List<int> Control_ToggleWeapon = new List<int>();
		public List<int> Control_Reload = new List<int>();
		public List<int> Control_Select_Throwable = new List<int>();
		
		public List<int> Control_PerkShop = new List<int>();

		public List<int> Control_ItemLeft = new List<int>();
		public List<int> Control_ItemRight = new List<int>();
		public List<int> Control_ItemUse = new List<int>();

		public List<int> Control_ToggleCursorLock = new List<int>();

		public List<int> Control_Item1 = new List<int>();
		public List<int> Control_Item2 = new List<int>();
		public List<int> Control_Item3 = new List<int>();
		public List<int> Control_Item4 = new List<int>();
		public List<int> Control_Item5 = new List<int>();

		public List<int> Control_BuildMode = new List<int>();

		/// <summary>
		/// The defaults are applied at construction. With no argument, ControlType.None takes the
		/// gamepad-only branch of Default.
		/// </summary>
		public PlayerControlSettings(ControlType controlType = ControlType.None) {
			Default(controlType);
		}

		public void Default(ControlType controlType = ControlType.None) {
			// All lists are cleared before any SetControls call, so bindings from an earlier call
			// or from a previous control type never remain. This matters most in the gamepad
			// branch, which never touches some lists; they must end up empty rather than keep old
			// keyboard keys.
			Control_AcceptUse.Clear();
			Control_Cancel.Clear();
			Control_Menu.Clear();
			Control_MoveUp.Clear();
			Control_MoveLeft.Clear();
			Control_MoveDown.Clear();
			Control_MoveRight.Clear();
			Control_Shoot.Clear();
			Control_Attack.Clear();
			Control_Evade.Clear();
			Control_Chat.Clear();
			Control_ChatPageUp.Clear();
			Control_ChatPageDown.Clear();
			Control_ToggleWeapon.Clear();
			Control_Reload.Clear();
			Control_Select_Throwable.Clear();
			Control_PerkShop.Clear();
			Control_ItemLeft.Clear();
			Control_ItemRight.Clear();
			Control_ItemUse.Clear();
			Control_ToggleCursorLock.Clear();
			Control_Item1.Clear();
			Control_Item2.Clear();
			Control_Item3.Clear();
			Control_Item4.Clear();
			Control_Item5.Clear();
			Control_BuildMode.Clear();

			// Only these two values select the keyboard layout. Any other ControlType, including
			// None, goes to the else branch.
			if (controlType == ControlType.Joypad1_Keyboard || controlType == ControlType.Keyboard) {
				// ENTER is also given to Chat below, and E and JOYA are also given to ItemUse. One
				// press can therefore match more than one action.
				Config.SetControls(Control_AcceptUse, "ENTER", "E", "JOYA");
				Config.SetControls(Control_Cancel, "F", "JOYB");
				Config.SetControls(Control_Menu, "ESC", "JOY7");

				Config.SetControls(Control_MoveUp, "UP", "W");
				Config.SetControls(Control_MoveLeft, "LEFT", "A");
				Config.SetControls(Control_MoveDown, "DOWN", "S");
				Config.SetControls(Control_MoveRight, "RIGHT", "D");

				Config.SetControls(Control_Shoot, "MOUSELEFT", "JOYRB", "JOYRT");
				Config.SetControls(Control_Attack, "MOUSERIGHT", "JOYLB");
				Config.SetControls(Control_Evade, "SPACE", "JOYLT");

				Config.SetControls(Control_Chat, "ENTER", "T");
				Config.SetControls(Control_ChatPageUp, "PAGEUP");
				Config.SetControls(Control_ChatPageDown, "PAGEDOWN");

				Config.SetControls(Control_ToggleWeapon, "Q", "JOYX");
				Config.SetControls(Control_Reload, "R", "JOYY");
				Config.SetControls(Control_Select_Throwable, "C", "JOYDPADUP");
				Config.SetControls(Control_PerkShop, "P", "JOY6");

				Config.SetControls(Control_ItemLeft, "JOYDPADLEFT", "<");
				Config.SetControls(Control_ItemRight, "JOYDPADRIGHT", ">");
				// JOYDPADUP is also bound to Select_Throwable just above, so the two actions share
				// that button.
				Config.SetControls(Control_ItemUse, "JOYDPADUP", "E", "?", "JOYA");

				Config.SetControls(Control_ToggleCursorLock, "X");

				Config.SetControls(Control_Item1, "1");
				Config.SetControls(Control_Item2, "2");
				Config.SetControls(Control_Item3, "3");
				Config.SetControls(Control_Item4, "4");
				Config.SetControls(Control_Item5, "5");

				Config.SetControls(Control_BuildMode, "Z", "JOYDPADDOWN");
			}
			else {
				// Gamepad-only layout. MoveUp, MoveLeft, MoveDown, MoveRight, Chat, ChatPageUp,
				// ChatPageDown, ToggleCursorLock and Item1 to Item5 get nothing here, so they stay
				// empty after the clear.
				Config.SetControls(Control_AcceptUse, "JOYA");
				Config.SetControls(Control_Cancel, "JOYB");
				Config.SetControls(Control_Menu, "JOY7");

				Config.SetControls(Control_Shoot, "JOYRB", "JOYRT");
				Config.SetControls(Control_Attack, "JOYLB");
				Config.SetControls(Control_Evade, "JOYLT");

				Config.SetControls(Control_ToggleWeapon, "JOYX");
				Config.SetControls(Control_PerkShop, "JOY6");
				Config.SetControls(Control_Reload, "JOYY");

				Config.SetControls(Control_Select_Throwable, "JOYDPADUP");
				Config.SetControls(Control_ItemLeft, "JOYDPADLEFT");
				Config.SetControls(Control_ItemRight, "JOYDPADRIGHT");
				// As in the keyboard branch, JOYDPADUP is shared with Select_Throwable and JOYA
				// with AcceptUse.
				Config.SetControls(Control_ItemUse, "JOYDPADUP", "JOYA");

				Config.SetControls(Control_BuildMode, "JOYDPADDOWN");
			}
		}
	}
}
