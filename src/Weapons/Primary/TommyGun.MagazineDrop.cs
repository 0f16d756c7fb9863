/*
 * Spawns a falling, rotating magazine particle that starts with the holder's horizontal velocity.
 * If the holder's rig has an arm node with a "special" child, the particle copies the arm's
 * rotation and facing and starts at the rig's magazine node, which is then hidden. Otherwise it
 * starts 50 units above the holder.
 */
using TALBETRA;
using TALBETRA.Weapons;
using SFML.System;
using TALBETRA.Entities;
using TALBETRA.Weapons.Primary;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Weapons.Primary
{
    partial class TommyGun : ProjectileWeapon
    {
        private void ReleaseMag()
        {
            var toRelease = new Particle(Game, Display.Graphics.GetAnimatedSprite(Game, "object/tommyGunMag.xml", true, true), SourceObject.Y, 0, (SourceObject as PhysicalEntity).GetActualVelocity(1f).X, 500)
            { FadeOnHitGround = true, CanRotate = true };

            if(SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special"))
            {
                toRelease.Model.Rotation = SourceObject.Model.Anim.GetNode("armfront").Rotation;

                toRelease.ScaleX = SourceObject.ScaleX;

                // The magazine node's local position is mapped to global coordinates, then shifted
                // by the camera position.
                toRelease.Position = SourceObject.Model.Anim.GetNode("armfront").GetNode("special").LocalToGlobal(SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("tommyGunMag").PositionTransformed()) - Game.Camera.Position;
                // Hiding the rig's magazine stops it from being drawn alongside the dropped one.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("tommyGunMag").Hide();
                HideMag = true;
            }
            else
                toRelease.Position = SourceObject.Position - new Vector2f(0, 50);

            // This must run before the next line, because it reads the particle's Y before that Y
            // changes: a particle at Y 150 with the holder at Y 200 gets a model Y of -50, then
            // its own Y becomes 201.
            toRelease.Model.Y = toRelease.Y - SourceObject.Y;
            toRelease.Y = SourceObject.Y + 1;

            Game.Layer_Objects.AddChild(toRelease, true, true);
        }
    }
}
