using System;

namespace TALBETRA.Entities.Characters
{
    // This mushroom enemy 'grows' after a set amount of time, and explodes when its
    // self-destruct animation reaches a set frame.
    internal partial class Shroom : Character
    {

        // Animation update.
        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // Frame 5 is the self-destruct animation; while dead or in it, only nested maggots are
            // updated and no movement or frame logic runs.
            if (IsDead() || Model.CurrentFrame == 5)
            {
                UpdateNestedMaggots();

                // Self-destruct once the animation reaches the set frame
                if (Model.CurrentFrame == 5 && Model.Anim.CurrentFrame == 28)
                    Damage(Health, DamageType.SELF_INFLICTED);
            }
            else
            {
                if (Model.CurrentFrame == 6)
                {
                    // Appear after a set amount of time
                    if (AppearDelay <= 0 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        // Frame 6 holds until its animation finishes and the delay has run out,
                        // then hands over to the growth frames.
                        Model.GotoAndStop(2);
                    }
                }
                else if (Model.CurrentFrame == 2 || Model.CurrentFrame == 3)
                {
                    // Movable
                    if (Model.CurrentFrame == 3 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        // Reached only when the frame 3 animation ends, so the shroom cannot move
                        // or collide with entities until fully grown.
                        CanMove = true;
                        IgnoreEntityCollision = false;
                        Model.GotoAndStop(1);

                        // AI targeting
                        if (AI != null)
                        {
                            AI.TargetClosestPlayer(false);
                            AI.FaceTarget = true;
                        }
                    }

                    UpdateNestedMaggots();
                    // Returning here keeps the movable-frame logic below from cutting the growth
                    // frames short.
                    return;
                }

                // Not while attacking, so an attack animation is not cut off before its last
                // frame.
                if (!CanMove && !Attacking && (Model.CurrentFrame == 1 || Model.Anim.CurrentFrame == Model.Anim.TotalFrames))
                {
                    CanMove = true;
                }

                // Keep the movable frame while able to move
                if (CanMove && Model.CurrentFrame != 1)
                {
                    Model.SetFrame(1);
                }

                UpdateNestedMaggots();
            }
        }

    }
}
