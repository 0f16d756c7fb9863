/*
 * Fires Rupert's current weapon in one of two modes. When this instance is the local owner (a
 * player on this client, or AI-driven), it works out a spawn point and target, calls Weapon.Fire
 * and broadcasts event 20 with the spawn position, aim angle, projectile info, net ID and charge.
 * Otherwise it replays a shot from the values passed in as parameters. Dynamite (slot 3) and stab
 * weapons (slots 13 and 14) first only start an animation and set ThrowDynamite or WeaponStab. A
 * projectile is fired only on a later call, once that flag is already set.
 */
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Weapons.Sidearms;
using TALBETRA.Weapons.Special;

namespace TALBETRA.Entities.Characters
{
	internal partial class Rupert : MeleeComboCharacter
	{
        private void ShootWeapon(float aimAngle = 0.0f, Vector2f projSpawnPos = default(Vector2f), Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1, float chargeAmount = 0.0f)
        {
            // && binds tighter than ||, so any AI-controlled instance takes this path even when
            // Player is false.
            if (this.Player && (!this.Game.Multiplayer || this.BelongsToClient == this.Game.ClientNo) || this.AI != null)
            {
                if (!Model.Anim.NodeExists("armfront"))
                    return;

                // On the first call the throw animation starts at frame 2 and the method returns
                // without firing. Once ThrowDynamite is set, it falls through and spawns from the
                // throwable node.
                if (this.CurrentWeapon == 3 && !this.ThrowDynamite)
                {
                    if (Model.Anim.GetNode("armfront").GetNode("anim") != null)
                    {
                        this.ThrowDynamite = true;
                        this.ThrewDynamite = false;
                        Model.Anim.GetNode("armfront").GetNode("anim").GotoAndPlay(2);
                        this.ThrowAnimFrame = 2;
                        this.NetworkObjectEvent(NET_THROW_DYNAMITE, new object[0]);
                    }
                    return;
                }

                // Same two-step pattern for slots 13 and 14: the first call plays the stab
                // animation, tints the arm to BodyColour and notifies peers.
                if ((this.CurrentWeapon == 13 || this.CurrentWeapon == 14) && !this.WeaponStab)
                {
                    this.WeaponStab = true;
                    Model.Anim.GetNode("armfront")?.GetNode("wepAnim")?.GotoAndPlay(2);
                    Model.Anim.GetNode("armfront")?.GetNode("wepAnim")?.GetNode("arm", true).GotoAndStop(this.CurrentBody);
                    if (this.BodyColour != Color.White)
                        Model.Anim.GetNode("armfront")?.GetNode("wepAnim")?.GetNode("arm", true).SetBaseColor(this.BodyColour, false);
                    this.WeaponStabAnimFrame = 2;
                    this.NetworkObjectEvent(NET_WEAPON_STAB, new object[0]);
                    return;
                }

                // Aborts when the arm has no weapon node to spawn from. Sidearm IDs 6 and above
                // are exempt because they spawn from the HandBlast charge position or the head
                // instead.
                if (this.CurrentWeapon == 2 && Model.Anim.GetNode("armfront")?.GetNode("special") == null
                    || this.CurrentWeapon == 1 && this.Weapon_SidearmID < 6 && Model.Anim.GetNode("armfront")?.GetNode("sidearm") == null)
                    return;

                // Placeholder only; every branch below overwrites it.
                Vector2f targetPosition = new Vector2f(-1f, -1f);
                if (this.CurrentWeapon == 3)
                {
                    // Global positions minus the camera position put ProjSpawnPos in the same
                    // space as targetPosition.
                    this.ProjSpawnPos = Model.Anim.GetNode("armfront").GetNode("anim").GetNode("throwable").GlobalPosition() - this.Game.Camera.Position;
                }
                else if (this.CurrentWeapon == 1 && this.Weapon_SidearmID == 6)
                {
                    this.ProjSpawnPos = (this.Weapon as HandBlast).ChargePos;
                }
                else if (this.CurrentWeapon == 1 && this.Weapon_SidearmID == 7)
                {
                    this.ProjSpawnPos = Model.Anim.GetNode("head").GlobalPosition() - this.Game.Camera.Position;
                }
                else if (Model.Anim.GetNode("armfront").GetNode(Model.Anim.GetNode("armfront").CurrentFrame == 2 ? "special" : "sidearm").GetNode("projSpawnPos") == null)
                {
                    this.ProjSpawnPos = Model.Anim.GetNode("armfront").GetNode(Model.Anim.GetNode("armfront").CurrentFrame == 2 ? "special" : "sidearm").GlobalPosition() - this.Game.Camera.Position;
                }
                else
                {
                    this.ProjSpawnPos = Model.Anim.GetNode("armfront").GetNode(Model.Anim.GetNode("armfront").CurrentFrame == 2 ? "special" : "sidearm").GetNode("projSpawnPos").GlobalPosition() - this.Game.Camera.Position;
                }

                // Stays as the raw aim angle unless the weapon is affected by gravity.
                float angle = this.AimAngleTotal;
                if (this.AI != null)
                {
                    // An AI without a target aims at the zero vector.
                    targetPosition = this.AI.HasTarget() ? this.AI.Target.Position : default(Vector2f);
                }
                else if ((this.Game.LocalMultiplayer && this.PlayerNo != 0 || this.Game.TouchedJoystickLast || this.Game.Config.AimLine == 1 || this.Game.Config.Crosshair == 0)
                    && (!(this.Game.Players[this.PlayerNo].ControlType == ControlType.Keyboard || this.Game.Players[this.PlayerNo].ControlType == ControlType.Joypad1_Keyboard && !this.Game.TouchedJoystickLast) || this.Game.Config.Crosshair == 0))
                {
                    // Aim-line mode projects a point along the aim: 400 units for dynamite,
                    // flamethrower and acid spit, 2200 for other weapons. The point is then
                    // clamped 60 units inside the view. For example, Camera.X = -100 and Width =
                    // 800 bound X to 160..840.
                    targetPosition = Utils.GetPointInDirection(this.ProjSpawnPos, this.AimAngleTotal, this.CurrentWeapon == 3 || this.Weapon is Flamethrower || this.Weapon is AcidSpit ? 400 : 2200);
                    if (targetPosition.X > -this.Game.Camera.X + this.Game.Camera.Width - 60f)
                        targetPosition.X = -this.Game.Camera.X + this.Game.Camera.Width - 60f;
                    else if (targetPosition.X < -this.Game.Camera.X + 60f)
                        targetPosition.X = -this.Game.Camera.X + 60f;
                    if (targetPosition.Y > -this.Game.Camera.Y + this.Game.Camera.Height - 60f)
                        targetPosition.Y = -this.Game.Camera.Y + this.Game.Camera.Height - 60f;
                    else if (targetPosition.Y < -this.Game.Camera.Y + 60f)
                        targetPosition.Y = -this.Game.Camera.Y + 60f;
                }
                else
                {
                    targetPosition = new Vector2f(this.Game.MousePos.X, this.Game.MousePos.Y) - this.Game.Camera.Position;
                }

                // Gravity weapons get an angle recomputed so they arc toward the target. The
                // flamethrower first jitters the target by up to 40 units on each axis.
                if (!this.Weapon.IgnoreGravity)
                {
                    if (this.Weapon is Flamethrower)
                        targetPosition += new Vector2f(Utils.RandomInt(-40, 40), Utils.RandomInt(-40, 40));
                    angle = this.Weapon.CalculateAngle(this.ProjSpawnPos, targetPosition, false);
                }

                // Any result above -2 is broadcast. Charge is sent as a byte percentage (e.g. 0.5
                // becomes 50). A result of -2 skips both the broadcast and the auto-reload.
                netID = this.Weapon.Fire(this.ProjSpawnPos, angle, targetPosition, null, -1);
                if (netID > -2)
                    this.NetworkObjectEvent(20, new object[] { this.AimAngleTotal, this.ProjSpawnPos.X, this.ProjSpawnPos.Y, this.Weapon.LastProjectilesShotInfo, (short)netID, (byte)(this.Weapon.ChargeShots ? this.Weapon.CurrentCharge * 100f : 0f) });

                // Auto-reloads only on the owning client when the magazine is empty and the
                // reserve is unlimited (max 0) or not yet used up. A result of -3 also clears
                // Shoot.
                if (!this.Weapon.Reloading && netID != -2
                    && (!this.Game.Multiplayer || this.BelongsToClient == this.Game.ClientNo)
                    && this.Weapon.ReloadAfterLastShot && this.Weapon.Ammo == 0
                    && (this.Weapon.AmmoReserveMax == 0 || this.Weapon.AmmoReserve > 0))
                {
                    this.Reload(true);
                    if (netID == -3)
                        this.Shoot = false;
                }
            }
            else
            {
                // The replica ignores shots for dynamite or stab weapons unless their animation
                // state has already started.
                if (this.CurrentWeapon == 3 && !this.ThrowDynamite || (this.CurrentWeapon == 13 || this.CurrentWeapon == 14) && !this.WeaponStab)
                    return;
                this.Weapon.CanShoot = true;
                if (this.Weapon.ChargeShots)
                    this.Weapon.CurrentCharge = chargeAmount;
                // The replica fires with the sender's spawn position, angle, target, projectile
                // info and net ID, with CurrentCharge restored first for charge weapons.
                this.Weapon.Fire(projSpawnPos, aimAngle, targetPos, projInfo, netID);
            }
            // Reached by both paths unless an early return fired; charging is always stopped after
            // a shot.
            this.ShootingWeapon = true;
            if (this.Weapon.ChargeShots)
                this.Weapon.StopCharging(true);
        }
	}
}
