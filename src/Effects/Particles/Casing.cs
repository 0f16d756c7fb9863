/*
 * A spent-casing particle using the casing sprite; it rotates in flight and leaves a decal when it
 * hits the ground and after a bounce.
 */
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Effects.Particles
{
    class Casing : Particle
    {
        public Casing(Game Game, float groundY, float forceY, float forceX, float frictionX = 500) : base(Game, Graphics.GetAnimatedSpriteData("object/casing.xml"), groundY, forceY, forceX, frictionX)
        {
            CanRotate = true;
            DecalOnHitGound = true;
            DecalAfterBounce = true;
        }
    }
}
