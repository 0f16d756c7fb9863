/*
 * Handles what a projectile weapon does besides firing: explosion damage and knockback on each
 * object hit, muzzle flash sprites, the default projectile shape, a launch angle for a ballistic
 * arc, the Reloading flag, and the magazine and reserve ammo counts. Every ammo change refreshes
 * either the main HUD, when the owner is the local player outside local multiplayer, or the owning
 * player's own HUD. Reload state and reserve changes can also go out as network object events. The
 * charge sound only gets a target volume from its start and stop methods, and UpdateAnimation must
 * run each frame to fade it toward that target.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using SFML.Audio;

namespace TALBETRA.Weapons
{
    partial class ProjectileWeapon : Weapon
    {
        protected virtual void OnExplosionHitObj(PhysicalEntity obj, Projectile proj, AnimatedSprite explosion)
        {
            // Zombies roll for separate damage on torso, head and each arm before the general
            // Damage call below, so one explosion can hurt several body parts and the whole body.
            if (obj is Zombie zombie && !obj.IsDead())
            {
                var zombieIsSkeleton = obj is Skeleton;

                if (zombieIsSkeleton || Utils.RandomInt(0, 2) == 0) //33% chance to damage torso for normal zombies, always for skeletons
                    (obj as Zombie).DamageBodyPart(BodyPartType.Torso, (uint)proj.ExplosionDamage, SourceObject, true, DamageType.EXPLOSIVE);

                // && binds tighter than ||, so a skeleton that fails the first roll gets a second,
                // separate roll for the head; the left arm below works the same way.
                if (Utils.RandomInt(0, 1) == 0 || zombieIsSkeleton && Utils.RandomInt(0, 2) != 0)
                    (obj as Zombie).DamageBodyPart(BodyPartType.Head, (uint)proj.ExplosionDamage, SourceObject, true, DamageType.EXPLOSIVE);

                if (Utils.RandomInt(0, 1) == 0 || zombieIsSkeleton && Utils.RandomInt(0, 2) != 0)
                    (obj as Zombie).DamageBodyPart(BodyPartType.LeftArm, (uint)proj.ExplosionDamage, SourceObject, true, DamageType.EXPLOSIVE);

                if (Utils.RandomInt(0, 1) == 0)
                    (obj as Zombie).DamageBodyPart(BodyPartType.RightArm, (uint)proj.ExplosionDamage, SourceObject, true, DamageType.EXPLOSIVE); //50% chance to damage right arm
            }
            

            // Damage to Rupert is scaled by ExplosionDamagePlayerMulti and truncated by the uint
            // cast: 30 damage at 0.5 gives 15.
            if (!obj.IsDead()) obj.Damage((uint)((obj is Rupert) ? (float)proj.ExplosionDamage * ExplosionDamagePlayerMulti : proj.ExplosionDamage), DamageType.EXPLOSIVE, SourceObject, explosion);

            // Knockback is horizontal only and halved for Rupert. It pushes away from the
            // explosion's X, and an object exactly at that X is pushed toward negative X.
            if (obj is Character) (obj as Character).KnockBack(
                new Vector2f(((obj is Rupert) ? proj.ExplosionKnockback / 2f : proj.ExplosionKnockback) * (obj.X > explosion.X ? 1 : -1), 0),
                ExplosionKnockbackAnim,
                ExplosionKnockbackIgnoreResistance
            );
        }

        /// <summary>
        /// Empty virtual hooks for subclasses to override.
        /// </summary>
        protected virtual void OnExplosionAnimEnd(Object sender, EventArgs e) { }

        public virtual void OnProjectileLifeEnd() { }

        protected virtual void MuzzleFlash(Vector2f pos, float direction)
        {
            if (MuzzleFlashAnimations.Count == 0) return;

            // Picks one of the listed flash animations at random; the early return above keeps the
            // index range from being empty.
            AnimatedSprite muzzleFlash = new AnimatedSprite(Game, MuzzleFlashAnimations[
                Utils.RandomInt(0, MuzzleFlashAnimations.Count - 1)
            ]);
            muzzleFlash.Position = pos;
            muzzleFlash.Rotation = direction;
            muzzleFlash.Looping = false;
            muzzleFlash.RemoveOnAnimationFinish = true;
            if (MuzzleFlashScale != 1) muzzleFlash.SetScale(MuzzleFlashScale);
            // A random vertical flip varies flashes that share an animation.
            if (Utils.RandomInt(0, 1) == 1)
                muzzleFlash.ScaleY = -muzzleFlash.ScaleY;
            // Tint and scale are only applied when they differ from the defaults.
            if (MuzzleFlashTint != Color.White) muzzleFlash.SetColor(MuzzleFlashTint, true, false);

            Game.Layer_OtherAbove.AddChild(muzzleFlash);
        }

        public virtual object GetProjectileModel()
        {
            var size = 4;
            var shape = new CircleShape(size);
            // Putting the origin at the radius centres the circle on the projectile's position.
            shape.Origin = new Vector2f(size, size);
            shape.FillColor = Color.Black;
            shape.SetPointCount(20);
            return shape;
        }

        public float CalculateAngle(Vector2f startPos, Vector2f targetPos, bool lob = false)
        {
            //https://stackoverflow.com/questions/14053681/object-arc-towards-target-c-sharp-xna/14055198#14055198
            double dx = startPos.X - targetPos.X;
            double dy = startPos.Y - targetPos.Y;
            double startV = ProjectileSpeed.Max;
            double g = Game.Gravity * ProjectileMass;

            // Solves the launch angle for fixed speed ProjectileSpeed.Max under gravity scaled by
            // ProjectileMass. dx and dy are start minus target, so dx is negative when the target
            // lies to the right.
            var vPow2 = startV * startV;
            var root = startV * startV * startV * startV - g * (g * (dx * dx) + 2 * dy * vPow2);
            // lob takes the + root, which is the steeper of the two arcs; without it the flatter
            // arc is used.
            if (lob) root = vPow2 + Math.Sqrt(root); else root = vPow2 - Math.Sqrt(root);

            // A negative discriminant makes Math.Sqrt return NaN, meaning the target is out of
            // range at this speed, so 0 is returned.
            if (double.IsNaN(root)) //missile can't reach target
                return 0;

            // Example: speed 10, g 10, target 10 to the right on the same height gives a
            // discriminant of 0, root 100, and atan(100 / -100) = -45 degrees. Atan covers only
            // half the circle, so the next line adds 180 when the target is to the left.
            var angle = (float)Utils.ToDegrees(Math.Atan(root / (g * dx)));
            if (targetPos.X < startPos.X) angle += 180;
            return angle;
        }

        public virtual void Reload(bool syncOverNetwork = true)
        {
            // An AmmoReserveMax of 0 means the reserve is neither checked nor used up. Otherwise
            // reloading with an empty reserve does nothing.
            if (Reloading || (AmmoReserveMax != 0 && AmmoReserve <= 0)) return;
            Reloading = true;

            if (syncOverNetwork) NetworkObjectEvent(NET_RELOAD, true);
        }

        public virtual void ReloadEnd(bool syncOverNetwork = true)
        {
            Reloading = false;
            // With TopOffAmmoOnReloadEnd the magazine is filled without touching AmmoReserve;
            // otherwise ammo is expected to arrive through IncAmmo.
            if (TopOffAmmoOnReloadEnd) Ammo = AmmoMax;
            if (Game.HUD != null)
            {
                if (SourceObject == Game.Player.Character && !Game.LocalMultiplayer)
                    Game.HUD.SetAmmo(Ammo, AmmoReserve);
                else if ((SourceObject as Character).PlayerNo != -1)
                    Game.Players[(SourceObject as Character).PlayerNo].PlayerHUD.SetAmmo(Ammo, AmmoReserve);
            }

            if (syncOverNetwork) NetworkObjectEvent(NET_RELOAD_END, true);
        }

        public virtual void ReloadInterrupt(bool syncOverNetwork = true)
        {
            Reloading = false;

            if (syncOverNetwork) NetworkObjectEvent(NET_RELOAD_INTERRUPT, true);
        }

        public void IncAmmo(int amount = 1, bool updateHUD = true)
        {
            // Skips when the magazine is full, unless a limited reserve holds fewer rounds than
            // amount.
            if (Ammo >= AmmoMax && (AmmoReserveMax == 0 || AmmoReserve >= amount)) return;
            Ammo = Math.Min(Ammo + amount, AmmoMax);
            // The reserve loses the full amount even when Ammo was clamped. With Ammo 29 of 30 and
            // amount 5, Ammo becomes 30 and the reserve drops by 5.
            if (AmmoReserveMax != 0) AmmoReserve -= amount;

            if (updateHUD && Game.HUD != null)
            {
                if (SourceObject == Game.Player.Character && !Game.LocalMultiplayer)
                    Game.HUD.SetAmmo(Ammo, AmmoReserve);
                else if ((SourceObject as Character).PlayerNo != -1)
                    Game.Players[(SourceObject as Character).PlayerNo].PlayerHUD.SetAmmo(Ammo, AmmoReserve);
            }
        }

        public void DecAmmo(int amount = 1)
        {
            // Ammo never goes below zero. This method updates only the HUD and sends nothing over
            // the network.
            if (Ammo == 0) return;

            if (Ammo - amount <= 0) Ammo = 0;
            else Ammo -= amount;

            if (Game.HUD != null)
            {
                if (SourceObject == Game.Player.Character && !Game.LocalMultiplayer)
                    Game.HUD.SetAmmo(Ammo, AmmoReserve);
                else if ((SourceObject as Character).PlayerNo != -1)
                    Game.Players[(SourceObject as Character).PlayerNo].PlayerHUD.SetAmmo(Ammo, AmmoReserve);
            }
        }

        public void IncAmmoReserve(int amount = 1, bool updateHUD = true, bool syncOverNetwork = true)
        {
            // With AmmoReserveMax 0 and a reserve of 0 or more, this always returns at once.
            if (AmmoReserve >= AmmoReserveMax) return;
            AmmoReserve = Math.Min(AmmoReserve + amount, AmmoReserveMax);
            
            // The new reserve is sent as one byte, so only values up to 255 come through
            // unchanged.
            if (syncOverNetwork)
                NetworkObjectEvent(
                    NET_SET_AMMO_RESERVE,
                    false,
                    (byte)AmmoReserve
                );

            if (updateHUD && Game.HUD != null)
            {
                if (SourceObject == Game.Player.Character && !Game.LocalMultiplayer)
                    Game.HUD.SetAmmo(Ammo, AmmoReserve);
                else if ((SourceObject as Character).PlayerNo != -1)
                    Game.Players[(SourceObject as Character).PlayerNo].PlayerHUD.SetAmmo(Ammo, AmmoReserve);
            }
        }

        /// <summary>
        /// Unlike IncAmmoReserve, this does no clamping and no network sync.
        /// </summary>
        public void SetAmmoReserve(int reserve, bool updateHUD = true)
        {
            AmmoReserve = reserve;

            if (updateHUD && Game.HUD != null)
            {
                if (SourceObject == Game.Player.Character && !Game.LocalMultiplayer)
                    Game.HUD.SetAmmo(Ammo, AmmoReserve);
                else if ((SourceObject as Character).PlayerNo != -1)
                    Game.Players[(SourceObject as Character).PlayerNo].PlayerHUD.SetAmmo(Ammo, AmmoReserve);
            }
        }

        protected void StartLoopSoundEffect()
        {
            // A zero native handle counts as not playing, so a disposed sound is restarted instead
            // of skipped.
            if (
                SoundEffect_Loop.Length == 0 ||
                (LoopSoundEffect != null && LoopSoundEffect.CPointer != IntPtr.Zero && LoopSoundEffect.Status == SoundStatus.Playing)
            ) return;

            // The start sound plays once each time the loop begins. The loop Sound itself is
            // created on first use and reused afterward.
            if (SoundEffect_LoopStart.Length != 0) Audio.PlaySound(
                SoundEffect_LoopStart,
                4,
                -1,
                Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera)
            );

            if (LoopSoundEffect == null)
            {
                LoopSoundEffect = new Sound(Audio.GetSoundBuffer(SoundEffect_Loop, false, true));
                LoopSoundEffect.Loop = true;
            }
            // Volume is channel 0 volume times master volume as a fraction, times a factor from
            // the owner's X relative to the camera. It is set only at start and does not follow
            // later movement.
            LoopSoundEffect.Volume = Audio.GetVolume(0) * (Audio.MasterVolume / 100f) * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera);
            LoopSoundEffect.Pitch = Audio.Pitch;
            LoopSoundEffect.Play();
        }

        protected void StopLoopSoundEffect() { if (LoopSoundEffect != null) LoopSoundEffect.Stop(); }

        protected void StartChargeLoopSoundEffect()
        {
            if (SoundEffect_Charge == null) return;
            // The target is refreshed on every call, even while the sound is already playing, so
            // repeated calls keep it tracking the owner's position.
            ChargeSoundEffectVolumeTarget = Audio.GetVolume(0) * (Audio.MasterVolume / 100f) * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera);
            if (
                SoundEffect_Charge.Length == 0 ||
                (ChargeSoundEffect != null && ChargeSoundEffect.CPointer != IntPtr.Zero && ChargeSoundEffect.Status == SoundStatus.Playing)
            ) return;

            if (ChargeSoundEffect == null)
            {
                ChargeSoundEffect = new Sound(Audio.GetSoundBuffer(SoundEffect_Charge, false, true));
                ChargeSoundEffect.Loop = true;
            }
            // Starts silent; UpdateAnimation fades it up to ChargeSoundEffectVolumeTarget.
            ChargeSoundEffect.Volume = 0;
            ChargeSoundEffect.Pitch = Audio.Pitch;
            ChargeSoundEffect.Play();
        }

        protected void StopChargeLoopSoundEffect(bool now = false)
        {
            if (ChargeSoundEffect == null) return;

            // A zero target lets UpdateAnimation fade the sound out and stop it. now stops it at
            // once instead.
            ChargeSoundEffectVolumeTarget = 0;
            if (now) ChargeSoundEffect.Stop();
        }

        public virtual void UpdateAnimation(float dt)
        {
            if (
                ChargeSoundEffect != null &&
                ChargeSoundEffect.CPointer != IntPtr.Zero &&
                ChargeSoundEffect.Status == SoundStatus.Playing &&
                ChargeSoundEffect.Volume != ChargeSoundEffectVolumeTarget
            ) {
                // The step passed to StepTo is 75 * dt, so fade speed follows frame time: at dt
                // 0.02 the step is 1.5.
                ChargeSoundEffect.Volume = Utils.StepTo(ChargeSoundEffect.Volume, ChargeSoundEffectVolumeTarget, 75 * dt);
                if (ChargeSoundEffect.Volume <= 0) ChargeSoundEffect.Stop();
            }
        }

        /// <summary>
        /// The non-virtual base method lets overrides still run the shared reset.
        /// </summary>
        public virtual void ResetAnimation() { ResetAnimationBase(); }
        public void ResetAnimationBase()
        {
            Reloading = false;
            // Clears the rotation and offset of the arm2, hand2 and special nodes under the
            // owner's armfront node, skipping any node that is not found.
            AnimatedSprite armAnim = SourceObject.Model.Anim.GetNode("armfront");
            if (armAnim == null) return;
            if (armAnim.GetNode("arm2", false, 10) != null)
            {
                armAnim.GetNode("arm2", false, 10).Rotation = 0;
                armAnim.GetNode("arm2", false, 10).Position = new Vector2f();
            }
            if (armAnim.GetNode("hand2", false, 10) != null)
            {
                armAnim.GetNode("hand2", false, 10).Rotation = 0;
                armAnim.GetNode("hand2", false, 10).Position = new Vector2f();
            }

            if (armAnim.GetNode("special", false, 10) != null)
            {
                armAnim.GetNode("special", false, 10).Rotation = 0;
                armAnim.GetNode("special", false, 10).Position = new Vector2f();
            }
        }

        public virtual void ProjectileUpdate(Projectile proj, float dt) { }
    }
}
