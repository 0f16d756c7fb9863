/*
 * Handles Rupert's weapon release, reload and slot switching, and swapping of hats and facewear.
 * It keeps the character, the per-player record, the HUD and network peers in step. ToggleWeapon
 * settles any charge or held shot through ReleaseWeapon before it flips CurrentWeapon. ChangeHat
 * and ChangeFacewear follow one pattern: drop the old item or ask the owning client to drop it,
 * move the buff only if it belonged to the old item, store the new type, and broadcast event 29.
 * That event carries false for a hat and true for facewear. Characters with PlayerNo -1 only store
 * the type and send the event.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Linq;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Effects.Particles;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Sidearms;

namespace TALBETRA.Entities.Characters
{
	partial class Rupert : MeleeComboCharacter
    {
		/// <summary>
		/// Ends a charge or a held shot without firing. A player character sends event 21 at most
		/// once per call, and nothing is sent if it was neither charging nor shooting.
		/// </summary>
		private void ReleaseWeapon()
		{
			if (Weapon.ChargeShots)
			{
				Weapon.StopCharging(false);
				if (!ShootingWeapon && Player)
					NetworkObjectEvent(21);
			}

			if (!ShootingWeapon)
				return;
			ShootingWeapon = false;
			Weapon.Release(false);
			if (Player)
				NetworkObjectEvent(21);
		}
		public void Reload(bool sendNetworkEvent = true)
		{
			// In slot 2, a nonzero special ID below 8 is not reloaded but swapped back to the
			// primary ID, or to 0 when the primary is -1. The kill streak is cleared first.
			if (CurrentWeapon == 2)
				if (Weapon_SpecialID != 0 && Weapon_SpecialID < 8)
				{
					ClearKillStreak();
					
					if (Weapon_PrimaryID == -1)
						ChangeSpecialWeapon(0, sendNetworkEvent: true, sfx: true);
					else
						ChangeSpecialWeapon(Weapon_PrimaryID, sendNetworkEvent: true, sfx: true);

					Weapon.StartFireGap();
					// Reloads again only if the swapped-in weapon is empty, not already reloading,
					// set to reload after its last shot, and owned locally or the game is
					// single-player.
					if (Weapon_PrimaryID > 0 && Weapon.Ammo == 0 && !Weapon.Reloading && (Game.Multiplayer == false || BelongsToClient == Game.ClientNo) && Weapon.ReloadAfterLastShot == true)
						Reload(true);
				}
				else
				{
					Weapon_Special.Reload(true);
					if (Game.Multiplayer && sendNetworkEvent)
						NetworkObjectEvent(27);
				}
			else if (CurrentWeapon == 1 && Weapon is HandCrossbow)
			{
				Weapon.Reload(true);
				if (Game.Multiplayer && sendNetworkEvent)
					NetworkObjectEvent(27);
			}
		}

		public void ClearKillStreak()
		{
			KillStreakTracker.Clear();
			Game.HUD.UpdateKillStreakTracker(PlayerNo, 0);
		}
		public void ToggleWeapon()
		{
			if (ThrowDynamite)
			{
				ThrowDynamite = false;
				ThrowAnimFrame = 1;
			}
			if (UsingShovel)
				DropShovel();
			// A charge that reached ChargeMin is fired rather than discarded. A weaker charge is
			// stopped before release.
			if (Weapon.ChargeShots)
			{
				if (Weapon.CurrentCharge >= Weapon.ChargeMin)
					ShootWeapon();
				else
				{
					Weapon.StopCharging(true);
					ReleaseWeapon();
				}
			}
			else
				ReleaseWeapon();

			// Slot 1 becomes 2, and any other value becomes 1.
			CurrentWeapon = CurrentWeapon == 1 ? 2 : 1;

			AimAngleOffsetTarget = 0;

			UpdateNodes();

			// A local single-client player updates the main HUD. Other cases update the per-player
			// HUD.
			if (PlayerNo != -1)
				if (!Game.LocalMultiplayer && Game.Player.Character == this)
					Game.HUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
				else
					Game.Players[PlayerNo].PlayerHUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
		}
		public void ChangeHat(int type, bool sendNetworkEvent = true)
		{
			if (PlayerNo == -1)
			{
				CurrentHat = type;
				if (sendNetworkEvent)
					NetworkObjectEvent(29, false, (byte)CurrentHat);
			}
			else
			{
				// The old hat is dropped only when sendNetworkEvent is set. The level owner, or a
				// single-player game, drops it directly, while the character's owning client asks
				// for the drop with event 28.
				if (CurrentHat != 0 && sendNetworkEvent)
					if (!Game.Multiplayer || Game.Level.BelongsToClient == Game.ClientNo)
						DropHat(CurrentHat);
					else if (BelongsToClient == Game.ClientNo)
						NetworkObjectEvent(28, false, (byte)CurrentHat);

				// The buff follows the hat only while it matches the old hat. With perk p2_2_3,
				// taking a hat off (type 0) keeps the buff.
				if (Game.Players[PlayerNo].HatBuff == CurrentHat && (!Perks.p2_2_3 || type != 0))
				{
					HatBuff = type;
					Game.Players[PlayerNo].HatBuff = type;
					UpdatePerks();
				}

				CurrentHat = type;
				Game.Players[PlayerNo].Hat = type;
				UpdateNodes();

				if (sendNetworkEvent)
					NetworkObjectEvent(29, false, (byte)CurrentHat);

				if ((Game.Multiplayer || Game.LocalMultiplayer) && Game.Players[PlayerNo].PlayerHUD != null)
					Game.Players[PlayerNo].PlayerHUD.SetHat(CurrentHat, HatColour);

				if (type != 0)
				{
					LastHeadPieceEquipped = 1;
					// Unlock flags are indexed type - 1, so type 1 uses slot 0. Hats listed in
					// HubShop.SpecialHats are never unlocked here.
					if (IsPlayer() && !Game.Players[PlayerNo].SaveData.HatUnlocks[type - 1] && !UI.HubShop.SpecialHats.Contains(type))
					{
						Game.Players[PlayerNo].SaveData.HatUnlocks[type - 1] = true;
						if (Game.SteamworksEnabled)
						{
							if (type == 26)
							{
								Steamworks.SteamUserStats.SetAchievement("XMAS_SANTA_HAT");
								Steamworks.SteamUserStats.StoreStats();
							}
							Save.CheckAllHatsAchiev(Game.Players[PlayerNo].SaveData);
						}
					}
				}
			}
		}
		public void DropHat(int hat)
		{
			Vector2f dropPos = default;
			// Drops from the hat node, offset by the camera position, or from 80 units above the
			// character when that node is missing.
			if (Model.Anim.GetNode("head")?.GetNode("hat") != null)
				dropPos = Model.Anim.GetNode("head").GetNode("hat").GlobalPosition() - Game.Camera.Position;
			else
				dropPos = new Vector2f(X, Y - 80);

			var particle = Particle.SpawnParticle(dropPos, Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Hat, Y + 1, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500, modelFrame: hat);

			if (particle?.Model != null)
			{
				// The pickup is mirrored when the character faces left (ScaleX -1), and its shadow
				// sits at the character's Y.
				if (ScaleX == -1)
					(particle.Model as TALBETRA.Entities.Objects.Pickups.HatPickup).FlipModel();
				(particle.Model as TALBETRA.Entities.Objects.Pickups.Pickup).ShadowY = Y;
			}
		}

		public void ChangeFacewear(int type, bool sendNetworkEvent = true)
		{
			if (PlayerNo == -1)
			{
				CurrentFaceWear = type;
				if (sendNetworkEvent)
					NetworkObjectEvent(29, true, (byte)CurrentFaceWear);
			}
			else
			{
				if (CurrentFaceWear != 0 && sendNetworkEvent)
					if (!Game.Multiplayer || Game.Level.BelongsToClient == Game.ClientNo)
						DropFacewear(CurrentFaceWear);
					else if (BelongsToClient == Game.ClientNo)
						NetworkObjectEvent(28, true, (byte)CurrentFaceWear);

				// Same buff rule as hats: it moves only if it matched the old facewear, and p2_2_3
				// keeps it on removal.
				if (Game.Players[PlayerNo].FacewearBuff == CurrentFaceWear && (!Perks.p2_2_3 || type != 0))
				{
					FacewearBuff = type;
					Game.Players[PlayerNo].FacewearBuff = type;
					UpdatePerks();
				}

				CurrentFaceWear = type;
				Game.Players[PlayerNo].Facewear = type;

				if (sendNetworkEvent)
					NetworkObjectEvent(29, true, (byte)CurrentFaceWear);

				if ((Game.Multiplayer || Game.LocalMultiplayer) && Game.Players[PlayerNo].PlayerHUD != null)
					Game.Players[PlayerNo].PlayerHUD.SetFacewear(CurrentFaceWear, FaceWearColour);

				if (type != 0)
				{
					// Records which kind of head piece was equipped last: 0 for facewear and 1 for
					// a hat.
					LastHeadPieceEquipped = 0;
					if (IsPlayer() && !Game.Players[PlayerNo].SaveData.FacewearUnlocks[type - 1] && !UI.HubShop.SpecialFacewear.Contains(type))
					{
						Game.Players[PlayerNo].SaveData.FacewearUnlocks[type - 1] = true;
						Save.CheckAllHatsAchiev(Game.Players[PlayerNo].SaveData);
					}
				}
			}
		}
    }
}
