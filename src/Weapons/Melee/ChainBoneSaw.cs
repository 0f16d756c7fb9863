/*
 * Drives a saw-type melee weapon whose looping engine sound follows the swing. Each call to
 * UpdateLoopSound starts the loop if none exists; otherwise it retunes the pitch from how far the
 * angle and frame moved since the last call. StopLoopSound only zeroes the volume target, after
 * which Update fades the loop out and drops it, so the next UpdateLoopSound starts a new one.
 * Release stops the loop at once, with no fade.
 */
using SFML.Audio;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class ChainBoneSaw : MeleeWeapon
    {
        public Sound LoopSound;
        public float DamageTimer = 0;
        private float PitchTarget = 1f;
        private float VolumeTarget = 0;

        /// <summary>
        /// These hold the previous call's hit state, frame and angle, so UpdateLoopSound can
        /// measure the change between calls.
        /// </summary>
        private bool WasHitting = false;
        private int LastFrame = 1;
        private float AngleLast = 0;

        public ChainBoneSaw(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 1000;
            HitMax = new MinMax(6);
            KnockBack = 500;
            Reach = 220;
            ArmRemoveChance = 25;
            HeadRemoveChance = 5;
            CanStab = true;
            DamageType = DamageType.SAW;
            AnimType = 2;
            Frame = 12;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        public void Release()
        {
            if (LoopSound != null)
            {
                LoopSound.Stop();
                LoopSound = null;
            }
        }

        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 0: Damage = 1100; break;
                case 1: ArmRemoveChance = 35; break;
                case 2: HeadRemoveChance = 10; break;
                case 3: HitMax = new MinMax(10); break;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // A zero target means a fade-out is due, and the loop is discarded once silent so that
            // a later UpdateLoopSound creates a fresh one.
            if (VolumeTarget == 0)
            {
                if (LoopSound == null) return;
                LoopSound.Volume = Utils.StepTo(LoopSound.Volume, VolumeTarget, 100 * dt);
                if (LoopSound.Volume <= 0)
                {
                    LoopSound.Stop();
                    LoopSound = null;
                }
            }
        }

        public void UpdateLoopSound(float dt, float angle, int frame, bool hitting)
        {
            if (LoopSound != null)
            {
                // Example: with Audio.Pitch 1, an angle change of 30 and a frame change of 2, this
                // gives 1 + 0.5 + 0.5 = 2, then 1.5 after the next line, and 1.125 while hitting.
                PitchTarget = Audio.Pitch + (System.Math.Abs((angle - AngleLast)) / 60f) + (System.Math.Abs((frame - LastFrame)) / 4f);
                PitchTarget *= 0.75f;
                if (hitting)
                {
                    PitchTarget *= 0.75f;
                    // When a hit begins, the pitch jumps straight to the lower target instead of
                    // easing toward it.
                    if (!WasHitting) LoopSound.Pitch = PitchTarget;
                }
                AngleLast = angle;
                LastFrame = frame;
                WasHitting = hitting;
                LoopSound.Pitch = Utils.StepTo(LoopSound.Pitch, PitchTarget, 3 * dt);
                LoopSound.Volume = Utils.StepTo(LoopSound.Volume, VolumeTarget, 80 * dt);
            }
            else
            {
                LoopSound = Audio.PlaySound("weapons/chainsaw.ogg", 0, -1);
                LoopSound.Loop = true;
                // The int cast truncates before scaling: volume 80 at master 50 gives 40, then 24
                // times the position factor. The target is set only here, when the loop starts.
                VolumeTarget = (int)((Audio.GetVolume(0) * (Audio.MasterVolume / 100f))) * 0.6f * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera);
                AngleLast = angle;
                LastFrame = frame;
            }
        }

        public void StopLoopSound()
        {
            if (LoopSound == null || VolumeTarget == 0) return;
            VolumeTarget = 0;
        }
    }
}
