/*
 * Plays Rupert's push-off death animation and grunt when the hugger on him dies, and snaps the
 * hugger to his position, facing and a standstill.
 */
namespace TALBETRA.Entities.Characters {
    internal partial class Rupert : MeleeComboCharacter {
        public bool OnHuggerDeath() {
            var anim = Model.CurrentFrame;
            // Returns false with no changes while a push-off animation is already showing, so
            // repeat calls don't restart it.
            if (anim == ANIM_HUGGER_PUSHOFF || anim == ANIM_HUGGER_PUSHOFF_DEATH)
                return false;

            Model.SetFrame(ANIM_HUGGER_PUSHOFF_DEATH);
            Audio.PlaySound("voice/hugger/grunt2.ogg", Audio.VOICE, -1, 1.3f);

            (EnemyOnTop as Hugger).ScaleX = ScaleX;
            (EnemyOnTop as Hugger).Position = Position;
            (EnemyOnTop as Hugger).Velocity = default;
            // For a hugger without antlers, hides both antler nodes under the model's head node.
            if (!(EnemyOnTop as Hugger).Antlers) {
                anim = Model.Anim.GetNode("hugger_head", true, 4);
                if (anim != null) {
                    anim.GetNode("antlerBack").Hide();
                }
                anim = Model.Anim.GetNode("hugger_head", true, 4);
                if (anim != null) {
                    anim.GetNode("antlerFront").Hide();
                }
            }
            return true;
        }
    }
}
