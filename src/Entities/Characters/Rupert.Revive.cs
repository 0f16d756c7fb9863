/*
 * Handles reviving a downed character, with the matching control prompt, aim-line visuals and
 * joypad vibration shutoff. Revive parks the reviving player on the downed character and freezes
 * both; ReviveEnd restores the reviver, heals the revived character and clears the Reviver link,
 * so ReviveEnd does nothing unless Revive set a reviver first. Both calls can forward themselves
 * as network events, and both hide the prompt through SetControlPrompt(-1). SetPlayer creates or
 * tears down the aim line, aim curve and outline shader, and ToggleAimline and UpdateAimLineColor
 * then show, hide and colour that aim line and curve.
 */
using System.Collections.Generic;
using System.Timers;
using SFML.Graphics;
using SFML.System;
using XInputDotNetPure;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.UI.Components;

namespace TALBETRA.Entities.Characters
{
	partial class Rupert : MeleeComboCharacter
	{
		/// <summary>
		/// Timer callback that ends a timed vibration, stopping the timer first so it fires only
		/// once per start.
		/// </summary>
		private void JoystickVibrateTimerElapsed(object sender, ElapsedEventArgs e)
		{
			JoystickVibrateTimer.Stop();
			GamePad.SetVibration((PlayerIndex)JoystickId(), 0, 0);
		}

		/// <summary>
		/// Cancels any running vibration at once; it does nothing unless vibration on damage is
		/// enabled and this is a player.
		/// </summary>
		private void StopJoystickVibrate()
		{
			if (!Game.Config.JoyVibrateOnDamage || !Player)
				return;

			if (JoystickVibrateTimer != null)
			{
				// Unhooks the handler before dropping the timer so a pending tick cannot reset
				// vibration later.
				JoystickVibrateTimer.Elapsed -= JoystickVibrateTimerElapsed;
				JoystickVibrateTimer.Stop();
				JoystickVibrateTimer = null;
			}
			// Only writes to a pad that has a valid index and reports itself connected.
			if (JoystickId() >= 0 && GamePad.GetState((PlayerIndex)JoystickId()).IsConnected)
				GamePad.SetVibration((PlayerIndex)JoystickId(), 0, 0);
		}

		public void Revive(int reviverPlayerNo, bool syncOverNetwork = true)
		{
			SetControlPrompt(-1);

			// Frame 23 is the frame set further down, so a second call while already in the revive
			// pose, or on a living character, is ignored.
			if (((dynamic)Model).CurrentFrame == 23 || !IsDead())
				return;

			// Only a Rupert reviver is hidden, frozen and snapped beside the body; any other
			// reviver is not touched, and Reviver keeps its earlier value.
			if (((dynamic)Game.Players[reviverPlayerNo].Character) is Rupert)
			{
				Reviver = Game.Players[reviverPlayerNo].Character as Rupert;
				Reviver.RevivingSomeone = true;
				Reviver.Visible = false;
				Reviver.StopMoving();
				Reviver.StopAttacking();
				Reviver.ShootingWeapon = false;
				Reviver.CanMove = false;
				Reviver.CanAttack = false;
				Reviver.Leaping = false;
				Reviver.Velocity = new Vector2f();
				Reviver.IgnoreProjectileCollision = false;
				((dynamic)Reviver.Model).GotoAndStop(1);
				// The horizontal offset is multiplied by ScaleX so the reviver stands on the side
				// the body faces.
				Reviver.Position = Position + new Vector2f(49 * ScaleX, -17);
			}
			((dynamic)Model).GotoAndStop(23);
			CanMove = false;

			if (syncOverNetwork) NetworkObjectEvent(36, (byte)reviverPlayerNo);
		}

