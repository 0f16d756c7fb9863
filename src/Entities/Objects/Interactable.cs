/*
 * A collision entity that players activate while overlapping it. Each Update checks every eligible
 * local player's overlap, records it in InRange, and adds or removes itself from that player's
 * Rupert character. It counts as highlighted when that character reports it as the closest
 * interactable, and entering or leaving highlight raises EnteredRange or ExitedRange. The first
 * two highlighting player indices drive a ControlTutorial prompt through SetControlPrompt.
 * Activate and ActivateAlt share one cooldown that Update counts down, and Init must run first
 * because it creates InRange.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.Entities.Objects
{
	internal class Interactable : CollisionEntity
	{
		public bool ShowControlPrompt = true;
		public Vector2f ControlPromptOffset = new Vector2f(0, -100);

		/// <summary>
		/// Player indices last passed to SetControlPrompt, where -1 means none; starting at -1
		/// means calls with no players take the cheap branch and create no prompt.
		/// </summary>
		protected int ControlPromptCurrent = -1;
		protected int ControlPromptCurrent2 = -1;
		private ControlTutorial ControlPrompt;

		/// <summary>
		/// Seconds left before the next activation is accepted; with a gap of 0.5 and dt of 1/60,
		/// about 30 frames pass before another activation.
		/// </summary>
		public float ReinteractTime = 0;
		public float ReinteractTimeGap = 0.5f;

		public bool Enabled = true;

		public Vector2f CollOffset = new Vector2f();

		public DisplayObject Layer;

		public bool Highlighted = false;

		/// <summary>
		/// Per player index, whether this object is currently registered with that player's Rupert;
		/// it is grown on demand if players outnumber the entries made in Init.
		/// </summary>
		private List<bool> InRange;

		public event EventHandler<InteractableEventArgs> Activated;
		public event EventHandler<InteractableEventArgs> ActivatedAlt;
		public event EventHandler EnteredRange;
		public event EventHandler ExitedRange;

		/// <summary>
		/// Late-bound hooks: any object exposing InteractableCanBeUsed(Rupert) or
		/// InteractableCanBeUsedAtAll(Player) returning bool replaces the default true.
		/// </summary>
		public dynamic CanBeUsedOverride;
		public dynamic CanBeUsedAtAllOverride;

		public Interactable(Game Game, object model = null) : base(Game, model)
		{
		}

		public override void Init()
		{
			base.Init();

			InRange = new List<bool>();
			for (int i = 0; i < Game.Players.Count; i++)
			{
				InRange.Add(false);
			}
		}

		public override void OnRemoved()
		{
			base.OnRemoved();

			if (Highlighted)
				OnExitRange();

			// Unregisters this from each character holding it, but in multiplayer only from the
			// local client's character.
			int count = 0;
			foreach (Player p in Game.Players)
			{
				if (InRange.Count <= count)
					InRange.Add(false);

				if (InRange[count] == true)
				{
					InRange[count] = false;

					if ((!Game.Multiplayer || count == Game.ClientNo) && Game.Players[count] != null && Game.Players[count].Character != null)
						(Game.Players[count].Character as Characters.Rupert).RemoveInteractable(this);
				}
				count++;
			}
		}

		public virtual void Activate(dynamic obj = null)
		{
			if (ReinteractTime > 0)
				return;

			// Only a non-null argument broadcasts event 0; the receiving side calls Activate with
			// no argument, so it does not broadcast back.
			if (obj != null)
				NetworkObjectEvent(0);

			// The cooldown is set before callbacks run, so a handler that activates again is
			// refused.
			ReinteractTime = ReinteractTimeGap;
			OnActivated(obj);
			Activated?.Invoke(this, new InteractableEventArgs { Obj = obj });
		}
		public virtual void OnActivated(dynamic obj = null)
		{

		}

		public virtual void ActivateAlt(dynamic obj = null)
		{
			if (ReinteractTime > 0)
				return;

			ReinteractTime = ReinteractTimeGap;
			OnActivatedAlt(obj);
			ActivatedAlt?.Invoke(this, new InteractableEventArgs { Obj = obj });
		}
		public virtual void OnActivatedAlt(dynamic obj = null)
		{

		}

		public override void Update(float dt)
		{
			base.Update(dt);

			if (!Enabled)
				return;

			if (ReinteractTime > 0)
				ReinteractTime -= dt;

			int playerNo = -1;
			int playerNo2 = -1;

			bool highlightedCheck = false;
			int count = 0;
			foreach (Player p in Game.Players)
			{
				// In multiplayer only the local client's player is examined; other entries of
				// InRange stay as they are.
				if (Game.Multiplayer && count != Game.ClientNo)
				{
					count++;
					continue;
				}
				if (p != null && p.Character != null && !p.Character.IsDead() && p.Character.Visible && CanBeUsedAtAll(p))
				{
					while (InRange.Count <= count)
						InRange.Add(false);

					if (IsCollidingWithBase(p.Character, CollOffset))
					{
						if (InRange[count] != true)
						{
							(Game.Players[count].Character as Rupert).AddInteractable(this);
							InRange[count] = true;
						}
						// Highlight requires this to be the character's closest interactable; the
						// first such player becomes playerNo, any later one playerNo2.
						if ((Game.Players[count].Character as Rupert).ClosestInteractable(this))
						{
							if (playerNo == -1)
								playerNo = count;
							else
								playerNo2 = count;

							highlightedCheck = true;
						}
					}
					else if (InRange[count] == true)
					{
						(Game.Players[count].Character as Rupert).RemoveInteractable(this);
						InRange[count] = false;
					}
				}
				count++;
			}

			if (highlightedCheck == true)
			{
				if (Highlighted == false)
					OnEnterRange(playerNo);
			}
			else if (Highlighted == true)
				OnExitRange();

			Highlighted = highlightedCheck;

			// Runs every frame; SetControlPrompt only rebuilds when the highlighting players
			// change.
			if (ShowControlPrompt)
				SetControlPrompt(playerNo, playerNo2);
		}

		public virtual bool CanBeUsed(Rupert obj)
		{
			if (CanBeUsedOverride != null)
				return CanBeUsedOverride.InteractableCanBeUsed(obj);

			return true;
		}

		protected virtual bool CanBeUsedAtAll(Player player)
		{
			if (CanBeUsedAtAllOverride != null)
				return CanBeUsedAtAllOverride.InteractableCanBeUsedAtAll(player);

			return true;
		}

		protected virtual void OnEnterRange(int playerNo)
		{
			EnteredRange?.Invoke(this, EventArgs.Empty);
		}
		protected virtual void OnExitRange()
		{
			ExitedRange?.Invoke(this, EventArgs.Empty);
		}

		public virtual void SetControlPrompt(int playerNo = -1, int playerNo2 = -1)
		{
			// If we're checking the same guys, we only really need to check whether they can be used now, and adjust the tint of the control prompt
			if (ControlPromptCurrent == playerNo && ControlPromptCurrent2 == playerNo2)
			{
				if (ControlPrompt != null && playerNo != -1)
				{
					// A single highlighting player whose character cannot use this gets a dimmed
					// prompt (120); with two players the tint is always 255, applied to all four
					// colour channels.
					byte tint = (byte)((playerNo2 == -1 && !CanBeUsed(Game.Players[playerNo].Character as Rupert)) ? 120 : 255);
					if (ControlPrompt.Tint != tint)
					{
						ControlPrompt.Tint = tint;
						ControlPrompt.SetColor(new Color(ControlPrompt.Tint, ControlPrompt.Tint, ControlPrompt.Tint, ControlPrompt.Tint), true, false);
					}
				}
			}
			else
			{
				ControlPromptCurrent = playerNo;
				ControlPromptCurrent2 = playerNo2;

				List<int> controls = null;
				if (playerNo != -1)
				{
					// Local multiplayer uses the player's own bindings, otherwise player 0's;
					// Return is always dropped from the list.
					controls = new List<int>(Game.Config.PlayerControls[(Game.LocalMultiplayer ? playerNo : 0)].Control_AcceptUse);

					controls.Remove((int)SFML.Window.Keyboard.Key.Return);

					// If the local player is on keyboard, leave controller controls out of the prompt
					if (Game.Players[playerNo].ControlType == ControlType.Keyboard ||
						Game.Players[playerNo].ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast)
					{
						for (int i = 0; i < controls.Count; i++)
						{
							// Codes at or above 200 are removed for keyboard users, and i is
							// decremented so the element shifted into place is not skipped.
							if (controls[i] >= 200)
							{
								controls.RemoveAt(i);
								i--;
							}
						}
					}

					if (playerNo2 != -1)
						controls.AddRange(Game.Config.PlayerControls[playerNo2].Control_AcceptUse);
				}

				// The prompt is built only once someone highlights, attached to Layer when set;
				// with playerNo at -1 an existing prompt keeps its controls and is hidden below.
				if (ControlPrompt == null)
				{
					if (playerNo == -1)
						return;

					ControlPrompt = Game.ControlTutorials.AddPrompt(controls, new Vector2f(), (Layer == null ? this : Layer), false, true, false, -1, true, "", "");
					ControlPrompt.ToggleShow(false, true);
				}
				else if (playerNo != -1)
				{
					ControlPrompt.Controls = controls;
					ControlPrompt.Setup(Game.TouchedJoystickLast, false);
				}

				ControlPrompt.Position = ControlPromptOffset;

				if (ControlPrompt != null && playerNo != -1)
				{
					ControlPrompt.Tint = (byte)((playerNo2 == -1 && !CanBeUsed(Game.Players[playerNo].Character as Rupert)) ? 120 : 255);
				}
				ControlPrompt.ToggleShow(playerNo != -1, false);
			}
		}

		public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);

			// Event 0 is the activation sent by Activate.
			if (eventID == 0)
				Activate();
		}
	}
}
