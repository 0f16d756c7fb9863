/*
 * A spit projectile that flies without bouncing and, on landing, shows a splash animation, plays a
 * splat sound and leaves an acid puddle. The puddle carries the spit's source entity, damage, type
 * and flip. For network spawning, PackUpdateSpawn writes ground height, velocity, position, model
 * height, source id and puddle settings. UnpackUpdateSpawn reads them back in the same order, so
 * the two methods must change together.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Effects.Particles
{
    class SpitParticle : Particle
    {
        public Entities.Entity SourceObject;
        public uint PuddleDamage = 0;
        public int PuddleType = 0;
        public bool PuddleFlip = false;

        /// <summary>
        /// Puddle type and flip stay at their defaults here, and UnpackUpdateSpawn can overwrite
        /// them.
        /// </summary>
        public SpitParticle(Game Game) : base(Game, Graphics.GetAnimatedSprite(Game, "effect/spit.xml", true), 0, 0, 0, 500)
        {
            Setup();
        }

        public SpitParticle(Game Game, float groundY, float forceY, float forceX, float frictionX = 500) : base(Game, Graphics.GetAnimatedSprite(Game, "effect/spit.xml", true), groundY, forceY, forceX, frictionX)
        {
            // The puddle variant is drawn between 1 and 3, and flip is chosen at random.
            PuddleType = Utils.RandomInt(1, 3);
            PuddleFlip = Utils.RandomInt(0, 1) == 0;
            Setup();
        }

        void Setup()
        {
            SpawnType = ObjectSpawnType.Particle_Spit;
            CanRotate = true;
            RotateBasedOnVelocity = true;
            // Because of the -90 offset, the sprite's angle follows its velocity direction.
            RotateBasedOnVelocity_Offset = -90;
            Model.Rotation = 180;
            CanBounce = false;
            Model.SetColor(new SFML.Graphics.Color(255,255,255,200));
            // A shadow is added only when gib shadows are enabled in the config.
            if (Game.Config.GibShadows)
            {
                AddShadow();
                Shadow.Alpha = 60;
                ShadowSize = new Vector2f(50, 50);
            }
        }

        protected override void OnLand()
        {
            base.OnLand();
            AnimatedSprite a = Graphics.GetAnimatedSprite(Game, "effect/spitSplash.xml", true);
            a.Looping = false;
            a.RemoveOnAnimationFinish = true;
            a.Position = Position;
            Game.Layer_OtherAbove.AddChild(a, true);
            Audio.PlayRandomSound(Assets.Sounds_Splat2, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1.5f);
            // The puddle inherits the spit's source and damage, so whatever uses them sees the
            // spit's owner.
            var puddle = new AcidPuddle(Game, PuddleType, PuddleFlip);
            puddle.SourceObject = SourceObject;
            puddle.Damage = PuddleDamage;
            puddle.Position = Position;
            Game.Layer_Other.AddChild(puddle);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            // GroundY is sent as a short, so any fractional part is dropped.
            buffer.Write((short)GroundY);
            buffer.Write(Velocity.X);
            buffer.Write(Velocity.Y);
            buffer.Write(Position.X);
            buffer.Write(Position.Y);
            buffer.Write(Model.Y);
            // SourceObject is dereferenced here, so it must be set before packing. Its id is sent
            // as a short.
            buffer.Write((short)SourceObject.NetworkID);
            buffer.Write((byte)PuddleType);
            buffer.Write(PuddleFlip);
            // PuddleDamage is sent as a single byte.
            buffer.Write((byte)PuddleDamage);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            GroundY = buffer.ReadInt16();
            Velocity = new Vector2f(buffer.ReadFloat(), buffer.ReadFloat());
            Position = new Vector2f(buffer.ReadFloat(), buffer.ReadFloat());
            Model.Y = buffer.ReadFloat();
            // If the source id is not found in the level's network list, the source becomes null
            // instead of throwing.
            short sourceId = buffer.ReadInt16();
            try
            {
                SourceObject = Game.Level.NetworkUpdateList[sourceId];
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentOutOfRangeException || e is KeyNotFoundException)
            {
                SourceObject = null;
            }
            PuddleType = buffer.ReadByte();
            PuddleFlip = buffer.ReadBoolean();
            PuddleDamage = buffer.ReadByte();
        }


    }
}
