/*
 * Drops the rifle's magazine as a falling particle, placed at the arm's magazine node when the rig
 * has one, and adds it to the object layer.
 */
using System.Drawing;
using SFML.Graphics;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Effects.Particles;
using SFML.System;

namespace TALBETRA.Weapons.Primary
{
    partial class MondragonRifle : ProjectileWeapon
    {
        private void ReleaseMag()
        {
            // The particle takes the holder's actual horizontal velocity.
            Particle mag = new Particle(Game, Display.Graphics.GetAnimatedSprite(Game, "object/mondragonMag.xml"), SourceObject.Y, 0, (SourceObject as PhysicalEntity).GetActualVelocity(1f).X, 500);
            mag.FadeOnHitGround = true;
            mag.CanRotate = true;

            // If either node is missing, the magazine is placed 50 units above the holder instead.
            if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special"))
            {
                mag.Model.Rotation = SourceObject.Model.Anim.GetNode("armfront").Rotation;
                mag.ScaleX = SourceObject.ScaleX;
                mag.Position = SourceObject.Model.Anim.GetNode("armfront").GetNode("special")
                    .LocalToGlobal(SourceObject.Model.Anim.GetNode("armfront").GetNode("special")
                    .GetNode("mag2").PositionTransformed()) - Game.Camera.Position;
                // Hides the arm's magazine node, and HideMag records that it is hidden.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("mag2").Hide();
                HideMag = true;
            }
            else
                mag.Position = SourceObject.Position - new Vector2f(0f, 50f);

            // Moves the height offset into the model. For example, with mag.Y 300 and holder Y
            // 400, the model Y becomes -100 and the particle Y becomes 401.
            mag.Model.Y = mag.Y - SourceObject.Y;
            mag.Y = SourceObject.Y + 1;

            Game.Layer_Objects.AddChild(mag);
        }
    }
}
