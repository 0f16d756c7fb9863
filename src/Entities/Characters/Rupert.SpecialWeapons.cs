/*
 * Handles two of Rupert's item actions: dropping facewear as a pickup particle, and swapping the
 * special (projectile) weapon. ChangeSpecialWeapon runs the swap in a fixed order. It finishes or
 * releases the old weapon, selects the new one and, for IDs 8 and up, promotes it to primary and
 * records unlocks. It then shows the one-time tutorials, sets the weapon slot, sends a network
 * event, refreshes the HUD ammo and finally calls CheckKillStreakPerks. These steps share the
 * Weapon_Special/Weapon_Primary instances and IDs, CurrentWeapon and KillStreakEnabled.
 */
using System;
using SFML.System;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Levels;
using TALBETRA.UI.Components;
using static TALBETRA.Audio;

namespace TALBETRA.Entities.Characters
{
    internal partial class Rupert : MeleeComboCharacter
    {
        public void DropFacewear(int facewear)
        {
            Vector2f position = new Vector2f();
            // Prefers the head's facewear node so the pickup starts where it was drawn, offset by
            // the camera position; without that node it falls back to 80 units above the
            // character's origin.
            if (Model.Anim?.GetNode("head")?.GetNode("facewear") != null) position = Model.Anim.GetNode("head").GetNode("facewear").GlobalPosition() - this.Game.Camera.Position;
            else position = new Vector2f(X, Y - 80);
            // Y + 1 is passed as the spawn depth; the facewear id goes through as the last
            // argument so the pickup shows the same item.
            Particle temp = Particle.SpawnParticle(position, this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Facewear, Y + 1, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500, false, false, facewear);
            if (temp?.Model != null)
            {
                // A character facing left has ScaleX of -1, so the dropped hat is mirrored to
                // match; its shadow stays at the character's feet.
                if (ScaleX == -1) (temp.Model as HatPickup).FlipModel();
                (temp.Model as Pickup).ShadowY = Y;
            }
        }

        public Weapons.ProjectileWeapon ChangeSpecialWeapon(int type, bool sendNetworkEvent = true, bool sfx = true)
        {
            if (Weapon != null)
            {
                // A charge weapon holding at least its minimum charge is fired before the swap, so
                // the stored charge is spent rather than discarded.
                if (Weapon.ChargeShots && Weapon.CurrentCharge >= Weapon.ChargeMin) ShootWeapon(0, default(Vector2f));
                if (CurrentWeapon <= 2) Weapon.Release(true);
                Weapon.ResetAnimation();
            }
            CanAimWeapon = true;
            if (this.Game.Camera != null && sfx) Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera));
            // Choosing the current primary ID reuses that existing instance, keeping its state,
            // instead of building a new one through GetWeaponSpecial.
            if (type == Weapon_PrimaryID) Weapon_Special = Weapon_Primary;
            else Weapon_Special = GetWeaponSpecial(type); //Get weapon2
            Weapon_SpecialID = type;
            // IDs below 8 are default weapons; anything from 8 up replaces the primary and maps to
            // unlock index ID - 8, so ID 14 sets WeaponUnlocks_Primary[6].
            if (Weapon_SpecialID >= 8) //if player picked up a new weapon that isnt the default weapon, set this weapon as primary
            {

                // Gives the weapon with ID 14 six rounds.
                if (Weapon_SpecialID == 14) Weapon_Special.Ammo = 6; //hardcoded grenade launcher
                Weapon_Primary = Weapon_Special;
                Weapon_PrimaryID = Weapon_SpecialID;
                if (PlayerNo != -1) this.Game.Players[PlayerNo].Weapon_SpecialID = Weapon_SpecialID;

                //Unlock weapons
                if (PlayerNo != -1 && Weapon_SpecialID != 17)
                {
                    // In local multiplayer every player with a non-empty unlock list gains the
                    // unlock, and every player gets Perks.p1 even without one; ID 17 never unlocks
                    // anything.
                    if (this.Game.LocalMultiplayer)
                    {
                        // The flag lets the base-defence weapon rack refresh once after the loop
                        // rather than once per player.
                        bool update = false;
                        for (int i = 0; i < this.Game.Players.Count; i++)
                        {
                            if (this.Game.Players[i].SaveData.WeaponUnlocks_Primary.Count > 0 && !this.Game.Players[i].SaveData.WeaponUnlocks_Primary[Weapon_SpecialID - 8])
                            {
                                this.Game.Players[i].SaveData.WeaponUnlocks_Primary[Weapon_SpecialID - 8] = true;
                                update = true;
                            }
                            this.Game.Players[i].SaveData.Perks.p1 = true;
                        }
                        if (update) if (this.Game.Level.Mode == GameMode.BaseDefence) (this.Game.Level as BaseDefenceLevel).UpdateWeaponRackUnlocks();
                    }
                    else
                    {
                        if (this.Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary.Count > 0 && !this.Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary[Weapon_SpecialID - 8])
                        {
                            this.Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary[Weapon_SpecialID - 8] = true;
                            if (this.Game.Level.Mode == GameMode.BaseDefence) (this.Game.Level as BaseDefenceLevel).UpdateWeaponRackUnlocks();
                        }
                        this.Game.Players[PlayerNo].SaveData.Perks.p1 = true;
                    }
                }

                //Show tutorials
                if (this.Game.Player != null && !this.Game.Player.SaveData.Progress.Tutorial_Weapon)
                {
                    // Shown only while Tutorial_Weapon is false and the flag is set right after,
                    // so the hints appear once; player 0's key bindings are used for both hints.
                    ControlTutorial tut = this.Game.ControlTutorials.AddTutorial(this.Game.Config.PlayerControls[0].Control_ToggleWeapon, TALBETRA.Language.UI_TUT_WEP_SWAP, default(Vector2f), null);
                    tut.Position = new SFML.System.Vector2f(this.Game.Size.X - 140, this.Game.Size.Y - 100);
                    ControlTutorial tut2 = this.Game.ControlTutorials.AddTutorial(this.Game.Config.PlayerControls[0].Control_Reload, TALBETRA.Language.UI_TUT_WEP_RELOAD, new Vector2f(100, this.Game.Size.Y - 100), null);
                    tut2.Position = new SFML.System.Vector2f(140, this.Game.Size.Y - 100);

                    this.Game.ControlTutorials.RemoveTutorialMessagesIn(12);
                    if (this.Game.LocalMultiplayer)
                    {
                        for (int i = 0; i < this.Game.Players.Count; i++)
                            this.Game.Players[i].SaveData.Progress.Tutorial_Weapon = true;
                    }
                    else
                    {
                        this.Game.Player.SaveData.Progress.Tutorial_Weapon = true;
                    }
                }
            }
            // Only slots 1 and 2 are touched: slot 2 when a special weapon exists, otherwise slot
            // 1; higher slots keep their value.
            if (CurrentWeapon <= 2) CurrentWeapon = Weapon_Special != null ? 2 : 1;
            // Event 22 carries the weapon type as one byte; sendNetworkEvent lets callers skip it.
            if (this.Game.Multiplayer && sendNetworkEvent) NetworkObjectEvent(22, (byte)type);

