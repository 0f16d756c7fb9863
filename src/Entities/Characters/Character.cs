/*
 * Drives a controllable character from player input or an attached AI, and syncs it over the
 * network. Keyboard, mouse and joystick events, a polled gamepad thumbstick, the AI and network
 * updates all write the same MoveLeft/Right/Up/Down and MoveAxis flags. Each Update turns those
 * flags into velocity, facing and remote-position interpolation. Damage, healing and death add
 * blood effects, keep the boss health bar current and, for players, run the death screen, money
 * penalties, saving and stats. SetPlayer and SetAI attach and detach event handlers and AI, and
 * Deinit must undo both. PackUpdate/UnpackUpdate and PackUpdateSpawn/UnpackUpdateSpawn must write
 * and read fields in exactly the same order.
 */
using System;
using System.Linq;
using SFML;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using SFML.Window;

using TALBETRA.Entities.AI;

using TALBETRA.Levels;
using TALBETRA.Effects.Particles;
using TALBETRA.Network;
using TALBETRA.UI;

using Lidgren.Network;

using XInputDotNetPure;

using Sentry;

namespace TALBETRA.Entities.Characters
{
	class Character : PhysicalEntity
	{
		/// <summary>
		/// True while a player controls this character; change it only through SetPlayer so event
		/// subscriptions stay paired with it.
		/// </summary>
		protected bool Player;

		/// <summary>
		/// Event id sent by KnockBack through NetworkObjectEvent and matched in
		/// OnNetworkObjectEvent.
		/// </summary>
		public const int NET_KNOCKBACK = 5;

		/// <summary>
		/// Index into Game.Players, or -1 when no player slot is bound; most lookups below test for
		/// -1 before indexing.
		/// </summary>
		public int PlayerNo = -1;

		/// <summary>
		/// Returns -1 when PlayerNo is -1, out of range or names a null slot; Update casts the
		/// result to PlayerIndex for the gamepad poll.
		/// </summary>
		public int JoystickId()
		{
			if (PlayerNo != -1 && PlayerNo < Game.Players.Count && Game.Players[PlayerNo] != null)
				return Game.Players[PlayerNo].JoystickId;

			return -1;
		}

		/// <summary>
		/// Returns early when the flag already has the requested value, so repeated calls cannot
		/// subscribe handlers twice. Enabling a human player hooks window input, re-hooks it on
		/// NewWindow, and hooks controller events unless the control type is pure Keyboard. AI
		/// players get no input handlers. Disabling removes every handler whether or not it was
		/// added; removing a handler that was never added to a C# event does nothing.
		/// </summary>
		public virtual void SetPlayer(bool val, int no = 0, bool aiPlayer = false)
		{
			if (Player == val)
				return;

			Player = val;

			if (Player)
			{
				PlayerNo = no;

				if (!aiPlayer)
				{
					AddWindowInputEvents();

					Game.NewWindow += OnNewWindow;

					if (Game.Players[PlayerNo].ControlType != ControlType.Keyboard)
					{
						Game.Controller.JoystickButtonPressed += OnJoystickButtonPressed;
						Game.Controller.JoystickButtonReleased += OnJoystickButtonReleased;
						Game.Controller.JoystickAxisDownStateChange += OnJoystickDownStateChange;

						UseController = true;
					}
				}

				// Player characters are kept in the scene after death and after the death
				// animation.
				RemoveOnDeath = false;
				RemoveOnDeathAnimationEnd = false;
			}
			else
			{
				Game.Window.KeyReleased -= OnKeyReleased;
				Game.Window.KeyPressed -= OnKeyPressed;
				Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
				Game.Window.MouseButtonReleased -= OnMouseButtonReleased;

				Game.Controller.JoystickButtonPressed -= OnJoystickButtonPressed;
				Game.Controller.JoystickButtonReleased -= OnJoystickButtonReleased;
				Game.Controller.JoystickAxisDownStateChange -= OnJoystickDownStateChange;

				PlayerNo = -1;

				Game.NewWindow -= OnNewWindow;
			}
		}

		public Character(Game Game, object model = null)
			: base(Game, model)
		{
			// Starts with no team and as a non-player; input is attached later through SetPlayer.
			Team = Teams.NONE;

			Player = false;
		}

		public override void Init()
		{
			base.Init();

			// On clients, every character except Rupert ignores level boundaries.
			SyncOverNetwork(-1, true);

			if (!Game.IsServer && !(this is Rupert))
				IgnoreLevelBoundaries = true;
		}

		public override void Deinit()
		{
			// AI and input handlers are detached before base teardown, so no subscribed handler
			// still points at this object afterwards.
			SetAI(null);
			SetPlayer(false, 0, false);

			base.Deinit();
		}

