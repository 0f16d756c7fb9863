/*
 * Computes the rifle's arm grab angle from the holder's "armfront" node rotation, adding a
 * frame-based offset when the holder is Rupert.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
namespace TALBETRA.Weapons.Primary
{
    partial class BoltActionRifle 
        : ProjectileWeapon
    {
        private float CalculateArmGrabPos()
        {
            float add = 0;

            // Only a Rupert holder on frame 11 or 13 gets a ±90 offset; every other case keeps 0.
            if (SourceObject is Rupert)
            {
                if (SourceObject.Model.CurrentFrame == 11)
                {
                    add = -90;
                }
                else if (SourceObject.Model.CurrentFrame == 13)
                {
                    add = 90;
                }
            }
            
            // Example: an armfront rotation of 30 with no offset gives 45 - 30 = 15 before
            // limiting.
            float rot = Utils.LimitAngle(45 + -SourceObject.Model.Anim.GetNode("armfront").Rotation + add);
        
            // A result of exactly zero after limiting is replaced by 45 plus the offset, for
            // example 135 on frame 13.
            if (rot == 0)
            {
                rot = 45 + add;
            }

            return rot;
        }
    }
}
