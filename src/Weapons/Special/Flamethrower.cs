/*
 * Configures a fire-damage projectile weapon whose hits leave burning areas. On collision, a
 * physical entity that is hit is set alight. The impact point is then tested against the circles
 * of fires this weapon already spawned: a covering fire is refreshed, otherwise the server creates
 * a new one. The Fires list, kept in step through each fire's Removed event, drives both that test
 * and the volume of a looping flame sound.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using SFML;
using SFML.Audio;
using SFML.System;
using SFML.Graphics;
using SFML.Window;

namespace TALBETRA.Weapons.Special
{
    internal class Flamethrower : ProjectileWeapon
    {
        private Sound SoundEffect_Flames;
        /// <summary>
        /// Live fires spawned by this weapon; entries are added only in SpawnFire and removed only
        /// through OnFireRemoved.
        /// </summary>
        private List<TALBETRA.Effects.Fire> Fires = new List<Effects.Fire>();

        public Flamethrower(Game game, TALBETRA.Entities.Entity sourceObject) : base(game, sourceObject)
        {
            this.Damage = 500u;
            this.ProjectileSpeed = new MinMax(2500);
            this.RandomTargetPosoffset.Set(0, 50);
            this.ProjectileLifeSpan = 2f;
            this.HitMax = new MinMax(20);
            this.DamageType = DamageType.FIRE;
            this.Automatic = true;
            this.FireGap = 30u;
            this.IgnoreGravity = false;
            this.RotateBasedOnVelocity = true;
            this.ExplodeOnReachTargetPosOnlyInLevelBounds = true;
            this.DamageBodyParts = false;
            this.ProjectileMass = 0.8f;
            this.ProjectileTint = new Color(255, 255, 255, 162);
            this.Trail = new Effects.Trail(game);
            this.Trail.LineColor = new Color(255, 255, 255, 124);
            this.Trail.Thickness = 12f;
            this.Trail.SetTexture(Display.Graphics.GetTexture("effect/trail.png"));
            this.DisplayName = "Flamethrower";
            this.Frame = 4;
            this.SoundEffect_LoopStart = "weapons/SFX_FlameGunStart.ogg";
            this.SoundEffect_Loop = "weapons/SFX_FlameGunloop.wav";
            this.SoundEffect_Flames = new Sound(Audio.GetSoundBuffer("weapons/SFX_FlameLoop.wav", false, true));
            this.SoundEffect_Flames.Loop = true;
            this.AmmoMax = 300;
            // Assigned after AmmoMax so the weapon starts full at 300.
            this.Ammo = AmmoMax;
            this.AmmoType = 4;
       }

        public override Object GetProjectileModel( )
        {
            return Display.Graphics.GetAnimatedSprite(this.Game, "effect/bullet/fire.xml");
        }

        public override void OnProjectileCollision(Projectile proj, dynamic hitTarget = null, int blocked = 0)
        {
            // Casting to object makes the base call statically bound instead of dispatching
            // dynamically on the runtime type of the hit target.
            base.OnProjectileCollision(proj, (object)hitTarget, blocked);
            Vector2f targetPos = proj.Position;
            if (hitTarget != null)
            {
                if (hitTarget is Entities.PhysicalEntity)
                    hitTarget.SetOnFire(true, 5, this.SourceObject);
                // The fire is placed at the hit target's coordinates, one unit below its Y, rather
                // than at the projectile's position.
                targetPos = new Vector2f(hitTarget.X, hitTarget.Y + 1);
            }
            
            if (targetPos.Y < Game.Level.Boundaries.Top)
                return;
            
            // Landing inside an existing fire's collision circle only refreshes that fire, so
            // repeated hits on one spot keep one fire alive instead of stacking new ones.
            for (int i = 0; i < Fires.Count; i++)
            {
                if (Collision.InCircle(Fires[i].Position - Fires[i].CollisionShape.Origin + new Vector2f(Fires[i].CollisionShape.Radius, Fires[i].CollisionShape.Radius), Fires[i].CollisionShape.Radius, targetPos))
                {
                    Fires[i].Refresh();
                    return;
                }
            }
            SpawnFire(targetPos);
        }

        private void SpawnFire(Vector2f pos)
        {
            // Fires are created only on the server and sent to clients below, so on a client the
            // Fires list stays empty and no flame sound starts here.
            if (!this.Game.IsServer)
                return;

            Effects.Fire fire = new Effects.Fire(Game);
            fire.SourceObject = this.SourceObject;
            fire.Position = pos;
            this.Game.Layer_Objects.AddChild(fire);
            
            fire.Removed += OnFireRemoved;
            
            Fires.Add(fire);

            if (SoundEffect_Flames != null && SoundEffect_Flames.CPointer != IntPtr.Zero)
            {
                // Volume is one twentieth of the effective effects volume per live fire, capped at
                // the full effective volume: with an effective volume of 80 and 5 fires it is 20,
                // and from 20 fires on it stays at 80.
                SoundEffect_Flames.Volume = Math.Min((Audio.GetVolume(0) * (Audio.MasterVolume / 100f)) / 20f * Fires.Count, Audio.GetVolume(0) * (Audio.MasterVolume / 100f));
                if(SoundEffect_Flames.Status != SoundStatus.Playing)
                    SoundEffect_Flames.Play();
            }

            if (Game.Multiplayer)
                Entities.Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Fire, fire);
        }

        private void OnFireRemoved(object sender, EventArgs e)
        {
            Effects.Fire fire = sender as Effects.Fire;
            // Unsubscribing and removing keep the list equal to the live fires; the volume uses
            // the same formula as SpawnFire, and the loop stops once none remain.
            fire.Removed -= OnFireRemoved;
            Fires.Remove(fire);

            if (SoundEffect_Flames != null && SoundEffect_Flames.CPointer != IntPtr.Zero)
            {
                SoundEffect_Flames.Volume = Math.Min((Audio.GetVolume(0) * (Audio.MasterVolume / 100f)) / 20f * Fires.Count, Audio.GetVolume(0) * (Audio.MasterVolume / 100f));
                if (Fires.Count == 0)
                    SoundEffect_Flames.Stop();
            }
        }
    }
}