		public override void Update(float dt)
		{
			// The thumbstick is polled only for a player using a controller, and only when the
			// joystick was the last device touched or no keyboard is bound.
			if (Player && UseController && (Game.TouchedJoystickLast || !UseKeyboard) && CanControl)
			{
				GamePadState state = GamePad.GetState((PlayerIndex)(JoystickId()), GamePadDeadZone.Circular);

				if(state.IsConnected)
				{
					// Stick Y is negated because XInput reports up as positive while screen Y
					// grows downward, so pushing up gives a negative pos.Y that matches MoveUp
					// below.
					Vector2f pos = new Vector2f(state.ThumbSticks.Left.X, -state.ThumbSticks.Left.Y);

					// Per-axis dead zone on top of the circular one. For example (0.1, -0.8)
					// becomes (0, -0.8), and Atan2(-0.8, 0) gives -π/2, straight up.
					if (Math.Abs(pos.X) <= 0.15f)
						pos.X = 0;

					if (Math.Abs(pos.Y) <= 0.15f)
						pos.Y = 0;

					// MoveAxisPrev lets the flags be cleared only on the frame the stick returns
					// to centre, so keyboard flags set while the stick rests are not wiped every
					// frame.
					MoveAxisPrev = MoveAxis;
					MoveAxis = pos.Y != 0 || pos.X != 0;

					if (MoveAxis)
						MoveAngle = (float)Math.Atan2(pos.Y, pos.X);

					// Axis'
					if (MoveAxis)
					{
						// Stick input switches to angle-based velocity in the controller branch
						// below; OnKeyPressed switches back.
						DefaultVelocityApplication = false;

						// Direction flags need 0.45, which is more than the dead zone. With pos
						// (0.3, 0), MoveAxis and MoveAngle are set but no flag is, so IsMoving is
						// false and the controller branch applies no velocity.
						MoveRight = pos.X >= 0.45f;
						MoveLeft = pos.X <= -0.45f;

						MoveUp = pos.Y <= -0.45f;
						MoveDown = pos.Y >= 0.45f;
					}
					else if (MoveAxisPrev)
					{
						MoveRight = false;
						MoveLeft = false;
						MoveUp = false;
						MoveDown = false;
					}
				}
			}

            base.Update(dt);

			// Interpolate
			if (Game.Multiplayer && Game.ClientNo != BelongsToClient && InterpolateNetworkPos && RemotePosition != new Vector2f() && RemotePosition != Position)
			{
				Vector2f Diff = RemotePosition - Position;

				if (X != RemotePosition.X)
				{
					// Each axis closes 10·dt of the gap per frame and snaps once within 0.5. With
					// Diff.X = 40 and dt = 0.016, X moves 6.4.
					if (Math.Abs(Diff.X) <= 0.5f)
						X = RemotePosition.X;
					else
						X += Diff.X * dt * 10.0f;
				}

				if (Y != RemotePosition.Y)
				{
					if (Math.Abs(Diff.Y) <= 0.5f)
						Y = RemotePosition.Y;
					else
						Y += Diff.Y * dt * 10.0f;
				}
			}

			// Dead characters skip AI and movement; interpolation above still runs for them.
			if (IsDead())
				return;

			// --- AI update ---
			if (AI != null)
				AI.Update(dt);

			// --- Movement ---
			if (CanMove)
			{
				// Use keyboard movement or AI
				if (DefaultVelocityApplication)
				{
					// Flag-based path used for keyboard and AI. Horizontal speed is capped by
					// SpeedMod and vertical speed by YSpeedMod. Holding both opposite flags
					// changes nothing. Example: Acc 1000, dt 0.01 and cap 200 add -10 per frame
					// when moving left until -200.
					float realSpeedMax = SpeedMax * SpeedMod;
					float realYSpeedMax = SpeedMax * YSpeedMod;

					// Horizontal movement
					if (MoveLeft && !MoveRight && Velocity.X > -realSpeedMax)
						Velocity.X = Math.Max(Velocity.X - Acc * dt, -realSpeedMax);

					if (MoveRight && !MoveLeft && Velocity.X < realSpeedMax)
						Velocity.X = Math.Min(Velocity.X + Acc * dt, realSpeedMax);

					// Vertical movement
					if (CanMoveVertically)
					{
						// Same ramp as the horizontal case; runs only when CanMoveVertically.
						if (MoveUp && !MoveDown && Velocity.Y > -realYSpeedMax)
							Velocity.Y = Math.Max(Velocity.Y - Acc * dt, -realYSpeedMax);

						if (MoveDown && !MoveUp && Velocity.Y < realYSpeedMax)
							Velocity.Y = Math.Min(Velocity.Y + Acc * dt, realYSpeedMax);
					}
				}
				// Use controller movement
				else if (IsMoving())
				{
					// AI
					if (AI != null && (AI.Target != null || (AI.StopAtWaypoints && AI.HasWaypoint)))
					{
						// Stop
						AI.ForcedStop = true;

						// Predicts the next position and clears one flag that would carry the
						// character past the AI target ± range. The else-if chain clears at most
						// one flag per frame, and ForcedStop stays true only when one was cleared.
						Vector2f newP = Position + GetActualVelocity(dt);

						if (MoveLeft && newP.X < (Single)AI.GetTarget().X - AI.GetRange().X)
							MoveLeft = false;
						else if (MoveRight && newP.X > (Single)AI.GetTarget().X + AI.GetRange().X)
							MoveRight = false;
						else if (MoveUp && newP.Y < (Single)AI.GetTarget().Y - AI.GetRange().Y)
							MoveUp = false;
						else if (MoveDown && newP.Y > (Single)AI.GetTarget().Y + AI.GetRange().Y)
							MoveDown = false;
						else
							AI.ForcedStop = false;
					}

					// Control - Constant speed
					if (Acc == 0)
					{
						// With zero acceleration, full speed SpeedMax·SpeedMod is applied at once
						// along MoveAngle.
						Velocity.X = (float)Math.Cos(MoveAngle) * (SpeedMax * SpeedMod);
						Velocity.Y = (float)Math.Sin(MoveAngle) * (SpeedMax * SpeedMod);
					}
					// Control - Accelerating speed
					else
					{
						// Otherwise speed along the angle rises by Acc·dt per frame, capped at
						// SpeedMax·SpeedMod.
						MoveAngleVelocity = Math.Min((MoveAngleVelocity + Acc * dt), SpeedMax * SpeedMod);

						Velocity.X = (float)Math.Cos(MoveAngle) * MoveAngleVelocity;
						Velocity.Y = (float)Math.Sin(MoveAngle) * MoveAngleVelocity;
					}
				}

				// Turn around
				if (TurnAroundOnMove && ((MoveLeft && !MoveRight) || (!MoveLeft && MoveRight)))
				{
					// Facing flips only when exactly one horizontal flag is set and ScaleX points
					// the other way.
					if ((ScaleX > 0 && MoveLeft) || (ScaleX < 0 && MoveRight))
						ScaleX = -ScaleX;
				}
			}
		}

		public override void OnAdded()
		{
			// When added, the boss bar is rebuilt from MainBoss and MainBossIcon, which may have
			// been set by UnpackUpdateSpawn; the AI is told the object is in the scene.
			base.OnAdded();

			// Boss bar
			if (MainBoss)
				SetAsMainBoss(MainBossIcon);

			// AI
			if (AI != null)
				AI.OnObjAdded();
		}

