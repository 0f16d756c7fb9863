/*
 * Aims the card character's back arm at the weapon grip on the front arm's hand2 node, and steps
 * the head frame through a male or female range. UpdateArmBack uses GetWeaponHandPos for the
 * per-weapon grip offset. ChangeHead wraps the frame, then hands it to SetHead.
 */
using SFML.System;

using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	internal partial class CharacterCard : Button
	{
		private void UpdateArmBack()
		{
			if (SaveData == null || SaveData.Weapon_SpecialID == 0 || Character.Anim.GetNode("armfront")?.GetNode("hand2") == null) return;

			Vector2f weaponHandPos = GetWeaponHandPos(SaveData.Weapon_SpecialID);
			Vector2f from = Character.Anim.GetNode("armback").GlobalPosition();
			// Weapon 16 aims at a fixed (6, 6) in hand2's space; for every other weapon only the
			// offset's X is used and its Y is dropped.
			Vector2f vector = Character.Anim.GetNode("armfront").GetNode("hand2").LocalToGlobal(SaveData.Weapon_SpecialID == 16 ? new Vector2f(6.0f, 6.0f) : new Vector2f(weaponHandPos.X, 0f));
			Character.Anim.GetNode("armback").Rotation = (float)Utils.GetAngle(from, vector);
			// Stretches the arm to span the gap, for example a distance of 87 gives ScaleX 1.5.
			Character.Anim.GetNode("armback").ScaleX = Utils.Distance(from, vector) / 58f;
		}

		private Vector2f GetWeaponHandPos(int weapon)
		{
			switch (weapon) {
				case 2:
					return new Vector2f(8f, 0f);
				case 8:
				case 10:
				case 12:
				case 14:
					return new Vector2f(5f, 0f);
				case 9:
					return new Vector2f(10f, 0f);
				case 11:
					return new Vector2f(12f, 0f);
				case 15:
					return new Vector2f(5f, -5f);
				case 16:
					return new Vector2f(10f, 4f);
				case 17:
					return new Vector2f(4f, -4f);
				case 13:
					return new Vector2f(7f, 0f);
				// Weapons not listed get no offset, so the arm aims at hand2 itself.
				default:
					return new Vector2f(0f, 0f);
			}
		}
		
		public void ChangeHead(int incDir) {
			if (SaveData == null || Character?.Anim?.GetNode("head") == null) return;
			
			int headFrame = Character.Anim.GetNode("head").CurrentFrame + incDir;
			
			if (SaveData.Female) {
				if (LastUnlockedSpecialHeadFemale == -1)
				{
				    // With no special head unlocked, female heads wrap within 21 to 30.
				    if (headFrame < 21) headFrame = 30;
				    else if (headFrame > 30) headFrame = 21;
				}
				else
				{
				    // An unlocked special head sits between 30 and 21 in the cycle, for example
				    // with 31: 30+1 gives 31, 31+1 gives 21, 21-1 gives 31.
				    if (headFrame == (LastUnlockedSpecialHeadFemale + 1)) headFrame = 21;
				    else if (headFrame == (LastUnlockedSpecialHeadFemale - 1)) headFrame = 30;
				    else if (headFrame < 21 || headFrame > 30) headFrame = LastUnlockedSpecialHeadFemale;
				}
			}
			else
			{
				if (LastUnlockedSpecialHeadMale == -1)
				{
				    // Male heads wrap within 1 to 10.
				    if (headFrame <= 0) headFrame = 10;
				    else if (headFrame > 10) headFrame = 1;
				}
				else
				{
				    if (headFrame == (LastUnlockedSpecialHeadMale + 1)) headFrame = 1;
				    else if (headFrame == (LastUnlockedSpecialHeadMale - 1)) headFrame = 10;
				    else if (headFrame <= 0 || headFrame > 10) headFrame = LastUnlockedSpecialHeadMale;
				}
			}
			
			SetHead(headFrame);
		}
	}
}
