/*
 * Swaps Rupert's sidearm through one method that runs its steps in a fixed order. It ends any
 * trigger or charge on the held weapon, plays a position-scaled swap sound, installs the new
 * sidearm and stores its ID on the owning player. For IDs 1 to 5 it also marks the sidearm
 * unlocked in save data. It then optionally sends a network event, refreshes the ammo HUD and
 * clears aim and hand-pose offsets.
 */
using SFML;
using SFML.Audio;
using SFML.Window;
using SFML.Graphics;
using SFML.System;

using TALBETRA.Weapons;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        public void ChangeSidearm(int type, bool sendNetworkEvent = true)
        {
            // Releasing the held weapon and stopping any charge first keeps a held trigger or
            // charge shot from carrying over into the new sidearm.
            if (CurrentWeapon <= 2) // dont change if driving mech
            {
                this.Weapon.Release(true);
                if (this.Weapon.ChargeShots)
                     this.Weapon.StopCharging(true);
            }
             Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(this.X, Game.Camera), 1);

            Weapon_Sidearm = GetWeaponSidearm(type);
            if (this.PlayerNo != -1 && Weapon_SidearmID != 6 && Weapon_SidearmID != 7) //dont save special pistols
                Game.Players[this.PlayerNo].Weapon_SidearmID = Weapon_SidearmID;

            // Unlock slots are indexed by ID minus one, so IDs 1 to 5 map to slots 0 to 4; for
            // example, ID 3 sets slot 2.
            if (this.PlayerNo != -1 && Weapon_SidearmID <= 5)
            {
                Weapon_OriginalSidearmID = Weapon_SidearmID;

                // Unlock the sidearm in save if not already found
                if (Game.LocalMultiplayer)
                {
                    bool needsUpdate = false;
                    // Every local player with a non-empty unlock list gains the sidearm, and the
                    // flag makes the base-defence weapon rack refresh only once, after the loop.
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i].SaveData.WeaponUnlocks_Sidearm.Count != 0)
                        {
                            if(!Game.Players[i].SaveData.WeaponUnlocks_Sidearm[Weapon_SidearmID - 1])
                            {
                                Game.Players[i].SaveData.WeaponUnlocks_Sidearm[Weapon_SidearmID - 1] = true;
                                needsUpdate = true;
                            }
                        }
                    }

                    if (needsUpdate)
                    {
                        if (Game.Level.Mode == GameMode.BaseDefence)
                            (Game.Level as BaseDefenceLevel).UpdateWeaponRackUnlocks();
                    } 
                }
                else if (Game.Players[this.PlayerNo].SaveData.WeaponUnlocks_Sidearm.Count != 0)
                {
                    // Outside local multiplayer, only this player's save changes, and the rack is
                    // refreshed straight away.
                    if (!Game.Players[this.PlayerNo].SaveData.WeaponUnlocks_Sidearm[Weapon_SidearmID - 1])
                    {
                        Game.Players[this.PlayerNo].SaveData.WeaponUnlocks_Sidearm[Weapon_SidearmID - 1] = true;

                        if (Game.Level.Mode == GameMode.BaseDefence)
                            (Game.Level as BaseDefenceLevel).UpdateWeaponRackUnlocks();
                    }
                }
            }

            if (CurrentWeapon <= 2)
                CurrentWeapon = 1; // Force as range

            // The type is sent as a byte, so only values from 0 to 255 survive the trip.
            if (Game.Multiplayer && sendNetworkEvent)
                this.NetworkObjectEvent((int)NetEventType.ChangedWeaponSidearm, new object[] { (byte)type });

            if(Game.HUD != null && this.PlayerNo != -1)
            {
                // A sidearm with no magazine clears the HUD counters to zero with ammo type 1. The
                // online branch updates the shared HUD only for the local player's own character,
                // while local multiplayer updates each player's own HUD.
                if (Weapon_Sidearm.AmmoMax != 0)
                {
                    if (!Game.LocalMultiplayer && Game.Player != null && Game.Player.Character == this)
                        Game.HUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
                    else if (Game.LocalMultiplayer && this.PlayerNo != -1)
                        Game.Players[this.PlayerNo].PlayerHUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
                }
                else
                {
                    if (!Game.LocalMultiplayer && Game.Player != null && Game.Player.Character == this)
                        Game.HUD.SetAmmoMax(0, 0, 1, 0);
                    else if (Game.LocalMultiplayer && this.PlayerNo != -1)
                        Game.Players[this.PlayerNo].PlayerHUD.SetAmmoMax(0, 0, 1, 0);
                }
            }

            AimAngleOffsetTarget = 0; // Reset as pistols have no offset

            // Reset helmet arm jank
            if (Model.Anim.NodeExists("armfront") && Model.Anim.GetNode("armfront").NodeExists("hand2"))
                Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f();
        }
    }
}
