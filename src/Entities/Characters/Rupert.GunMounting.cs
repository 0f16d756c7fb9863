/*
 * Attaches a gatling gun to the character so it stands still and operates the gun. Movement,
 * attacks and leaping are cleared, then the gun is moved from its old parent into the character's
 * animation model at the front arm's child index. It also swaps in a fixed collision box, switches
 * to weapon slot 1 while remembering the previous slot, hides the ammo HUD and shows a one-time
 * rotate tutorial.
 */
using System;
using System.Linq;

using SFML.System;
using SFML.Graphics;

using TALBETRA.Display;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Melee;
using TALBETRA.UI.Components;
using System.Collections.Generic;

namespace TALBETRA.Entities.Characters
{
	partial class Rupert : MeleeComboCharacter
	{
		public void MountGun(GatlingGun gun)
		{
			UsingMountedGun = true;
			MountedGun = gun;
			MountedGun.MountedBy = this;
			MountedGun.BelongsToClient = BelongsToClient;
			IgnoreUnpackNetworkMovement = true;
			// The offset follows the gun's facing: a gun at X=500 with ScaleX=-1 puts the
			// character at X=605.
			Position = new Vector2f(MountedGun.X - 105f * MountedGun.ScaleX, MountedGun.Y - 2f);
			// Matching the remote position to the snapped position keeps network movement from
			// pulling the character back.
			RemotePosition = Position;
			StopMoving();
			Attacking = false;
			Attack = false;
			Leaping = false;
			Velocity = new Vector2f();
			CanTakeDamage = true;
			IgnoreEntityCollision = false;
			IgnoreProjectileCollision = false;
			MoveAngleVelocity = 0;

			Model.GotoAndStop(1);
			// The character takes the gun's facing and the gun resets to 1, since as a child of
			// the model it now inherits the flip.
			ScaleX = MountedGun.ScaleX;
			MountedGun.ScaleX = 1;
			MountedGun.Model.SetScale(1 / MountedGun.Model.Data.TextureScale);
			MountedGun.OriginalPosition = MountedGun.Position;
			MountedGun.Parent.RemoveChild(MountedGun, true, false);
			Model.Anim.SortNodeDepths = false;
			Model.Anim.Model.AddChildAt(MountedGun, Model.Anim.Model.GetChildIndex(Model.Anim.GetNode("armfront")), false);
			// The local offset is divided by the texture scale because the model's children sit in
			// that scaled space.
			MountedGun.Position = new Vector2f(105f, 2f) * (1 / MountedGun.Model.Data.TextureScale);

			Collision_Base = new RectangleShape(new Vector2f(110, 30));
			Collision_Base.Origin = new Vector2f(-50, 15);
			CollideWithCamera = false;

			CanMove = false;
			CanBePushed = false;
			ReleaseWeapon();
			AimAngleOffsetTarget = 0;
			// Slot 3 is remembered as 2, so a character on slot 3 returns to slot 2 after
			// dismounting.
			MountedGunPreviousWeapon = CurrentWeapon == 3 ? 2 : CurrentWeapon;
			CurrentWeapon = 1;
			if (Weapon_Melee is ChainBoneSaw)
			{
				(Weapon_Melee as ChainBoneSaw).StopLoopSound();
			}
			if (!Game.LocalMultiplayer && Game.Player.Character == this)
				Game.HUD.Ammo.Visible = false;
			else
				Game.Players[PlayerNo].PlayerHUD.Ammo.Visible = false;

			Model.Anim.GetNode("armfront").GotoAndStop(CurrentWeapon);
			Model.Anim.GetNode("armfront").GetNode("sidearm").Hide();
			UpdateNodes();
			
			// The crosshair is hidden only for keyboard control, or mixed control when the
			// joystick was not touched last.
			if (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || (Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast))
				Game.HUD.ToggleCrosshair(0, false, false);

			if (Game?.Player?.SaveData?.Progress != null && !Game.Player.SaveData.Progress.Tutorial_GatlingRotate)
			{
				ControlTutorial t = Game.ControlTutorials.AddTutorial(Game.Config.PlayerControls[0].Control_MoveUp.Concat(Game.Config.PlayerControls[0].Control_MoveDown).ToList(), Language.UI_TUT_ROTATE, new Vector2f());
				t.Position = new Vector2f((float)Game.Size.X / 2, 300);
				Game.ControlTutorials.RemoveTutorialMessagesIn(10);
				// In local multiplayer the tutorial is marked seen for every player.
				if (Game.LocalMultiplayer)
				{
					for (int i = 0; i < Game.Players.Count; i++)
						Game.Players[i].SaveData.Progress.Tutorial_GatlingRotate = true;
				}
				else
					Game.Player.SaveData.Progress.Tutorial_GatlingRotate = true;
			}
		}
	}
}