		public void ReviveEnd(bool syncOverNetwork = true)
		{
			if (Reviver == null)
				return;

			Reviver.RevivingSomeone = false;
			Reviver.Visible = true;
			Reviver.CanMove = true;
			Reviver.CanAttack = true;
			Reviver.IgnoreEntityCollision = false;
			Reviver.IgnoreProjectileCollision = false;

			CanMove = true;
			StopMoving();
			Leaping = false;
			Attacking = false;
			Attack = false;
			UpcomingAttack = false;
			Velocity = new Vector2f();
			// Healing runs only on the instance that owns the character: single player, or the
			// client it belongs to.
			if (!Game.Multiplayer || BelongsToClient == Game.ClientNo)
			{
				if (this is BaseSurvivor)
				{
					// Survivors get the manager's revive health when it is above a third of max;
					// otherwise they get a third.
					if ((this as BaseSurvivor).Manager != null && (this as BaseSurvivor).Manager.RevivingHealth > HealthMax / 3f)
						Heal((uint)(this as BaseSurvivor).Manager.RevivingHealth, true, true);
					else
						Heal(HealthMax / 3, true, true);
				}
				else if (TimesRevived < 1 || PlayerNo == -1)
					Heal(HealthMax / 2, true, true);
				else
				{
					// Later revives heal less. With HealthMax 100 and TimesRevived 1: 50 -
					// 50*(2/20) = 45; with 3: 50 - 15 = 35. The factor stops at 19/20, so from ten
					// revives on only 5% of the half is kept.
					Heal((uint)(HealthMax / 2 - HealthMax / 2 * (System.Math.Min(TimesRevived * 2f, 19f) / 20f)), true, true);
				}
			}

			((dynamic)Model).GotoAndStop(1);
			SetControlPrompt(-1);
			// Counted after healing, so the first revive always takes the full-half branch.
			TimesRevived++;
			ToggleAimline(true);
			Reviver.ToggleAimline(true);
			Reviver = null;

			if (syncOverNetwork) NetworkObjectEvent(NET_REVIVE_END);
		}

