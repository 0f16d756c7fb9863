/*
 * A mountable gatling gun. While nobody rides it, each update eases the barrel back toward its
 * target angle and looks for a nearby living local player. Pressing use mounts that player
 * directly on the server, or sends a mount request from a client; otherwise a use prompt is shown.
 * A mounted rider aims with the left stick or the up and down keys. Turning the lever with the
 * right stick or the mouse steps the barrel frames and fires on every even frame. Each shot adds
 * heat; at the maximum the gun locks, smokes and tints red until the heat has fully decayed.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.Graphics.Glsl;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;
using TALBETRA.Weapons;
using XInputDotNetPure;

namespace TALBETRA.Entities.Objects
{
	internal class GatlingGun : CollisionEntity
	{
		public GatlingMachineGun Weapon;
		private Shadow Shadow;

		/// <summary>
		/// AimAngle eases toward AimAngleTarget at RotateSpeed per second; the target is clamped to
		/// plus or minus 20 degrees only while the gun is mounted.
		/// </summary>
		public float AimAngle = 0;
		public float AimAngleTarget = 0;
		/// <summary>
		/// Keyboard aiming sets this to 6 while up or down is held and to 2 on release, so the
		/// barrel levels out more slowly; controller aiming leaves it unchanged.
		/// </summary>
		private float RotateSpeed = 6;

		public bool Firing = false;

		public Rupert MountedBy = null;

		public bool FacingLeft = false;

		/// <summary>
		/// The target comes from input or the network. LeverRotation copies it at once unless the
		/// gun has overheated. LeverRotationLast marks where the last frame step happened, so small
		/// turns add up until TurnAnglePerRound is reached.
		/// </summary>
		private float LeverRotationTarget = 0;
		private float LeverRotation = 0;
		private float LeverRotationLast = 0;

		/// <summary>
		/// -1, -1 means there is no previous mouse sample yet, so the first mounted frame only
		/// records the position.
		/// </summary>
		private Vector2i MousePosLast = new Vector2i(-1, -1);

		/// <summary>
		/// Restored by OnDemount; it is not set in this class.
		/// </summary>
		public Vector2f OriginalPosition = new Vector2f();


		// overheating

		private float Heat = 0;
		/// <summary>
		/// Starting from cold, 0.6 / 0.0015 gives about 400 shots to overheat. At HeatDec 0.12 per
		/// second, a full 0.6 takes 5 seconds to cool once the 0.75 second wait has passed.
		/// </summary>
		private float HeatMax = 0.6f;
		public float HeatInc = 0.0015f;
		public float HeatDec = 0.12f;
		private float CoolDownWait = 0;
		private bool OverHeated = false;
		private float SmokeGapTimer = 0;

		/// <summary>
		/// Degrees of lever turn per barrel frame step; for example, a 90 degree turn gives
		/// floor(90 / 36) = 2 steps, which is one shot.
		/// </summary>
		public float TurnAnglePerRound = 36;


		// control prompt

		private ControlTutorial ControlPrompt;
		/// <summary>
		/// The players the prompt was last built for, with -1 meaning none; the prompt is only
		/// rebuilt when these change.
		/// </summary>
		private int ControlPromptCurrent = -1;
		private int ControlPromptCurrent2 = -1;


		// net events

		private const int NET_MOUNT = 20;
		private const int NET_DEMOUNT = 21;
		private const int NET_MOUNT_REQUEST = 22;


		public GatlingGun(Game Game) : base(Game, Graphics.GetAnimatedSprite(Game, "object/gatlingGun/gatlingGun.xml"))
		{
			SpawnType = ObjectSpawnType.Object_GatlingGun;

			// physics

			Collision_Base = new RectangleShape(new Vector2f(110, 30));
			Collision_Base.Origin = new Vector2f(55, 15);

			Moveable = false;


			// animations

			Model.ClearNodesOnManuallyStop = false;
			// The barrel animation is held on frame 1; its frames only advance through lever steps
			// in Update.
			Model.GotoAndStop(1);
			Model.GetNode("main").Stop();

			// Cover and lever skip the shader and tinting, so the heat tint reaches only the rest
			// of the main node.
			Model.GetNode("main").GetNode("cover").IgnoreShaders = true;
			Model.GetNode("main").GetNode("lever").IgnoreShaders = true;

			Model.GetNode("main").GetNode("cover").IgnoreTinting = true;
			Model.GetNode("main").GetNode("lever").IgnoreTinting = true;

			if (Game.Config.ShadersEnabled)
			{
				try
				{
					// If the shader fails to build, the exception is swallowed and Update falls
					// back to SetColor while Shader is null.
					Model.GetNode("main").Shader = Shader.FromString(null, null, Assets.Shader_Tint);
				}
				catch (Exception) { }
			}


			// other

			Weapon = new GatlingMachineGun(Game, this);

			Shadow = new Shadow();
			Shadow.Alpha = 51;
			// Index 0 puts the shadow below the model.
			AddChildAt(Shadow, 0);
		}

		public override void Init()
		{
			base.Init();

			SyncOverNetwork(-1, true);
		}

		public override void OnAdded()
		{
			base.OnAdded();

			// Nothing is done when there is no local player character.
			if (Game.Player.Character == null) return;

			// Outside this level, kill streaks are turned off, with the override flag set, for
			// every local player character, or for the single player.
			if (Game.CurrentLevel != Game.LEVEL.PARLIAMENT_BUILDING)
			{
				if (Game.LocalMultiplayer)
				{
					for (int p = 0; p < Game.Players.Count; p++)
					{
						if (Game.Players[p] != null && Game.Players[p].Character != null)
						{
							(Game.Players[p].Character as Rupert).KillStreakEnabled = false;
							(Game.Players[p].Character as Rupert).KillStreakDisableOverride = true;
						}
					}
				}
				else
				{
					(Game.Player.Character as Rupert).KillStreakEnabled = false;
					(Game.Player.Character as Rupert).KillStreakDisableOverride = true;
				}
			}
		}

		/// <summary>
		/// Toggles between facing right (ScaleX 1) and left (ScaleX -1); any ScaleX other than 1
		/// becomes 1.
		/// </summary>
		public void Flip()
		{
			if (ScaleX == 1)
			{
				FacingLeft = true;
				ScaleX = -1;
			}
			else
			{
				FacingLeft = false;
				ScaleX = 1;
			}
		}

		public void OnDemount(float scaleX)
		{
			// The weapon goes back to referring to the gun instead of the former rider.
			Weapon.SourceObject = this;

			Model.SetScale(1);
			Model.GetNode("main").Stop();

			AimAngleTarget = 0;
			Firing = false;

			MountedBy = null;
			BelongsToClient = 0;

			ScaleX = scaleX;
			Position = OriginalPosition;

			// If the gun has a parent, it is detached from it and re-added to the object layer;
			// otherwise it is simply added.
			if (Parent != null)
			{
				Parent.RemoveChild(this, true, false);
				Game.Layer_Objects.AddChild(this, false, true);
			}
			else
			{
				Game.Layer_Objects.AddChild(this, true, true);
			}
		}

		public override void Update(float dt)
		{
			base.Update(dt);


			// cooldown

			if (Heat > 0)
			{
				// Heat only decays once CoolDownWait has run out, and every shot resets that wait
				// to 0.75 seconds. OverHeated clears only when heat reaches 0, so an overheated
				// gun stays locked until it has fully cooled.
				if (CoolDownWait <= 0)
				{
					if (Heat - (HeatDec * dt) <= 0)
					{
						Heat = 0;
						OverHeated = false;
					}
					else
					{
						Heat -= HeatDec * dt;
					}
				}
				else
				{
					CoolDownWait -= dt;
				}
			}


			if (MountedBy != null)
			{
				// Pressing use while mounted demounts the rider and tells peers. The return skips
				// the smoke, tint and shadow updates for this frame.
				if (MountedBy.UseControlDown)
				{
					MountedBy.UseKey();

					MountedBy.DemountGun();
					NetworkObjectEvent(NET_DEMOUNT);
					return;
				}
				else if (MountedBy.IsPlayer())
				{
					// The controller is used when the rider has one and either touched the
					// joystick last or has no keyboard enabled.
					if (MountedBy.UseController && (Game.TouchedJoystickLast || !MountedBy.UseKeyboard))
					{
						// control using controller

						GamePadState state = GamePad.GetState((PlayerIndex)MountedBy.JoystickId(), GamePadDeadZone.Circular);

						// A stick pushed past 0.6 aims along the stick, mirrored when facing left.
						// Inside 0.1 the target recentres, and in between it keeps its last value.
						// Example facing right: stick straight up (X 0, Y 1) gives atan2(-1, 0) =
						// -90, which is clamped to -20.
						if (Math.Abs(state.ThumbSticks.Left.X) > 0.6f || Math.Abs(state.ThumbSticks.Left.Y) > 0.6f)
						{
							if (FacingLeft)
							{
								AimAngleTarget = Utils.LimitAngle((float)-Utils.ToDegrees(Math.Atan2(state.ThumbSticks.Left.Y, state.ThumbSticks.Left.X)) - 180);
							}
							else
							{
								AimAngleTarget = (float)Utils.ToDegrees(Math.Atan2(-state.ThumbSticks.Left.Y, state.ThumbSticks.Left.X));
							}
						}
						else if (Math.Abs(state.ThumbSticks.Left.X) <= 0.1f && Math.Abs(state.ThumbSticks.Left.Y) <= 0.1f)
						{
							AimAngleTarget = 0;
						}

						// The lever follows the right stick's angle, mirrored when facing left.
						LeverRotationTarget = (float)Utils.ToDegrees(Math.Atan2(FacingLeft ? state.ThumbSticks.Right.Y : -state.ThumbSticks.Right.Y, state.ThumbSticks.Right.X)) - (FacingLeft ? 180 : 0);

						// Jumps of more than 90 degrees are ignored, so the stick has to be
						// circled steadily; a flick to the far side does not count as many rounds.
						if (Utils.DistanceAngle(LeverRotation, LeverRotationTarget, !FacingLeft) > 90f)
							LeverRotationTarget = LeverRotation;
					}
					else
					{
						// control using keyboard + mouse

						if ((!FacingLeft && MountedBy.MoveUp) || (FacingLeft && MountedBy.MoveDown))
						{
							// The aim moves 60 degrees per second, with up and down swapped when
							// facing left; with no key held it recentres.
							AimAngleTarget -= 60 * dt;
							RotateSpeed = 6;
						}
						else if ((!FacingLeft && MountedBy.MoveDown) || (FacingLeft && MountedBy.MoveUp))
						{
							AimAngleTarget += 60 * dt;
							RotateSpeed = 6;
						}
						else
						{
							AimAngleTarget = 0;
							RotateSpeed = 2;
						}

						// Mouse travel in any direction turns the lever one way, scaled by 0.5% of
						// the window width. At 1920 pixels wide the divisor is 9.6, so 96 pixels
						// of movement turn the lever 10 degrees.
						if (MousePosLast.X != -1)
							LeverRotationTarget = Utils.LimitAngle(LeverRotationTarget + ((Utils.Distance(MousePosLast, Game.MousePos) / (Game.Window.Size.X * 0.005f)) * (FacingLeft ? -1 : 1)));

						MousePosLast = Game.MousePos;
					}
				}

				if (AimAngleTarget > 20)
					AimAngleTarget = 20;
				else if (AimAngleTarget < -20)
					AimAngleTarget = -20;

				AimAngle = Utils.LinearInterpolate(AimAngle, AimAngleTarget, RotateSpeed * dt);

				Model.GetNode("main").Rotation = FacingLeft? -AimAngle : AimAngle;

				// While overheated the lever stops following its target and the animation is
				// stopped.
				if (LeverRotation != LeverRotationTarget && !OverHeated)
				{
					LeverRotation = LeverRotationTarget;

					Model.GetNode("main").GetNode("lever").Rotation = LeverRotation;

					// x round if set to do so

					int times = (int)Math.Floor(Utils.DistanceAngle(LeverRotationLast, LeverRotation, !FacingLeft) / TurnAnglePerRound);

					for (int r = 0; r < times; r++)
					{
						// After the last frame the barrel wraps back to frame 1.
						if (Model.GetNode("main").CurrentFrame == Model.GetNode("main").TotalFrames)
						{
							Model.GetNode("main").GotoAndStop(1);
						}
						else
						{
							Model.GetNode("main").NextFrame();
						}

						// Firing only on even frames means two steps per shot. The spawn point is
						// converted to camera-relative coordinates, and 180 degrees is subtracted
						// when facing left.
						if ((Model.GetNode("main").CurrentFrame % 2) == 0)
						{
							Weapon.Fire(Model.GetNode("main").GetNode("projSpawnPos").GlobalPosition() - Game.Camera.Position, FacingLeft ? AimAngle - 180 : AimAngle);

							// update heat

							if (Heat + HeatInc >= HeatMax)
							{
								Heat = HeatMax;
								OverHeated = true;
							}
							else
							{
								Heat += HeatInc;
							}

							CoolDownWait = 0.75f;
						}
					}

					if (times > 0)
						LeverRotationLast = LeverRotation;
				}
				else
				{
					Model.GetNode("main").Stop();
				}
			}
			else
			{
				// rotate without control

				if (AimAngle != AimAngleTarget)
				{
					// Unmounted, the barrel returns at a fixed rate of 2.
					AimAngle = Utils.LinearInterpolate(AimAngle, AimAngleTarget, 2 * dt);
					Model.GetNode("main").Rotation = FacingLeft ? -AimAngle : AimAngle;
				}

				// check if using

				int found1 = -1;
				int found2 = -1;

				for (int i = 0; i < Game.Players.Count; i++)
				{
					if (Game.Multiplayer && i != Game.ClientNo)
						continue;

					if (Game.Players[i] == null || Game.Players[i].Character == null || !Game.Players[i].Character.IsPlayer() || Game.Players[i].Character.IsDead())
						continue;

					if (Utils.Distance(Game.Players[i].Character.Position, Position - new Vector2f(105 * ScaleX, 2)) > 50)
						continue;

					if (Game.Players[i].Character is Rupert && (Game.Players[i].Character as Rupert).UseControlDown && MountedBy == null)
					{
						(Game.Players[i].Character as Rupert).UseKey();
						// The server mounts the player at once and broadcasts NET_MOUNT with the
						// player index; a client only sends a request.
						if (Game.IsServer)
						{
							(Game.Players[i].Character as Rupert).MountGun(this);
							Weapon.SourceObject = Game.Players[i].Character;

							NetworkObjectEvent(NET_MOUNT, (byte)i);
						}
						else
						{
							NetworkObjectEvent(NET_MOUNT_REQUEST, (byte)i);
						}

						// Clearing found1 keeps the mounting player out of the prompt.
						found1 = -1;
						continue;
					}

					if (found1 == -1)
					{
						found1 = i;
					}
					else
					{
						found2 = i;
						break;
					}
				}

				// set control prompt

				SetControlPrompt(found1, found2);
			}


			// refresh smoke

			if (OverHeated)
			{
				SmokeGapTimer += dt;

				// Subtracting 0.02 keeps the remainder, but at most one particle is spawned per
				// update, each randomly above or below the other layers.
				if (SmokeGapTimer >= 0.02f)
				{
					SmokeParticle sp = new SmokeParticle(Game, Model.GetNode("main").LocalToGlobal(new Vector2f(Utils.RandomInt(50, 140), -40)) - Game.Camera.Position);

					if (Utils.RandomInt(0, 1) == 0)
						Game.Layer_OtherAbove.AddChild(sp);
					else
						Game.Layer_Other.AddChild(sp);

					SmokeGapTimer -= 0.02f;
				}
			}


			// tint based on heat

			if (Model.GetNode("main").Shader != null)
			{
				Model.GetNode("main").Shader.SetUniform("tintColour", new Vec4(1, 0, 0, 0));
				// At HeatMax the tint multiplier is 0.3.
				Model.GetNode("main").Shader.SetUniform("tintMultiplier", Heat / 2);
			}
			else
			{
				// Without the shader, green and blue fall with heat: at 0.6 this gives 255 - 153 =
				// 102.
				Model.GetNode("main").SetColor(new Color(255, (byte)(255 - (255 * Heat)), (byte)(255 - (255 * Heat))));
			}


			// update shadow

			(Shadow).Update(new Vector2f(), (Model.GetNode("main").GetNode("cover") as AnimatedSprite).TransformedSize().X - 20, 20);
		}


		private void SetControlPrompt(int playerNo, int playerNo2)
		{
			if (ControlPromptCurrent == playerNo && ControlPromptCurrent2 == playerNo2)
				return;

			ControlPromptCurrent = playerNo;
			ControlPromptCurrent2 = playerNo2;

			List<int> controls = null;

			if (playerNo != -1)
			{
				// The prompt uses player 0's config unless in local multiplayer. It drops code 58,
				// drops codes of 200 and up for keyboard players, then appends the second player's
				// use controls.
				controls = new List<int>(Game.Config.PlayerControls[Game.LocalMultiplayer ? playerNo : 0].Control_AcceptUse);
				controls.Remove(58);

				// remove controller buttons if not using controller

				if (Game.Players[playerNo].ControlType == ControlType.Keyboard)
				{
					for (int c = 0; c < controls.Count; c++)
					{
						if (controls[c] >= 200)
						{
							controls.RemoveAt(c);
							c--;
						}
					}
				}

				if (playerNo2 != -1)
					controls.AddRange(Game.Config.PlayerControls[playerNo2].Control_AcceptUse);
			}

			// The prompt is only created once there is someone to show it to.
			if (ControlPrompt == null)
			{
				if (playerNo == -1)
					return;

				ControlPrompt = Game.ControlTutorials.AddPrompt(controls, new Vector2f(), Game.Layer_OtherAbove);
				ControlPrompt.ToggleShow(false, true);
			}
			else
			{
				if (playerNo != -1)
				{
					ControlPrompt.Controls = controls;
					ControlPrompt.Setup(Game.TouchedJoystickLast);
				}
			}

			// The prompt sits 150 pixels above the gun and is hidden when no player is near.
			ControlPrompt.Position = Position - new Vector2f(0, 150);
			ControlPrompt.ToggleShow(playerNo != -1);
		}


		/// <summary>
		/// Outside colour changes are ignored; Update sets the main node's colour itself.
		/// </summary>
		public override void SetColor(Color color, bool colorChildren = true, bool ignoreAlpha = false)
		{

		}


		public override void PackUpdate(Lidgren.Network.NetBuffer buffer)
		{
			base.PackUpdate(buffer);

			// The order must match UnpackUpdate: aim target, firing flag, then lever target.
			buffer.Write(AimAngleTarget);
			buffer.Write(Firing);
			buffer.Write(LeverRotationTarget);
		}

		public override bool UnpackUpdate(Lidgren.Network.NetBuffer buffer)
		{
			if (!base.UnpackUpdate(buffer))
				return false;

			AimAngleTarget = buffer.ReadFloat();
			Firing = buffer.ReadBoolean();
			LeverRotationTarget = buffer.ReadFloat();

			return true;
		}

		public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
		{
			base.PackUpdateSpawn(buffer);

			// The position is sent as whole-pixel shorts.
			buffer.Write((short)Position.X);
			buffer.Write((short)Position.Y);
			buffer.Write(FacingLeft);
		}

		public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);

			SetPosition(buffer.ReadInt16(), buffer.ReadInt16());

			// Flip toggles the facing, so this assumes a newly spawned gun faces right.
			if (buffer.ReadBoolean())
				Flip();
		}

		public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);

			switch (eventID)
			{
				case NET_MOUNT:
					int playerNo1 = args.ReadByte();
					// The mount goes ahead only if the gun is free and the index names an existing
					// player; the prompt is hidden first.
					if (MountedBy == null && playerNo1 != -1 && playerNo1 < Game.Players.Count && Game.Players[playerNo1] != null)
					{
						SetControlPrompt(-1, -1);
						(Game.Players[playerNo1].Character as Rupert).MountGun(this);
						Weapon.SourceObject = Game.Players[playerNo1].Character;
					}
					break;

				case NET_DEMOUNT:
					// A demount for a gun that is already free is ignored.
					if (MountedBy == null)
						return;

					MountedBy.UseKey();
					MountedBy.DemountGun();

					break;

				// On receiving a request, the gun mounts the player if free and broadcasts
				// NET_MOUNT; requests for an occupied gun are dropped.
				case NET_MOUNT_REQUEST:
					int playerNo2 = args.ReadByte();
					if (MountedBy == null && playerNo2 != -1 && playerNo2 < Game.Players.Count && Game.Players[playerNo2] != null)
					{
						SetControlPrompt(-1, -1);
						(Game.Players[playerNo2].Character as Rupert).MountGun(this);
						Weapon.SourceObject = Game.Players[playerNo2].Character;

						NetworkObjectEvent(NET_MOUNT, (byte)playerNo2);
					}
					break;
			}
		}
	}
}
