/*
 * Applies the fat boss's damage and death rules. Damage scales each hit by damage type and boss
 * state, adds it to an enrage counter, and moves a body frame forward as health falls in quarters;
 * on the server, each new frame bursts out maggots. OnDeath ends the enrage and tired states
 * before the base death logic, then switches to the finish-him frame and music, and for the main
 * boss stops timed enemy spawns. SetFinishingChar places the finishing character by the boss's
 * facing.
 */
using System;
using TALBETRA;
using TALBETRA.Display;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Characters
{
    partial class FatBoss : Boss
    {
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // While enraged, on model frame 3 at animation frames 21 to 57, the hit is ignored and
            // current health is returned unchanged.
            if (Enraged && Model.CurrentFrame == 3 && Model.Anim.CurrentFrame >= 21 && Model.Anim.CurrentFrame <= 57)
                return Health;

            // Melee damage is doubled and other types are halved unless the boss is tired, e.g. a
            // ranged hit of 40 deals 20.
            if (DamageType.MELEE(damageType))
                amount = (uint)((float)amount * 2f);
            else if (!Tired)
                amount = (uint)((float)amount * 0.5f);

            base.Damage(amount, damageType, sourceObject, hitObject);

            if (!Enraged && !Tired)
                if (Health > 0)
                {
                    // Only damage taken while neither enraged nor tired, and while still alive,
                    // counts toward enrage; Enrage runs once the total exceeds EnrageAtDamage.
                    EnrageCount += amount;

                    if(EnrageCount > EnrageAtDamage)
                        Enrage(true);
                }

            if (CurrentBodyFrame < 4)
            {
                // Health is mapped into quarters: with HealthMax 400 and Health 250, 250/100 = 2.5
                // truncates to 2, so the frame is 2; at 0 health it reaches 4 and this block stops
                // running.
                CurrentBodyFrame = 4 - (int)((float)Health / ((float)HealthMax / 4f));
                // Maggots spawn only on the server, and only when the frame has moved past the
                // last frame that spawned them.
                if(Game.IsServer)
                    if(CurrentBodyFrame > LastBodyFrame)
                    {
                        int particles = 0;

                        if (Game.Difficulty <= -1)
                            particles = Utils.RandomInt(7, 15);
                        else if (Game.Difficulty >= 1)
                            particles = Utils.RandomInt(12, 25);
                        else
                            particles = Utils.RandomInt(10, 20);

                        // Non-main bosses get half as many maggots, rounded up, e.g. 15 becomes 8.
                        if (!MainBoss)
                            particles = (int)Math.Ceiling((float)(particles / 2f));

                        TALBETRA.Effects.Particles.Particle.Explosion(new Vector2f(X, Y - 55), particles, Game.Layer_Objects,
                                                                    Game, ObjectSpawnType.Character_Maggot, Y + 1,
                                                                    new MinMax(0, 150), new MinMax(-1600, -600), new MinMax(-400, 400),
                                                                    frictionX: 500);

                        LastBodyFrame = CurrentBodyFrame;
                    }
            }

            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            // An enraged boss ends both its enrage and tired states here, while a tired boss ends
            // only its tired state.
            if (Enraged)
            {
                EnrageEnd(false);
                TiredEnd(false);
            }
            else if (Tired)
                TiredEnd(false);

            base.OnDeath(sourceObject, damageType);

            IgnoreEntityCollision = true;
            Model.SetFrame(6);
            Audio.PlaySound("voice/glutton/roar3.ogg", 3, 1, 1f, 0.6f);

            // When the boss faces left on the finish-him frame, the finish-him text node is
            // flipped to match.
            if (ScaleX == -1 && Model.CurrentFrame == 6)
                ((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = -1;

            if (Game.IsServer)
                if (MainBoss)
                {
                    Game.AIManager.StopSpawnEnemiesOverTime();

                    if (Game.Level is TALBETRA.Levels.BaseDefenceLevel)
                        (Game.Level as TALBETRA.Levels.BaseDefenceLevel).WaveSpawner.SetDefaultAIManagerSettings();
                }

            if (MainBoss)
            {
                // The main music track, if present, fades to silence so the glutton finish-him
                // music plays alone.
                if (Audio.Music != null && Audio.Music.Tracks.ContainsKey("main"))
                    Audio.Music.Tracks["main"].VolumeTarget = 0f;

                Audio.PlaySound(Assets.Music_Glutton_FinishHim, 1, -1, 1f, 1f);
            }
            else
            {
                Audio.PlaySound(Assets.Music_Boss_FinishHim, 1, -1, 1f, 1f);
            }
        }

        protected override void SetFinishingChar(Character obj)
        {
            base.SetFinishingChar(obj);

            // The finisher is placed 126 units ahead of the boss in its facing direction and 32
            // units further along Y.
            FinishingChar.Position = new Vector2f(X + 126 * ScaleX, Y + 32);
        }
    }
}
