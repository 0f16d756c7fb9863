/*
 * Decides what happens when a weapon's projectile hits something, using the blocked code to pick
 * between repelling, cutting or the normal explode-and-decal path. OnProjectileRepel re-aims the
 * projectile, hands it to the player who hit it, resets its hit state and scales its damage. It
 * then plays hit feedback, broadcasts the repel over the network and updates player stats and
 * achievement progress. A null hitTarget always explodes and is the only case that can leave a
 * decal.
 */
using System;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Weapons
{
    internal partial class ProjectileWeapon : Weapon
    {
        public virtual void OnProjectileCollision(Projectile proj, object hitTarget = null, int blocked = 0)
        {
            if (blocked > 0)
            {
                // A code of 1 always repels; higher codes cut only when ProjectileCanBeCut is set,
                // otherwise they fall through to the normal explode path below.
                if (blocked == 1)
                {
                    OnProjectileRepel(proj, hitTarget);
                    return;
                }
                else if (ProjectileCanBeCut)
                {
                    OnProjectileCut(proj, hitTarget);
                    return;
                }
            }

            // A null target explodes even when ExplodeOnObjectContact is false.
            if (ExplodeOnObjectContact == true || hitTarget == null)
                Explode(proj, hitTarget);

            if (Decal != null && hitTarget == null && Game.Config.BulletHoleDecals)
            {
                AnimatedSprite decal = new AnimatedSprite(Game, Decal, addToUpdateList: true);

                decal.Position = proj.Position;
                // Shows one random frame so repeated holes do not look identical.
                decal.GotoAndStop(Utils.RandomInt(1, decal.TotalFrames));

                // The random percentage becomes a factor, and charged shots scale it by the
                // projectile's size, e.g. 80 and ScaleX 1.5 give 0.8 × 1.5 = 1.2.
                decal.SetScale(DecalScale.Random() / 100.0f * (ChargeShots ? proj.ScaleX : 1f));
                // Each axis is mirrored independently on a coin flip, which gives four possible
                // orientations.
                if (Utils.RandomInt(0, 1) == 1)
                    decal.ScaleX = -decal.ScaleX;
                                    
                if (Utils.RandomInt(0, 1) == 1)
                    decal.ScaleY = -decal.ScaleY;
                decal.SetAlpha((byte)Utils.RandomInt(80, 180), true);
                Game.Level.AddDecal(decal);

                // Deinit comes after AddDecal, so the level receives the sprite before this local
                // reference is torn down.
                decal.Deinit();
                decal = null;
            }
        }

        /// <summary>
        /// The base weapon does nothing on a cut; the projectile is not exploded here either.
        /// </summary>
        public virtual void OnProjectileCut(Projectile proj, object hitTarget = null)
        {
            return;
        }

        public virtual void OnProjectileRepel(Projectile proj = null, object hitTarget = null)
        {
            // Only a player-controlled Rupert can send a projectile back; every other blocker
            // leaves it untouched.
            if (!(hitTarget is Rupert) || !(hitTarget as Rupert).IsPlayer())
                return;

            Vector2f targetPosition = SourceObject.Position;

            if (!ProjectileRepelToSource)
            {
                if (hitTarget is Rupert)
                {
                    int playerNo = (hitTarget as Rupert).PlayerNo;

                    // Keyboard players, or mixed-control players whose last input was not the
                    // joystick, aim at the mouse shifted by the camera position. Everyone else
                    // aims along AimAngle at the projectile's original horizontal reach, e.g.
                    // source X 100 and target X 400 give a distance of 300.
                    if (playerNo != -1 && (Game.Players[playerNo].ControlType == ControlType.Keyboard || (Game.Players[playerNo].ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast)))
                        targetPosition = new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Game.Camera.Position;
                    else
                        targetPosition = Utils.GetPointInDirection((hitTarget as dynamic).Position, (hitTarget as Rupert).AimAngle, Math.Abs(proj.SourceObject.X - proj.TargetPosition.X));
                }
                else
                    targetPosition = (hitTarget as dynamic).Position + new Vector2f(proj.SourceObject.X - proj.TargetPosition.X, 0);
            }
            else
                targetPosition -= new Vector2f(0f, ProjectileRepelToSourceRangeY.Random());

            float repelAngle = CalculateAngle(proj.Position, targetPosition, false);

            proj.Rotation = repelAngle;
            proj.StartRotation = repelAngle;

            // Thanks https://en.sfml-dev.org/forums/index.php?topic=21897.15
            // Vector velocity is all we need to update the position of the projectile.
            // These lines just calculate it based on the sprite's rotation and a predefined speed
            float velRotRads = (float)Utils.ToRadians(repelAngle);
            // An angle of 0 gives the velocity (StartSpeed, 0), so the projectile keeps its launch
            // speed and only changes direction.
            proj.Velocity = new Vector2f((float)Math.Cos(velRotRads) * proj.StartSpeed, (float)Math.Sin(velRotRads) * proj.StartSpeed);

            proj.SetTargetPosition(targetPosition, proj.Position);
            // Making the repeller the source means later hits are credited to them.
            proj.SourceObject = hitTarget as Entity;
            
            if (proj.Trail != null)
                proj.Trail.LineColor = new Color(255, 255, 255, 200);

            proj.JustRepelled = true;
            proj.TimesRepelled++;

            proj.SetLifeSpan(ProjectileLifeSpan);

            // Clearing the hit state lets the returned projectile hit again, including
            // non-players.
            proj.HitCount = 0;
            proj.HitGround = false;
            // The cast truncates, e.g. 25 damage × 1.5 gives 37.
            proj.Damage = (uint)(proj.Damage * ProjectileRepelDamageMulti);
            proj.CanOnlyHitPlayers = false;

            Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt, 0, Audio.VolumeScaleBasedOnPos(proj.X, Game.Camera), 1.0f);

            Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 0.6f * Audio.VolumeScaleBasedOnPos(proj.X, Game.Camera), 1.0f);

            AnimatedSprite critHit = Graphics.GetAnimatedSprite(Game, Utils.RandomInt(0, 1) == 1 ? "effect/meleeHit1.xml" : "effect/meleeHit2.xml", true, true);
            critHit.RemoveOnAnimationFinish = true;
            critHit.Position = proj.Position;
            Game.Layer_OtherAbove.AddChild(critHit, callOnAdded: true, updateTransformB: true);

            // The combo label first appears on the second repel, e.g. "2HIT".
            if (proj.TimesRepelled >= 2)
            {
                TextParticle critText = new TextParticle(Game, proj.TimesRepelled + "HIT", (hitTarget as DisplayObject).Y, -700, Utils.RandomInt(-200, 200), 500, "", default, default, 35);
                critText.Position = new Vector2f(proj.X, critText.GroundY);
                critText.Model.Y = -Math.Abs(critText.GroundY - (proj.Y - 100));
                Game.Layer_OtherAbove.AddChild(critText, callOnAdded: true, updateTransformB: true);
            }

            // Networking
            if (proj.NetworkID != -1)
                NetworkObjectEvent(NET_PROJ_REPEL, false, new object[] {(short)proj.NetworkID, (short)(hitTarget is Entity ? (hitTarget as Entity).NetworkID : -1), (int)proj.Position.X, (int)proj.Position.Y, repelAngle, (int)targetPosition.X, (int)targetPosition.Y});

            // Stats & Achievements
            if ((hitTarget as Rupert).PlayerNo != -1)
                Game.Players[(hitTarget as Rupert).PlayerNo].Stats.ProjsHit++;

            // The stored stat is read, incremented and written back only when the read succeeds.
            if (Game.SteamworksEnabled)
            {
                int projsHit;
                if (Steamworks.SteamUserStats.GetStat("proj_hit", out projsHit))
                    Steamworks.SteamUserStats.SetStat("proj_hit", ++projsHit);

                // Once the count reaches the threshold, the unlock goes to every local player with
                // save data in local multiplayer, or only to the main player otherwise.
                if (projsHit >= 262)
                {
                    if (Game.LocalMultiplayer)
                    {
                        for (int i = 0; i < Game.Players.Count; i++)
                            if (Game.Players[i] != null && Game.Players[i].SaveData != null)
                                Game.Players[i].SaveData.WeaponUnlocks_Melee[9] = true;
                    }
                    else
                        Game.Player.SaveData.WeaponUnlocks_Melee[9] = true;

                    Steamworks.SteamUserStats.SetAchievement("BATTER_UP");
                    Steamworks.SteamUserStats.StoreStats();
                }
            }
        }
    }
}
