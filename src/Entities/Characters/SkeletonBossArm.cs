/*
 * Drives one boss arm sprite through its idle, smash, smack and death clips, with every clip
 * change copied onto a faint shadow child drawn beneath it. AnimationUpdate runs on each frame
 * advance. It picks the clip from Attack, CurrentAttackType and FallOff, and starts the damage on
 * fixed frames of the current clip. ArmSmashAttack hits players inside a box around a point, and
 * ArmSmackAttack hits players crossed by a line along the lower arm. Once FallOff leads into the
 * death clip, the arm smashes on impact, then freezes, becomes a level decal and hides.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using static TALBETRA.Display.Graphics;

namespace TALBETRA.Entities.Characters
{
    class SkeletonBossArm : AnimatedSprite
    {
        private SkeletonBoss Boss;

        public float OffsetY = 0f;
        public AnimatedSprite Shadow;

        public bool FallOff = false;
        public bool Dead = false;

        /// <summary>
        /// A value of 1 selects the smash pattern and 2 the smack pattern; any other value skips
        /// the attack handling in AnimationUpdate.
        /// </summary>
        public int CurrentAttackType = 1;
        public bool Attack = false;

        /// <summary>
        /// Half-extents of the smash hit box: a player is hit only when |dx| is at most 400 and
        /// |dy| is at most 120 from the smash point.
        /// </summary>
        public Vector2f AttackRange = new Vector2f(400f, 120f);

        /// <summary>
        /// Characters already struck by the current smack. It is replaced only when a new smack
        /// clip starts, so each character takes at most one smack hit per swing.
        /// </summary>
        private List<Character> HitList = new List<Character>();

        public SkeletonBossArm(Game game, AnimatedSpriteData data, SkeletonBoss boss) 
            : base(game, data, true, true)
        {
            Boss = boss;

            // The shadow is built from the same sprite data at alpha 52 and inserted as child 0,
            // so it is drawn under the arm.
            Shadow = new AnimatedSprite(game, data, true, true);
            Shadow.GotoAndStop((int)ANIM_SHADOW_IDLE);
            Shadow.SetAlpha(52, true);
            Shadow.IgnoreTinting = true;
            AddChildAt(Shadow, 0);

            AdvFrame += AnimationUpdate;
            GotoAndStop(ANIM_IDLE);
        }

        private const int ANIM_IDLE = 1;
        private const int ANIM_SMASH = 2;
        private const int ANIM_SMACK = 3;

        private const int ANIM_SHADOW_IDLE = 4;
        private const int ANIM_SHADOW_SMASH = 5;
        private const int ANIM_SHADOW_SMACK = 6;

        private const int ANIM_DIE = 7;
        private const int ANIM_SHADOW_DIE = 8;

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // The arm does not switch to death in the middle of a swing. It waits until it is idle
            // or within two frames of the current clip's start or end, and until then the attack
            // logic below keeps running.
            if (FallOff)
            {
                // On frame 7 of the die clip the impact effect fires.
                if (this.CurrentFrame == ANIM_DIE)
                {
                    if (Anim.CurrentFrame == 7)
                    {
                        Audio.PlayRandomSound(Assets.Sounds_ImpactBone, 0, 0.9f, (float)Utils.RandomInt(65, 80) / 100f);

                        // The palm position is moved into screen space by subtracting the camera,
                        // then shifted 140 px against the facing; with ScaleX = 1 the point moves
                        // 140 px left.
                        ArmSmashAttack(Anim.GetNode("armLower").GetNode("palmPos").GlobalPosition() - this.Game.Camera.Position + new Vector2f(140f * -ScaleX, 0f));
                    }
                    else if (Anim.CurrentFrame == 14)
                    {
                        Audio.PlayRandomSound(Assets.Sounds_ImpactBone, 0, 0.75f, (float)Utils.RandomInt(65, 80) / 100f);
                        Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 0.65f, 0.8f);
                    }
                    else if (Anim.CurrentFrame == Anim.TotalFrames)
                    {
                        // On the last frame, both arm and shadow are stopped, including their
                        // nested armLower animations. This leaves the final pose frozen before it
                        // is copied as a decal and the live sprite hidden.
                        Anim.Stop();
                        Anim.GetNode("armLower")?.Stop();

                        Shadow.Anim.Stop();
                        Shadow.Anim.GetNode("armLower")?.Stop();

                        Game.Level.AddDecal(this);

                        Visible = false;
                    }

                    // Returning here keeps the attack logic from running on death-clip frames.
                    return;
                }
                else if (CurrentFrame == ANIM_IDLE || Anim.CurrentFrame <= 2 || Anim.CurrentFrame >= Anim.TotalFrames - 2)
                {
                    Dead = true;
                    GotoAndStop((int)ANIM_DIE);
                    Shadow.GotoAndStop((int)ANIM_SHADOW_DIE);
                    SetColor(Color.White, true, false);

                    Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, 0.9f, (float)Utils.RandomInt(75, 85) / 100f);

                    return;
                }
            }

            if (CurrentAttackType == 1)
            {
                // A smash starts only while the current clip is at frame 5 or earlier or at frame
                // 55 or later, so switches happen near a loop boundary. Anim.Y is reapplied after
                // each switch.
                if (Attack && CurrentFrame != ANIM_SMASH && (Anim.CurrentFrame <= 5 || Anim.CurrentFrame >= 55))
                {
                    GotoAndStop(ANIM_SMASH);
                    Shadow.GotoAndStop((int)ANIM_SHADOW_SMASH);
                    Anim.Y = OffsetY;
                }
                else if (!Attack && CurrentFrame != ANIM_IDLE && Anim.OnLastFrame())
                {
                    GotoAndStop((int)ANIM_IDLE);
                    Shadow.GotoAndStop((int)ANIM_SHADOW_IDLE);
                    Anim.Y = OffsetY;
                }

                // Frame 44 is the smash impact; the effect and damage fire when the clip reaches
                // that frame.
                if (CurrentFrame == ANIM_SMASH && Anim.CurrentFrame == 44)
                {
                    ArmSmashAttack(Anim.GetNode("armLower").GetNode("palmPos").GlobalPosition() - this.Game.Camera.Position + new Vector2f(140f * -ScaleX, 0f));
                }
            }
            else if (CurrentAttackType == 2)
            {
                if (Attack && CurrentFrame != ANIM_SMACK && (Anim.CurrentFrame <= 2 || Anim.CurrentFrame >= 79))
                {
                    GotoAndStop((int)ANIM_SMACK);
                    Shadow.GotoAndStop((int)ANIM_SHADOW_SMACK);
                    Anim.Y = OffsetY;
                    // A fresh list clears the previous swing's hits.
                    HitList = new List<Character>();
                }
                else if (!Attack && CurrentFrame != ANIM_IDLE && Anim.OnLastFrame())
                {
                    GotoAndStop((int)ANIM_IDLE);
                    Shadow.GotoAndStop((int)ANIM_SHADOW_IDLE);
                    Anim.Y = OffsetY;
                }

                if (CurrentFrame == ANIM_SMACK)
                {
                    if (Anim.CurrentFrame == 45) Audio.PlayRandomSound(Assets.Sounds_Woosh, 0, 1f, (float)Utils.RandomInt(50, 60) / 100f);

                    // The hit line is tested on every frame from 45 to 54 inclusive; HitList stops
                    // repeat damage within these frames.
                    if (Anim.CurrentFrame >= 45 && Anim.CurrentFrame <= 54)
                    {
                        ArmSmackAttack();
                    }
                }
            }
        }

        /// <summary>
        /// pos is expected in screen space, as both callers subtract the camera position. The
        /// effect is placed 30 px left of pos and removes itself when its animation ends.
        /// </summary>
        public void ArmSmashAttack(Vector2f pos)
        {
            AnimatedSprite sprite = Graphics.GetAnimatedSprite(this.Game, "character/crusher/effectSmash.xml");
            sprite.RemoveOnAnimationFinish = true;
            sprite.Position = new Vector2f(pos.X - 30f, pos.Y);
            sprite.SetScale(1.5f);
            this.Game.Layer_OtherAbove.AddChild(sprite);

            Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 0.7f, (float)Utils.RandomInt(75, 85) / 100f);
            Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 0.7f, (float)Utils.RandomInt(120, 130) / 100f);
            Audio.PlayRandomSound(Assets.Sounds_Explode, 0, 0.5f, (float)Utils.RandomInt(120, 130) / 100f);

            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i]?.Character == null) continue;
                if (Game.Players[i].Character.IsDead()) continue;
                if (!Game.Players[i].Character.CanTakeDamage) continue;

                if (Math.Abs(pos.Y - Game.Players[i].Character.Position.Y) > AttackRange.Y) continue;
                if (Math.Abs(pos.X - Game.Players[i].Character.Position.X) > AttackRange.X) continue;

                // The knockback of 750 times ScaleX pushes the player along the arm's facing
                // direction.
                Game.Players[i].Character.KnockBack(new Vector2f(750f * ScaleX, 0f), true, false, true);
                Game.Players[i].Character.Damage(15000, DamageType.HEAVY_IMPACT, this, null);
            }
        }

        public void ArmSmackAttack()
        {
            bool hit = false;
            Vector2f pos = Anim.GetNode("armLower").GlobalPosition() - this.Game.Camera.Position;
            // The hit segment runs 355 px from the armLower node toward the palm, whatever the
            // actual node distance.
            Vector2f pos2 = Utils.GetPointInDirection(pos, (float)Utils.GetAngle(pos, Anim.GetNode("armLower").GetNode("palmPos").GlobalPosition() - this.Game.Camera.Position), 355f);

            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i]?.Character == null) continue;
                if (Game.Players[i].Character.IsDead()) continue;
                if (!Game.Players[i].Character.CanTakeDamage) continue;
                if (HitList.Contains(Game.Players[i].Character)) continue;

                if (Game.Players[i].Character.RaycastAgainstBody(pos, pos2) == null) continue;

                Game.Players[i].Character.KnockBack(new Vector2f(1200f * ScaleX, 0f), true, false, true);
                Game.Players[i].Character.Damage(15000, DamageType.HEAVY_IMPACT, this, null);
                hit = true;
                HitList.Add(Game.Players[i].Character);
            }

            // The impact sounds play once per call, and only when at least one new player was hit.
            if (hit)
            {
                Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 0.9f, (float)Utils.RandomInt(75, 85) / 100f);
                Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 0.9f, (float)Utils.RandomInt(145, 155) / 100f);
            }
        }
    }
}