		/// <summary>
		/// Shows the use prompt for playerNo (and optionally playerNo2) above the character; -1
		/// hides it. A call with the same pair as the current one returns at once.
		/// </summary>
		protected void SetControlPrompt(int playerNo, int playerNo2 = -1)
		{
			if (ControlPromptCurrent == playerNo && ControlPromptCurrent2 == playerNo2)
				return;

			ControlPromptCurrent = playerNo;
			ControlPromptCurrent2 = playerNo2;

			List<int> list = null;
			if (playerNo != -1)
			{
				// In online or single play every player reads control set 0; only local
				// multiplayer indexes by player.
				list = new List<int>(Game.Config.PlayerControls[Game.LocalMultiplayer ? playerNo : 0].Control_AcceptUse);
				list.Remove((int)SFML.Window.Keyboard.Key.Return);
				if (Game.Players[playerNo].ControlType == ControlType.Keyboard ||
					(Game.Players[playerNo].ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast))
				{
					// Keyboard users keep only bindings below 200; i-- keeps the loop on the
					// element that shifts into the removed slot.
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i] < 200)
							continue;
						list.RemoveAt(i--);
					}
				}
				if (playerNo2 != -1)
					list.AddRange(Game.Config.PlayerControls[playerNo2].Control_AcceptUse);
			}

			if (ControlPrompt == null)
			{
				// No prompt is built just to hide it.
				if (playerNo == -1)
					return;

				ControlPrompt = Game.ControlTutorials.AddPrompt(list, new Vector2f());
				// Created hidden, then shown by the ToggleShow call at the end.
				ControlPrompt.ToggleShow(false, true);
			}
			else if (playerNo != -1)
			{
				ControlPrompt.Controls = list;
				ControlPrompt.Setup(Game.TouchedJoystickLast, true);
			}

			ControlPrompt.Position = Position - new Vector2f(0, 80);
			ControlPrompt.ToggleShow(playerNo != -1);
		}

		public override void SetPlayer(bool val, int no = 0, bool aiPlayer = false)
		{
			// The kill-streak display is cleared before base.SetPlayer runs.
			if (!val && Game.HUD != null)
				Game.HUD.UpdateKillStreakTracker(PlayerNo, 0);

			base.SetPlayer(val, no, aiPlayer);

			// AI players skip all of the visual setup and teardown below.
			if (aiPlayer)
				return;

			if (Player)
			{
				if (Game.Config.AimLine != AimLineType.Disabled)
				{
					AimLine = new Line(new Vector2f(), new Vector2f(), 2);
					AimCurve = new Trail(Game);
					AimCurve.FadeSpeed = 0;
					AimCurve.Thickness = 2;

					// In controller-only mode the line is built but attached only if a controller
					// was the last input.
					if (Game.Config.AimLine != AimLineType.WhenUsingController ||
						(UseController && Game.TouchedJoystickLast))
					{
						if (UseController && Game.TouchedJoystickLast)
							AimedWithJoystickLast = true;

						Game.Layer_OtherAbove.AddChild(AimLine);
						Game.Layer_OtherAbove.AddChild(AimCurve);

						AimLineVisible = true;
						UpdateAimLineColor();
					}
				}

				if (Game.Config.PlayerOutline != PlayerOutlineType.Disabled && Game.Config.ShadersEnabled)
				{
					((dynamic)Model).AdditionalShader = Shader.FromString(null, null, Assets.Shader_Outline);
					((dynamic)Model).AdditionalShader.SetParameter("stepSize", 2f);
					((dynamic)Model).AdditionalShader.SetParameter("outlineColour", Game.Config.PlayerOutline == PlayerOutlineType.ColourByPlayer && Game.LocalMultiplayer ?
						TALBETRA.Entities.Player.GetColor(PlayerNo + 1, 220) : new Color(255, 255, 255, 220));
				}

				if (Health < HealthMax && HealOnMoveDirChange &&
					!Game.Players[PlayerNo].Progress.Tutorial_HealDance && Game.HUD != null && Game.HUD.TutorialHealDance == null)
				{
					Game.HUD.TutorialHealDance = Game.ControlTutorials.AddTutorial(new List<int>(), Language.UI_TUT_HEAL_DANCE, new Vector2f());
					Game.HUD.TutorialHealDance.Position = new Vector2f(Game.Size.X - (Game.HUD.TutorialHealDance.Instruction.GetLocalBounds().Width / 2) - 10, -6);
					// Removes tutorial messages after 12 seconds so they don't show at the
					// same time as the heal tutorial.
					Game.ControlTutorials.RemoveTutorialMessagesIn(12);
					if (Game.LocalMultiplayer)
					{
						for (int i = 0; i < Game.Players.Count; i++)
						{
							if (Game.Players[i] != null)
								Game.Players[i].Progress.Tutorial_HealDance = true;
						}
					}
					else
						Game.Players[PlayerNo].Progress.Tutorial_HealDance = true;
				}

				// Clients take the network ID range their client object reserved.
				if (Game.Multiplayer && !Game.IsServer)
					SetReservedNetworkIDs(Game.Players[PlayerNo].Client.ReservedNetworkIDs);
			}
			else
			{
				Evade = false;
				Shoot = false;
				// Each piece is detached only if it is still in a layer.
				if (AimLine != null && AimLine.Parent != null)
					Game.Layer_OtherAbove.RemoveChild(AimLine, false, true);
				if (AimCurve != null && AimCurve.Parent != null)
					Game.Layer_OtherAbove.RemoveChild(AimCurve, false, true);
				AimLineVisible = false;
				AimLine = null;

				((dynamic)Model).AdditionalShader = null;
			}
		}

		public void ToggleAimline(bool value)
		{
			// Returns early when nothing would change, the aim line is disabled or not suited to
			// the current input, or when a shovel is in use and the line is already hidden.
			if (AimLine == null || AimLineVisible == value || Game.Config.AimLine == AimLineType.Disabled ||
				(Game.Config.AimLine == AimLineType.WhenUsingController &&
				(!UseController || (GetPlayer().ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast))) ||
				(UsingShovel && !AimLineVisible))
			{
				return;
			}

			// The line is never shown on a dead character, even when value is true.
			AimLineVisible = value && !IsDead();
			if (AimLineVisible)
			{
				Game.Layer_OtherAbove.AddChild(AimLine);
				Game.Layer_OtherAbove.AddChild(AimCurve);
			}
			else if (AimLine.Parent != null)
			{
				AimCurve.Clear(false);
				Game.Layer_OtherAbove.RemoveChild(AimLine, true, true);
				Game.Layer_OtherAbove.RemoveChild(AimCurve, true, true);
			}
		}

		private void UpdateAimLineColor()
		{
			if (!AimLineVisible)
				return;

			if (Game.LocalMultiplayer && Game.Config.AimLineCoopColours)
			{
				AimLine.Color = TALBETRA.Entities.Player.GetColor(PlayerNo + 1, 255);
				AimLine.Color = new Color(AimLine.Color.R, AimLine.Color.G, AimLine.Color.B, 100);
				// The outline takes the player colour with each channel multiplied by 4, at alpha
				// 60.
				AimLine.OutlineColor = new Color((byte)(AimLine.Color.R * 4f), (byte)(AimLine.Color.G * 4f),
					(byte)(AimLine.Color.B * 4f), 60);
				AimLine.OutlineThickness = 1;
			}
			else
			{
				AimLine.Color = new Color(255, 255, 255, 60);
				AimLine.OutlineThickness = 0;
			}

			// The curve copies the line's final colours so both always match.
			AimCurve.LineColor = AimLine.Color;
			AimCurve.OutlineThickness = AimLine.OutlineThickness;
			AimCurve.OutlineColor = AimLine.OutlineColor;
		}
	}
}