		public override void OnRemoved()
		{
			base.OnRemoved();

			// The boss bar added in OnAdded or SetAsMainBoss is removed with the character.
			if (MainBoss)
				Game.HUD.RemoveBossHealth(true, true);
		}

		// --- Boss ---
		public bool MainBoss = false;
		/// <summary>
		/// Kept so OnAdded can rebuild the bar and PackUpdateSpawn can send it as a single byte.
		/// </summary>
		int MainBossIcon = 1;

		public virtual void SetAsMainBoss(int icon, bool defaultBossMusic = true)
		{
			MainBoss = true;
			MainBossIcon = icon;

			// The bar is added only if a HUD exists. Boss music plays outside BaseDefence, and the
			// two finishing sounds are fetched with GetSoundBuffer but not played.
			if (Game.HUD != null)
				Game.HUD.AddBossHealth(Health, HealthMax, icon);

			if (defaultBossMusic)
			{
				if(Game.Level.Mode != GameMode.BaseDefence)
					Audio.PlayMusic(Assets.Music_Boss);

				Audio.GetSoundBuffer(Assets.Music_Boss_FinishHim);
				Audio.GetSoundBuffer(Assets.Music_Boss_FinishHimHit);
			}
		}

		// --- Knock back ---
		public bool CanBeKnockedBack = true;
		public float KnockBackMultiplier = 1;

		public virtual void KnockBack(Vector2f amount, bool knockBackAnim = true, bool ignoreKnockBackMultiplier = false, bool syncOverNetwork = true)
		{
			// Acts only on the server and only when syncOverNetwork is true. Example: amount (100,
			// 0) with multiplier 0.5 pushes (50, 0), and the resulting velocity is sent so clients
			// copy it. When the character cannot be pushed, only false is sent.
			if (syncOverNetwork && Game.IsServer)
			{
				Push((ignoreKnockBackMultiplier ? amount : amount * KnockBackMultiplier));

				if(CanBePushed)
					NetworkObjectEvent(NET_KNOCKBACK, true, Velocity.X, Velocity.Y, knockBackAnim, ignoreKnockBackMultiplier);
				else
					NetworkObjectEvent(NET_KNOCKBACK, false);
			}
		}

		// --- Damage ---
		public override uint Damage(uint amount, uint damageType = DamageType.UNKNOWN, object sourceObject = null, object hitObject = null)
		{
			// Base damage is applied first. Explosion blood is excluded here because OnDeath makes
			// its own burst. The returned value is Health after the hit, not the amount dealt.
			base.Damage(amount, damageType, sourceObject, hitObject);

			// Damaged state for AI
			if (AI != null)
				AI.OnDamaged(amount, damageType, sourceObject, hitObject);

			// Bleed
			if (CanBleed && amount > 0 && !DamageType.CONSTANT(damageType) && damageType != DamageType.NO_BLOOD && damageType != DamageType.EXPLODE && damageType != DamageType.SELF_INFLICTED)
			{
				// A zero vector tells Bleed to use its own collision position. hitObject may be an
				// Entity or a boxed Vector2f.
				Vector2f Pos = new Vector2f();

				// Set pos if object is an entity
				if (hitObject != null && hitObject is Entity)
					Pos = ((Entity)hitObject).Position;
				// Set pos if object is a vector
				else if (hitObject is Vector2f)
					Pos = (Vector2f)hitObject;

				Bleed(damageType, Pos);
			}

			// Set boss health bar
			if (MainBoss)
				Game.HUD.SetBossHealth(Health);

			return Health;
		}

		public override uint Heal(uint amount, bool syncOverNetwork = true, bool effect = true)
		{
			base.Heal(amount, syncOverNetwork, effect);

			// Set main boss health bar
			if (MainBoss)
				Game.HUD.SetBossHealth(Health);

			return Health;
		}

		protected virtual void Bleed(uint damageType = DamageType.UNKNOWN, Vector2f pos = new Vector2f(), float volume = 1)
		{
			Vector2f Pos = pos;

			// With no hit position, blood starts 10 units below the collision position.
			if (pos == new Vector2f())
				Pos = new Vector2f(ColPosition.X, ColPosition.Y + 10);

			// Small -> Medium -> Large -> InstaKill

			int amount = 0;

			if (damageType == DamageType.SAW)
			{
				// Saw hits give one chunk, and bleeding is skipped whenever RandomInt(0, 1)
				// returns 1.
				amount = 1;

				// Sometimes don't cause blood
				if (Utils.RandomInt(0, 1) == 1)
					return;
			}
			else if (damageType == DamageType.MAGGOT)
				amount = 1;
			else if (DamageType.SMALL(damageType) || Game.Layer_Objects.NumChildren >= 100)
				amount = Utils.RandomInt(1, 2);
			else if (damageType == DamageType.INSTANT_DEATH)
				amount = Utils.RandomInt(12, 24);
			else if (damageType == DamageType.HEAVY_IMPACT)
				amount = Utils.RandomInt(9, 18);
			else
				amount = Utils.RandomInt(3, 9);

			// Scales by the BloodAmount percentage with a floor of one chunk. 9 at 50% gives 4.5,
			// truncated to 4. 1 at 30% gives 0.3, raised to 1. A setting of 0 still gives 1.
			if (Game.Config.BloodAmount != 100)
				amount = (int)Math.Max((amount * (Game.Config.BloodAmount / 100f)), 1);

			// Chunks go randomly to the layer above or the normal layer, spawn decals, and use
			// BloodTint.
			Particle.Explosion(Pos, amount, Utils.RandomInt(0, 1) == 0 ? Game.Layer_OtherAbove : Game.Layer_Other, Game, ObjectSpawnType.Blood_Chunk, 
				ColPosition.Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, 600), 500f, true, false, 0, 
				false, true, ObjectSpawnType.Blood_Decal, false, 0, -1, -1, 100, BloodTint, 1, true, false, null, null);

