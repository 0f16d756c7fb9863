/*
 * Keeps the skeleton boss's two arm objects aligned with its animated model and answers spatial
 * queries against them. UpdateArmPos places each living arm at a named animation node, made
 * camera-relative, and applies the angry frame length while Angry is set. InAttackRange and
 * InBetweenArms test a point against boxes built from each arm's position, fixed offsets and
 * AttackRange. HitBodyPart raycasts a movement segment against each active body part and returns
 * the hit nearest the start point.
 */
using SFML.System;
using System.Collections.Generic;

namespace TALBETRA.Entities.Characters
{
    partial class SkeletonBoss : Boss
    {
        public void UpdateArmPos()
        {
            if (!ArmFront.Visible || Model.Anim.GetNode("armFrontPos") == null)
                return;
            if (!ArmFront.Dead)
            {
                // The front arm's position is shifted down by 144 here, while its animation is
                // offset up by the same 144 below.
                ArmFront.Position = Model.Anim.GetNode("armFrontPos").GlobalPosition(true) - this.Game.Camera.Position + new Vector2f(0, 144);
                if (Angry)
                {
                    ArmFront.Anim.FrameLength = AngryFrameLength;
                    ArmFront.Shadow.Anim.FrameLength = AngryFrameLength;
                }
            }
            // This runs even when the front arm is dead, so its animation offset stays set.
            ArmFront.Anim.Y = -144;
            if (!ArmBack.Dead)
            {
                ArmBack.Position = Model.Anim.GetNode("armBackPos").GlobalPosition(true) - this.Game.Camera.Position;
                ArmBack.Shadow.Y = 144;
                if (Angry)
                {
                    ArmBack.Anim.FrameLength = AngryFrameLength;
                    ArmBack.Shadow.Anim.FrameLength = AngryFrameLength;
                }
            }
        }

        public bool InAttackRange(Vector2f pos, bool armFront = true, float leewayX = 60, float leewayY = 40)
        {
            if (armFront)
            {
                // The box is centred on (X-270, Y+32), with half-sizes of AttackRange plus leeway;
                // for an arm at (500,100) with AttackRange (50,20), X must lie in 120..340 and Y
                // in 72..192.
                if (pos.Y <= ArmFront.Y + 32 + ArmFront.AttackRange.Y + leewayY && pos.Y >= ArmFront.Y + 32 - ArmFront.AttackRange.Y - leewayY && pos.X <= ArmFront.X - 270 + ArmFront.AttackRange.X + leewayX && pos.X >= ArmFront.X - 270 - ArmFront.AttackRange.X - leewayX)
                    return true;
            }
            else
            {
                if (pos.Y <= ArmBack.Y - 14 + ArmBack.AttackRange.Y + leewayY && pos.Y >= ArmBack.Y - 14 - ArmBack.AttackRange.Y - leewayY && pos.X <= ArmBack.X - 300 + ArmBack.AttackRange.X + leewayX && pos.X >= ArmBack.X - 300 - ArmBack.AttackRange.X - leewayX)
                    return true;
            }
            return false;
        }

        public bool InBetweenArms(Vector2f pos)
        {
            // Only Y is checked, between the front box's upper edge and the back box's lower edge,
            // with no leeway.
            return pos.Y <= ArmFront.Y + 32 - ArmFront.AttackRange.Y && pos.Y >= ArmBack.Y - 14 + ArmBack.AttackRange.Y;
        }

        /// <summary>
        /// Returns the position of the collision.
        /// </summary>
        /// <param name="lastPos">Position of the object before this update.</param>
        /// <param name="pos">Position of the object after this update (final position).</param>
        public Vector2f? HitBodyPart(Vector2f lastPos, Vector2f pos, uint damage = 0, object sourceObject = null, uint damageType = 0)
        {
            List<dynamic> pps = new List<dynamic>();
            bool found = false;
            for (int i = 0; i < BodyParts.Length; i++)
            {
                // A null placeholder keeps pps indices matching BodyParts indices, so the winning
                // index maps back to a part.
                if (BodyParts[i] == 0)
                {
                    pps.Add(null);
                    continue;
                }
                var pp = Collision.RaycastAgainstDisplayObject(GetBodyPart(i), lastPos, pos, false, false);
                pps.Add(pp);
                if (!found && pp is Vector2f)
                    found = true;
            }

            if (!found)
                return null;

            int ppIndex = -1;
            for (int i = 0; i < pps.Count; i++)
            {
                if (!(pps[i] is Vector2f))
                    continue;
                // Keeps the hit closest to lastPos; on equal distances the lower index wins.
                if (ppIndex == -1)
                    ppIndex = i;
                else if (Utils.Distance(lastPos, pps[ppIndex]) > Utils.Distance(lastPos, pps[i]))
                    ppIndex = i;
            }
            Vector2f carry = pps[ppIndex];
            return carry;
        }
    }
}
