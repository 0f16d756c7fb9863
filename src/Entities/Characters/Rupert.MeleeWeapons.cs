/*
 * Swaps Rupert's melee weapon: it plays a swap sound, releases a ChainBoneSaw, resets attack
 * state, keeps a leap animation's progress, installs the new weapon, optionally sends a network
 * event and marks the weapon unlocked in save data.
 */
using System;
using System.Linq;
using TALBETRA.Weapons.Melee;
using TALBETRA.Weapons;

namespace TALBETRA.Entities.Characters
{
	partial class Rupert : MeleeComboCharacter
	{
		public void ChangeMeleeWeapon(int type, bool sendNetworkEvent = true)
		{
			Audio.PlaySound(@"weapons/sfx_weapon_swap_1.ogg", volume: Audio.VolumeScaleBasedOnPos(X, Game.Camera));
			if (Weapon_Melee is ChainBoneSaw)
				(Weapon_Melee as ChainBoneSaw).Release();
			// Current weapons 13 and 14 go back to LastWeapon, with the aim line shown again.
			if (CurrentWeapon == 13 || CurrentWeapon == 14)
			{
				CurrentWeapon = LastWeapon;
				ToggleAimline(true);
			}
			Attacking = false;
			Attack = false;
			CanMove = true;
			if (type == WeaponMeleeTypes.ChainSaw)
			{
				// The frame is saved so a leap keeps its progress after the model switches to the
				// chainsaw leap pose.
				int anim_leap_frame = Model.Anim.CurrentFrame;
				if (Model.CurrentFrame == 24 || Model.CurrentFrame == 25)
				{
					Model.SetFrame(ANIM_LEAP_FORWARD);
					Model.Anim.SetFrame(anim_leap_frame);
				}
				else
				{
					if (Model.CurrentFrame == 26 || Model.CurrentFrame == 27)
					{
						Model.SetFrame(ANIM_LEAP_BACK);
						Model.Anim.SetFrame(anim_leap_frame);
					}
				}
			}
			// The "melee" animation node is shown only when no melee weapon was set before.
			if (Weapon_MeleeID <= 0)
			{
				dynamic anim = Model.Anim;
				if (anim != null)
				{
					var aim = anim.GetNode("melee");
					if (aim != null)
					{
						aim.Show();
					}
				}
			}
			Weapon_Melee = GetWeaponMelee(type);
			Weapon_MeleeID = type;
			if (!(type == 9 || PlayerNo == -1))
				Game.Players[PlayerNo].Weapon_MeleeID = Weapon_MeleeID;
			if (Game.Multiplayer && sendNetworkEvent)
				NetworkObjectEvent(31, new object[] { (byte)type, false });
			// IDs of 10 or more are never unlocked; ID 3 sets unlock index 2 when that index
			// exists.
			if (Weapon_MeleeID >= 10 || PlayerNo == -1)
				return;
			// In local multiplayer every player's save data gets the unlock; otherwise only this
			// player's does.
			if (Game.LocalMultiplayer)
			{
				for (int i = 0; i < Game.Players.Count; i++)
				{
					if (Game.Players[i].SaveData.WeaponUnlocks_Melee.Count > 0 && Weapon_MeleeID - 1 < Game.Players[i].SaveData.WeaponUnlocks_Melee.Count)
						Game.Players[i].SaveData.WeaponUnlocks_Melee[Weapon_MeleeID - 1] = true;
				}
			}
			else
			{
				if (Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee.Count > 0 && Weapon_MeleeID - 1 < Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee.Count)
					Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee[Weapon_MeleeID - 1] = true;
			}
		}
	}
}
