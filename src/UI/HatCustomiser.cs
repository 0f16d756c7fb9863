/*
 * Shows a popup in which a player previews a newly chosen hat or facewear on a character sprite,
 * picks its colour, and then buys it or backs out. The constructor reads the player number from
 * the dynamically typed shop, and SetupGraphics applies the new item at once to the Rupert, the
 * save data and the HUDs, first recording the original item and colour so that Close(true) can put
 * them back. Colour picks arrive through OnFunction, go into save data through SetHatColour, and
 * are redrawn by UpdateCharacter. Accepting charges the shop, moves buffs and unlocks, and then
 * closes. Update animates the overlay and panel in and out, and detaches the popup once both reach
 * zero.
 */
using System;

using SFML.Graphics;
using SFML.System;
using SFML.Window;

using TALBETRA.Entities.Characters;
using TALBETRA.Display;
using TALBETRA.UI;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	class HatCustomiser : UserInterface
	{
		/// <summary>
		/// Raised on accept with empty EventArgs, before the network events are sent and the price
		/// is taken.
		/// </summary>
		public event EventHandler Bought;

		/// <summary>
		/// Function ids passed to OnFunction by the two buttons and by the colour setter.
		/// </summary>
		private const int CANCEL = 0;
		private const int ACCEPT = 1;
		private const int COLOUR_SETTER = 5;

		/// <summary>
		/// Declared dynamic, so its PlayerNo, PlayerHUD, TakeMoney, ComponentsEnabled and
		/// HatCustomiser members are bound at run time, and a missing member throws at the call
		/// rather than at compile time.
		/// </summary>
		private dynamic Shop;
		
		private Layer Main;
		private RectangleShape Back;
		private RectangleShape Grey;
		private Button Button_Accept;
		private Button Button_Cancel;
		private ColourSetter ColourSetter;
		
		private AnimatedSprite Character;
		/// <summary>
		/// Colour being previewed; it starts as the original colour and is replaced by
		/// SetHatColour.
		/// </summary>
		private Color HatColour;
		
		private int Price = 0;
		
		/// <summary>
		/// Captured in SetupGraphics before the new item is written. Close(true) uses them to roll
		/// back, and accept uses them to drop the old item and to decide whether the buff moves.
		/// </summary>
		private int OriginalHat;
		private Color OriginalHatColour;
		
		/// <summary>
		/// Item id on sale. On accept it indexes the unlock arrays as Hat - 1, so it must be at
		/// least 1 by then.
		/// </summary>
		private int Hat = 0;
		
		/// <summary>
		/// Chooses the slot that every branch works on: facewear fields and HUD calls when true,
		/// hat ones otherwise.
		/// </summary>
		private bool Facewear = false;

		public Rupert Player;
		public SaveData SaveData;

		/// <summary>
		/// Animation state: opening grows the panel toward 1.05 at speed 20, Update then settles it
		/// to 1 at speed 18, and Close sets both targets to 0.
		/// </summary>
		private bool Closing = false;
		private byte GreyAlphaTarget = 140;
		private float MainScaleTarget = 1.05f;
		private float MainScaleSpeed = 20;

		/// <summary>
		/// -1 stands for no player; SetupGraphics returns before building anything in that case.
		/// </summary>
		public int PlayerNo = -1;

		public HatCustomiser(Game Game, object shop, Rupert player, SaveData saveData, int hat, int price, bool facewear = false)
			: base(Game)
		{
			CloseOnEsc = true;
			
			Shop = shop;
			Player = player;
			SaveData = saveData;
			
			// Must be set before SetupGraphics runs, since that method checks PlayerNo first.
			PlayerNo = Shop.PlayerNo;
			MainPlayerJoystickID = GetJoystickID(PlayerNo);
			MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);

			Hat = hat;
			Facewear = facewear;
			
			Price = price;
			
			SetupGraphics(false);
		}

		public override void SetupGraphics(bool recreated)
		{
			if (PlayerNo == -1)
				return;
			
			// The originals are read before SaveData and Player are overwritten; reversing the
			// order would leave Close(true) nothing to restore.
			if (Facewear)
			{
				OriginalHat = Player.CurrentFaceWear;
				OriginalHatColour = Player.FaceWearColour;
				HatColour = OriginalHatColour;
				
				SaveData.Facewear = Hat;
				Player.CurrentFaceWear = Hat;
				// The game-level player record and the HUDs are touched only when this Rupert
				// belongs to the customiser's player number.
				if (Player.PlayerNo == PlayerNo)
				{
					Game.Players[PlayerNo].Facewear = Hat;
					if (Game.Players[PlayerNo].PlayerHUD != null)
						Game.Players[PlayerNo].PlayerHUD.SetFacewear(Hat, HatColour);
					Shop.PlayerHUD.SetFacewear(Hat, HatColour);
				}
			}
			else
			{
				OriginalHat = Player.CurrentHat;
				OriginalHatColour = Player.HatColour;
				HatColour = OriginalHatColour;
				
				SaveData.Hat = Hat;
				Player.CurrentHat = Hat;
				if (Player.PlayerNo == PlayerNo)
				{
					Game.Players[PlayerNo].Hat = Hat;
					if (Game.Players[PlayerNo].PlayerHUD != null)
						Game.Players[PlayerNo].PlayerHUD.SetHat(Hat, HatColour);
					Shop.PlayerHUD.SetHat(Hat, HatColour);
				}
			}

			if (recreated)
				Clear();

			// The mouse cursor is shown only for the two keyboard control types.
			if (Game.Started)
			{
				if (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard)
					Game.CursorVisible = true;
			}

			// Full-window overlay that starts transparent; Update fades it toward alpha 140.
			Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
			Grey.FillColor = new Color(0, 0, 0, 0);
			AddChild(Grey);

			// Panel is 300 x 200 (16 × 18.75 = 300). In a 1280 x 720 window, Main sits at
			// ((1280-300)/2, (720-200)/2) = (490, 260).
			Back = new RectangleShape(new Vector2f(16f * 18.75f, 200f));
			Back.FillColor = new Color(15, 15, 15, 200);
			Back.OutlineColor = new Color(255, 255, 255, 200);
			Back.OutlineThickness = 4f;
			
			Main = new Layer();
			Main.Position = new Vector2f((Game.Size.X - Back.Size.X) / 2f, (Game.Size.Y - Back.Size.Y) / 2f);
			AddChild(Main);
			Main.AddChild(Back);

			Button_Cancel = AddButton("gui/button/simpleCross.xml", CANCEL, Main);
			// Both buttons sit just past the panel's right edge at x = 302, with Accept 50 pixels
			// above Cancel.
			Button_Cancel.Position = new Vector2f(Back.Size.X + 2, Back.Size.Y);
			
			Button_Accept = AddButton("gui/button/simpleTick.xml", ACCEPT, Main);
			Button_Accept.Position = new Vector2f(Back.Size.X + 2, Back.Size.Y - 50);

			ColourSetter = new ColourSetter(this, COLOUR_SETTER, OriginalHatColour);
			// Centred on the panel for a width of 310: (300-310)/2 = -5. y = 250 places it below
			// the panel's bottom edge at 200.
			ColourSetter.Position = new Vector2f((Back.Size.X - 310f)/ 2f, 250);
			ColourSetter.AddPresets(new Color[] {new Color(226, 215, 183), new Color(95, 122, 152), new Color(131, 96, 55), new Color(102, 80, 61),
				new Color(213, 99, 74), new Color(189, 189, 189), new Color(120, 119, 210), new Color(255, 211, 88)});
			Main.AddChild(ColourSetter);

			// Held on frame 1 and dressed by UpdateCharacter before being placed under the panel.
			Character = Graphics.GetAnimatedSprite(Game, @"character/rupert/rupert.xml");
			Character.GotoAndStop(1);
			UpdateCharacter();
			Character.Position = new Vector2f(Back.Size.X/2f - 10f, Back.Size.Y - 25);
			Main.AddChild(Character);

			SelectionDefault = Button_Cancel;

			// Controller navigation: Accept and Cancel link to each other, Cancel leads down to
			// the red input, and both the red slider and the red input lead back up to Cancel.
			Button_Accept.ComponentDown = Button_Cancel;
			Button_Cancel.ComponentUp = Button_Accept;
			Button_Cancel.ComponentDown = ColourSetter.InputRed;
			ColourSetter.SliderRed.ComponentUp = Button_Cancel;
			ColourSetter.InputRed.ComponentUp = Button_Cancel;

			// Starts at zero so that Update grows it in.
			Main.SetScale(0f);
			
			// In local multiplayer, buttons ignore the mouse when the customiser belongs to any
			// player other than player 0.
			if (Game.LocalMultiplayer && PlayerNo > 0)
			{
				for (int i = 0; i < Components.Count; i ++)
				{
					if (Components[i] is Button)
						(Components[i] as Button).MouseEnabled = false;
				}
			}
		}

		protected override bool SelectionDefaultOnlyIf()
		{
			// Returns true when the setter is null or hidden; otherwise returns true only when
			// nothing inside the setter is selected.
			return !(ColourSetter != null && ColourSetter.Visible) || ColourSetter.Selection == null;
		}
		
		public override void Close(bool esc = false)
		{
			base.Close(esc);
			
			// The Cancel button passes true, which restores the original item and colour on the
			// Rupert, the HUDs, the game player record and the save data. Accept calls Close()
			// with false, so the new item stays.
			if (esc)
			{
				if (Facewear)
				{
					Player.CurrentFaceWear = OriginalHat;
					Player.FaceWearColour = OriginalHatColour;
					Player.ResetHatColour();
					
					if (Player.PlayerNo == PlayerNo)
					{
						if (Game.Players[PlayerNo].PlayerHUD != null)
							Game.Players[PlayerNo].PlayerHUD.SetFacewear(OriginalHat, OriginalHatColour);
						Shop.PlayerHUD.SetFacewear(OriginalHat, OriginalHatColour);
						Game.Players[PlayerNo].Facewear = OriginalHat;
					}

					SaveData.Facewear = OriginalHat;
					SaveData.FacewearR = OriginalHatColour.R;
					SaveData.FacewearG = OriginalHatColour.G;
					SaveData.FacewearB = OriginalHatColour.B;
				}
				else
				{
					Player.CurrentHat = OriginalHat;
					Player.HatColour = OriginalHatColour;
					Player.ResetHatColour();
					
					if (Player.PlayerNo == PlayerNo)
					{
						if (Game.Players[PlayerNo].PlayerHUD != null)
							Game.Players[PlayerNo].PlayerHUD.SetHat(OriginalHat, OriginalHatColour);
						Shop.PlayerHUD.SetHat(OriginalHat, OriginalHatColour);
						Game.Players[PlayerNo].Hat = OriginalHat;
					}
					
					SaveData.Hat = OriginalHat;
					SaveData.HatR = OriginalHatColour.R;
					SaveData.HatG = OriginalHatColour.G;
					SaveData.HatB = OriginalHatColour.B;
				}
			}
			
			// Close does not remove the popup; it starts the shrink-and-fade animation and hands
			// input back to the shop. Update detaches the popup once the animation is finished.
			Closing = true;
			MainScaleTarget = 0f;
			GreyAlphaTarget = 0;
			
			Shop.ComponentsEnabled = true;
			ComponentsEnabled = false;
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			// Fades the overlay alpha toward its target at a rate of 8 × dt.
			if (Grey.FillColor.A != GreyAlphaTarget)
				Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8f * dt, true, 1f, false));

			if (Main.ScaleX != MainScaleTarget)
			{
				// Closing shrinks at rate 30, faster than the opening speeds.
				if (Closing)
					Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, 30 * dt, true, 0.005f, true));
				else
					Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, MainScaleSpeed * dt, true, 0.005f, true));

				// Keeps the scaled panel centred: at scale 0.5 the x position is (W - 150)/2.
				Main.Position = new Vector2f((Game.Size.X - Back.Size.X * Main.ScaleX) / 2f, (Game.Size.Y - Back.Size.Y * Main.ScaleY) / 2f);
			}
			else if (MainScaleTarget == 1.05f)
			{
				MainScaleTarget = 1f;
				MainScaleSpeed = 18f;
			}

			// Detaches only after both the fade and the shrink reach zero, and clears the shop's
			// reference so that the shop can open a new one.
			if (Closing && Grey.FillColor.A == 0 && Main.ScaleX <= 0f)
			{
				Parent.RemoveChild(this);
				Shop.HatCustomiser = null;
			}
		}

		public override void OnFunction(int id, int joystickID = -1, object[] args = null)
		{
			base.OnFunction(id, joystickID, args);

			switch (id)
			{
				case CANCEL:
					Close(true);
					break;
				
				case ACCEPT:
					// The old item is dropped only if there was one (id not 0) and the Rupert has
					// a player number.
					if (OriginalHat != 0 && Player.PlayerNo != -1)
					{
						if (Facewear)
							Player.DropFacewear(OriginalHat);
						else
							Player.DropHat(OriginalHat);
					}
					
					if (Bought != null)
						Bought(this, new EventArgs());
					
					// Sends the slot flag and item id, then the slot flag and colour bytes, as two
					// network object events.
					Player.NetworkObjectEvent(29, new object[] { Facewear, Hat });
					Player.NetworkObjectEvent(44, new object[] { Facewear, HatColour.R, HatColour.G, HatColour.B });

					Shop.TakeMoney(Price);
					
					if (Player.PlayerNo != -1)
					{
						if (Facewear)
						{
							// The buff follows the item: if the buffed item was the one being
							// replaced, the buff moves to the new id.
							if (Game.Players[PlayerNo].FacewearBuff == OriginalHat)
							{
								Player.FacewearBuff = Hat;
								Game.Players[PlayerNo].FacewearBuff = Hat;
							}
							
							// The achievement check runs only on the first unlock of this item,
							// and only when Steamworks is enabled.
							if (!Game.Players[PlayerNo].SaveData.FacewearUnlocks[Hat - 1])
							{
								Game.Players[PlayerNo].SaveData.FacewearUnlocks[Hat - 1] = true;
								if (Game.SteamworksEnabled)
									Save.CheckAllHatsAchiev(Game.Players[PlayerNo].SaveData);
							}
						}
						else
						{
							if (Game.Players[PlayerNo].HatBuff == OriginalHat)
							{
								Player.HatBuff = Hat;
								Game.Players[PlayerNo].HatBuff = Hat;
							}
							
							if (!Game.Players[PlayerNo].SaveData.HatUnlocks[Hat - 1])
							{
								Game.Players[PlayerNo].SaveData.HatUnlocks[Hat - 1] = true;
								if (Game.SteamworksEnabled)
									Save.CheckAllHatsAchiev(Game.Players[PlayerNo].SaveData);
							}
						}
						
						// Each purchase counter is incremented only if reading its current value
						// succeeds.
						int current;
						if (Facewear)
						{
							if (Game.SteamworksEnabled && Steamworks.SteamUserStats.GetStat("bought_facewear", out current))
								Steamworks.SteamUserStats.SetStat("bought_facewear", current + 1);
						}
						else
						{
							if (Game.SteamworksEnabled && Steamworks.SteamUserStats.GetStat("bought_hat", out current))
								Steamworks.SteamUserStats.SetStat("bought_hat", current + 1);
						}
					}

					// Closes without rolling back, so the bought item and colour remain.
					Close();
					
					break;
				
				case COLOUR_SETTER:
					// Expects args to hold at least one element. A Color is applied as the new
					// colour; anything else is handed back to the colour setter.
					if (args[0] is Color)
						SetHatColour((Color)args[0]);
					else
						ColourSetter.OnFunction(id, joystickID, args);
					break;
			}
		}

		/// <summary>
		/// First pushes HatColour onto the Rupert and the HUDs, then redraws the preview sprite
		/// from the player and save data.
		/// </summary>
		private void UpdateCharacter()
		{
			if (Facewear)
				Player.FaceWearColour = HatColour;
			else
				Player.HatColour = HatColour;
			
			if (Player.PlayerNo == PlayerNo && Game.Players[PlayerNo] != null)
			{
				if (Facewear)
				{
					if (Game.Players[PlayerNo].PlayerHUD != null)
						Game.Players[PlayerNo].PlayerHUD.SetFacewear(Hat, HatColour);
					
					Shop.PlayerHUD.SetFacewear(Hat, HatColour);
				}
				else
				{
					if (Game.Players[PlayerNo].PlayerHUD != null)
						Game.Players[PlayerNo].PlayerHUD.SetHat(Hat, HatColour);
					
					Shop.PlayerHUD.SetHat(Hat, HatColour);
				}
			}

			// Before SetupGraphics creates the sprite, only the colour propagation above takes
			// place.
			if (Character == null || Character.Anim == null)
				return;

			// head
			int facewear = Player.CurrentFaceWear;
			// The first matching case picks the head frame, and the hat is tested before any
			// facewear. Some cases read SaveData.Facewear rather than the Rupert's current
			// facewear.
			int hat = Player.CurrentHat;

			if (hat == 28)
			{
				Character.Anim.GetNode("head").GotoAndStop(46);
			}
			else if (facewear == 18)
			{
				Character.Anim.GetNode("head").GotoAndStop(42);
			}
			else if (facewear == 20)
			{
				Character.Anim.GetNode("head").GotoAndStop(43);
				
				dynamic n = Character.Anim.GetNode("head").GetNode("hood");
				if (n != null)
					n.SetColor(Player.FaceWearColour);
			}
			else if (facewear == 21)
			{
				Character.Anim.GetNode("head").GotoAndStop(44);
			}
			else if (facewear == 22)
			{
				Character.Anim.GetNode("head").GotoAndStop(45);
			}
			else if (SaveData.Facewear == 29)
			{
				Character.Anim.GetNode("head").GotoAndStop(47);
				Character.Anim.GetNode("head").GetNode("huggerMask").GotoAndStop(SaveData.Hair);
			}
			else if (SaveData.Facewear == 30)
			{
				Character.Anim.GetNode("head").GotoAndStop(48);
				Character.Anim.GetNode("head").GetNode("spitterMask").GotoAndStop(1);
			}
			else if (facewear == 31)
			{
				Character.Anim.GetNode("head").GotoAndStop(49);
			}
			else
			{
				// Default head frame comes from SaveData.Head, and the hair sub-node frame comes
				// from SaveData.Hair when that node exists.
				Character.Anim.GetNode("head").GotoAndStop(SaveData.Head);
				
				dynamic nod = Character.Anim.GetNode("head").GetNode("h", true, 20);
				if (nod != null)
					nod.GotoAndStop(SaveData.Hair);
			}
			
			// Hat 28 is drawn through its own head frame above, so the hat layers are hidden for
			// it just as they are for no hat.
			if (hat != 0 && hat != 28)
			{
				// Hats that are not colourable fall back to white, and the tint is applied only to
				// colourable ones.
				Color colour = (Rupert.HatIsColourable(hat) ? Player.HatColour : Color.White);
				
				Character.Anim.GetNode("head").GetNode("hat").Show();
				Character.Anim.GetNode("head").GetNode("hat").GotoAndStop(hat);
				
				Character.Anim.GetNode("head").GetNode("hatBack").Show();
				Character.Anim.GetNode("head").GetNode("hatBack").GotoAndStop(hat);
				
				if (Rupert.HatIsColourable(hat))
				{
					Character.Anim.GetNode("head").GetNode("hat").SetColor(colour);
					Character.Anim.GetNode("head").GetNode("hatBack").SetColor(colour);
				}
			}
			else
			{
				Character.Anim.GetNode("head").GetNode("hat").Hide();
				Character.Anim.GetNode("head").GetNode("hatBack").Hide();
			}
			
			// The facewear layer shows only when an item is worn and FacewearCanBeSeen allows it
			// with the current hat.
			if (facewear != 0 && Rupert.FacewearCanBeSeen(facewear, hat))
			{
				Character.Anim.GetNode("head").GetNode("facewear").Show();
				Character.Anim.GetNode("head").GetNode("facewear").GotoAndStop(facewear);
				
				if (Rupert.FacewearIsColourable(facewear))
					Character.Anim.GetNode("head").GetNode("facewear").SetColor(Player.FaceWearColour);
			}
			else
			{
				Character.Anim.GetNode("head").GetNode("facewear").Hide();
			}
			
			AnimatedSprite hair = Character.Anim.GetNode("head").GetNode("h", true, 40, true);
			if (hair != null)
			{
				// The two checks make the offset for hat 36 apply once, while the offset is still
				// 0, and reset it when the hat changes, instead of re-offsetting on every call.
				if (hair.TextureOffset == 0f && SaveData.Hat == 36)
					hair.OffsetTexture((int)(hair.Sprite.TextureRect.Height - Character.Anim.GetNode("head").GetNode("hat").SpriteOriginTexture.Y + 14));
				else if (hair.TextureOffset != 0f && SaveData.Hat != 36)
					hair.OffsetTexture(0f);
			}
			
			// Body
			Character.Anim.GetNode("body").GotoAndStop(Player.CurrentBody);
			
			// Front arm
			if ((SaveData.Weapon_SpecialID == 0) || (Player.CurrentWeapon == 1 && Player.Weapon_SidearmID <= 5))
			{
				Character.Anim.GetNode("special").Hide();
				Character.Anim.GetNode("sidearm").Hide();
				Character.Anim.GetNode("armfront").GotoAndStop(1);
				
				Character.Anim.GetNode("armfront").GetNode("sidearm").GotoAndStop(SaveData.Weapon_SidearmID);

				// The wire sub-node, if present, is set to frame 1 for sidearm ids of 5 and above.
				if (SaveData.Weapon_SidearmID >= 5)
				{
					dynamic a = Character.Anim.GetNode("armfront").GetNode("sidearm").GetNode("wire");
					if (a != null)
						a.GotoAndStop(1);
				}
			}
			else
			{
				Character.Anim.GetNode("special").Hide();
				Character.Anim.GetNode("sidearm").GotoAndStop(SaveData.Weapon_SidearmID);

				if (SaveData.Weapon_SidearmID >= 5)
				{
					dynamic a = Character.Anim.GetNode("sidearm").GetNode("wire");
					if (a != null)
						a.GotoAndStop(1);
				}
				
				Character.Anim.GetNode("armfront").GotoAndStop(2);
				
				Character.Anim.GetNode("armfront").GetNode("special").GotoAndStop(SaveData.Weapon_SpecialID);
			}
			
			// Both arms take their frame from SaveData.Body and a fixed 45° pose.
			Character.Anim.GetNode("armfront").GetNode("arm", true).GotoAndStop(SaveData.Body);
			Character.Anim.GetNode("armfront").Rotation = 45;
			Character.Anim.GetNode("armback").GotoAndStop(SaveData.Body);
			Character.Anim.GetNode("armback").Rotation = 45;
			
			// Tints
			Character.Anim.GetNode("body").SetBaseColor(Player.BodyColour, false);
			Character.Anim.GetNode("armfront").GetNode("arm", true).SetBaseColor(Player.BodyColour, false);
			Character.Anim.GetNode("armback").SetBaseColor(Player.BodyColour, false);
			
			// Melee
			Character.Anim.GetNode("melee").GotoAndStop(SaveData.Weapon_MeleeID);
		}
		
		/// <summary>
		/// Stores only R, G and B in the matching save slot (alpha is not saved), updates
		/// HatColour, and lets UpdateCharacter pass the colour to the Rupert and the HUDs.
		/// </summary>
		public void SetHatColour(Color colour)
		{
			if (Facewear)
			{
				SaveData.FacewearR = colour.R;
				SaveData.FacewearG = colour.G;
				SaveData.FacewearB = colour.B;
				
				HatColour = colour;
			}
			else
			{
				SaveData.HatR = colour.R;
				SaveData.HatG = colour.G;
				SaveData.HatB = colour.B;
				
				HatColour = colour;
			}
			
			UpdateCharacter();
		}
	}
}
