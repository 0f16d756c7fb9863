/*
 * Runs the base melee combo attack, then resets any back-arm node whose ScaleX isn't 1 and clears
 * ThrowDynamite when the attack succeeds.
 */
#define PLATFORM_WINDOWS

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        protected override bool OnAttack()
        {
            bool attack = Model.CurrentFrame == 2 || Model.CurrentFrame == 3;
            int frame = Model.Anim.CurrentFrame;
            bool result = base.OnAttack();

            // A ScaleX of -1, for example, resets both rotation and scale; NodeExists skips
            // animations without this node.
            if (Model.Anim.NodeExists("armback") && Model.Anim.GetNode("armback").ScaleX != 1)
            {
                Model.Anim.GetNode("armback").Rotation = 0;
                Model.Anim.GetNode("armback").ScaleX = 1;
            }

            if (Model.Anim.NodeExists("armback2") && Model.Anim.GetNode("armback2").ScaleX != 1)
            {
                Model.Anim.GetNode("armback2").Rotation = 0;
                Model.Anim.GetNode("armback2").ScaleX = 1;
            }

            // A failed base attack leaves ThrowDynamite set for a later call.
            if(ThrowDynamite && result) ThrowDynamite = false;

            return result;
        }
    }
}