			// A volume of 0 skips the sound; otherwise volume scales with X relative to the
			// camera.
			if(volume != 0)
				Audio.PlayRandomSound(Assets.Sounds_Splat, 0, volume * Audio.VolumeScaleBasedOnPos(X, Game.Camera));
		}

		// Character animations played by objects (Rupert.PlayCharacterAnimation)
		public enum CharacterState
		{
			/// <summary>
			/// Maps the state to Rupert's door-knock animation constant.
			/// </summary>
			Use_Door = Rupert.ANIM_DOOR_KNOCK
		}

		public bool CanAttack = true;
		public bool Attack = false;
		public bool Attacking = false;
		public bool AimedWithJoystickLast = false;

		public bool CanBleed = true;
		public byte BloodTint = 255;

		// Death + 
		protected override void OnDeath(object sourceObject = null, uint damageType = DamageType.UNKNOWN)
		{
			// Allow clients to continue rendering their map icons for dead
			if (!Game.IsServer)
			{
				// On clients, the local player's HUD health or the boss bar gets the final health
				// value.
				if (Game.Player != null && Game.Player.Character == this)
					Game.HUD.SetHealth(Health);
				else if (MainBoss)
					Game.HUD.SetBossHealth(Health);
			}

			// Stop moving
			StopMoving();

			// Deinit AI
			if (AI != null)
			{
				// SURVIVALIST 
				if (Game.Level.Mode == GameMode.BaseDefence && AI is BaseSurvivorAI)
				{
					(AI as BaseSurvivorAI).OnDeath();
				}
				else
				{
					// BaseSurvivorAI in BaseDefence stays attached and gets its own OnDeath. Any
					// other AI is torn down and PlayerNo set to -1, which also keeps this
					// character out of the player-death block below.
					AI.Deinit();
					AI = null;
					PlayerNo = -1;
				}
					
			}

			// Player death
			if (PlayerNo != -1 && Game.DeathScreen == null && ((!Game.Multiplayer && !Game.LocalMultiplayer) || AllPlayersDead() || (this is Wizard && (this as Wizard).SpawnedAIPlayers)) && (Game.AIManager == null || !Game.AIManager.SurvivalMode))
			{
				// Runs for a character with a player slot when no death screen exists yet and the
				// game is offline single-player, all players are dead, or a Wizard has spawned AI
				// players; never in survival mode. Game speed is halved.
				Game.GameSpeed = 0.5f;

				// 1 picks the pub and 0 the church. Because && binds tighter than ||, PUB_OUTSIDE
				// always picks the pub. Otherwise player 0 needs the bridge repaired, the pub bed
				// unlocked and to be nearer the pub spawn.
				int pubBedrest = 0;

				// Get target level
				if (Game.Players[0].OverMapCharacter != null && Game.Players[0].Progress.RepairedBridge && Game.Players[0].Progress.UnlockedPubBed && Utils.Distance(Game.Players[0].OverMapCharacter.Position, DeathScreen.PubSpawnPos) < Utils.Distance(Game.Players[0].OverMapCharacter.Position, DeathScreen.ChurchSpawnPos) || Game.CurrentLevel == Game.LEVEL.PUB_OUTSIDE)
					pubBedrest = 1;

				for (int i = 0; i < Game.Players.Count; i++)
				{
					if (Game.Players[i] == null)
						continue;
					
					// Spawn player at bed
					if (Game.Players[i].OverMapCharacter != null)
					{
						// Players stack upward by 30 per index; player 2 lands at spawn - (0, 60).
						if (pubBedrest == 1)
							Game.Players[i].OverMapCharacter.Position = DeathScreen.PubSpawnPos - new Vector2f(0, 30 * i);
						else
							Game.Players[i].OverMapCharacter.Position = DeathScreen.ChurchSpawnPos - new Vector2f(0, 30 * i);
					}

					// Dec all money > per lost health multiplier
					if (Game.LocalMultiplayer)
					{
						// Local multiplayer penalty per player. BaseDefence takes a flat 400,
						// scaled by buff 6 to 200 and buff 7 to 100; buff 8 skips it.
						float moneyLost = 1;

						if (Game.Level.Mode == GameMode.BaseDefence)
						{
							// Survivalist: 
							// No cash > Reduced cash > Low cash
							if (Game.Players[i].HatBuff == 6)
								moneyLost = 0.5f;
							else if (Game.Players[i].HatBuff == 7)
								moneyLost = 0.25f;
							// No cash
							else if (Game.Players[i].HatBuff == 8)
								moneyLost = 0;

							if (moneyLost > 0)
								Game.Players[i].MoneyDec((int)(400 * moneyLost));

						}
						else if (Game.Players[i].HatBuff != 8)
						{
							// Outside BaseDefence: all money earned this round plus a share of
							// earlier money. Money 1000 with 200 this round loses 200 + 800·0.1 =
							// 280. With buff 8, half of this round is lost: 155 becomes 77.
							moneyLost = 0.1f;

							// Show no cash loss
							if (Game.Players[i].HatBuff == 6)
								moneyLost = 0.05f;
							// Show reduced cash loss
							else if (Game.Players[i].HatBuff == 7)
								moneyLost = 0.02f;

							// Lose all cash made this round + stuff > lost health mul
							Game.Players[i].MoneyDec(Game.Players[i].MoneyThisRound + (int)(Math.Max((Game.Players[i].Money - Game.Players[i].MoneyThisRound) * moneyLost, 0)));
						}
						else
						{
							// Show low cash (lose 50%)
							Game.Players[i].MoneyDec((int)Math.Floor(Game.Players[i].MoneyThisRound * 0.5f));
						}

						Game.HUD.UpdatePlayersMoney(i);
					}

				}

				// Single player
				if (!Game.LocalMultiplayer)
				{
					// Lose all cash made this round + stuff > lost health mul
					if (Game.Level.Mode == GameMode.BaseDefence)
					{
						// Same rules for the single local player, but buffs 6 and 7 use 0.08 and
						// 0.04 here instead of 0.05 and 0.02.
						float moneyLost = 1;

						// Survivalist: 
						// No cash > Reduced cash > Low cash
						if (Game.Player.HatBuff == 6)
							moneyLost = 0.5f;
						else if (Game.Player.HatBuff == 7)
							moneyLost = 0.25f;
						// No cash
						else if (Game.Player.HatBuff == 8)
							moneyLost = 0;

						if (moneyLost > 0)
							Game.Player.MoneyDec((int)(400 * moneyLost));
					}
					else if(Game.Player.HatBuff != 8)
					{
						float moneyLost = 0.1f;

						// Show no cash loss
						if (Game.Player.HatBuff == 6)
							moneyLost = 0.08f;
						// Show reduced cash loss
						else if (Game.Player.HatBuff == 7)
							moneyLost = 0.04f;

						Game.Player.MoneyDec(Game.Player.MoneyThisRound + (int)(Math.Max((Game.Player.Money - Game.Player.MoneyThisRound) * moneyLost, 0)));
					}
					else
					{
						// Show low cash (lose 50%)
						Game.Player.MoneyDec((int)Math.Floor(Game.Player.MoneyThisRound * 0.5f));
					}

					Game.HUD.UpdatePlayersMoney(0);
				}

				// Save posits
				if (Game.OverworldLevel != null && Game.Player.OverMapCharacter != null)
					(Game.OverworldLevel as OverMap).LastPlayerPos = Game.Player.OverMapCharacter.Position;

				// Marks which bed the player woke in, in the save progress.
				if (pubBedrest == 1)
					Game.Player.SaveData.Progress.FightOutOfPub = true;
				else
					Game.Player.SaveData.Progress.FightOutOfChurch = true;

				// Survivalist
				if(Game.IsServer && Game.Level.Mode == GameMode.BaseDefence && (Game.Level as BaseDefenceLevel).WaveSpawner != null)
				{
					// On the BaseDefence server, the wave bar is removed and Wave and LastWaveBeat
					// go back one step, never below zero. Time goes back 60, clamped at 0: a start
					// of 150 becomes 90, and 45 becomes 0.
					if((Game.Level as BaseDefenceLevel).WaveSpawner.WaveBar != null)
						(Game.Level as BaseDefenceLevel).WaveSpawner.WaveBar.Deinit();

					float newWaveStart = Math.Max((Game.Level as BaseDefenceLevel).WaveSpawner.CurrentWaveStartTime - 60, 0);

					if ((Game.Level as BaseDefenceLevel).WaveSpawner.Wave > 0)
						(Game.Level as BaseDefenceLevel).WaveSpawner.Wave--;

					if ((Game.Level as BaseDefenceLevel).WaveSpawner.LastWaveBeat > 0)
						(Game.Level as BaseDefenceLevel).WaveSpawner.LastWaveBeat--;

					(Game.Level as BaseDefenceLevel).WaveSpawner.CurrentTime = newWaveStart;
					(Game.Level as BaseDefenceLevel).WaveSpawner.CurrentWaveStartTime = newWaveStart;
				}

				// Setting Game.DeathScreen also stops this block from running again, through the
				// null check in the condition.
				Game.DeathScreen = new DeathScreen(Game, Game.IsServer);
				Game.Layer_GUI.AddChild(Game.DeathScreen, true, true);


				if(PlayerNo >= 0 && Game.Players[PlayerNo] != null)
				{
					// Level 2 is stored for the pub and 1 for the church, then the game is saved.
					Game.Players[PlayerNo].SaveData.LastLevel = (pubBedrest == 1) ? 2 : 1;
					Game.Save.SaveGame(Game.Players[PlayerNo]);
				}

				Game.Players[PlayerNo].Stats.Deaths++;

				// Hat index 6 and its achievement unlock once the death count reaches 20.
				if (IsPlayer() && Game.Players[PlayerNo].Stats.Deaths >= 20 && !Game.Players[PlayerNo].SaveData.HatUnlocks[6])
				{
					Game.Players[PlayerNo].SaveData.HatUnlocks[6] = true;

					if (Game.SteamworksEnabled)
					{
						Steamworks.SteamUserStats.SetAchievement("UNLOCK_TALLTOPHAT");
						Steamworks.SteamUserStats.StoreStats();
					}
				}

				// Steamworks stats
				if (IsPlayer() && Game.SteamworksEnabled)
				{
					// Each stat is incremented only if its read succeeds. The first matching
					// source type wins, so an acid kill by a Zombie counts as a zombie death.
					int data;

					if (Steamworks.SteamUserStats.GetStat("deaths", out data))
						Steamworks.SteamUserStats.SetStat("deaths", data + 1);

					if (Game.Player.OverMapCharacter != null)
					{
						int zoneId = (Game.OverworldLevel as OverMap).GetZoneID(Game.Player.OverMapCharacter.Position);

						if (Steamworks.SteamUserStats.GetStat("deaths_zone_" + zoneId, out data))
							Steamworks.SteamUserStats.SetStat("deaths_zone_" + zoneId, data + 1);
					}

					if (sourceObject != null)
					{
						if (sourceObject is Zombie)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_zombie", out data))
								Steamworks.SteamUserStats.SetStat("deaths_zombie", data + 1);
						}
						else if (sourceObject is ZombieChicken)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_chicken", out data))
								Steamworks.SteamUserStats.SetStat("deaths_chicken", data + 1);
						}
						else if (sourceObject is Maggot)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_maggot", out data))
								Steamworks.SteamUserStats.SetStat("deaths_maggot", data + 1);
						}
						else if (sourceObject is Hugger)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_hugger", out data))
								Steamworks.SteamUserStats.SetStat("deaths_hugger", data + 1);
						}
						else if (sourceObject is Crusher)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_crusher", out data))
								Steamworks.SteamUserStats.SetStat("deaths_crusher", data + 1);
						}
						else if (damageType == DamageType.ACID)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_spitter", out data))
								Steamworks.SteamUserStats.SetStat("deaths_spitter", data + 1);
						}
						else if (sourceObject is Bat)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_bat", out data))
								Steamworks.SteamUserStats.SetStat("deaths_bat", data + 1);
						}
						else if (sourceObject is MacheteSlinger)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_macheteSlinger", out data))
								Steamworks.SteamUserStats.SetStat("deaths_macheteSlinger", data + 1);
						}
						else if (sourceObject is Fisherman)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_fisherman", out data))
								Steamworks.SteamUserStats.SetStat("deaths_fisherman", data + 1);
						}
						else if (sourceObject is FatBoss)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_glutton", out data))
								Steamworks.SteamUserStats.SetStat("deaths_glutton", data + 1);
						}
						else if (sourceObject is Goliath)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_goliath", out data))
								Steamworks.SteamUserStats.SetStat("deaths_goliath", data + 1);
						}
						else if (sourceObject is Surgeon)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_surgeon", out data))
								Steamworks.SteamUserStats.SetStat("deaths_surgeon", data + 1);
						}
						else if (sourceObject is ZombieModded)
						{
							if (Steamworks.SteamUserStats.GetStat("deaths_zombieMod", out data))
								Steamworks.SteamUserStats.SetStat("deaths_zombieMod", data + 1);
						}
					}
				}
			}

			// Update kill count
			if (sourceObject is Character)
				((Character)sourceObject).OnKilledCharacter(this, damageType);

			// On death
			base.OnDeath(sourceObject, damageType);

			// Explode!
			if (damageType == DamageType.EXPLODE)
			{
				// Kill credit and base death have already run. The explosion burst goes on the
				// objects layer with tint 255 whatever BloodTint is, and the character is then
				// removed from its parent at once.
				int bloodAmount = Utils.RandomInt(6, 18);
					
				if(Game.Config.BloodAmount != 100)
					bloodAmount = (int)Math.Max(bloodAmount * (Game.Config.BloodAmount / 100f), 1);

				Vector2f p = new Vector2f(X, Y + 10);

				Particle.Explosion(p, bloodAmount, Game.Layer_Objects, Game, ObjectSpawnType.Blood_Chunk, Y, 
					new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, 600), 500f, true, false, 0, false, true, ObjectSpawnType.Blood_Decal, false, 0, -1, -1, 100, 255, 1, true, false, null, null);

				Audio.PlayRandomSound(Assets.Sounds_Splat, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera));

				if (Parent != null)
					Parent.RemoveChild(this);
			}
		}

		// Checks if all players and AIPlayers are dead
		bool AllPlayersDead()
		{
			// Null slots and players without a character count as dead; an empty list returns
			// true.
			for (int i = 0; i < Game.Players.Count; i++)
			{
				if (Game.Players[i] != null && Game.Players[i].Character != null && !Game.Players[i].Character.IsDead())
					return false;
			}

			return true;
		}

		// Update kill count
		public virtual void OnKilledCharacter(Character character, uint damageType = DamageType.UNKNOWN)
		{
			
		}

		// --- Collision handling ---
		public override void HitEntity(CollisionEntity entity)
		{
			// The AI sees each collision after base handling.
			base.HitEntity(entity);

			// Handle hit for AI
			if (AI != null)
				AI.HitEntity(entity);
		}

		// --- Moving state ---
		public bool CanMove = true;
		/// <summary>
		/// CanMove gates every movement and IsMoving check; CanControl gates input in Controls and
		/// the stick poll.
		/// </summary>
		public bool CanMoveVertically = true;

		public bool TurnAroundOnMove = false;
		public bool CanControl = true;

		/// <summary>
		/// Written by Controls, the stick poll, the AI, UnpackUpdate and RestoreMovingState, and
		/// read by Update and the movement queries.
		/// </summary>
		public bool MoveLeft = false;
		public bool MoveRight = false;
		public bool MoveUp = false;
		public bool MoveDown = false;
		public bool MoveAxis = false;
		bool MoveAxisPrev = false;

		// --- Return moving state ---
		public override bool IsMoving()
		{
			// XOR makes opposite flags cancel. Left and Right alone give false; adding Up gives
			// true.
			return (CanMove && (((MoveLeft ^ MoveRight)) || ((MoveUp ^ MoveDown))));
		}

		public override bool IsMovingHorizontally()
		{
			return (CanMove && ((MoveLeft ^ MoveRight)));
		}

		public override bool IsMovingVertically()
		{
			return (CanMove && ((MoveUp ^ MoveDown)));
		}

		public bool IsTryingToMove()
		{
			// Plain OR with no CanMove check, so held opposite keys and stick-only input still
			// count; PackUpdate uses this to decide whether to send flags.
			return (MoveLeft || MoveRight || MoveUp || MoveDown || MoveAxis);
		}

		// Stop moving
		public virtual void StopMoving()
		{
			// Velocity and MoveAxisPrev are not touched.
			MoveLeft = false;
			MoveRight = false;
			MoveUp = false;
			MoveDown = false;

			MoveAxis = false;
		}

		public bool SaveMoveLeft = false;
		public bool SaveMoveRight = false;
		public bool SaveMoveUp = false;
		public bool SaveMoveDown = false;

		/// <summary>
		/// MoveAxis is not part of the saved state.
		/// </summary>
		public void SaveMovingState()
		{
			SaveMoveLeft = MoveLeft;
			SaveMoveRight = MoveRight;
			SaveMoveUp = MoveUp;
			SaveMoveDown = MoveDown;
		}

		public void RestoreMovingState()
		{
			MoveLeft = SaveMoveLeft;
			MoveRight = SaveMoveRight;
			MoveUp = SaveMoveUp;
			MoveDown = SaveMoveDown;
		}

		// Halt attack immediately
		public virtual void StopAttacking()
		{
			Attack = false;
			Attacking = false;
		}

		// --- AI ---
		public ArtificialIntelligence AI;

		/// <summary>
		/// A non-null AI is stored and initialised with this character; null deinitialises and
		/// drops the current AI.
		/// </summary>
		public virtual void SetAI(ArtificialIntelligence ai)
		{
			// Set
			if (ai != null)
			{
				AI = ai;
				AI.Init(this);
			}
			// Unset
			else if (AI != null)
			{
				AI.Deinit();
				AI = null;
			}
		}

		public virtual void SetDefaultAI()
		{
			SetAI(new ArtificialIntelligence(Game));
		}

		public bool IsPlayer()
		{
			return Player;
		}

		public Player GetPlayer()
		{
			// Returns null for -1 and otherwise indexes Game.Players directly.
			return (PlayerNo == -1 ? null : Game.Players[PlayerNo]);
		}

		public virtual SaveData GetSaveData()
		{
			return (PlayerNo == -1 ? null : Game.Players[PlayerNo].SaveData);
		}
	

		void OnNewWindow(object sender, EventArgs e)
		{
			// Handlers were attached to the previous Game.Window object, so keyboard and mouse
			// input is re-hooked on the new one.
			if (!Player)
				return;

			AddWindowInputEvents();
		}

		void AddWindowInputEvents()
		{
			if (PlayerNo == -1 || PlayerNo >= Game.Players.Count)
				return;

			// Keyboard and Joypad1_Keyboard players get keyboard and mouse handlers, and
			// UseKeyboard is set, which the stick poll in Update checks.
			if (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard)
			{
				Game.Window.KeyReleased += OnKeyReleased;
				Game.Window.KeyPressed += OnKeyPressed;

				Game.Window.MouseButtonPressed += OnMouseButtonPressed;
				Game.Window.MouseButtonReleased += OnMouseButtonReleased;

				UseKeyboard = true;
			}
		}

		protected virtual void OnJoystickButtonPressed(object sender, Controller.JoyButtonEventArgs e = null)
		{
			// Joystick events are shared by all characters, so each one acts only on its own
			// player's joystick id.
			if (PlayerNo != -1 && PlayerNo < Game.Players.Count && Game.Players[PlayerNo] != null && e.JoystickId == Game.Players[PlayerNo].JoystickId)
				Controls(e.InputCode, true);
		}

		protected virtual void OnJoystickButtonReleased(object sender, Controller.JoyButtonEventArgs e = null)
		{
			if (PlayerNo != -1 && PlayerNo < Game.Players.Count && Game.Players[PlayerNo] != null && e.JoystickId == Game.Players[PlayerNo].JoystickId)
				Controls(e.InputCode, false);
		}

		protected virtual void OnJoystickDownStateChange(object sender, Controller.JoyAxisDownStateChangeEventArgs e = null)
		{
			if (PlayerNo != -1 && PlayerNo < Game.Players.Count && Game.Players[PlayerNo] != null && e.JoystickId == Game.Players[PlayerNo].JoystickId)
				Controls(e.InputCode, e.Down);
		}

		protected virtual void OnKeyPressed(object sender, KeyEventArgs e = null)
		{
			// Keys are ignored while chat captures the keyboard.
			if (Game.HUD != null && Game.HUD.Chat.CapturingKeyboard)
				return;

			// Any key press switches movement back to the flag-based velocity path.
			DefaultVelocityApplication = true;

			Controls(e.Code, true);
		}

		protected virtual void OnKeyReleased(object sender, KeyEventArgs e = null)
		{
			if (Game.HUD != null && Game.HUD.Chat.CapturingKeyboard)
				return;

			Controls(e.Code, false);
		}

		public bool UseController = false;
		public bool UseKeyboard = false;

		protected virtual void Controls(object key, bool value)
		{
			// key may be a keyboard key, a mouse button or a joystick input code; Config.IsControl
			// matches it against the bindings. Local multiplayer uses PlayerNo's binding set, and
			// every other mode uses set 0.
			if (PlayerNo == -1 || !CanControl)
				return;

			// --- Menu ---
			if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? PlayerNo : 0].Control_Menu))
			{
				// The menu opens on release, only for player 0 or in online play, and only when no
				// pause menu or perk shop is open. Online play does not pause; it stops movement
				// and takes control from Rupert instead.
				if (PlayerNo == 0 || Game.Multiplayer)
				{
					if (!value && Game.Running && Game.PauseMenu == null && Game.PerkShop == null)
					{
						if (Game.Multiplayer)
						{
							// Disable control while paused
							if (this is Rupert)
								CanControl = false;

							StopMoving();
						}
						else
							Game.Pause();

						Game.PauseMenu = new PauseMenu(Game);

						if (Game.HUD != null)
						{
							// Unselect current weapon
							Game.HUD.UnselectInventory();

							// Disable hud unless a menu overlays it
							Game.HUD.ComponentsEnabled = false;
						}

						Game.Layer_GUI2.AddChild(Game.PauseMenu, true, true);
					}
				}
			}
			// --- Other ---
			else
			{
				// While paused or not running, movement presses are ignored, while releases still
				// clear the flags. StopMoving is used to avoid stuck flags.
				if ((!Game.Running || Game.PauseMenu != null) && value)
					return;

				// -- Movement --
				// Left
				if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? PlayerNo : 0].Control_MoveLeft))
					MoveLeft = value;

				// Right
				if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? PlayerNo : 0].Control_MoveRight))
					MoveRight = value;

				// Up
				if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? PlayerNo : 0].Control_MoveUp))
					MoveUp = value;

				// Down
				if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? PlayerNo : 0].Control_MoveDown))
					MoveDown = value;
			}
		}

		protected virtual void OnMouseButtonPressed(object sender, MouseButtonEventArgs e = null)
		{
			// Mouse buttons go through the same bindings as keys.
			Controls(e.Button, true);
		}

		protected virtual void OnMouseButtonReleased(object sender, MouseButtonEventArgs e = null)
		{
			Controls(e.Button, false);
		}

		// - Network -
		public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
		{
			// Reads must match what KnockBack wrote: a pushed flag, then velocity X and Y, then
			// the animation and multiplier flags.
			base.OnNetworkObjectEvent(eventID, args);

			// Knock back - Server accuracy always
			if (eventID == NET_KNOCKBACK)
			{
				if (args.ReadBoolean())
				{
					// The server velocity is adopted directly. KnockBack's body runs only on the
					// server, so on a client the following call has no further effect.
					Vector2f prev = Velocity;

					Velocity = new Vector2f(args.ReadFloat(), args.ReadFloat());

					KnockBack(Velocity - prev, args.ReadBoolean(), args.ReadBoolean());
				}
			}
		}

		/// <summary>
		/// On the sender, the last position packed; on the receiver, the last position received. A
		/// zero vector means none.
		/// </summary>
		public Vector2f RemotePosition;
		public bool InterpolateNetworkPos = true;
		public bool SnapNetworkPos = true;
		/// <summary>
		/// A gap at or beyond this distance on either axis snaps instead of interpolating.
		/// </summary>
		protected float RemotePositionSnapDist = 400;
		public bool IgnoreUnpackNetworkMovement = false;

		public override void PackUpdate(NetBuffer buffer)
		{
			// Layout: a position flag with optional X and Y, a moving flag with five optional
			// movement flags, then a facing flag. UnpackUpdate reads in the same order. Position
			// is sent only when it changed since the last pack.
			base.PackUpdate(buffer);

			// Position
			bool useNetPosition = (Position != RemotePosition);

			buffer.Write(useNetPosition);

			if (useNetPosition)
			{
				buffer.Write(Position.X);
				buffer.Write(Position.Y);
				
				// For interpolation
				RemotePosition = Position;
			}

			// Movement state - Only sent when client needs to show visual
			bool isMoving = IsTryingToMove();
			// When no flag is set, the five flags are omitted and the reader clears them.
			buffer.Write(isMoving);

			if (isMoving)
			{
				buffer.Write(MoveLeft);
				buffer.Write(MoveRight);
				buffer.Write(MoveUp);
				buffer.Write(MoveDown);
				buffer.Write(MoveAxis);
			}

			// Direction - Finite number
			buffer.Write((ScaleX < 0));
		}

		public override bool UnpackUpdate(NetBuffer buffer)
		{
			// Stops if base unpacking fails. When movement is ignored, the same fields are still
			// read and discarded so the buffer stays aligned.
			if (!base.UnpackUpdate(buffer))
				return false;
			else if (IgnoreUnpackNetworkMovement)
			{
				// To ignore movement input

				// 1. Position
				if (buffer.ReadBoolean())
				{
					buffer.ReadFloat();
					buffer.ReadFloat();
				}

				if (buffer.ReadBoolean())
				{
					buffer.ReadBoolean();
					buffer.ReadBoolean();
					buffer.ReadBoolean();
					buffer.ReadBoolean();
					buffer.ReadBoolean();
				}

				buffer.ReadBoolean();

				return true;
			}

			// Position
			bool posUpdate = buffer.ReadBoolean();

			if (posUpdate)
			{
				Vector2f p = new Vector2f(buffer.ReadFloat(), buffer.ReadFloat());

				// A received zero vector is treated as no update; setting RemotePosition to the
				// current position halts interpolation.
				if (p == new Vector2f())
					RemotePosition = Position;
				else
				{
					RemotePosition = p;

					// For interpolation
					if (InterpolateNetworkPos)
					{
						// Set
						if (SnapNetworkPos && (Math.Abs(RemotePosition.X - Position.X) >= RemotePositionSnapDist || Math.Abs(RemotePosition.Y - Position.Y) >= RemotePositionSnapDist))
							Position = RemotePosition;
					}
				}
			}


			// Traction state - Only read when client needs to show visual
			if (buffer.ReadBoolean())
			{
				MoveLeft = buffer.ReadBoolean();
				MoveRight = buffer.ReadBoolean();
				MoveUp = buffer.ReadBoolean();
				MoveDown = buffer.ReadBoolean();
				MoveAxis = buffer.ReadBoolean();
			}
			else
			{
				MoveLeft = false;
				MoveRight = false;
				MoveUp = false;
				MoveDown = false;
				MoveAxis = false;
			}

			// Direction
			ScaleX = buffer.ReadBoolean() ? -1 : 1;

			return true;
		}

		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			// Layout: X, Y, HealthMax, Health, model frame byte, anim playing flag, anim frame
			// byte, DefaultVelocityApplication, IgnoreEntityCollision, MainBoss, and the icon byte
			// if MainBoss.
			base.PackUpdateSpawn(buffer);

			// Pos
			buffer.Write(Position.X);
			buffer.Write(Position.Y);

			// Max HP
			buffer.Write(HealthMax);
			buffer.Write(Health);

			// Animation frame [sync it for those who don't play the entire death animation]
			buffer.Write((byte)Model.CurrentFrame);

			// isPlaying
			buffer.Write((bool)Model.Anim.Playing);
			buffer.Write((byte)Model.Anim.CurrentFrame);

			// Local game loop stuff
			buffer.Write(DefaultVelocityApplication);

			buffer.Write(IgnoreEntityCollision);

			// Boss Health Bar
			buffer.Write(MainBoss);
			if (MainBoss)
				buffer.Write((byte)MainBossIcon);
		}

		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);

			// Setting both fields leaves interpolation no gap to close at spawn.
			RemotePosition = new Vector2f(buffer.ReadFloat(), buffer.ReadFloat());

			Position = RemotePosition;

			// Max HP
			HealthMax = buffer.ReadUInt32();
			Health = buffer.ReadUInt32();

			// Animation frame
			Model.GotoAndStop((int)buffer.ReadByte());

			// isPlaying
			bool estimatePlaying = buffer.ReadBoolean();
			int playAnimFrameNo = buffer.ReadByte();

			if (estimatePlaying)
				Model.Anim.GotoAndPlay(playAnimFrameNo);
			else
				Model.Anim.GotoAndStop(playAnimFrameNo);

			// Local game loop stuff
			DefaultVelocityApplication = buffer.ReadBoolean();
			IgnoreEntityCollision = buffer.ReadBoolean();

			// Boss Health Bar
			MainBoss = buffer.ReadBoolean();
			if (MainBoss)
				MainBossIcon = buffer.ReadByte();
		}
	}
}
