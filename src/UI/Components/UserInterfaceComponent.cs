/*
 * Base class for navigable UI controls. It tracks selection state for its UserInterface, links to
 * neighbouring components for directional navigation, and plays UI sounds when the game config
 * allows them. Init and Deinit are guarded by Initialised, so each runs once per add/remove cycle,
 * and Init first runs from the constructor. Select and Unselect keep UI.Selection,
 * UI.SelectionLast and the UI's navigation position in step.
 */
using SFML.Graphics;
using SFML.System;

using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
	class UserInterfaceComponent : DisplayObject
	{
		// Members -----------------------------------------------------------------
		//
		protected Game Game;
		public UserInterface UI;
		public int ID;

		public Vector2i NavGridPos; // Set by parent UI NavGrid

		// Actions
		public bool Over;

		// UI interation list
		public UserInterfaceComponent ComponentUp;
		public UserInterfaceComponent ComponentDown;
		public UserInterfaceComponent ComponentLeft;
		public UserInterfaceComponent ComponentRight;

		// Overridables/Extras
		public object[] Arguments = null;
		public string Help = "";

		// Other state things

		public bool Enabled = true;
		public bool Selected = false;

		// Button sounds
		public string SFX_Select = "gui/SFX_MenuRollover.ogg";
		public string SFX_Activate = "gui/SFX_MenuPositive .ogg";

		// Is initialized
		protected bool Initialised = false;

		// Constructor -------------------------------------------------------------
		public UserInterfaceComponent(UserInterface ui, int id = -1)
		{
			UI = ui;
			if (UI != null)
				Game = UI.Game;

			ID = id;

			// Init is virtual, so a subclass override runs here, before the subclass constructor
			// body.
			Init();
		}

		// Init --------------------------------------------------------------------
		public virtual void Init()
		{
			if (Initialised)
				return;

			Initialised = true;
		}

		// Deinit ------------------------------------------------------------------
		public virtual void Deinit()
		{
			if (!Initialised)
				return;

			Initialised = false;
		}

		// OnAdded -----------------------------------------------------------------
		public override void OnAdded()
		{
			base.OnAdded();
			// Runs Init again after a removal has deinitialised the component.
			if (!Initialised)
				Init();
		}

		// OnRemoved ---------------------------------------------------------------
		public override void OnRemoved()
		{
			base.OnRemoved();
			Deinit();
		}

		// Update ------------------------------------------------------------------
		public virtual void Update(float dt)
		{
			// Empty to be overriden
		}

		// Activate ----------------------------------------------------------------
		//
		public virtual void Activate(int joystickID = -1)
		{
			if (Game != null && Game.Config.UIButtonSFX && UI?.Parent != null && UI.ComponentsEnabled && SFX_Activate != "")
				Audio.PlaySound(SFX_Activate, 2, 2, 0.05f);
		}

		// Select ------------------------------------------------------------------
		//
		public virtual void Select(int joystickID = -1)
		{
			if (UI == null)
				return;

			// Input from any player other than the UI's main player is ignored.
			if (UI.GetPlayerNo(joystickID) != UI.MainPlayerNo)
				return;

			if (UI.Selection != null && UI.Selection != this)
				UI.Selection.Unselect(joystickID);
			// The sound plays only when the selection changes, not when an already selected
			// component is selected again.
			if (Game != null && Game.Config.UIButtonSFX && UI?.Parent != null && !Selected)
				Audio.PlaySound(SFX_Select, 2, 2, 0.05f);
			Selected = true;
			Over = true;
			UI.Selection = this;
			if (UI.NavGrid != null)
				UI.NavGridPos = NavGridPos;
			UI.OnSelectionChange(this);
		}

		// Unselect ----------------------------------------------------------------
		//
		public virtual void Unselect(int joystickID = -1)
		{
			if (UI == null)
				return;

			if (UI.GetPlayerNo(joystickID) != UI.MainPlayerNo)
				return;

			Selected = false;
			Over = false;
			if (UI.Selection == this)
			{
				// SelectionLast is updated only if this component was the current selection.
				UI.SelectionLast = this;
				UI.Selection = null;

			}
			UI.OnSelectionChange(null);
		}

		public UserInterfaceComponent GetAdjacentComponent(int dir)
		{
			// Directions are 0 up, 1 down, 2 left and 3 right; any other value returns null.
			switch (dir)
			{
				case 0: return ComponentUp;
				case 1: return ComponentDown;
				case 2: return ComponentLeft;
				case 3: return ComponentRight;
			}
			return null;
		}
	}
}
