/*
 * A chicken enemy that dies from any non-constant hit unless that hit knocks its head off. A head
 * hit leaves it headless, twice as fast and animating faster. Death switches to an explode
 * animation with a looping fuse sound. When that animation reaches frame 13 it explodes once: in
 * base defence it damages nearby damageable non-team entities, and elsewhere it damages nearby
 * player characters. At frame 27 it scatters feathers. Touching Rupert, or touching walls or
 * entities when ExplodeOnHitWall is set, makes it kill itself; the fuse sound is stopped on
 * explosion or removal.
 */
using Sentry;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Levels;
using static TALBETRA.Utils;

namespace TALBETRA.Entities.Characters
{
    class ZombieChicken : Character
    {
        /// <summary>
        /// Only set when sound volume is non-zero; cleared both at the explosion and in OnRemoved
        /// so the loop cannot outlive the chicken.
        /// </summary>
        private Sound FuseSound = null;
        /// <summary>
        /// Frame shown by the "body" node: 1 with head, 2 headless; set to 2 only in Damage.
        /// </summary>
        private int Head = 1;
        /// <summary>
        /// Offset of the head particle's spawn point; X is mirrored by ScaleX.
        /// </summary>
        private Vector2f HeadPos = new Vector2f(12.2f, -41.5f);
        const int ANIM_MOVE = 1;
        const int ANIM_EXPLODE = 2;
        public uint ExplodeDamage = 5000;
        /// <summary>
        /// Applied as the animation frame length once the head is lost.
        /// </summary>
        private float RunAnimFrameLength = 1f / 120f;
        /// <summary>
        /// True when the most recent damage was not self-inflicted; OnDeath uses it to skip most of
        /// the fuse.
        /// </summary>
        private bool GotHit = false;
        /// <summary>
        /// Keeps the blast to a single time even if frame 13 is seen on more than one update.
        /// </summary>
        private bool Exploded = false;
        public bool ExplodeOnHitWall = false;

