/*
 * Runs the Machete Slinger's animation callback, firing sounds, spawns, damage and rewards when
 * the model's outer frame (which clip is showing) and the clip's inner frame reach set values.
 * Alive, outer frame 4 spews bats and the attack clip deals the spike hit on inner frame 19. Dead,
 * outer frame 5 pops the head off and then switches to frame 6, and frame 7 plays the finishing
 * move, hands control back to the finishing character and grants the kill rewards. The shared
 * PlaySFXThisFrame flag stops a sound repeating when the callback sees the same inner frame twice
 * in a row.
 */
using System;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Objects.Pickups;

namespace TALBETRA.Entities.Characters
{
	partial class MacheteSlinger : Boss
	{
		public override void AnimationUpdate(object sender, EventArgs e)
		{
			base.AnimationUpdate(sender, e);

			if (IsDead())
			{
				if (Model.CurrentFrame == 5)
				{
					// Head goes flying off
					if (Model.Anim.CurrentFrame == 9 && !HeadPoppedOff)
					{
						// Set before anything else so the head is launched only once, even if
						// inner frame 9 is seen again.
						HeadPoppedOff = true;

						if (Game.IsServer)
						{
							// The X velocity range is picked by facing: with ScaleX 1 the head
							// gets -900 to -600, otherwise 600 to 900. Only the server spawns it,
							// and the spawn is flagged to sync over the network.
							Particle p = Particle.SpawnParticle(Position + new Vector2f(-8.3f, -225.3f), Game.Layer_Objects, Game, ObjectSpawnType.Character_MacheteSlinger_Head, Position.Y, new MinMax(-40, 40), new MinMax(-1800, -1200), ScaleX == 1 ? new MinMax(-900, -600) : new MinMax(600, 900), 500, true, Game.Level.Mode == Levels.GameMode.BaseDefence, -1, true, false, ObjectSpawnType.Invalid, Game.Config.GibShadows, 0, -1, -1, 100, 255, 1, true, ScaleX == -1);
							p.RemoveOnHitGround = false;
						}

						DeathSpewSound?.Stop();
						DeathSpewSound = null;

						Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, 1.1f, 1.4f);
						Audio.PlaySound("splat/sfx_splat_3.ogg", volume: 1.3f, pitch: 1.2f);
						Bleed(DamageType.INSTANT_DEATH, (Position + new Vector2f(-8.3f,-225.3f)));
					}
					else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
					{
						Model.SetFrame(6);

						// Only runs just after the switch to frame 6, so the finish-him text node
						// is set to ScaleX -1 when the boss faces left.
						if (ScaleX == -1 && Model.CurrentFrame == 6)
							((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = -1;
					}
				}
				else if (Model.CurrentFrame == 7)
				{
					if (Model.Anim.CurrentFrame == 42)
					{
						Audio.PlaySound(Assets.Music_Boss_FinishHimHit, type: 1);
						Audio.PlaySound("weapons/melee/sfx_sharp_hit_3.ogg", volume: 1.25f, pitch: 0.9f);
					}
					else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames && FinishingChar != null)
					{
						// Holds the clip on its last frame; clearing FinishingChar below keeps
						// this block from running again.
						Model.Anim.GotoAndStop(Model.Anim.TotalFrames);
						FinishingChar.Model.Anim.GotoAndPlay(1);

						FinishingChar.Visible = true;
						FinishingChar.CanControl = true;
						FinishingChar.CanTakeDamage = true;
						FinishingChar.CanMove = true;
						FinishingChar = null;

						if (MainBoss && Game.Level.Mode == Levels.GameMode.BaseDefence)
						{
							// Spawn treasure chest!
							Particle.SpawnParticle(new Vector2f(X, Y), Game.Layer_Objects, Game, ObjectSpawnType.Object_TreasureChest, Y, new MinMax(0), new MinMax(-1200, -1000), Utils.RandomInt(0, 1) == 0 ? new MinMax(-700, -600) : new MinMax(600, 700), 500, false, false, modelFrame: -1, syncOverNetwork: true, decalOnHitGround: false, decal: ObjectSpawnType.Invalid, shadow: true);
						}
						else if (MainBoss)
						{
							// A plain main-boss kill outside base defence restores roaming music
							// and grants the one-time rewards below.
							Audio.PlayMusic(TALBETRA.Assets.Music_RoamRandom(), 0, true, true, 1f, 0.6f, true);

							if (Game.OverworldLevel != null)
							{
								(Game.OverworldLevel as TALBETRA.Levels.OverMap).Farmhouse.GotoAndStop(2);
							}

							if (Game.IsServer)
							{
								MeleeWeaponPickup wp = new MeleeWeaponPickup(Game);
								wp.SetType(7, false);
								wp.Position = Position + new Vector2f(0, 2);
								Game.Layer_Objects.AddChild(wp, true, true);

								Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_MeleeWeapon, wp);
							}

							for (int i = 0; i < Game.Players.Count; ++i)
							{
								// Players without save data are skipped, so no progress or perks
								// are written for them.
								if (Game.Players[i]?.SaveData == null)
									continue;

								Game.Players[i].Progress.KilledMacheteSlinger = true;
								Game.Players[i].Progress.KilledMacheteSlingerAtDiff = Game.DifficutlyLowestThisLevel;

								int bossKills = Game.Players[i].Progress.BossKillCount();

								// p4_1 is set for every player with save data, and each higher
								// perk needs that many boss kills: with bossKills 3, p4_1 to p4_3
								// are set and p4_4 is not.
								Game.Players[i].Perks.p4_1 = true; // 1 boss kill
								if (bossKills >= 2)
									Game.Players[i].Perks.p4_2 = true; // 2 boss kills
								if (bossKills >= 3)
									Game.Players[i].Perks.p4_3 = true; // 3 boss kills
								if (bossKills >= 4)
									Game.Players[i].Perks.p4_4 = true; // 4 boss kills
							}

							Game.AIManager.KilledBoss(ObjectSpawnType.Character_MacheteSlinger, Position);

							DropHeart();

							if (Game.SteamworksEnabled)
							{
								Steamworks.SteamUserStats.SetAchievement("BOSS_MACHETESLINGER");
								Steamworks.SteamUserStats.StoreStats();
							}
						}
					}
					else if (FinishingChar is Rupert)
					{
						// Keeps Rupert on the body node while the clip plays; the node's X is
						// multiplied by ScaleX so the offset mirrors with the boss's facing.
						FinishingChar.Position = new Vector2f(X + Model.Anim.GetNode("body").PositionTransformed().X * ScaleX, Y + 3);
						UpdatePlayerNodes("");
					}

					// Sounds fire on inner frames 60 and 84, with lower pitches on 84; the flag
					// check stops a repeat if the same frame is seen twice.
					if (!PlaySFXThisFrame && (Model.Anim.CurrentFrame == 60 || Model.Anim.CurrentFrame == 84))
					{
						Audio.PlaySound("weapons/melee/sfx_melee_hit_2.ogg",
							volume: 0.5f, pitch: Model.Anim.CurrentFrame == 60 ? 0.8f : 0.7f);
						Audio.PlaySound(Model.Anim.CurrentFrame == 60 ? "splat/sfx_splat_1.ogg" : "splat/sfx_splat_4.ogg",
							volume: 0.3f, pitch: Model.Anim.CurrentFrame == 60 ? 1.4f : 1.3f);
					}

					PlaySFXThisFrame = Model.Anim.CurrentFrame == 60 || Model.Anim.CurrentFrame == 84;
				}
			}
			else
			{
				// Spewing bats
				if (Model.CurrentFrame == 4)
				{
					if (Model.Anim.CurrentFrame == 7 && !PlaySFXThisFrame)
						Audio.PlaySound("voice/macheteSlinger/spew.ogg", 3, 1);

					// Stores whether this call was on frame 7, so the spew sound plays only on
					// entering that frame.
					PlaySFXThisFrame = Model.Anim.CurrentFrame == 7;

					// From 25 to 65 this fires when (frame - 26) is even, so on 26, 28 and so on
					// up to 64; on frame 25, C# gives -1 % 2 == -1, so it does not fire.
					if (Model.Anim.CurrentFrame >= 25 && Model.Anim.CurrentFrame <= 65 && (Model.Anim.CurrentFrame - 26) % 2 == 0)
						Audio.PlayRandomSound(Assets.Sounds_Blergh);

					// Spawn a bat
					if (Game.IsServer && Model.Anim.CurrentFrame >= 25 && Model.Anim.CurrentFrame <= 65 &&
						((HalfAmountOfBats && (((float)Health <= FleeAtDamage && (Model.Anim.CurrentFrame - 26) % 2 == 0) || (Model.Anim.CurrentFrame - 26) % 4 == 0)) ||
						(!HalfAmountOfBats && ((float)Health <= FleeAtDamage || (Model.Anim.CurrentFrame - 26) % 2 == 0))))
					{
						// At full rate with health above FleeAtDamage, bats spawn on frames 26 to
						// 64 in steps of 2, which is 20 bats. At or below FleeAtDamage, one spawns
						// on every frame from 25 to 65, which is 41. HalfAmountOfBats cuts these
						// to every fourth frame from 26, which is 10 bats, or every second frame,
						// which is 20.
						Bat b = Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Bat, position: Position, ignoreSpawnSound: true) as Bat;
						if (b.AI != null)
							b.AI.Target = null;
						b.BeingThrown = true;
						b.CanMove = false; // Stop the bat from doing anything while its flying
						b.IgnoreEntityCollision = true;
						// The bat is thrown with a random velocity of roughly ±1500 in X and ±1000
						// in Y.
						b.Velocity = new Vector2f(Utils.RandomInt(10, 3000) - 1500, Utils.RandomInt(10, 2000) - 1000);
					}
					// End spawning bats
					else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
					{
						SpewBats = false;
						// Resume control
						CanMove = true;
						Model.SetFrame(1);
						IgnoreEntityCollision = false;
						// Below the flee threshold, the boss runs once the spew ends.
						if ((float)Health <= FleeAtDamage)
							Running = true;
						SitTimerStart();
					}
				}
				else if (Attacking && (!SpewBats))
				{
					if (Model.Anim.CurrentFrame == 13 && !PlaySFXThisFrame)
					{
						Audio.PlaySound((Utils.RandomInt(0, 1) == 1 ? "voice/macheteSlinger/attack1.ogg" : "voice/macheteSlinger/attack2.ogg"),
							type: 3, volume: Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 0.7f, pitch: Utils.RandomInt(85, 95) / 100.0f);
					}
					else if (Model.Anim.CurrentFrame == 19)
					{
						// Spike kill
						bool hit = false;

						for (int i = 0; i < Game.Players.Count; ++i)
						{
							// The hit area is a box reaching 280 units sideways and 120 units up
							// or down from the boss.
							if (Game.Players[i]?.Character != null && Game.Players[i].Character.CanTakeDamage && Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) <= 120 && Math.Abs(Position.X - Game.Players[i].Character.Position.X) <= 280)
							{
								Game.Players[i].Character.Damage(AttackDamage, damageType: 0, sourceObject: this);
								hit = true;
							}
						}

						if (Game.Level.Mode == Levels.GameMode.BaseDefence)
						{
							for (int i = 0; i < Game.AISurvivors.Count; ++i)
							{
								if (Game.AISurvivors[i] != null && Game.AISurvivors[i].CanTakeDamage && Math.Abs(Position.Y - Game.AISurvivors[i].Position.Y) <= 120 && Math.Abs(Position.X - Game.AISurvivors[i].Position.X) <= 280)
								{
									Game.AISurvivors[i].Damage(AttackDamage, damageType: 0, sourceObject: this);
									hit = true;
								}
							}

							// Shockwave is on the left of the || so it is always called, even when
							// an earlier target was already hit.
							hit = Shockwave(new Vector2f()) || hit;
						}

						if (hit)
							Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp);
					}
					else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
					{
						// Attack end hands movement back; the model returns to idle only if no
						// further attack is queued.
						StopAttacking();
						// Resume control
						CanMove = true;

						// Just set to idle, we won't be doing anything else.
						if (!Attack)
							Model.SetFrame(1);
					}

					PlaySFXThisFrame = Model.Anim.CurrentFrame == 13;
				}
			}
		}
	}
}
