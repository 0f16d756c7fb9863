/*
 * Aims the back arm of the character preview at the front arm's hand2 node so both hands appear to
 * hold the equipped special weapon. GetWeaponHandPos supplies each weapon's grip offset.
 * ChangeHead steps the head frame and wraps it inside the female range 21–30 or the male range
 * 1–10. When a special head is unlocked, it sits between the wrap ends.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.UI
{
    partial class CharacterCustomiser : UserInterface
    {
        private void UpdateArmBack()
        {
            // Without save data, a special weapon or a front hand2 node, the back arm keeps its
            // current pose.
            if (SaveData == null || Player.Weapon_SpecialID == 0 || Character.Anim.GetNode("armfront", false, 10, false)?.GetNode("hand2") == null) return;

            Vector2f FrontHandPos = GetWeaponHandPos(Player.Weapon_SpecialID);
            Vector2f Pos1 = Character.Anim.GetNode("armback", false, 10, false).GlobalPosition();
            // Weapon 16 uses its own local point (6, 6); other weapons use only the X of their
            // offset, with Y held at 0.
            Vector2f Pos2 = Character.Anim.GetNode("armfront", false, 10, false).GetNode("hand2").LocalToGlobal(Player.Weapon_SpecialID == 16 ? new Vector2f(6f, 6f) : new Vector2f(FrontHandPos.X, 0f));
            Character.Anim.GetNode("armback", false, 10, false).Rotation = (float)Utils.GetAngle(Pos1, Pos2, true);
            // The arm stretches with the distance to the target; a distance of 58 gives ScaleX 1,
            // and 29 gives 0.5.
            Character.Anim.GetNode("armback", false, 10, false).ScaleX = Utils.Distance(Pos1, Pos2) / 58;
        }

        private Vector2f GetWeaponHandPos(int weapon)
        {
            switch (weapon)
            {
                // Any id not listed, such as 1, grips at the hand2 origin.
                default:
                    return new Vector2f(0f, 0f);
                case 8:
                case 10:
                case 12:
                case 14:
                    return new Vector2f(5f, 0f);
                case 13:
                    return new Vector2f(7f, 0f);
                case 9:
                    return new Vector2f(10f, 0f);
                case 16:
                    return new Vector2f(10f, 4f);
                case 15:
                    return new Vector2f(5f, -5f);
                case 11:
                    return new Vector2f(12f, 0f);
                case 2:
                    return new Vector2f(8f, 0f);
                case 17:
                    return new Vector2f(4f, -4f);
            }
        }

        public void ChangeHead(int incDir)
        {
            if (SaveData == null|| Character?.Anim?.GetNode("head", false, 10, false) == null) return;
            int NewHead = Character.Anim.GetNode("head", false, 10, false).CurrentFrame + incDir;

            if (SaveData.Female)
            {
                if (LastUnlockedSpecialHeadFemale == -1)
                {
                    // With no special head, stepping below 21 wraps to 30 and stepping past 30
                    // wraps to 21.
                    if (NewHead < 21) NewHead = 30; else if (NewHead > 30) NewHead = 21;
                } else
                {
                    // Stepping up from the special head goes to 21 and stepping down goes to 30,
                    // while leaving 21–30 lands on the special head.
                    if (NewHead == LastUnlockedSpecialHeadFemale + 1) NewHead = 21;
                    else if (NewHead == LastUnlockedSpecialHeadFemale - 1) NewHead = 30;
                    else if (NewHead < 21 || NewHead > 30) NewHead = LastUnlockedSpecialHeadFemale;
                }
            }
            else
            {
                if (LastUnlockedSpecialHeadMale == -1)
                {
                    // The male range is 1–10, so 0 becomes 10 and 11 becomes 1.
                    if (NewHead <= 0) NewHead = 10; else if (NewHead > 10) NewHead = 1;
                } else
                {
                    if (NewHead == LastUnlockedSpecialHeadMale + 1) NewHead = 1;
                    else if (NewHead == LastUnlockedSpecialHeadMale - 1) NewHead = 10;
                    else if (NewHead <= 0 || NewHead > 10) NewHead = LastUnlockedSpecialHeadMale;
                }
            }

            SetHead(NewHead);
        }
    }
}
