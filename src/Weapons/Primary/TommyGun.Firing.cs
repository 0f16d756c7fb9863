/*
 * Gives each shot a random fire-sound pitch, then hands the shot to the base projectile firing
 * unchanged.
 */
using System.Collections.Generic;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Primary
{
    partial class TommyGun : ProjectileWeapon
    {
        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // An integer from 80 to 120 divided by 100 gives a pitch near 1; for example, 93
            // becomes 0.93.
            SoundEffects_Fire_Pitch = Utils.RandomInt(80, 120) / 100f;
            return base.Fire(pos, direction, targetPos, projInfo, netID);
        }
    }
}
