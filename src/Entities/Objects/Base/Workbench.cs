/*
 * A 2x1 undamageable workbench, shown with its glow hidden, that registers itself as interactable
 * once added. Activating it opens a build/upgrade menu for the activating player. While the menu
 * is open, HUD components are turned off and that player loses control and shooting.
 */
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Objects.Base
{
	internal class Workbench : BaseObject
	{
		public Workbench(Game Game)
			: base(Game, Graphics.GetAnimatedSpriteData("object/building/workshop.xml"))
		{
			SpawnType = ObjectSpawnType.Base_Workbench;
			GridSize = new Vector2i(2, 1);
			CanTakeDamage = false;
			Model.GetNode("glow").Hide();
		}

		public override void OnAdded()
		{
			base.OnAdded();
			AddInteractable();
		}

		protected override void Activated(object sender, InteractableEventArgs e)
		{
			base.Activated(sender, e);
			// The menu is kept on Game, so a second activation while one is open does nothing.
			if (Game.BuildUpgradeMenu != null || e.Obj == null)
			{
				return;
			}
			Rupert rupert = (Rupert)e.Obj;
			Game.BuildUpgradeMenu = new BuildUpgradeMenu(Game, rupert.PlayerNo);
			Game.Layer_GUI2.AddChild(Game.BuildUpgradeMenu, true, true);
			Game.HUD.ComponentsEnabled = false;
			// The player's motion and attacks are stopped before the menu takes input.
			rupert.CanControl = false;
			rupert.StopMoving();
			rupert.StopAttacking();
			rupert.CanMove = true;
			rupert.Shoot = false;
		}
	}
}
