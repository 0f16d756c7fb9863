/*
 * Drives a melee character through a cycling range of attack frames. SetAttackAnimations stores
 * the range; when an attack is queued or the animation has ended, OnAttack calls AttackCombo to
 * step CurrentAttack through it, shows that frame and plays a random attack sound. StopAttacking
 * resets CurrentAttack to 0 so the next combo restarts at the first frame.
 */
using TALBETRA;
using System.Collections.Generic;

namespace TALBETRA.Entities.Characters
{
    internal class MeleeComboCharacter : Character
    {
        public bool AttackHeavy = false;
        /// <summary>
        /// A queued attack lets OnAttack advance the combo before the current animation finishes;
        /// it is cleared once that attack starts.
        /// </summary>
        protected bool UpcomingAttack = false;

        protected int CurrentAttack = 1;
        protected int ComboCount = 0;
        protected int AttackTolerance = 15;
        
        private int ANIM_ATTACK_FIRST = 0;
        private int ANIM_ATTACK_LAST = 0;
        
        protected List<string> SoundEffects_Attack = new List<string> { };
        protected bool SoundEffects_AttackEnabled = true;

        public MeleeComboCharacter(Game Game, dynamic model = null) : base(Game, (object)model) { }

        /// <summary>
        /// A nonzero last below first, or a first of 0, leaves the range unchanged; a last of 0
        /// gives a one-frame range, so SetAttackAnimations(4) stores 4..4.
        /// </summary>
        protected void SetAttackAnimations(int firstAttack, int lastAttack = 0)
        {
            if (lastAttack != 0)
                if (firstAttack > lastAttack)
                    return;
            if (firstAttack == 0)
                 return;

            if (lastAttack == 0)
                lastAttack = firstAttack;

            ANIM_ATTACK_FIRST = firstAttack;
            ANIM_ATTACK_LAST = lastAttack;
        }

        protected virtual bool OnAttack()
        {
            if (UpcomingAttack || Model.Anim.CurrentFrame >= Model.Anim.TotalFrames)
            {
                if (CanAttack)
                {
                    bool Continue = false;
                    if (Attack || AttackHeavy || UpcomingAttack)
                        Continue = true;

                    if (Continue)
                    {
                        AttackCombo();

                        // Zero means the range yielded no attack frame, as when no range was ever
                        // set.
                        if (CurrentAttack == 0)
                        {
                            StopAttacking();
                            CanMove = true;

                            return false;
                        }

                        Attacking = true;
                        UpcomingAttack = false;

                        // Non-player characters must request each attack again.
                        if (!Player)
                            Attack = false;

                        if (Model.CurrentFrame != CurrentAttack)
                        {
                            Model.SetFrame(CurrentAttack);

                            if (SoundEffects_AttackEnabled && SoundEffects_Attack.Count != 0)
                                Audio.PlaySound(SoundEffects_Attack[Utils.RandomInt(0, SoundEffects_Attack.Count - 1)], 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                        }
                    }
                }
            }
            return true;
        }
        protected virtual bool AttackAnimCheck()
        {
            // Stops only once the animation has run out and no further attack is allowed or
            // requested.
            if (((!CanAttack) || ((!Attack) && (!AttackHeavy) && (!UpcomingAttack)))
                && (Model.Anim.CurrentFrame >= Model.Anim.TotalFrames))
            {
                StopAttacking();
                CanMove = true;

                return false;
            }
            return true;
        }

        protected virtual void AttackCombo()
        {
            CanMove = false;

            // With range 3..5, a CurrentAttack of 0 goes to 3, then 4 and 5, and 5 wraps back to
            // 3; an out-of-range value such as 7 restarts at 3.
            if (CurrentAttack >= ANIM_ATTACK_FIRST) {
                if (CurrentAttack <= ANIM_ATTACK_LAST) { 
                    if (CurrentAttack == ANIM_ATTACK_LAST) 
                        CurrentAttack = ANIM_ATTACK_FIRST;
                    else 
                        CurrentAttack++;
                } else
                    CurrentAttack = ANIM_ATTACK_FIRST;
            } else 
                CurrentAttack = ANIM_ATTACK_FIRST;
        }

        public override void StopAttacking()
        {
            base.StopAttacking();

            UpcomingAttack = false;
            // Zero lies below any positive first frame, so the next AttackCombo begins at
            // ANIM_ATTACK_FIRST.
            CurrentAttack = 0;
            ComboCount = 0;
        }
    }
}
