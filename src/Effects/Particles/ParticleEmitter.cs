/*
 * An invisible entity that spawns Amount particles of one type at its own position, one every
 * Frequency seconds, and then deinitializes itself. Each spawn passes the ground height, offset
 * range, force ranges and friction straight to Particle.SpawnParticle.
 */
using Lidgren.Network;
using SFML.System;
using System;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Effects.Particles
{
    class ParticleEmitter : Entity
    {
        public ObjectSpawnType Type;
        public int Amount;
        public float Frequency;
        public Layer Layer;
        public float GroundY;
        public MinMax GroundYOffset;
        public MinMax ForceX;
        public MinMax ForceY;
        public float FrictionX;

        float TimerCount = 0;

        public ParticleEmitter(Game Game, Vector2f position, int amount, float frequency, ObjectSpawnType type, Layer layer, float groundY, MinMax groundYOffset, MinMax forceY, MinMax forceX, float frictionX=500) : base(Game, null, true)
        {
            Position = position;
            Type = type;
            Amount = amount;
            Frequency = frequency;
            Layer = layer;
            GroundY = groundY;
            GroundYOffset = groundYOffset;
            ForceX = forceX;
            ForceY = forceY;
            FrictionX = frictionX;

            // Init runs here, so the emitter starts ticking as soon as it is constructed.
            Init();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            TimerCount += dt;
            if(TimerCount < Frequency)
            {
                return;
            }
            // Subtracting rather than resetting carries leftover time forward: with Frequency 0.1
            // and a timer of 0.13, 0.03 remains. At most one particle spawns per Update, even when
            // dt spans several periods.
            TimerCount -= Frequency;
            Particle.SpawnParticle(Position, Layer, Game, Type, GroundY, GroundYOffset, ForceY, ForceX, FrictionX);
            Amount -= 1;
            if (Amount <= 0)
            {
                Deinit();
            }
        }

    }
}
