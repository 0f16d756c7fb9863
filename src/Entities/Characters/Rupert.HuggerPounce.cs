/*
 * Pins Rupert when a hugger pounces: it drops the shovel, clears his movement, leap, evade and
 * attack state, faces the two characters the same way, puts the hugger just in front and plays the
 * grab animation. Stopping attacks also sends a network event in multiplayer.
 */
namespace TALBETRA.Entities.Characters
{
    using SFML.System;

    partial class Rupert : MeleeComboCharacter
    {
        public override void StopAttacking()
        {
            base.StopAttacking();
            // HuggerPounce calls this too, so a pounce on the player's Rupert also broadcasts the
            // attack stop.
            if (Game.Multiplayer && IsPlayer()) NetworkObjectEvent(NET_ATTACK_STOP);
        }

        public void HuggerPounce(Character hugger)
        {
            if (IsDead()) return;

            if (UsingShovel) DropShovel(true, true);
            ScaleX = -hugger.ScaleX;
            StopMoving();
            Velocity = new Vector2f(0, 0);
            CanTakeDamage = true;
            IgnoreProjectileCollision = false;
            Leaping = false;
            Evade = false;
            Leap = false;
            StopAttacking();
            hugger.ScaleX = ScaleX;
            hugger.SetPosition(X + 20*ScaleX, Y);
            Model.SetFrame(ANIM_HUGGER_ATTACK);
            // For huggers without antlers, both antler nodes under the grab animation's hugger
            // head are hidden.
            if (!(hugger as Hugger).Antlers)
            {
                dynamic n = Model.Anim.GetNode("hugger_head", true, 4);
                if (n != null)
                {
                    n.GetNode("antlerBack").Hide();
                }

                n = Model.Anim.GetNode("hugger_head", true, 4);
                if (n != null)
                {
                    n.GetNode("antlerFront").Hide();
                }
            }

            CanMove = false;
            CanBeKnockedBack = false;

            // The hugger that pinned him is kept here.
            EnemyOnTop = hugger;
        }
    }

}
