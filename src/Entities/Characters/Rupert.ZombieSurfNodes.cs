/*
 * Applies the stored zombie appearance values to the zombie-surf animation nodes of this
 * character's model. It returns early when there is no zombie_head node. Head frames, hair colour,
 * mouth and the optional extra piece are set only while that node is playing. Arm, hand and body
 * frames and the leg tint are applied on every call that gets past the early return.
 */
using SFML.Graphics;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    internal partial class Rupert : MeleeComboCharacter
    {
        private void UpdateZombieSurfNodes()
        {
            if (!Model.Anim.NodeExists("zombie_head"))
            {
                return;
            }
            if (Model.Anim.GetNode("zombie_head").Playing)
            {
                // The head frame is offset by one, so ZombieHead 0 shows frame 1.
                Model.Anim.GetNode("zombie_head").GotoAndStop(ZombieHead + 1);
                Model.Anim.GetNode("zombie_head").GetNode("head", true, 25)?.GotoAndStop(ZombieHairColour);
                AnimatedSprite mouth = Model.Anim.GetNode("zombie_head").GetNode("mouth", true);
                if (mouth != null)
                {
                    mouth.GotoAndStop(ZombieMouth);
                }
                AnimatedSprite extra = Model.Anim.GetNode("zombie_head").GetNode("extra", true);
                if (extra != null)
                {
                    if (ZombieExtraVisible)
                    {
                        extra.GotoAndStop(ZombieHairColour);
                    }
                    else
                    {
                        extra.Hide();
                    }
                }
                // Hat and facewear are hidden whenever the head block runs.
                Model.Anim.GetNode("zombie_head").GetNode("hat").Hide();
                Model.Anim.GetNode("zombie_head").GetNode("facewear").Hide();
            }
            // The arm frame is ZombieBody + 1 while the body uses ZombieBody itself, so ZombieBody
            // 3 gives arm frame 4 and body frame 3. Missing nodes are skipped through the
            // null-conditional calls.
            Model.Anim.GetNode("zombie_armfront")?.GotoAndStop(ZombieBody + 1);
            Model.Anim.GetNode("zombie_armfront")?.GetNode("arm")?.GotoAndStop(ZombieHand);
            Model.Anim.GetNode("zombie_body")?.GotoAndStop(ZombieBody);
            Model.Anim.GetNode("zombie_body")?.GetNode("armour")?.Hide();
            if (Model.Anim.NodeExists("zombie_legs"))
            {
                // The legs take the model tint's alpha so they share the model's transparency.
                ZombieLegColor.A = Model.TintColor.A;
                Model.Anim.GetNode("zombie_legs").SetBaseColor(ZombieLegColor);
            }
        }
    }
}
