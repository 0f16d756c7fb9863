/*
 * Builds an armoured variant of the modded zombie with higher health, no knockback, stumbling or
 * fire, and a random grey leg tint and top speed.
 */
using SFML.Graphics;

namespace TALBETRA.Entities.Characters
{
    /// <summary>
    /// This is an experimental zombie type.
    /// It's very like a regular zombie but with enhanced stats.
    /// </summary>
    class ZombieModdedPlusArmour : ZombieModded
    {
        public ZombieModdedPlusArmour(Game Game) : base(Game)
        {
            SpawnType = ObjectSpawnType.Character_ZombieModdedPlusArmour;

            Armour = 1;
            LegTint = (byte)Utils.RandomInt(80, 150);
            LegColor = new Color(LegTint, LegTint, LegTint);
            CurrentFacewear = 4;
            DropFacewearOnDeath = false;

            HealthMax = 50000;
            Health = HealthMax;
            BodyParts_Health = new uint[] { 25000, 40000, 15000, 8000, 8000 };
            StumbleOnDamage = false;
            CanBeKnockedBack = false;
            ProjHitCountWorth = 2;
            CanBeSetOnFire = false;

            // Integer division truncates: a roll of 1537 gives SpeedMax 153, Acc 1224 and Friction
            // 3672.
            SpeedMax = Utils.RandomInt(1200, 2000) / 10;
            Acc = SpeedMax * 8;
            Friction = Acc * 3;
        }
    }
}
