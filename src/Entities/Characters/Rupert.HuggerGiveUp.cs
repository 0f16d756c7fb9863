/*
 * Plays the push-off from the hugger on top of Rupert with a grunt, and hides antler nodes when
 * that hugger has none; returns false if a push-off already shows.
 */
using System.Windows.Forms;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        public bool OnHuggerGiveUp()
        {
            // Returning false here stops repeated calls from restarting the animation and sound.
            if (Model.CurrentFrame == ANIM_HUGGER_PUSHOFF || Model.CurrentFrame == ANIM_HUGGER_PUSHOFF_DEATH)
                return false;
            Model.SetFrame(ANIM_HUGGER_PUSHOFF);
            // The pitch is RandomInt(90, 115) divided by 100, so about 0.90 to 1.15.
            Audio.PlaySound("voice/hugger/grunt1.ogg", 3, -1, 1f, Utils.RandomInt(90, 115) / 100f);
            if ((EnemyOnTop as Hugger).Antlers == false)
            {
                dynamic anim = Model.Anim.GetNode("hugger_head", true, 4);
                if (anim != null)
                    anim.GetNode("antlerBack").Hide();
                anim = Model.Anim.GetNode("hugger_head", true, 4);
                if (anim != null)
                    anim.GetNode("antlerFront").Hide();
            }
            return true;
        }
    }
}
