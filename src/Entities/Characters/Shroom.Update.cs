/*
 * Runs the Shroom's per-frame logic after the base update: it stops on death or frame 5, calls
 * DeathAnim(true) when a damageable player gets close, reveals itself after a delay on frame 6,
 * and plays or stops its animations according to movement.
 */
using System;

namespace TALBETRA.Entities.Characters
{
    partial class Shroom : Character
    {
        public override void Update(float dt)
        {
            base.Update(dt);

            // On frame 5, none of the later steps run, including the reveal and animation steps.
            if (IsDead() || Model.CurrentFrame == 5)
            {
                return;
            }
            else if (!Exploded && Model.CurrentFrame != 5)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // A player within 50 units vertically and 80 horizontally is in range; for
                    // example, 40 up and 70 across. Null players, null characters and characters
                    // that cannot take damage are skipped.
                    if ((Game.Players[i] != null) && (Game.Players[i].Character != null) && (Game.Players[i].Character.CanTakeDamage) && (Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) <= 50) && (Math.Abs(Position.X - Game.Players[i].Character.Position.X) <= 80))
                    {
                        DeathAnim(true);
                        // Returning here skips the reveal and animation steps for this update.
                        return;
                    }
                }
            }

            if (Model.CurrentFrame == 6 && AppearDelay > 0)
            {
                // With AppearDelay at 0.5 and dt at 0.2, the delay drops to 0.3, then 0.1, then
                // -0.1, so the reveal happens on the third update.
                AppearDelay -= dt;

                if (AppearDelay <= 0)
                {
                    // Setting the delay to zero stops the outer check from passing again, so the
                    // reveal runs once.
                    AppearDelay = 0;
                    Visible = true;
                    IgnoreProjectileCollision = false;
                    Model.Anim.GotoAndPlay(1);
                }
            }

            if (CanMove)
            {
                if (IsMoving())
                {
                    Model.Anim.Play();
                    var legs = Model.Anim.GetNode("legs");
                    // The legs node may be missing, so it is null-checked before it is played or
                    // stopped.
                    if (legs != null)
                    {
                        legs.Play();
                    }

                }
                else
                {
                    Model.Anim.Stop();
                    var legs = Model.Anim.GetNode("legs");
                    if (legs != null)
                    {
                        legs.Stop();
                    }
                }
            }
        }
    }
}
