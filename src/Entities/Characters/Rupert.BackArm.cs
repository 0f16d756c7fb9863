/*
 * Sets the rotation and horizontal stretch of the model's "armback" node, picking one pose per
 * call. Certain frames reset it flat, one sidearm case fixes it at 85 degrees, and otherwise the
 * arm is aimed from its own position toward the front arm's "hand2" point, or along the aim angle
 * when that node is absent. The sign of ScaleX selects mirrored or direct formulas; at ScaleX zero
 * the node is left unchanged.
 */
using SFML.System;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        private void UpdateArmBackRotation()
        {
            // Returning here matters because every branch below fetches "armback" without a null
            // check.
            if (!Model.Anim.NodeExists("armback")) return;
            if (Model.CurrentFrame == ANIM_LEAP_FORWARD_STAND || (Model.CurrentFrame >= 24 && Model.CurrentFrame <= 27))
            {
                Model.Anim.GetNode("armback").Rotation = 0;

                Model.Anim.GetNode("armback").ScaleX = 1;
            }
            else if (CurrentWeapon == 1 && (Weapon_SidearmID == 6 || Weapon_SidearmID == 7))
            {
                Model.Anim.GetNode("armback").Rotation = 85;

                Model.Anim.GetNode("armback").ScaleX = 1;
            }
            else if (ScaleX < 0)
            {
                // The null-conditional makes hand null when either "armfront" or "hand2" is
                // missing, which selects the aim-angle fallback.
                dynamic hand = Model.Anim.GetNode("armfront")?.GetNode("hand2");
                if (hand != null)
                {
                    Vector2f shoulder = Model.Anim.GetNode("armback").GlobalPosition();
                    // The offset is in hand2's local space and stays zero unless weapon 2 with a
                    // special weapon is active outside build mode.
                    Vector2f special = InBuildMode || CurrentWeapon != 2 || Weapon_Special == null ? new Vector2f() : Weapon_Special.HandPos; //need to always worry about inbuild mode (rathe than putting it in each if statement)

                    // When hand2 sits at exactly -180 rotation, the offset is shifted 10 units up
                    // before conversion.
                    if (Model.Anim.GetNode("armfront").GetNode("hand2").Rotation == -180) special.Y -= 10;
                    Vector2f armOuterPos = Model.Anim.GetNode("armfront").GetNode("hand2").LocalToGlobal(special);
                    // For a flipped model the angle is negated and offset by 180 so the arm still
                    // points at the hand.
                    Model.Anim.GetNode("armback").Rotation = -(float)Utils.GetAngle(shoulder, armOuterPos, true) - 180;
                    // Stretch is distance over 58, so a hand 87 units away gives ScaleX 1.5.
                    Model.Anim.GetNode("armback").ScaleX = Utils.Distance(shoulder, armOuterPos) / 58f;
                }
                else
                {
                    // Weapons 13 and 14 add both melee arm rotations on top of the aim angle.
                    Model.Anim.GetNode("armback").Rotation = -AimAngleTotal - 180 + (CurrentWeapon == 13 || CurrentWeapon == 14 ? Weapon_Melee.ArmRotBack + Weapon_Melee.ArmRot : 0);
                    Model.Anim.GetNode("armback").ScaleX = 1;
                }
            }
            else if (ScaleX > 0)
            {
                dynamic hand = Model.Anim.GetNode("armfront")?.GetNode("hand2");
                if (hand != null)
                {
                    Vector2f shoulder = Model.Anim.GetNode("armback").GlobalPosition();
                    Vector2f special = InBuildMode || CurrentWeapon != 2 || Weapon_Special == null ? new Vector2f() : Weapon_Special.HandPos;
                    if (Model.Anim.GetNode("armfront").GetNode("hand2").Rotation == -180) special.Y -= 10;
                    Vector2f armOuterPos = Model.Anim.GetNode("armfront").GetNode("hand2").LocalToGlobal(special);
                    // Unflipped, the raw angle is used without negation.
                    Model.Anim.GetNode("armback").Rotation = (float)Utils.GetAngle(shoulder, armOuterPos, true);
                    Model.Anim.GetNode("armback").ScaleX = Utils.Distance(shoulder, armOuterPos) / 58f;
                }
                else
                {
                    Model.Anim.GetNode("armback").Rotation = AimAngleTotal + (CurrentWeapon == 13 || CurrentWeapon == 14 ? Weapon_Melee.ArmRotBack + Weapon_Melee.ArmRot : 0);
                    Model.Anim.GetNode("armback").ScaleX = 1;
                }
            }
        }
    }
}