        public ZombieChicken(Game game) : base(game, Display.Graphics.GetAnimatedSprite(game, "character/chicken/chicken.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Character_ZombieChicken;
            Collision_Body = new RectangleShape(new Vector2f(60f, 80f));
            Collision_Body.Origin = new Vector2f(30f, 75f);
            Collision_Base = new RectangleShape(new Vector2f(60f, 15f));
            Collision_Base.Origin = new Vector2f(30f, 10f);
            IgnoreLevelBoundariesSide = true;
            Model.GotoAndStop(ANIM_MOVE);
            // Integer division of the random value gives a top speed of roughly 400 to 500. For
            // example, 450 gives Acc 9000 and Friction 18000.
            SpeedMax = Utils.RandomInt(4000, 5000) / 10;
            Acc = SpeedMax * 20f;
            Friction = Acc * 2f;

            // The body stays after death so the explode animation can play, and it is removed when
            // that animation ends.
            RemoveOnDeath = false;
            RemoveOnDeathAnimationEnd = true;
            CorpseDisapearDelay = false;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            if (FuseSound != null)
            {
                FuseSound.Stop();
                FuseSound = null;
            }
        }

        public override void SetDefaultAI()
        {
            SetAI(new BasicChickenAI(Game));
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);
            if (IsDead())
            {
                // Frames before 13 are the fuse phase, so the head state stays visible.
                if (Model.Anim.CurrentFrame < 13)
                {
                    Model.Anim.GetNode("body")?.GotoAndStop(Head);
                }

                else
                {
                    if (!Exploded && Model.Anim.CurrentFrame == 13)
                    {
                        Exploded = true;
                        if (FuseSound != null)
                        {
                            FuseSound.Stop();
                            FuseSound = null;
                        }
                        if (Game.Config.SoundVolume != 0) Audio.PlaySound("misc/explode2.ogg", 4, -1, 0.3f * Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                        if (Game.Level.Mode == GameMode.BaseDefence)
                        {
                            for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                            {
                                CollisionEntity ent = Game.Level.CollisionList[i];
                                if (ent is PhysicalEntity && !ent.IgnoreAllCollision && (ent as PhysicalEntity).CanTakeDamage && !(ent as PhysicalEntity).IsDead() && !((ent as PhysicalEntity).Team == Team))
                                {
                                    // Ordinary entities must lie within 150 horizontally and 100
                                    // vertically. Base objects instead need their collision
                                    // polygon to meet a radius-100 circle placed at the offset
                                    // from them.
                                    if (!(ent is BaseObject) && (System.Math.Abs(Position.Y - ent.Position.Y) > 100 || System.Math.Abs(Position.X - ent.Position.X) > 150))
                                    {
                                        continue;
                                    }
                                    else if (ent is BaseObject && !Collision.PolygonIntersectsCircle(Position - ent.Position, 100, ent.Collision_Body))
                                    {
                                        continue;
                                    }
                                    // On the server, blasting any base object clears the wave
                                    // spawner's AchievTrack_Eggcellent flag.
                                    if (Game.IsServer && ent is BaseObject && (Game.Level as BaseDefenceLevel).WaveSpawner != null) (Game.Level as BaseDefenceLevel).WaveSpawner.AchievTrack_Eggcellent = false;
                                    (ent as PhysicalEntity).Damage(ExplodeDamage, DamageType.EXPLOSIVE, this);
                                }
                            }
                        }
                        else
                        {
                            // Outside base defence only player characters are hit, using the same
                            // 150 by 100 box and with no team check.
                            for (int p = 0; p < Game.Players.Count; p++)
                            {
                                if (!(Game.Players[p] != null && Game.Players[p].Character != null && Game.Players[p].Character.CanTakeDamage && System.Math.Abs(Position.Y - Game.Players[p].Character.Position.Y) <= 100 && System.Math.Abs(Position.X - Game.Players[p].Character.Position.X) <= 150))
                                {
                                    continue;
                                }
                                Game.Players[p].Character.Damage(ExplodeDamage, DamageType.EXPLOSIVE, this);
                            }
                        }
                    }

                    else if (Model.Anim.CurrentFrame == 27)
                    {
                        // Feather start offsets from the chicken; X is mirrored by ScaleX when
                        // spawning.
                        Vector2f[] feathers = new Vector2f[] {
                            new Vector2f(-92f, -108f),
                            new Vector2f(-62f, -114f),
                            new Vector2f (82f, -120f),
                            new Vector2f(103f, -98f),
                            new Vector2f(81f, -17f),
                            new Vector2f(60f, -6f),
                            new Vector2f(-40f, 24f),
                            new Vector2f(-83f, 0f)
                        };
                        // Offsets with Y above -30 use the ranges 30..90 and 30..120 instead of
                        // -60..60 and -500..-120. The sign of the third range follows the side of
                        // the chicken the feather is on. Each feather randomly goes to the layer
                        // above or the normal layer.
                        for (int i = 0; i < feathers.Length; i++) Particle.SpawnParticle(Position + new Vector2f(feathers[i].X * ScaleX, feathers[i].Y), Utils.RandomInt(0, 1) == 0 ? Game.Layer_OtherAbove : Game.Layer_Other, Game, Display.Graphics.GetAnimatedSpriteData("character/chicken/feather.xml"), Y, feathers[i].Y > -30f ? new MinMax(30, 90) : new MinMax(-60, 60), feathers[i].Y > -30f ? new MinMax(30, 120) : new MinMax(-500, -120), feathers[i].X * ScaleX < 0 ? new MinMax(-320, -80) : new MinMax(80, 320), 200f, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0f, 0, 255f, Utils.RandomInt(90, 100), 255, 0.2f, false);
                    }
                }
            }
            else
            {
                Model.Anim.GetNode("body").GotoAndStop(Head);
            }
        }

        public override void HitEntity(CollisionEntity entity)
        {
            base.HitEntity(entity);
            if (IsDead())
                return;
            // Rupert always triggers the blast. With ExplodeOnHitWall set, so does any entity
            // except a ZombieChicken facing the same way. Dealing Health as self-inflicted damage
            // kills it with the full fuse.
            if (entity is Rupert || (ExplodeOnHitWall && (!(entity is ZombieChicken) || (entity.ScaleX == -ScaleX))))
                Damage(Health, DamageType.SELF_INFLICTED, null);
        }

        public override void HitWall()
        {
            base.HitWall();
            if (ExplodeOnHitWall && !IsDead()) Damage(Health, DamageType.SELF_INFLICTED, null);
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // A hit object whose Y is at most the chicken's Y minus 32 counts as a head hit. It
            // keeps the damage amount unchanged, so the chicken can survive it. Once Head is 2,
            // later non-constant hits fall to the else branch and become lethal.
            if (Head != 2 && hitObject != null && hitObject is Display.DisplayObject && (hitObject as Display.DisplayObject).Y <= (Y - 32))
            {
                Head = 2;
                SpeedMax *= 2;
                Model.Anim.FrameLength = RunAnimFrameLength;
                // Half the time the head flies off as a particle, thrown away from the source: a
                // source to the right sends it left.
                if (Utils.RandomInt(0, 1) == 0)
                {
                    Particle.SpawnParticle(Position + new Vector2f(HeadPos.X * ScaleX, HeadPos.Y), Game.Layer_Objects, Game, ObjectSpawnType.Character_ZombieChicken_Head, Position.Y, new MinMax(-40, 40), new MinMax(-1500, -500), (sourceObject as Display.DisplayObject).X > X ? new MinMax(-800, -200) : new MinMax(200, 800), 500f, true, true, -1, true, false, ObjectSpawnType.Invalid, Game.Config.GibShadows);
                }
            }
            else if (!DamageType.CONSTANT(damageType)) amount = Health;
            GotHit = damageType != DamageType.SELF_INFLICTED;
            return base.Damage(amount, damageType, sourceObject, hitObject);
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);
            // Entity collision is turned off so HitEntity cannot trigger again while the chicken
            // is dying.
            Model.SetFrame(ANIM_EXPLODE);
            IgnoreEntityCollision = true;
            if(Game.Config.SoundVolume != 0)
            {
                // The fuse loops at 1.5 times pitch until the explosion or removal stops it.
                FuseSound = TALBETRA.Audio.PlaySound("misc/fuse.ogg", 0, -1, 0.75f * Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                FuseSound.Loop = true;
                FuseSound.Pitch *= 1.5f;
            }
            if (GotHit)
            {
                // Deaths from outside damage jump to frame 12, one frame before the blast at 13.
                // Self-inflicted deaths play the whole fuse.
                Model.Anim.SetFrame(12);
            }
        }
    }
}
