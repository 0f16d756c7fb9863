/*
 * Handles one character's input events, each a key or mouse button with a flag that is true on
 * press and false on release. The base handler runs first. In the church, pub and forest base
 * levels, a release event then goes through the perk shop and HUD item controls. Any event that is
 * not returned early then reaches the gameplay controls, which run only while CanControl is set.
 * Flags such as ShootHold, UseControlDown, UseControlRelease, CancelControlRelease and
 * UseControlDisableTemp carry state from a press to its later release.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using SFML.System;
using SFML.Window;
using SFML.Audio;
using SFML.Graphics;
using TALBETRA.Levels;
using TALBETRA.UI;
using TALBETRA.UI.Components;

namespace TALBETRA.Entities.Characters
{
	/// <summary>
	/// Playable character: Rupert.
	/// </summary>
	internal partial class Rupert : MeleeComboCharacter
	{
		protected override void Controls(object key, bool value)
		{
			// The base handler runs before every early return below, so it still sees events for
			// dead characters, for the Return key and for PlayerNo -1.
			base.Controls(key, value);

			if((Keyboard.Key)key == Keyboard.Key.Return || PlayerNo == -1)
				return;

			if(IsDead())
				return;

			// Hub controls react only to releases, and only in these three levels.
			if(!value && (this.Game.CurrentLevel == Game.LEVEL.CHURCH || this.Game.CurrentLevel == Game.LEVEL.PUB || this.Game.CurrentLevel == Game.LEVEL.BASE_DEFENCE_FOREST))
			{
				// While the hub shop is open, this character ignores all further input, gameplay
				// included.
				if(this.Game.HubShop != null)
					return;

				//Backpack perks menu
				if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_PerkShop))
				{
					// Opening the perk shop needs a running game. It disables the HUD components
					// and sets CanControl to false, so later events take the !CanControl branch
					// below until the shop gives control back.
					if(this.Game.PerkShop == null)
					{
						if(!this.Game.Running)
							return;
						this.Game.PerkShop = new PerkShop(this.Game, PlayerNo);
						this.Game.Layer_GUI2.AddChild(this.Game.PerkShop);
						this.Game.HUD.ComponentsEnabled = false;

						CanControl = false;
						StopMoving();
						StopAttacking();
						CanMove = true;
						Shoot = false;
					}
					else if(this.Game.Multiplayer || this.Game.PerkShop.PlayerNo == PlayerNo)
						this.Game.PerkShop.Close(false);

					// The toggle key always returns here, so it never reaches the gameplay
					// controls.
					return;
				}

				if(!this.Game.Running)
					return;

				//Items
				if(this.Game.CurrentLevel != Game.LEVEL.BASE_DEFENCE_FOREST)
				{
					// With local multiplayer each player uses their own bindings; otherwise the
					// bindings in slot 0 apply.
					if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_ItemLeft))
					{
						// With one player, or in Multiplayer, the shared HUD selection is used.
						// Otherwise this player's own HUD entry is used and selections pass the
						// player's joystick id.
						if(this.Game.Players.Count == 1 || this.Game.Multiplayer)
						{
							// When nothing is selected, the first left or right press reselects
							// the last used item instead of moving the selection.
							if(this.Game.HUD.Selection == null)
							{
								if(this.Game.HUD.LastUsedItem != null)
									this.Game.HUD.LastUsedItem.Select();
							}
							else
							{
								if(this.Game.HUD.Selection.ComponentLeft != null)
									this.Game.HUD.Selection.ComponentLeft.Select();
							}
						}
						else
						{
							if(this.Game.HUD.Players[PlayerNo].SelectedItem == null)
							{
								if(this.Game.HUD.Players[PlayerNo].LastUsedItem != null)
									this.Game.HUD.Players[PlayerNo].LastUsedItem.Select(this.Game.Players[PlayerNo].JoystickId);
							}
							else
							{
								if(this.Game.HUD.Players[PlayerNo].SelectedItem.ComponentLeft != null)
									this.Game.HUD.Players[PlayerNo].SelectedItem.ComponentLeft.Select(this.Game.Players[PlayerNo].JoystickId);
							}
						}
					}
					else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_ItemRight))
					{
						if(this.Game.Players.Count == 1 || this.Game.Multiplayer)
						{
							if(this.Game.HUD.Selection == null)
							{
								if(this.Game.HUD.LastUsedItem != null)
									this.Game.HUD.LastUsedItem.Select();
							}
							else
							{
								if(this.Game.HUD.Selection.ComponentRight != null)
									this.Game.HUD.Selection.ComponentRight.Select();
							}
						}
						else
						{
							if(this.Game.HUD.Players[PlayerNo].SelectedItem == null)
							{
								if(this.Game.HUD.Players[PlayerNo].LastUsedItem != null)
									this.Game.HUD.Players[PlayerNo].LastUsedItem.Select(this.Game.Players[PlayerNo].JoystickId);
							}
							else
							{
								if(this.Game.HUD.Players[PlayerNo].SelectedItem.ComponentRight != null)
									this.Game.HUD.Players[PlayerNo].SelectedItem.ComponentRight.Select(this.Game.Players[PlayerNo].JoystickId);
							}
						}
					}
					else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_ItemUse))
					{
						// If either of these two controller codes is down on this player's
						// joystick, the use press is ignored.
						if(this.Game.Controller.GetDownStatus(221, this.Game.Players[PlayerNo].JoystickId) || this.Game.Controller.GetDownStatus(220, this.Game.Players[PlayerNo].JoystickId))
							return;
						// If item use is bound to a different key than accept, a press with no
						// selection only reselects the last item and returns. If both share one
						// key, this step is skipped, and the same release also reaches the accept
						// handling under gameplay.
						if(!Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_AcceptUse))
						{
							if(this.Game.Players.Count == 1 || this.Game.Multiplayer)
							{
								if(this.Game.HUD.Selection == null)
								{
									if(this.Game.HUD.LastUsedItem != null)
										this.Game.HUD.LastUsedItem.Select();
									return;
								}
							}
							else
							{
								if(this.Game.HUD.Players[PlayerNo].SelectedItem == null)
								{
									if(this.Game.HUD.Players[PlayerNo].LastUsedItem != null)
										this.Game.HUD.Players[PlayerNo].LastUsedItem.Select(this.Game.Players[PlayerNo].JoystickId);
									return;
								}
							}
						}
						// The item is activated and recorded as last used before it is unselected.
						// Activation happens only when a selection exists.
						if((this.Game.Players.Count == 1 || this.Game.Multiplayer))
						{
							if(this.Game.HUD.Selection != null)
							{
								this.Game.HUD.Selection.Activate();
								this.Game.HUD.LastUsedItem = (Button)this.Game.HUD.Selection;
								this.Game.HUD.Selection.Unselect();
							}
						}
						else
						{
							if(this.Game.HUD.Players[PlayerNo].SelectedItem != null)
							{
								this.Game.HUD.Players[PlayerNo].SelectedItem.Activate(this.Game.Players[PlayerNo].JoystickId);
								this.Game.HUD.Players[PlayerNo].LastUsedItem = this.Game.HUD.Players[PlayerNo].SelectedItem;
								this.Game.HUD.Players[PlayerNo].SelectedItem.Unselect(this.Game.Players[PlayerNo].JoystickId);
							}
						}
					}
					else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Item1))
						ActivateItem(0);
					else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Item2))
						ActivateItem(1);
					else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Item3))
						ActivateItem(2);
					else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Item4))
						ActivateItem(3);
					else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Item5))
						ActivateItem(4);
				}
			}

			//Gameplay
			if(!this.Game.Running)
				return;

			// While control is off, the only effect is clearing the release latch when accept is
			// released.
			if(!CanControl)
			{
				if(UseControlRelease && !value && Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_AcceptUse))
					UseControlRelease = false;
			}
			else
			{
				//Build mode
				BuildMode?.Controls(key, value);

				// Build mode toggles on release, and only in the forest base level.
				if(this.Game.CurrentLevel == Game.LEVEL.BASE_DEFENCE_FOREST && !value && Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_BuildMode))
					ToggleBuildMode();

				//Character
				if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Shoot))
				{
					// Keys are ignored while chat captures the keyboard. ShootHold drops repeated
					// press events until a release arrives.
					if(this.Game.HUD.Chat.CapturingKeyboard || (ShootHold && value))
						return;

					//Fire guns
					if(value && (!Attack || !Attacking) && Model.CurrentFrame != 4 && !this.Game.Config.Editor && (!(key is Mouse.Button && (this.Game.CurrentLevel == Game.LEVEL.CHURCH || this.Game.CurrentLevel == Game.LEVEL.PUB)) || !this.Game.HUD.OverControl()))
					{
						Shoot = true;
						ShootHold = true;
					}
					else if(!value)
					{
						Shoot = false;
						ShootHold = false;
					}

					// The mounted gun follows the raw press state, even when the checks above
					// refused to shoot.
					if(UsingMountedGun)
						MountedGun.Firing = value;
				}
				else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_AcceptUse))
				{
					//Disable (consume key press)
					if(UseControlDisableTemp)
					{
						UseControlDisableTemp = false;

						UseControlDown = false;
						UseControlRelease = false;

						return;
					}

					//Revive nearby Rupert
					bool rupertRevived = false;

					// Reviving needs the character to be able to move, be visible and not be in
					// surfing mode.
					if(CanMove && this.Game.Level.Mode != GameMode.Surfing && Visible)
					{
						//Players
						if(this.Game.Players.Count > 1)
						{
							for(int i = 0; i < this.Game.Players.Count; i++)
							{
								// The first other dead, visible player within 100 units who is not
								// in the hug death frame is revived. The break limits this to one
								// player per press.
								if(this.Game.Players[i] != null && this.Game.Players[i].Character != null && this.Game.Players[i].Character != this && this.Game.Players[i].Character.IsDead() && this.Game.Players[i].Character.Visible && this.Game.Players[i].Character.Model.CurrentFrame != ANIM_HUGGER_HUG_DEATH)
								{
									if(Utils.Distance(Position, this.Game.Players[i].Character.Position) <= 100)
									{
										(this.Game.Players[i].Character as Rupert).Revive(PlayerNo);
										ToggleAimline(false);

										rupertRevived = true;

										//Turn off inputs
										UseControlDown = false;
										UseControlRelease = false;

										break;
									}
								}
							}
						}

						//AIs
						if(this.Game.Level.Mode == GameMode.BaseDefence && this.Game.AISurvivorCount > 0 && (GetPlayer()?.SaveData?.BuildUpgrades?.bu20 ?? false))
						{
							for(int i = 0; i < this.Game.AISurvivors.Count; i++)
							{
								if(this.Game.AISurvivors[i] is Rupert && this.Game.AISurvivors[i].IsDead() && this.Game.AISurvivors[i].Visible && this.Game.AISurvivors[i].Model.CurrentFrame != ANIM_HUGGER_HUG_DEATH)
								{
									if(Utils.Distance(Position, this.Game.AISurvivors[i].Position) <= 100)
									{
										(this.Game.AISurvivors[i] as Rupert).Revive(PlayerNo);
										ToggleAimline(false);

										rupertRevived = true;

										//Turn off inputs
										UseControlDown = false;
										UseControlRelease = false;

										break;
									}
								}
							}
						}
					}

					//Use
					if(UseControlRelease)
					{
						if(!value)
							UseControlRelease = false;
					}
					else if(UseControlDown != value && !rupertRevived)
					{
						UseControlDown = value;

						if(UseControlDown)
							UseHeld = 0;
					}

					//Interact
					if(!value && !rupertRevived)
					{
						if(EnemyOnTop == null)
							UseInteractable();
					}
				}
				else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Cancel))
				{
					// Cancel uses the same kind of release latch. The alternate interaction still
					// fires on every release, latched or not.
					if(CancelControlRelease)
					{
						if(!value)
							CancelControlRelease = false;
					}
					else
						CancelControlDown = value;

					if(!value)
						UseInteractableAlt();
				}
				else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Attack))
				{
					// Attack mirrors whether the key is held, except in the editor or in build
					// mode.
					if(!this.Game.Config.Editor && !InBuildMode)
						Attack = value;
				}
				else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Evade))
				{
					// An evade release starts a leap when frame 4 is not showing and the character
					// can move or is already leaping. While surfing, the key also jumps when not
					// already jumping and the jump was let go, and JumpHold tracks whether it is
					// held.
					if(!value && Model.CurrentFrame != 4 && (CanMove || Leaping))
						Leap = true;

					if(Surfing)
					{
						if(!Jumping && LetGoOfJump)
							SurfJump(-700, true);

						JumpHold = value;
					}
				}
				else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_ToggleWeapon))
				{
					// Toggling happens on release. It needs a special weapon or current weapon 3,
					// not weapon 13 or 14, and no build mode, surfing or mounted gun.
					if(!value && ((Weapon_Special != null || CurrentWeapon == 3) && (CurrentWeapon != 13 && CurrentWeapon != 14 && !InBuildMode && !Surfing) && !UsingMountedGun))
						ToggleWeapon();
				}
				else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Select_Throwable))
				{
					// The switch needs dynamite ammo that is not 0. The current weapon is fired or
					// released first so that the swap does not carry a half-finished throw or
					// charge.
					if(!value && Weapon_Dynamite.Ammo != 0 && !Surfing && !UsingMountedGun && !InBuildMode)
					{
						//Cancel throwing dynamite
						if(CurrentWeapon == 3 && ThrowDynamite)
						{
							ThrowDynamite = false;
							ThrowAnimFrame = 1;
						}
						//Drop shovel
						else if(UsingShovel)
							DropShovel(true, true);

						//Release weapon
						if(Weapon.ChargeShots)
						{
							// A charged weapon fires if it reached ChargeMin; otherwise its charge
							// is dropped.
							if(Weapon.CurrentCharge >= Weapon.ChargeMin)
								ShootWeapon(0);
							else
							{
								Weapon.StopCharging(true);
								ReleaseWeapon();
							}
						}
						else
							ReleaseWeapon();

						//Switch to sidearm/throwable
						CurrentWeapon = CurrentWeapon == 3 ? (Weapon_Special != null ? 2 : 1) : 3;
						AimAngleOffsetTarget = 0;
						UpdateNodes();

						//Ammo
						if(!this.Game.LocalMultiplayer && this.Game.Player.Character == this)
							this.Game.HUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
						else
							this.Game.Players[PlayerNo].PlayerHUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
					}
				}
				else if(Config.IsControl(key, Game.Config.PlayerControls[this.Game.LocalMultiplayer ? PlayerNo : 0].Control_Reload) && !value)
				{
					// Reload for slot 2 needs special weapon ID 8 or higher, ammo below max, no
					// reload in progress, and either no reserve cap (AmmoReserveMax 0) or some
					// reserve left. For slot 1 it needs sidearm ID 5 with empty ammo.
					if((this.CurrentWeapon == 2 && Weapon_Special.Ammo < Weapon_Special.AmmoMax && !Weapon_Special.Reloading && (Weapon_SpecialID >= 8) && (Weapon_Special.AmmoReserveMax == 0 || Weapon_Special.AmmoReserve > 0)) || (this.CurrentWeapon == 1 && this.Weapon_SidearmID == 5 && this.Weapon_Sidearm.Ammo == 0))
					{
						this.Reload(true);
					}
				}

				//Disable (consume key press)
				if(!value && UseControlDisableTemp)
				{
					UseControlDisableTemp = false;

					UseControlDown = false;
					UseControlRelease = false;
				}
			}
		}
	}
}
