
/*
 * Turns the Skeleton set up by the base constructor into a spiked variant with different body
 * slots, part health, sharp melee and faster movement.
 */
namespace TALBETRA.Entities.Characters
{
    class SpikeSkeleton : Skeleton
    {
        public SpikeSkeleton(Game Game) : base(Game)
        {
            SpawnType = ObjectSpawnType.Character_SpikeSkeleton;
            BodyParts[3] = 4;
            BodyParts[4] = 4;
            GibArmsFullOnly = true;

            // Replaces the health array with a new five-entry one rather than editing the base
            // values.
            BodyParts_Health = new uint[] { 1000 * 10, 1000 * 12, 1000 * 8, 1000 * 6, 1000 * 6 };

            // melee
            Melee.Reach = 105;
            Melee.Damage = 1500;
            Melee.HitMax = new MinMax(4);
            Melee.VerticalReach = 0.9f;
            Melee.DamageType = DamageType.SHARP;
            Melee.SoundEffects_Hit = Assets.Sounds_Hit_Sharp;

            // Legacy body system
            SpeedMax = Utils.RandomInt(2200, 2800) / 10f;
            Acc = SpeedMax * 8;
            Friction = Acc * 3.0f;
        }
    }
}
