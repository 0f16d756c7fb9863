/*
 * A ground spike entity that waits out a rise delay while throwing dirt, then plays a rise
 * animation that damages and knocks back characters standing at its foot, each character at most
 * once. When fully risen it either holds a pose that shows its damage and becomes solid, or, with
 * InstantRetract set, plays the animation backwards and removes itself from its parent on reaching
 * frame 1. Damage taken picks one of five risen frames by remaining health, and death scatters
 * broken-part and bone particles. Spawn data is packed and unpacked in one fixed order, with some
 * fields present only depending on InstantRetract and Visible.
 */
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Effects.Particles;
using TALBETRA.Display;
using Lidgren.Network;
using TALBETRA.Entities.Characters;
using SFML.Graphics;

namespace TALBETRA.Entities.Objects
{
    class BoneSpike : PhysicalEntity
    {
        /// <summary>
        /// Seconds left before the spike appears, counted down in Update; dirt starts once it is at
        /// or below 1, so with the default of 1 dirt flies from the first update.
        /// </summary>
        public float RiseTimer = 1;
        /// <summary>
        /// Accumulates frame time so dirt spawns every 0.05 s whatever the frame rate; for example
        /// dt 0.12 from 0 spawns two particles and carries 0.02.
        /// </summary>
        float DirtTimer = 0;
        /// <summary>
        /// Offset 0 to 4 added to frame 15 to pick the risen pose that matches the remaining
        /// health.
        /// </summary>
        int DamageFrame = 0;
        uint SpikeDamage = 2500;
        float SpikeKnockback = 800;
        /// <summary>
        /// Characters already hurt by this spike; nothing here clears it, so each one is damaged
        /// and knocked back at most once per spike.
        /// </summary>
        List<Character> HitObjects = new List<Character>();
        public bool InstantRetract = false;
        public BoneSpike(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("character/skeletonBoss/BoneSpike/BoneSpike.xml"))
        {
            SpawnType = ObjectSpawnType.Object_BoneSpike;
            // The body is 50 by 300 with its origin 10 above the bottom, so it extends upward from
            // Position.
            Collision_Body = new RectangleShape(new Vector2f(25 * 2, 300));
            Collision_Body.Origin = new Vector2f(25 * 2 / 2, 290); //Spikes Body
            Collision_Base = new RectangleShape(new Vector2f(25 * 2, 45));
            Collision_Base.Origin = new Vector2f(25 * 2 / 2, 35); //Spike Base

            // Picks model frame 1 or 2 at random; the chosen frame is written into the spawn data
            // so clients show the same one.
            Model.GotoAndStop(Utils.RandomInt(0, 1) == 0 ? 1 : 2);
            Model.Anim.GotoAndStop(1);
            // Stays hidden until RiseTimer runs out, and Damage ignores hits while hidden.
            Visible = false;

            HealthMax = 20000;
            Health = HealthMax;

            CanBePushed = false;
            CanBeSetOnFire = false;

            // Non-solid while rising; collision is switched on only when it is fully risen without
            // InstantRetract.
            IgnoreEntityCollision = true;
            IgnoreProjectileCollision = true;

            Moveable = false;

            ProjRicochet = false;
        }
        public override void Init()
        {
            base.Init();
            SyncOverNetwork();
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            // Nothing counts down until the spike is attached to a parent.
            if (Parent == null) return;

            if (RiseTimer > 0)
            {
                RiseTimer -= dt;
                if(RiseTimer <= 0)
                {
                    // Clamping to 0 stops the outer branch on later updates, so the reveal and
                    // animation start happen once.
                    RiseTimer = 0;
                    Model.Anim.GotoAndPlay(1);
                    Visible = true;
                }

                // Dirt spawns over the final second of the countdown, including the update that
                // reaches zero.
                if(RiseTimer <= 1)
                {
                    DirtTimer += dt;
                    while(DirtTimer >= 0.05f)
                    {
                        DirtTimer -= 0.05f;
                        Particle.SpawnParticle(Position, Game.Layer_Objects, Game, Game.GetLevelDirt(), Y, new MinMax(-30, 30), new MinMax(-500, -150), new MinMax(-300, 300), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0, 0);
                    }
                }
            }
        }
        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if (Model.Anim.Playing && Parent != null)
            {
                // Frame 15 is the top of the rise animation.
                if (Model.Anim.CurrentFrame == 15)
                {
                    //Fully Risen
                    if (InstantRetract) Model.Anim.PlayInReverse = true;
                    else
                    {
                        // Stopping here holds the risen pose and ends Playing, which also ends the
                        // hurt checks below.
                        Model.Anim.GotoAndStop(15 + DamageFrame);
                        IgnoreEntityCollision = false;
                        IgnoreProjectileCollision = false;
                    }
                }
                else if (Model.Anim.PlayInReverse && Model.Anim.CurrentFrame == 1)
                {
                    //Back in the Ground! Spike is Dead!
                    if (Parent != null) Parent.RemoveChild(this);
                    // Returning keeps a removed spike from spawning dirt or hurting anything.
                    return;
                }

                // One dirt particle per animation frame while playing, both rising and retracting.
                Particle.SpawnParticle(Position, Game.Layer_Objects, Game, Game.GetLevelDirt(), Y, new MinMax(-40, 40), new MinMax(-700, -300), new MinMax(-350, 350), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0, 0);

                // Impact sounds play once, on the first frame after the rise starts, never while
                // retracting.
                if (Model.Anim.CurrentFrame == 2 && !Model.Anim.PlayInReverse)
                {
                    Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 0.5f, Utils.RandomInt(75, 85) / 100f);
                    Audio.PlaySound("misc/boss_fat_ground_impact.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 0.85f, Utils.RandomInt(110, 130) / 100f);
                }

                //Hurt Objects
                if (!Model.Anim.PlayInReverse && Model.Anim.CurrentFrame >= 2)
                {
                    // While rising, every collidable object is checked on each frame from 2 up.
                    for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                    {
                        dynamic Target = Game.Level.CollisionList[i];

                        // Only characters other than SkeletonBoss are affected, and other spikes
                        // are excluded.
                        bool Skip = !(Target is Character && !(Target is SkeletonBoss)) || Target is BoneSpike;
                        if (Skip) continue;

                        if (HitObjects.Contains(Target)) continue; //If Already Hit this Object... Skip!

                        // Tests a circle of radius 28 at the spike's position against the target's
                        // base rectangle, so only targets at the spike's foot are hit.
                        if (!Collision.CircleRectangleCollision(Position, 28, (Target as CollisionEntity).Collision_Base, (Target as CollisionEntity).Position)) continue; //If Collision Not Occuring. Don't Affect!

                        //Do Damage and Knockback
                        if (Target is Zombie && !(Target as PhysicalEntity).IsDead())
                        {
                            // Each of the four body-part hits has its own 50 percent chance, so a
                            // zombie may take none or all of them before the general damage below.
                            if (Utils.RandomInt(0, 1) == 0) (Target as Zombie).DamageBodyPart(2, 6000 * 2, this, true, DamageType.SHARP, false);
                            if (Utils.RandomInt(0, 1) == 0) (Target as Zombie).DamageBodyPart(3, 2500, this, true, DamageType.SHARP, false);
                            if (Utils.RandomInt(0, 1) == 0) (Target as Zombie).DamageBodyPart(4, 2500, this, true, DamageType.SHARP, false);
                            if (Utils.RandomInt(0, 1) == 0) (Target as Zombie).DamageBodyPart(0, 6000, this, true, DamageType.SHARP, false);
                        }
                        // The general 2500 sharp hit goes only to living targets that can take
                        // damage.
                        if ((Target as PhysicalEntity).CanTakeDamage && !(Target as PhysicalEntity).IsDead()) (Target as PhysicalEntity).Damage(SpikeDamage, DamageType.SHARP, this);

                        if (Target is Character)
                        {
                            Character Inc = Target as Character;

                            float Kb = SpikeKnockback;
                            float Dir_Mod;
                            //Hit X! | InstantRetractCheck
                            if (!InstantRetract)
                                Dir_Mod = Inc.X > this.X ? 1 : -1;
                            else Dir_Mod = (Model.Anim.CurrentFrame == 1 ? -1 : 1) * 1.5f;
                            Inc.KnockBack(new Vector2f(Kb * Dir_Mod, 0), true, InstantRetract, true);
                        }

                        // Recorded so later frames of this rise skip the same target.
                        HitObjects.Add(Target);
                    }
                }
            }
        }
        /// <summary>
        /// Turns collision off, spawns a SpikeSkeleton at this spot, then deals damage equal to
        /// current Health to kill the spike; since Damage ignores hidden spikes, the kill happens
        /// only if the spike is visible.
        /// </summary>
        public void SpawnSpikeSkeleton()
        {
            IgnoreEntityCollision = true;
            IgnoreProjectileCollision = true;

            SpikeSkeleton Skel = (SpikeSkeleton)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_SpikeSkeleton, Position, true);
            //This Spike has been used to create a skeleton...
            //So it's dead!
            Damage(Health);
        }
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // Returns current health unchanged while the spike is hidden.
            if (!Visible) return Health; //No Damage!

            base.Damage(amount, damageType, sourceObject, hitObject);

            // Constant damage types skip the bone impact sound.
            if(!DamageType.CONSTANT(damageType)) Audio.PlayRandomSound(Assets.Sounds_ImpactBone, 0, 0.45f, Utils.RandomInt(65, 95) / 100f);
            UpdateDamageFrame();
            Particle.Explosion(new Vector2f(X, Y - Utils.RandomInt(5, 260)), Utils.RandomInt(1, 3), Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/skeletonBoss/boneParticle.xml"), Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, 600), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0, 0);

            return Health;
        }
        void UpdateDamageFrame()
        {
            // For example 7000 of 20000 health is 35 percent, under 0.4 but not 0.2, giving
            // DamageFrame 3 and pose 18; health at or above 80 percent leaves DamageFrame as it
            // was.
            if (Health < HealthMax * 0.2f) DamageFrame = 4;
            else if (Health < HealthMax * 0.4f) DamageFrame = 3;
            else if (Health < HealthMax * 0.6f) DamageFrame = 2;
            else if (Health < HealthMax * 0.8f) DamageFrame = 1;

            // Re-poses only when held at the risen frame, so a playing rise or retract is not
            // interrupted.
            if (Model.Anim.CurrentFrame >= 15 && !Model.Anim.Playing) Model.Anim.GotoAndStop(15 + DamageFrame);
        }
        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);

            Audio.PlayRandomSound(Assets.Sounds_ImpactBone, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 0.85f, Utils.RandomInt(50, 70) / 100f);
            Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 0.5f, Utils.RandomInt(115, 130) / 100f);

            // Four broken pieces spawn at fixed offsets from the spike's position; the part files
            // use base1 when the animation is on frame 1 and base3 otherwise.
            for (int i = 0; i < 4; i++)
            {
                //Values are based off HitBox
                //Base Pos
                Vector2f BasePos = new Vector2f();
                switch (i)
                {
                    case 0:
                        BasePos = new Vector2f(-37.44f, -258.6f);
                        break;
                    case 1:
                        BasePos = new Vector2f(-20.28f, -191.04f);
                        break;
                    case 2:
                        BasePos = new Vector2f(-6.48f, -111.24f);
                        break;
                    case 3:
                        BasePos = new Vector2f(-1.2f, -33f);
                        break;
                }

                Vector2f Pos = new Vector2f(X + BasePos.X, Y + BasePos.Y);
                Particle.SpawnParticle(Pos, Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/skeletonBoss/BoneSpike/base" + (Model.Anim.CurrentFrame == 1 ? 1 : 3) + "BrokenPart" + (i + 1) + ".xml"), Y, new MinMax(-60, 20), new MinMax(-1000, -400), new MinMax(-200, 200), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, true, 0, 0);
            }

            //Base
            for (int i = 0; i < 5; i++)
            {
                // Five bone particles on each side of the base, stepping up 17 px on the right and
                // 12 px on the left, thrown right and left respectively.
                Particle.SpawnParticle(new Vector2f(X + 6 * 1, Y - 17 * i), Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/skeletonBoss/boneParticle.xml"), Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(100, 600), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0, 0);
                Particle.SpawnParticle(new Vector2f(X + 6 * -1, Y - 12 * i), Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/skeletonBoss/boneParticle.xml"), Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, -100), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0, 0);
            }
        }
        /// <summary>
        /// The write order here must match UnpackUpdateSpawn exactly or every later read is
        /// misaligned.
        /// </summary>
        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            buffer.Write(Position.X);
            buffer.Write(Position.Y);
            buffer.Write(InstantRetract);
            // RiseTimer is sent only for retracting spikes; the unpack reads it under the same
            // condition.
            if (InstantRetract) buffer.Write(RiseTimer);
            buffer.Write(Visible);
            if (Visible)
            {
                buffer.Write(Health);
                buffer.Write((byte)Model.CurrentFrame);
                buffer.Write((bool)Model.Anim.Playing);
                buffer.Write((byte)Model.Anim.CurrentFrame);
                //If Retracting
                if (InstantRetract)
                {
                    buffer.Write(Model.Anim.PlayInReverse);
                }
                else
                {
                    // The unpack copies this single flag to both entity and projectile collision.
                    buffer.Write(IgnoreEntityCollision); //If entity Colliion Is TRUE!
                }
            }
            else
            {
                // A hidden spike sends only its model frame.
                buffer.Write((byte)Model.CurrentFrame);
            }
        }
        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            Position = new Vector2f(buffer.ReadFloat(), buffer.ReadFloat());
            InstantRetract = buffer.ReadBoolean();
            if (InstantRetract) RiseTimer = buffer.ReadFloat();
            Visible = buffer.ReadBoolean();
            if (Visible)
            {
                Health = buffer.ReadUInt32();
                Model.GotoAndStop((int)buffer.ReadByte());
                bool Playing = buffer.ReadBoolean();
                int Anim = buffer.ReadByte();
                // Restores whether the animation was running as well as its frame.
                if (Playing) Model.Anim.GotoAndPlay(Anim);
                else Model.Anim.GotoAndStop(Anim);
                if (InstantRetract)
                {
                    Model.Anim.PlayInReverse = buffer.ReadBoolean();
                }
                else
                {
                    IgnoreEntityCollision = buffer.ReadBoolean();
                    IgnoreProjectileCollision = IgnoreEntityCollision;
                }
            }
            else
            {
                //Dissapear !
                Model.GotoAndStop((int)buffer.ReadByte());
                // Resets to the hidden, unrisen pose.
                Model.Anim.GotoAndStop(1);
                Visible = false;
            }
        }
        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // Event 1 refreshes the damaged pose from the current Health.
            if(eventID == 1)
            {
                UpdateDamageFrame();
            }
        }
    }
}