            // Type 17 starts empty with 3 rounds in reserve, set after the slot change so it
            // applies to Weapon as it now stands.
            if (type == 17) //SPAS grenade launcher
            {
                Weapon.Ammo = 0;
                Weapon.AmmoReserve = 3;
            }

            // Only the HUD of the player who owns this character is updated; outside slot 2 the
            // ammo display is zeroed with ammo type 1.
            if (this.Game.HUD != null && PlayerNo != -1)
            {
                if (CurrentWeapon == 2)
                {
                    if (!this.Game.LocalMultiplayer && this.Game.Player != null && this.Game.Player.Character == this) this.Game.HUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
                    else if (this.Game.LocalMultiplayer && PlayerNo != -1) this.Game.Players[PlayerNo].PlayerHUD.SetAmmoMax(Weapon.AmmoMax, Weapon.Ammo, Weapon.AmmoType, Weapon.AmmoReserve);
                }
                else
                {
                    if (!this.Game.LocalMultiplayer && this.Game.Player != null && this.Game.Player.Character == this) this.Game.HUD.SetAmmoMax(0, 0, 1, 0);
                    else if (this.Game.LocalMultiplayer && PlayerNo != -1) this.Game.Players[PlayerNo].PlayerHUD.SetAmmoMax(0, 0, 1, 0);
                }
            }

            AimAngleOffsetTarget = 0;
            Weapon.ResetAnimation();
            UpdateNodesArmfront();
            // Kill-streak perks are re-checked only for promoted weapons, IDs 8 and up.
            if (Weapon_SpecialID >= 8) CheckKillStreakPerks();
            return Weapon_Special;
        }

        /// <summary>
        /// KillStreakEnabled is cleared first, then set from the tier-3 perk for the new weapon's
        /// group: 8, 11 or BLUNDERBUSS use p1_1_3; 9 or the rifles use p1_2_3; 10, MONDRAGON_RIFLE
        /// or TOMMY_GUN use p1_3_3. IDs in no group stay disabled, and the tracker is cleared
        /// whenever any of the three perks is owned.
        /// </summary>
        private void CheckKillStreakPerks()
        {
            KillStreakEnabled = false;
            // Church, pub, gatling-defence and surfing levels, or the override, return here with
            // streaks off and skip the HUD tracker reset below.
            if (this.Game.CurrentLevel == Game.LEVEL.CHURCH || this.Game.CurrentLevel == Game.LEVEL.PUB || KillStreakDisableOverride || this.Game.Level.Mode == GameMode.GatlingDefence || this.Game.Level.Mode == GameMode.Surfing) return;
            if (Perks.p1_1_3 || Perks.p1_2_3 || Perks.p1_3_3)
            {
                if ((Weapon_SpecialID == 8 || Weapon_SpecialID == 11) || Weapon_SpecialID == Weapons.ProjectileWeapon.BLUNDERBUSS) KillStreakEnabled = Perks.p1_1_3;
                else if ((Weapon_SpecialID == 9 || Weapon_SpecialID == Weapons.ProjectileWeapon.BOLT_ACTION_RIFLE) || Weapon_SpecialID == Weapons.ProjectileWeapon.SCOPED_RIFLE) KillStreakEnabled = Perks.p1_2_3;
                else if ((Weapon_SpecialID == 10 || Weapon_SpecialID == Weapons.ProjectileWeapon.MONDRAGON_RIFLE) || Weapon_SpecialID == Weapons.ProjectileWeapon.TOMMY_GUN) KillStreakEnabled = Perks.p1_3_3;
                KillStreakTracker.Clear();
            }
            this.Game.HUD?.UpdateKillStreakTracker(PlayerNo, 0);
        }
    }
}
