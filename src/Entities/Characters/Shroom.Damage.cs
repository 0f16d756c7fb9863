/*
 * Handles damage taken by a Shroom. Outside damage is ignored while it is invisible or on frame 5.
 * The first self-inflicted hit sets off a one-time explosion with blood, sounds and damage to
 * nearby players. All damage then goes to the base handler, with self-inflicted damage passed on
 * as NO_BLOOD. Afterwards, frames change according to remaining health and hit type, maggots are
 * shed as health drops, and the Shroom removes itself late in the frame 5 animation.
 */
using System;
using System.Linq;
using SFML.System;
using SFML.Graphics;
using SFML.Audio;
using TALBETRA.Weapons;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Characters {
    partial class Shroom : Character
    {
        public override uint Damage(uint amount, uint damageType = 0u, object sourceObject = null, object hitObject = null) {
            // On frame 5, only self-inflicted damage gets through, so outside hits do nothing
            // while that frame is shown.
            if(!Visible || (Model.CurrentFrame == 5 && damageType != DamageType.SELF_INFLICTED)) {
                return Health;
            }
            // Exploded stays set, so later self-inflicted hits skip the explosion.
            if(!Exploded && damageType == DamageType.SELF_INFLICTED) {
                Exploded = true;
                int bloodAmount = Utils.RandomInt(50, 75);
                // Example: a roll of 60 with BloodAmount 50 gives 30 chunks; Math.Max keeps at
                // least one chunk even at 0.
                if (Game.Config.BloodAmount != 100)
                    bloodAmount = (int)Math.Max(bloodAmount * (Game.Config.BloodAmount / 100.0f), 1);
                // Spawn explosion
                Particle.Explosion(Position - new Vector2f(0, Collision_Body.Size.Y / 2), bloodAmount, Game.Layer_Objects, Game, ObjectSpawnType.Blood_Chunk, Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, 600), 500.0f, true, false, 0, false, true, ObjectSpawnType.Blood_Decal);
                // Sound
                Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1.0f);
                Audio.PlayRandomSound(Assets.Sounds_Splat, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1.0f);
                // Damage all players within radius
                for (int i = 0; i < Game.Players.Count; i++) {
                    // Only players inside a box reaching 150 units horizontally and 100 vertically
                    // are hit.
                    if (Game.Players[i] == null || Game.Players[i].Character == null || !Game.Players[i].Character.CanTakeDamage || Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) > 100 || Math.Abs(Position.X - Game.Players[i].Character.Position.X) > 150)
                        continue;
                    Game.Players[i].Character.Damage(ExplodeDamage, DamageType.NORMAL, this);
                }
            }
            // Base damage logic
            base.Damage(amount, damageType == DamageType.SELF_INFLICTED ? DamageType.NO_BLOOD : damageType, sourceObject, hitObject);
            // Set frame
            if (Health > 0 && Model.CurrentFrame == 2) {
                // A surviving Shroom on frame 2 switches to frame 3, which also blocks the
                // heavy-reaction step below on this call.
                Model.GotoAndStop(3);
                IgnoreEntityCollision = false;
                if(AI != null)
                    AI.FaceTarget = true;
            }
            // Reaction frame on heavy damage
            if(Health > 0 && !DamageType.CONSTANT(damageType) && Model.CurrentFrame != 3 && (!(hitObject is Projectile) || (hitObject as Projectile).HeavyImpact)) {
                CanMove = false;
                Velocity = new Vector2f();
                Model.SetFrame(4);
                Model.Anim.GotoAndPlay(1);
            }
            // Do maggot stuff
            if (MaggotCount > 0) {
                // Example: HealthMax 80 and Health 25 give ceil(2.5) = 3, so MaggotCount 8 drops
                // to 3 and five maggots spawn; at zero health every maggot spawns.
                int maggotsDead = (int)Math.Ceiling((Health / (HealthMax / 8.0f)));
                while(maggotsDead < MaggotCount) {
                    MaggotCount--;
                    Particle.SpawnParticle(GetMaggotPos(MaggotCount + 1), Game.Layer_Objects, Game, ObjectSpawnType.Character_Maggot, Y, new MinMax(-100, 100), new MinMax(-1600, -600), new MinMax(-400, 400), 500.0f, true, false, -1, true);
                }
            }
            // Remove self if complete
            if (Model.CurrentFrame == 5 && Model.Anim.CurrentFrame >= 28) {
                RemoveOnDeath = true;
                Parent?.RemoveChild(this, false, true);
            }
            // Return health
            return Health;
        }
    }
}
