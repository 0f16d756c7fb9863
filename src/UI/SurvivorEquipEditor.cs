/*
 * A slide-in panel of five equipment slot buttons (hat, facewear, primary, melee and sidearm) for
 * a CharacterCustomiser parent. The buttons are created through the parent UI and show the
 * player's current item as an icon frame. They are linked for directional navigation to each other
 * and to the parent's controls. Activating an unlocked slot opens a SuvivorEquipShop, and when the
 * shop closes the icons are read again from the player and the character is refreshed.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.UI.Components;

using Sentry;

namespace TALBETRA.UI
{
	internal class SurvivorEquipEditor : UserInterface
	{
		/// <summary>
		/// Each constant is one more than the matching slot index used for ItemButtons and passed
		/// in the button arguments.
		/// </summary>
		public static int HAT = 1;
		public static int FACEWEAR = 2;
		public static int WEAPON_PRIMARY = 3;
		public static int WEAPON_MELEE = 4;
		public static int WEAPON_SIDEARM = 5;

		private UserInterface ParentUI;
		private List<Button> ItemButtons;
		
		int ID = -1;
		public float TargetX = 0;
		bool Closing = false;

		/// <summary>
		/// Non-null while a shop is open, which blocks opening a second one.
		/// </summary>
		public SuvivorEquipShop Shop;

		// Constructor -------------------------------------------------------------
		//
		public SurvivorEquipEditor(UserInterface parentUI, int id, Vector2f pos = default(Vector2f)) : base(parentUI.Game)
		{
			ParentUI = parentUI;
			ID = id;
			Position = pos;


			// Menu background
			RectangleShape back = new RectangleShape(new Vector2f(150, 200));
			back.FillColor = new Color(15, 15, 15, 200);
			back.OutlineColor = new Color(255, 255, 255, 200);
			back.OutlineThickness = 4;
			AddChild(back, true, true);

			SetupGraphics(false);

			// The requested X becomes the slide target and the panel starts at -200. Update moves
			// the panel in, and Close sends it back out.
			TargetX = X;
			X = -200;
		}

		public override void SetupGraphics(bool recreated)
		{
			// Skips any call made before the constructor has set ID.
			if (ID == -1)
				return;

			base.SetupGraphics(recreated);

			// Add item slots

			BuildUpgrades ug = Game.Players[((CharacterCustomiser)ParentUI).PlayerNo].SaveData.BuildUpgrades;

			ItemButtons = new List<Button>();
			for (int b = 0; b < 5; b++)
			{
				// The slot index is passed as the button's argument and read back as e.Args[0] in
				// OnItemActivated.
				Button btn = ParentUI.AddButton("gui/button/equipItemBack.xml", -1, this, new object[] {b});
				if (b <= 1)
					btn.Position = new Vector2f(-470 + 100 * (b + 1), 45 + (b * 60));
				else
					btn.Position = new Vector2f(-400 + 100 * (b + 1), 15 + ((b-2) * 60));

				string file = "";
				int frame = 0;
				switch (b)
				{
					case 1:
						file = "gui/icon/facewear.xml";
						if (ParentUI is CharacterCustomiser && ((CharacterCustomiser)ParentUI).Player != null)
							frame = ((CharacterCustomiser)ParentUI).Player.CurrentFaceWear;
						break;
					case 2:
						file = "gui/icon/primaryWeapons.xml";
						if (ParentUI is CharacterCustomiser && ((CharacterCustomiser)ParentUI).Player != null)
							frame = ((CharacterCustomiser)ParentUI).Player.Weapon_SpecialID - 7;
						break;
					case 3:
						file = "gui/icon/meleeWeapons.xml";
						if (ParentUI is CharacterCustomiser && ((CharacterCustomiser)ParentUI).Player != null)
							frame = ((CharacterCustomiser)ParentUI).Player.Weapon_MeleeID;
						break;
					case 4:
						file = "gui/icon/sidearmWeapons.xml";
						if (ParentUI is CharacterCustomiser && ((CharacterCustomiser)ParentUI).Player != null)
							frame = ((CharacterCustomiser)ParentUI).Player.Weapon_SidearmID;
						break;
					default:
						file = "gui/icon/hat.xml";
						if (ParentUI is CharacterCustomiser && ((CharacterCustomiser)ParentUI).Player != null)
							frame = ((CharacterCustomiser)ParentUI).Player.CurrentHat;
						break;
				}
				AnimatedSprite sprite = Graphics.GetAnimatedSprite(Game, file, false, true);
				sprite.GotoAndStop(frame);
				// Frame 0 marks an empty slot and shows no icon.
				sprite.Visible = frame > 0;
				if (b == 2)
					sprite.Position = new Vector2f(-5, 0);
				else if (b == 4)
					sprite.Position = new Vector2f(5, 0);
				btn.Graphic = sprite;
				btn.GraphicVisibleOnHover = true;
				btn.AddChild(btn.Graphic, true, true);
				ItemButtons.Add(btn);

				// In local multiplayer, only player 0 can use the mouse here.
				if (Game.LocalMultiplayer && ((CharacterCustomiser)ParentUI).PlayerNo > 0)
					btn.MouseEnabled = false;

				// Slots 0 and 1 need bu17, slot 2 needs bu24, slot 3 needs bu27 and slot 4 needs
				// bu23. Locked slots get no handler and are dimmed to alpha 175.
				if ((b > 1 || ug.bu17) && (b != 4 || ug.bu23) && (b != 2 || ug.bu24) && (b != 3 || ug.bu27))
					btn.OnActivated += OnItemActivated;
				else // Grey out items that aren't unlocked
				{
					btn.Enabled = false;
					btn.SetAlpha(175);
				}
			}

			// Setup paths
			ItemButtons[0].ComponentDown = ItemButtons[1];
			ItemButtons[0].ComponentRight = ItemButtons[2];
			ItemButtons[0].ComponentUp = ItemButtons[2];
			ItemButtons[1].ComponentUp = ItemButtons[0];
			ItemButtons[1].ComponentRight = ItemButtons[4];
			ItemButtons[1].ComponentDown = ItemButtons[4];
			ItemButtons[2].ComponentLeft = ItemButtons[0];
			ItemButtons[2].ComponentDown = ItemButtons[3];
			ItemButtons[3].ComponentLeft = ItemButtons[0];
			ItemButtons[3].ComponentDown = ItemButtons[4];
			ItemButtons[3].ComponentUp = ItemButtons[2];
			ItemButtons[4].ComponentLeft = ItemButtons[1];
			ItemButtons[4].ComponentUp = ItemButtons[3];
			if (ParentUI is CharacterCustomiser)
			{
				ItemButtons[2].ComponentUp = ((CharacterCustomiser)ParentUI).InputCharName;
				ItemButtons[2].ComponentRight = ((CharacterCustomiser)ParentUI).ChangeHeadLeft;
				ItemButtons[3].ComponentRight = ((CharacterCustomiser)ParentUI).ChangeBodyLeft;
				ItemButtons[4].ComponentRight = ((CharacterCustomiser)ParentUI).SetMale;
				((CharacterCustomiser)ParentUI).InputCharName.ComponentLeft = ItemButtons[2].Enabled ? ItemButtons[2] : (ItemButtons[3].Enabled ? ItemButtons[3] : ItemButtons[4]);
				((CharacterCustomiser)ParentUI).ChangeHeadLeft.ComponentLeft = ((CharacterCustomiser)ParentUI).InputCharName.ComponentLeft;
				((CharacterCustomiser)ParentUI).ChangeBodyLeft.ComponentLeft = ItemButtons[3].Enabled ? ItemButtons[3] : (ItemButtons[2].Enabled ? ItemButtons[2] : ItemButtons[4]);
				((CharacterCustomiser)ParentUI).SetMale.ComponentLeft = ItemButtons[4].Enabled ? ItemButtons[4] : ItemButtons[3];
			}
		}

		// Close -------------------------------------------------------------------
		//
		public override void Close(bool esc = false)
		{
			base.Close(esc);
			Closing = true;
			TargetX = -200;
		}

		// Update ------------------------------------------------------------------
		//
		public override void Update(float dt)
		{
			base.Update(dt);

			// Update stuff
			if (X != TargetX)
				X = Utils.LinearInterpolate(X, TargetX, (Closing ? 20 : 15) * dt);

			if (ItemButtons[0].X != 30)
			{
				// Slots ease toward x 30 in the left column or 100 in the right, with later slots
				// moving faster at rate 8+b. This loop stops once slot 0 reaches 30.
				for (int b=0; b<ItemButtons.Count; b++)
				{
					if (ItemButtons[b].X != (b <= 1 ? 30 : 100))
						ItemButtons[b].X = Utils.LinearInterpolate(ItemButtons[b].X, (b <= 1 ? 30 : 100), (8 + b) * dt);
				}
			}
		}

		public void OnItemActivated(object sender, ButtonEventArgs e)
		{
			if (Shop != null)
				return;

			((CharacterCustomiser)ParentUI).ToggleOverGrey(true);
			Shop = new SuvivorEquipShop(Game, (CharacterCustomiser)ParentUI, ((CharacterCustomiser)ParentUI).PlayerNo, (int)e.Args[0]);
			// The shop is inserted at PlayerHUDBack's current index, which places it ahead of
			// PlayerHUDBack among the parent's children.
			ParentUI.AddChildAt(Shop, ParentUI.GetChildIndex(((CharacterCustomiser)ParentUI).PlayerHUDBack), true);
			Shop.Closed += Shop_Closed;
		}

		private void Shop_Closed(object sender, EventArgs e)
		{
			Shop = null;
			// Uses the same slot-to-item mapping as SetupGraphics, so the icons show what the shop
			// left the player with.
			for (int b = 0; b < ItemButtons.Count; b++)
			{
				int frame = ((AnimatedSprite)ItemButtons[b].Graphic).CurrentFrame;
				switch (b)
				{
					case 1:
						frame = ((CharacterCustomiser)ParentUI).Player.CurrentFaceWear;
						break;
					case 2:
						frame = ((CharacterCustomiser)ParentUI).Player.Weapon_SpecialID - 7;
						break;
					case 3:
						frame = ((CharacterCustomiser)ParentUI).Player.Weapon_MeleeID;
						break;
					case 4:
						frame = ((CharacterCustomiser)ParentUI).Player.Weapon_SidearmID;
						break;
					default:
						frame = ((CharacterCustomiser)ParentUI).Player.CurrentHat;
						break;
				}

				((AnimatedSprite)ItemButtons[b].Graphic).SetFrame(frame, 0);
				((AnimatedSprite)ItemButtons[b].Graphic).Visible = frame > 0;
			}
			((CharacterCustomiser)ParentUI).UpdateCharacter();
		}
	}
}
