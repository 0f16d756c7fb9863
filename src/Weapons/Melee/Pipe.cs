/*
 * Sets a blunt melee weapon's base stats in the constructor, and ApplyPerk swaps in one improved
 * value per perk number, using the same perk layout as CricketBat.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Network;

namespace TALBETRA.Weapons.Melee
{
    class Pipe : MeleeWeapon
    {
        public Pipe(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 3700;
            HitMax = new MinMax(4);
            KnockBack = 575;
            Reach = 160;
            HeadRemoveChance = 12;
            DamageType = DamageType.BLUNT;
            Frame = 2;
            SoundEffects_Hit = Assets.Sounds_Hit_Blunt;
        }

        public override void ApplyPerk(int no)
        {
            // Values are assigned rather than added, so perk 0 sets Damage to 4225 whatever it was
            // before; any number outside 0 to 3 matches no branch and does nothing.
            if (no == 0)
            {
                Damage = 4225;
            }
            else if (no == 1)
            {
                KnockBack = 650;
            }
            else if (no == 2)
            {
                KnockBackAnim = true;
                KnockBackAnimChance = 5;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(8);
            }
        }
    }
}
