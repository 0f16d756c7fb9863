/*
 * Works out the rifle's arm-grab angle from the rotation of the model's "armfront" node, shifting
 * it by a frame-dependent offset when the holder is a Rupert.
 */
using SFML.System;
using System.Security.AccessControl;
using SFML.Graphics;
using SFML.Audio;
using TALBETRA.Entities.Characters;
using SFML.Window;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Primary
{
    partial class LeverActionRifle : ProjectileWeapon
    {
        private float CalculateArmGrabPos()
        {
            float LimitAngle = 0;
            // The offset is -90 on frame 11, 90 on frame 13, and 0 otherwise or for other holders.
            if (SourceObject is Entities.Characters.Rupert)
            {
                if (SourceObject.Model.CurrentFrame == 11)
                {
                    LimitAngle = -90;
                }
                else if (SourceObject.Model.CurrentFrame == 13)
                {
                    LimitAngle = 90;
                }
            }

            // For example, an armfront rotation of 30 with offset 0 gives 45 - 30 = 15 before
            // Utils.LimitAngle.
            float mov = Utils.LimitAngle(45 + -SourceObject.Model.Anim.GetNode("armfront").Rotation + LimitAngle);
            
            // A zero result is replaced by 45 plus the offset.
            if(mov == 0)
            {
                mov = 45 + LimitAngle;
            }

            return mov;
        }

        
    }
}
