/*
 * Drops the rifle's magazine as a particle that inherits the holder's horizontal velocity and
 * fades when it hits the ground. Where the arm animation has a "special" node, the particle starts
 * at the held magazine's screen spot and that magazine is hidden.
 */
using TALBETRA;
using SFML.Graphics;
using SFML.Audio;
using SFML.Window;
using SFML.System;
using System.Drawing;
using TALBETRA.Entities;
using TALBETRA.Effects.Particles;
using Color = SFML.Graphics.Color;
namespace TALBETRA.Weapons.Primary
{
    partial class AutomaticRifle : ProjectileWeapon
    {
        void ReleaseMag()
        {
            Particle mag = new Particle(Game, TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "object/autoRifleMag.xml", true, true), SourceObject.Y, 0, (SourceObject as PhysicalEntity).GetActualVelocity(1).X, 500);
            mag.FadeOnHitGround = true;
            mag.CanRotate = true;
            // The null-conditional call only covers a missing "armfront"; later lines call its
            // nodes directly and rely on this check.
            bool hasSpecial = (SourceObject.Model.Anim.GetNode("armfront")?.GetNode("special") != null);
            if (hasSpecial)
            {
                mag.Model.Rotation = SourceObject.Model.Anim.GetNode("armfront").Rotation;
                mag.ScaleX = SourceObject.ScaleX;
                // LocalToGlobal gives a world point, and the camera position is subtracted from
                // it.
                mag.Position = SourceObject.Model.Anim.GetNode("armfront").GetNode("special").LocalToGlobal(SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("mag").PositionTransformed()) - Game.Camera.Position;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("mag").Hide();
                HideMag = true;
            }
            else
                mag.Position = SourceObject.Position - new Vector2f(0, 50);//just a random offset
            // This must run before Y is reset, so the visual height moves into the model offset.
            // For example, Y 300 with holder Y 400 gives Model.Y -100, then Y becomes 401.
            mag.Model.Y = mag.Y - SourceObject.Y;
            mag.Y = SourceObject.Y + 1;
            Game.Layer_Objects.AddChild(mag, true, true);
        }

    }
}
