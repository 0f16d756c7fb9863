/*
 * Sets a sharp melee weapon's stats with KnockBackAnim already turned on at a chance of 4, and
 * ApplyPerk overwrites one stat per perk number.
 */
using SFML.Graphics;
using TALBETRA;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class WoodAxe : MeleeWeapon
    {
        public WoodAxe(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 5000;
            HitMax = new MinMax(3);
            KnockBack = 700;
            Reach = 190;
            ArmRemoveChance = 30;
            HeadRemoveChance = 16;
            CanStab = true;
            DamageType = DamageType.SHARP;
            KnockBackAnim = true;
            KnockBackAnimChance = 4;
            Frame = 11;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        public override void ApplyPerk(int no)
        {
            // Each perk assigns a fixed value, for example perk 3 sets HitMax from 3 to 5 and perk
            // 2 sets HeadRemoveChance from 16 to 22; no perk touches KnockBack or the knock-back
            // animation.
            if (no == 0)
            {
                Damage = 5500;
            }
            else if (no == 1)
            {
                ArmRemoveChance = 40;
            }
            else if (no == 2)
            {
                HeadRemoveChance = 22;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(5);
            }
        }
    }
}
