/*
 * Switches the character into and out of special states: leaving a mounted gun, surfing, jumping
 * while surfing, and carrying a shovel. Entry methods set a state flag and overwrite movement,
 * collision, weapon or animation values. Exit methods restore values saved earlier, such as the
 * previous weapon and the backup base collision. Several methods raise numbered network object
 * events, and a parameter lets callers skip sending them.
 */
using Microsoft.CSharp.RuntimeBinder;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using System.Runtime.CompilerServices;
using TALBETRA;
using TALBETRA.Effects;
using TALBETRA.Entities;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        public void DemountGun()
        {
            // The guard stops a second call from reaching OnDemount after MountedGun has been set
            // to null below.
            if (!UsingMountedGun) return;
            UsingMountedGun = false;
            MountedGun.OnDemount(ScaleX);
            MountedGun = null;
            IgnoreUnpackNetworkMovement = false;
            // The aim offset target is reset only when the weapon held before mounting differs
            // from the current one.
            if (CurrentWeapon != MountedGunPreviousWeapon)
            {
                CurrentWeapon = MountedGunPreviousWeapon;
                AimAngleOffsetTarget = 0;
            }
            // A non-multiplayer game whose player owns this character shows the shared HUD ammo;
            // every other case uses the HUD of this PlayerNo.
            if (!Game.LocalMultiplayer && Game.Player.Character == this) Game.HUD.Ammo.Visible = true;
            else Game.Players[PlayerNo].PlayerHUD.Ammo.Visible = true;
            Collision_Base = Collision_BaseBackup;
            Leap = false;
            CanMove = true;
            CanBePushed = true;

            Model.Anim.SortNodeDepths = false;
            Model.Anim.GetNode("armfront")?.GetNode("sidearm")?.Show();
            UpdateNodes();

            // Camera collision comes back only in local multiplayer outside BaseDefence mode.
            CollideWithCamera = Game.LocalMultiplayer && Game.Level.Mode != GameMode.BaseDefence;

            // && binds tighter than ||, so Keyboard always qualifies, while Joypad1_Keyboard needs
            // the joystick not to have been touched last.
            if (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast)
                Game.HUD.ToggleCrosshair(Game.Config.Crosshair, !Game.TouchedJoystickLast, false);
        }

        public void Surf(bool startAnim = true)
        {
            if (Surfing) return;
            Surfing = true;

            ZombieBody = Utils.RandomInt(1, 10);
            ZombieHead = Utils.RandomInt(1, 25);
            ZombieMouth = Utils.RandomInt(1, 8);
            int[] zombieHairColours = { 1, 2, 3, 4, 5, 8 };
            // Indexing up to Length - 1 means RandomInt includes its upper bound, so each listed
            // colour can be picked.
            ZombieHairColour = zombieHairColours[Utils.RandomInt(0, zombieHairColours.Length - 1)];
            ZombieExtraVisible = Utils.RandomInt(0, 1) == 1;
            // One random byte fills all three channels, giving a grey from 180 to 255.
            byte colour = (byte)Utils.RandomInt(180, 255);
            ZombieLegColor = new Color(colour, colour, colour);
            ZombieHand = Utils.RandomInt(1, 3);

            SurfingShadow = new Shadow();
            Game.Layer_Other.AddChild(SurfingShadow, true);

            SpeedMax = 500;
            Acc = 1800;
            Friction = 1000;

            Collision_Base = new RectangleShape(new Vector2f(120, 20));
            // The origin puts the 120x20 box 15 units above the position and 5 below; the 60x80
            // zombie box likewise reaches 75 above and 5 below.
            Collision_Base.Origin = new Vector2f(60, 15);
            SurfingZombieCol = new RectangleShape(new Vector2f(60, 80));
            SurfingZombieCol.Origin = new Vector2f(30, 75);

            CollideWithCamera = false;

            //Animation
            if (startAnim)
            {
                // With startAnim, movement stays locked while the leap animation plays.
                CanMove = false;
                Model.GotoAndStop(20);
                Model.Anim.GotoAndPlay(ANIM_LEAP_BACK_STAND);
            }
            else Model.GotoAndStop(ANIM_SURF);
        }

        public void SurfJump(float vel = -700, bool syncOverNetwork = true)
        {
            SurfJumpVelocity = vel;
            SurfJumpVelocityAdd = 0;
            Leap = false;
            Jumping = true;
            LetGoOfJump = false;
            // Jumping off a ramp with the default -700 gives -900 after the boost, plus a speed
            // boost of 1.5 and a velocity add of 150.
            if (OnRamp != null) //Wee speed boost
            {
                WasOnRamp = true;
                OnRamp = null;
                RampSurfBoost(-200, 1.5f);
                SurfJumpVelocityAdd = 150;
            }
            Audio.PlaySound("misc/sfx_woosh_1.wav", type: 0, volume: Audio.VolumeScaleBasedOnPos(X, Game.Camera));
            if (syncOverNetwork) NetworkObjectEvent(32);
        }

        public void RampSurfBoost(float jumpVelocity, float speedBoost)
        {
            // The value is added to the current jump velocity, so it relies on SurfJump having set
            // that velocity first.
            SurfJumpVelocity += jumpVelocity;
            SurfCurrentBoost = speedBoost;
            WasOnRamp = true;
        }

        public void UseShovel(bool sendNetworkEvent = true)
        {
            if (UsingShovel) return;
            UsingShovel = true;

            CurrentWeapon = 12;
            // The melee weapon and its frame are saved so the shovel can be swapped out later.
            BackupWeaponID = Weapon_MeleeID;
            BackupWeaponFrame = Weapon_Melee.Frame;
            // The local change is not sent, because event 34 below carries the whole shovel
            // switch.
            ChangeMeleeWeapon(9, sendNetworkEvent: false);
            ToggleAimline(false);

            if (sendNetworkEvent) NetworkObjectEvent(34);
            if (PlayerNo == 0) Game.Level.DimOutExits();

            if (Model.Anim.NodeExists("armback"))
            {
                Model.Anim.GetNode("armback").Rotation = 0;
                Model.Anim.GetNode("armback").ScaleX = 1;
            }
        }
        public void DropShovel(bool sendNetworkEvent = true, bool spawnPickup = true)
        {
            ChangeMeleeWeapon(BackupWeaponID, sendNetworkEvent: false);
            UsingShovel = false;
            // The current weapon becomes 1, not whatever was held before the shovel.
            CurrentWeapon = 1;
            BackupWeaponID = 0;
            ToggleAimline(true);
            // Only the server spawns the shovel pickup and broadcasts it, so clients do not create
            // duplicates.
            if (Game.IsServer && spawnPickup)
            {
                MeleeWeaponPickup shovelPickup = Spawning.Spawn(ObjectSpawnType.Pickup_MeleeWeapon, Game, null);
                shovelPickup.ReinteractTime = 0.5f;
                shovelPickup.SetType(9, false);
                shovelPickup.Position = new Vector2f(X, Y + 2);
                Game.Layer_Objects.AddChild(shovelPickup, true);
                Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_MeleeWeapon, shovelPickup);
            }
            // The event carries spawnPickup so receivers repeat the drop with the same setting.
            if (sendNetworkEvent) NetworkObjectEvent(35, new object[] { spawnPickup });
        }
    }
}
