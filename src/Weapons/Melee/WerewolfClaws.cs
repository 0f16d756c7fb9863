/*
 * Sets a sharp melee weapon's stats without assigning Frame, so Frame keeps whatever MeleeWeapon
 * gives it; ApplyPerk replaces one stat per perk number.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Network;

namespace TALBETRA.Weapons.Melee
{
    class WerewolfClaws : MeleeWeapon
    {
        public WerewolfClaws(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 5400;
            HitMax = new MinMax(6);
            KnockBack = 400;
            Reach = 180;
            ArmRemoveChance = 40;
            HeadRemoveChance = 15;
            CanStab = true;
            DamageType = DamageType.SHARP;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        public override void ApplyPerk(int no)
        {
            // Perk 0 lifts Damage from 5400 to 6250 and perk 3 lifts HitMax from 6 to 8; because
            // each branch assigns rather than adds, a perk does not stack with itself and other
            // numbers do nothing.
            if (no == 0)
            {
                Damage = 6250;
            }
            else if (no == 1)
            {
                ArmRemoveChance = 50;
            }
            else if (no == 2)
            {
                HeadRemoveChance = 25;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(8);
            }
        }
    }
}
