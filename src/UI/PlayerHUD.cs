/*
 * Builds and drives one player's heads-up display: a profile icon, name, hearts, money and
 * materials counters, a 16-skull kill streak grid, an ammo panel and a row of inventory buttons.
 * The constructor lays these out from the money panel's position, and Update animates refilled
 * bullets and kill streak skulls every frame. SetHat and SetFacewear share CurHat and CurFacewear
 * and call each other, so each can restore the head frame the other changed. SetAmmoMax must run
 * before SetAmmo, because it builds the sprites and sets the AmmoType that SetAmmo branches on.
 * UpdateInventory rebuilds the item buttons from the player's inventory amounts.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	class PlayerHUD : TALBETRA.Display.DisplayObject
	{
		protected Game Game;
		/// <summary>
		/// Index into Game.Players; the code treats -1 as a HUD with no player behind it.
		/// </summary>
		public int PlayerNo;
		public Components.TextOutlined PlayerName;
		public HealthHearts Health;
		public AnimatedSprite Icon;
		public AnimatedSprite MoneyBack;
		TextOutlined Money;

		AnimatedSprite MaterialsBack;
		TextOutlined Materials;

		public Layer Inventory;
		/// <summary>
		/// Five slots indexed by inventory position; a slot stays null while the player holds none
		/// of that item.
		/// </summary>
		public List<ItemButton> Items;
		public ItemButton FirstItem;
		/// <summary>
		/// Kept by OnItemSelected and OnItemUnselected so that at most one item button is selected
		/// at a time.
		/// </summary>
		public Button SelectedItem = null;
		public Button LastUsedItem;

		/// <summary>
		/// KillStreakEffect holds the glow bubbles added at 16 kills; KillStreakTracker holds the
		/// 32 grid sprites; KillStreakSkulls lists only the 16 foreground skulls, in grid order.
		/// </summary>
		public DisplayObject KillStreakEffect;
		public DisplayObject KillStreakTracker;
		public int KillStreakCount = 0;
		List<AnimatedSprite> KillStreakSkulls;

		public Layer Ammo;
		/// <summary>
		/// Set by SetAmmoMax: 5 and 8 use the dynamite graphic and counter, 4 uses a bar, and any
		/// other value uses rows of bullet sprites.
		/// </summary>
		int AmmoType = 0;
		List<AnimatedSprite> AmmoBullets;
		/// <summary>
		/// Faint empty-slot sprites, index-matched with AmmoBullets; their Y is the rest position a
		/// refilled bullet slides back to.
		/// </summary>
		List<AnimatedSprite> AmmoBulletsGrey;
		/// <summary>
		/// Indices of bullets still sliding back into place; Update drains this list.
		/// </summary>
		List<int> AnimateBullets;
		AnimatedSprite AmmoGraphic;
		RectangleShape AmmoBar;
		/// <summary>
		/// Bullet sprite scale; SetAmmoMax resets it to 1 or 0.8, and SetAmmo reuses it for ejected
		/// particles and the refill drop.
		/// </summary>
		float AmmoScale = 0.5f;
		/// <summary>
		/// Only set for the flame type, where SetAmmo divides by it.
		/// </summary>
		int AmmoMax = 0;
		TextOutlined AmmoText;

		/// <summary>
		/// The last applied hat and facewear, so that either setter can reapply the other after a
		/// head frame change.
		/// </summary>
		private int CurFacewear = 0;
		private int CurHat = 0;
		private Color CurFacewearColour = Color.White;
		private Color CurHatColour = Color.White;

		public PlayerHUD(Game Game, string name, int icon = 1, bool showHealth = true, int playerNo = 0, int font = -1)
		{
			this.Game = Game;
			this.PlayerNo = playerNo;

			Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/profile.xml", true, true);
			Icon.GotoAndStop(icon);
			// The backing frame is the player number plus one in either multiplayer mode, and
			// frame 5 otherwise.
			Icon.GetNode("back", false, 10, false).GotoAndStop(Game.LocalMultiplayer || Game.Multiplayer ? playerNo + 1 : 5);
			AddChild(Icon, true, true);

			PlayerName = new TextOutlined(name, Fonts.GetFont(font), 30, 2, new Vector2f(0, 2));
			PlayerName.Color = Entities.Player.GetColor(playerNo + 1, 220);
			PlayerName.OutlineColour = new Color(25, 21, 5);
			// The name starts just past the icon's scaled width, so it follows the icon's size.
			PlayerName.Position = new Vector2f(Icon.Width * Icon.ScaleX + 8.0f, 6f);
			AddChild(PlayerName, true, true);

			if (showHealth)
			{
				// The null-conditional chain falls back to heart colour 0 when the player or save
				// data is null, and also when playerNo is -1.
				Health = new HealthHearts(Game, playerNo != -1 ? Game.Players[playerNo]?.SaveData?.HeartColour ?? 0 : 0);
				Health.Position = new Vector2f(Icon.Width * Icon.ScaleX + 25f, 60.0f);
				AddChild(Health, true, true);

				Health.HeartSizeDefault = 0.5f;
				Health.HeartSizeMax = 0.55f;
				Health.HeartSizeMin = 0.45f;
				Health.HeartXGap = 40f;

				Health.TintColor.A = 200;
			}

			MoneyBack = Graphics.GetAnimatedSprite(Game, "gui/hud/money.xml", true, true);
			MoneyBack.SetScale(0.5f);
			// The money panel moves up from Y 75 to 35 when no hearts are shown, and every later
			// element is placed relative to it.
			MoneyBack.Position = new Vector2f(Icon.Width * Icon.ScaleX, showHealth ? 75 : 35);
			AddChild(MoneyBack, true, true);

			// The placeholder text is replaced at once by SetMoney, which needs MoneyBack already
			// positioned because it right-aligns against it.
			Money = new TextOutlined("100,000", Fonts.ComicBook, 19, 2, new Vector2f(0, 1.5f));
			Money.OutlineColour = new Color(25, 21, 5);
			SetMoney(1000);
			AddChild(Money, true, true);

			MaterialsBack = Graphics.GetAnimatedSprite(Game, "gui/hud/mats.xml", true, true);
			MaterialsBack.SetScale(0.5f);
			MaterialsBack.Position = MoneyBack.Position + new Vector2f(0, 36);
			AddChild(MaterialsBack, true, true);

			Materials = new TextOutlined("10,000", Fonts.ComicBook, 19, 2, new Vector2f(0, 1.5f));
			Materials.OutlineColour = new Color(25, 21, 5);
			SetMaterials(1000);
			AddChild(Materials, true, true);

			// Materials show only in BaseDefence mode. SetMaterialsVisible returns early when
			// nothing changes, and it skips the tracker while KillStreakTracker is still null,
			// which is why the tracker position is worked out again below.
			SetMaterialsVisible(Game.Level != null && Game.Level.Mode == GameMode.BaseDefence);

			this.KillStreakTracker = new DisplayObject();
			this.KillStreakEffect = new DisplayObject();
			this.KillStreakSkulls = new List<AnimatedSprite>();
			// The 16 cells form a grid of 8 per row with a 12 px step; for example, i = 9 gives kx
			// = 1 and ky = 1, so position (12, 12).
			int kx = 0, ky = 0;
			for (int i = 0; i < 16; i++)
			{
				AnimatedSprite back = Graphics.GetAnimatedSprite(Game, "gui/hud/skull.xml", true, true);
				back.SetScale(0.5f);
				back.Position = new Vector2f(kx * 12, ky * 12);
				// Every cell gets a faint back skull at alpha 40, so empty slots stay visible.
				back.SetColor(new Color(255, 255, 255, 40));
				KillStreakTracker.AddChild(back, true, true);

				AnimatedSprite skull = Graphics.GetAnimatedSprite(Game, "gui/hud/skull.xml", true, true);
				skull.SetScale(0.5f);
				skull.Position = new Vector2f(kx * 12, ky * 12);
				// This second SetScale overrides the 0.5 above, so the foreground skull starts
				// hidden until Update grows it.
				skull.SetScale(0.0f);
				KillStreakTracker.AddChild(skull, true, true);
				KillStreakSkulls.Add(skull);


				kx++;
				if (kx >= 8)
				{
					kx = 0;
					ky++;
				}
			}
			// The tracker sits to the right of the materials counter when that is shown, and
			// beside the money counter otherwise.
			this.KillStreakTracker.Position = MaterialsBack.Visible ? new Vector2f(MaterialsBack.X + 144, MoneyBack.Y + 52) : new Vector2f(MoneyBack.X + 28, MoneyBack.Y + 50);
			KillStreakEffect.Position = KillStreakTracker.Position;
			// The effect layer is added before the tracker, so the glow comes earlier in child
			// order than the skulls.
			AddChild(KillStreakEffect, true, true);
			AddChild(KillStreakTracker, true, true);
			// The tracker is shown only off the overmap, for a valid player whose character is a
			// Rupert with KillStreakEnabled.
			KillStreakTracker.Visible = Game.CurrentLevel != Game.LEVEL.OVERMAP && this.PlayerNo != -1 && Game.Players.Count > this.PlayerNo && Game.Players[this.PlayerNo].Character is Rupert && (Game.Players[this.PlayerNo].Character as Rupert).KillStreakEnabled;

			this.AmmoBullets = new List<AnimatedSprite>();
			this.AmmoBulletsGrey = new List<AnimatedSprite>();
			this.AnimateBullets = new List<int>();
			Ammo = new Layer();
			AddChild(Ammo, true, true);

			this.Inventory = new Layer();
			AddChild(Inventory, true, true);

			Inventory.Position = MoneyBack.Position + new Vector2f(0, 44);
			// The negated test reduces to: visible on the overmap, the church or the pub.
			Inventory.Visible = !(Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.CurrentLevel != Game.LEVEL.CHURCH) || Game.CurrentLevel == Game.LEVEL.PUB;
			Inventory.Clear(false);

			Items = new List<ItemButton>();
			// Pre-filling five nulls lets UpdateInventory index slots 0 to 4 directly.
			for (int i = 0; i < 5; i++)
				Items.Add(null);
		}

		public void Update(float dt)
		{
			if (Health != null && Health.Visible)
				Health.Update(dt);

			// Each listed bullet eases toward its grey slot's Y at a rate scaled by dt.
			if (AnimateBullets.Count > 0)
			{
				for (int i = 0; i < AnimateBullets.Count; i++)
				{
					int index = AnimateBullets[i];
					AmmoBullets[index].Y = Utils.LinearInterpolate(AmmoBullets[index].Y, AmmoBulletsGrey[index].Y, 10f * dt, true, 1f, true);
					// An index leaves the list only once its Y exactly equals the rest Y, and the
					// i-- keeps the loop on the entry that shifted into position i.
					if (AmmoBullets[index].Y == AmmoBulletsGrey[index].Y)
					{
						AnimateBullets.RemoveAt(i);
						i--;
					}
				}
			}

			if (KillStreakSkulls != null)
			{
				for (int i = 0; i < KillStreakSkulls.Count; i++)
				{
					// Skull i is lit while the streak count exceeds i.
					if (KillStreakCount > i)
					{
						// The lookup is reversed, so skull 0 reads the newest tracker entry; with
						// a count of 5, skull 0 reads entry 4 and skull 4 reads entry 0.
						int id = KillStreakCount - 1 - i;
						float scale = 1;
						// This reads the Rupert of the player this HUD belongs to, if there is one.
						Rupert rupert = PlayerNo >= 0 && PlayerNo < Game.Players.Count ? Game.Players[PlayerNo]?.Character as Rupert : null;
						if (rupert != null && id >= 0 && id < rupert.KillStreakTracker.Count)
						{
							// Tracker values of 2 or less shrink the skull proportionally; for
							// example, a value of 1 gives scale 0.5, a target size of 0.25 and
							// alpha 127. Larger values keep full size 0.5 and alpha 255.
							if (rupert.KillStreakTracker[id] <= 2)
								scale = rupert.KillStreakTracker[id] / 2f;
						}
						// The target size is never below 0.05, so a lit skull never disappears
						// completely.
						KillStreakSkulls[i].SetScale(Utils.LinearInterpolate(KillStreakSkulls[i].ScaleX, Math.Max(scale * 0.5f, 0.05f), 20f * dt, true, 0.005f, true));
						KillStreakSkulls[i].SetAlpha((byte)(255 * scale));
					}
					else
						KillStreakSkulls[i].SetScale(Utils.LinearInterpolate(KillStreakSkulls[i].ScaleX, 0, 12f * dt, true, 0.005f, true));
				}
			}
		}

		public void SetMoney(int money)
		{
			// The "n0" format adds group separators from the current culture, so 1000 prints as
			// "1,000" under an English culture.
			Money.DisplayedString = string.Format("{0:n0}", money);
			// The text is right-aligned, so its right edge stays at MoneyBack.X + 125 whatever the
			// digit count.
			Money.Position = new Vector2f(MoneyBack.Position.X + 125 - Money.Text.GetGlobalBounds().Width, MoneyBack.Y + 15);
		}

		public void SetMaterials(int mats)
		{
			// While materials are hidden the value is dropped, so after showing them the old text
			// stays until the next call.
			if (Materials == null || !Materials.Visible)
				return;

			Materials.DisplayedString = string.Format("{0:n0}", mats);
			Materials.Position = new Vector2f(MaterialsBack.Position.X + 125 - Materials.Text.GetGlobalBounds().Width, MaterialsBack.Y + 15);
		}

		public void SetMaterialsVisible(bool visible)
		{
			// The early return keeps repeated calls from moving the tracker again.
			if (MaterialsBack.Visible == visible)
				return;

			MaterialsBack.Visible = visible;
			Materials.Visible = visible;

			if (KillStreakTracker != null)
			{
				KillStreakTracker.Position = MaterialsBack.Visible ? new Vector2f(MaterialsBack.X + 144, MoneyBack.Y + 52) : new Vector2f(MoneyBack.X + 28, MoneyBack.Y + 50);
				KillStreakEffect.Position = KillStreakTracker.Position;
			}
		}

		public void UpdateProfile(int playerNo)
		{
			// Hat 28 takes priority over every facewear check; the listed facewear values each
			// pick their own head frame, and any other value falls back to the player's own head
			// and hair.
			if (Game.Players[playerNo].Hat == 28)
				Icon.GetNode("head", false, 10, false).GotoAndStop(46);
			else if (Game.Players[playerNo].Facewear == 18)
				Icon.GetNode("head", false, 10, false).GotoAndStop(42);
			else if (Game.Players[playerNo].Facewear == 20)
				Icon.GetNode("head", false, 10, false).GotoAndStop(43);
			else if (Game.Players[playerNo].Facewear == 21)
				Icon.GetNode("head", false, 10, false).GotoAndStop(44);
			else if (Game.Players[playerNo].Facewear == 22)
				Icon.GetNode("head", false, 10, false).GotoAndStop(45);
			else if (Game.Players[playerNo].Facewear == 29)
			{
				Icon.GetNode("head", false, 10, false).GotoAndStop(47);
				Icon.GetNode("head", false, 10, false).GetNode("huggerMask").GotoAndStop(Game.Players[playerNo].Hair);
			}
			else if (Game.Players[playerNo].Facewear == 30)
				Icon.GetNode("head", false, 10, false).GotoAndStop(48);
			else if (Game.Players[playerNo].Facewear == 31)
				Icon.GetNode("head", false, 10, false).GotoAndStop(49);
			else
			{
				Icon.GetNode("head", false, 10, false).GotoAndStop(Game.Players[playerNo].Head);

				AnimatedSprite headHair = Icon.GetNode("head", false, 10, false).GetNode("h", true, 20);
				if (headHair != null)
					headHair.GotoAndStop(Game.Players[playerNo].Hair);
			}

			// The hat, facewear and body colours come from the player's save data. SetHat and
			// SetFacewear then work from CurHat and CurFacewear, not from the head frame chosen
			// above.
			SetHat(Game.Players[playerNo].Hat, new Color(Game.Players[playerNo].SaveData.HatR, Game.Players[playerNo].SaveData.HatG, Game.Players[playerNo].SaveData.HatB));
			SetFacewear(Game.Players[playerNo].Facewear, new Color(Game.Players[playerNo].SaveData.FacewearR, Game.Players[playerNo].SaveData.FacewearG, Game.Players[playerNo].SaveData.FacewearB));
			SetBody(Game.Players[playerNo].SaveData.Body, new Color(Game.Players[playerNo].SaveData.BodyR, Game.Players[playerNo].SaveData.BodyG, Game.Players[playerNo].SaveData.BodyB));
		}

		public void SetHat(int hat, Color colour = new Color())
		{
			// Both setters act only while the icon is on frame 10, the same frame passed to every
			// GetNode lookup for the head.
			if (Icon.CurrentFrame != 10)
				return;

			if (hat == 28)
			{
				Icon.GetNode("head", false, 10, false).GotoAndStop(46);
			}
			else if (this.CurHat == 28 && !Rupert.FacewearReplacesHead(this.CurFacewear))
			{
				Icon.GetNode("head", false, 10, false).GotoAndStop(Game.Players[this.PlayerNo].Head);

				AnimatedSprite headHair = Icon.GetNode("head", false, 10, false).GetNode("h", true, 20);
				if (headHair != null)
					headHair.GotoAndStop(Game.Players[this.PlayerNo].Hair);
			}

			// When entering or leaving hat 28, CurHat is updated before facewear is reapplied.
			// SetFacewear checks CurHat, and setting it first is what stops the two methods from
			// calling each other again.
			if (hat == 28 || this.CurHat == 28)
			{
				this.CurHat = hat;
				this.SetFacewear(this.CurFacewear, this.CurFacewearColour);
			}

			this.CurHat = hat;
			this.CurHatColour = colour;

			// Hats 0 and 28 hide both the front and back hat layers.
			if (hat == 0 || hat == 28)
			{
				Icon.GetNode("head", false, 10, false).GetNode("hat").Hide();
				Icon.GetNode("head", false, 10, false).GetNode("hatBack").Hide();
			}
			else
			{
				Icon.GetNode("head", false, 10, false).GetNode("hat").Show();
				Icon.GetNode("head", false, 10, false).GetNode("hat").GotoAndStop(hat);

				Icon.GetNode("head", false, 10, false).GetNode("hatBack").Show();
				Icon.GetNode("head", false, 10, false).GetNode("hatBack").GotoAndStop(hat);

				if (Rupert.HatIsColourable(hat))
				{
					Icon.GetNode("head", false, 10, false).GetNode("hat").SetColor(colour);
					Icon.GetNode("head", false, 10, false).GetNode("hatBack").SetColor(colour);
				}
				else
				{
					Icon.GetNode("head", false, 10, false).GetNode("hat").SetColor(Color.White);
					Icon.GetNode("head", false, 10, false).GetNode("hatBack").SetColor(Color.White);
				}
			}

			AnimatedSprite headHairHat = Icon.GetNode("head", false, 10, false).GetNode("h", true, 40, true);
			if (headHairHat != null)
			{
				// Hat 36 shifts the hair texture by the sprite height minus the hat origin's Y
				// plus 12, and any other hat resets the shift. The checks on TextureOffset apply
				// each change only once.
				if (headHairHat.TextureOffset == 0 && hat == 36)
					headHairHat.OffsetTexture((int)(headHairHat.Sprite.TextureRect.Height - Icon.GetNode("head", false, 10, false).GetNode("hat").SpriteOriginTexture.Y + 12));
				else if (headHairHat.TextureOffset != 0 && hat != 36)
					headHairHat.OffsetTexture(0);
			}
		}

		public void SetFacewear(int facewear, Color colour = new Color())
		{
			if (Icon.CurrentFrame != 10)
				return;

			// Under hat 28 the head frame is left alone and only the facewear layer below is
			// updated.
			if (this.CurHat != 28)
			{
				bool showHat = true;

				// Moving from a facewear that replaces the head to one that does not restores the
				// base head and hair.
				if (!Rupert.FacewearReplacesHead(facewear) && Rupert.FacewearReplacesHead(this.CurFacewear))
				{
					Icon.GetNode("head", false, 10, false).GotoAndStop(Game.Players[this.PlayerNo].Head);

					AnimatedSprite headHair = Icon.GetNode("head", false, 10, false).GetNode("h", true, 20);
					if (headHair != null)
						headHair.GotoAndStop(Game.Players[this.PlayerNo].Hair);
				}
				else if (facewear == 18)
				{
					Icon.GetNode("head", false, 10, false).GotoAndStop(42);
				}
				else if (facewear == 20)
				{
					//Hood
					Icon.GetNode("head", false, 10, false).GotoAndStop(43);

					dynamic hood = Icon.GetNode("head", false, 10, false).GetNode("hood");
					if (hood != null)
						hood.SetColor(colour);
				}
				else if (facewear == 21)
				{
					Icon.GetNode("head", false, 10, false).GotoAndStop(44);
				}
				else if (facewear == 22)
				{
					Icon.GetNode("head", false, 10, false).GotoAndStop(45);
				}
				else if (facewear == 29)
				{
					//Hugger Mask
					Icon.GetNode("head", false, 10, false).GotoAndStop(47);
					Icon.GetNode("head", false, 10, false).GetNode("huggerMask").GotoAndStop(Game.Players[this.PlayerNo].Hair);
				}
				else if (facewear == 30)
				{
					Icon.GetNode("head", false, 10, false).GotoAndStop(48);
				}
				else if (facewear == 31)
				{
					Icon.GetNode("head", false, 10, false).GotoAndStop(49);
				}
				else
					showHat = false;

				// A new head frame brings its own hat nodes, so the current hat and colour are
				// applied again.
				if (showHat)
					SetHat(CurHat, CurHatColour);
			}

			this.CurFacewear = facewear;
			this.CurFacewearColour = colour;

			// The facewear layer is hidden for 0 or when the current hat covers it, but its frame
			// and colour are still set below.
			if (facewear == 0 || !Rupert.FacewearCanBeSeen(facewear, CurHat))
			{
				Icon.GetNode("head", false, 10, false).GetNode("facewear").Hide();
			}
			else
			{
				Icon.GetNode("head", false, 10, false).GetNode("facewear").Show();
			}

			Icon.GetNode("head", false, 10, false).GetNode("facewear").GotoAndStop(facewear);

			if (Rupert.FacewearIsColourable(facewear))
				Icon.GetNode("head", false, 10, false).GetNode("facewear").SetColor(colour);
			else
				Icon.GetNode("head", false, 10, false).GetNode("facewear").SetColor(Color.White);
		}

		public void SetBody(int body, Color bodyColor)
		{
			// The body node is looked up again for each call, so a missing node skips both
			// changes.
			if (Icon.GetNode("body", false, 10, false) != null)
				Icon.GetNode("body", false, 10, false).GotoAndStop(body);
			if (Icon.GetNode("body", false, 10, false) != null)
				Icon.GetNode("body", false, 10, false).SetBaseColor(bodyColor, false);
		}

		public void UpdateInventory()
		{
			// The method does nothing without a HUD, a valid player with save data and inventory,
			// or this HUD's own layer.
			if (Game.HUD == null || PlayerNo == -1 || PlayerNo >= Game.Players.Count || Game.Players[PlayerNo] == null || Game.Players[PlayerNo].SaveData == null || Game.Players[PlayerNo].Inventory == null || Inventory == null)
				return;

			Inventory.Visible = !(Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.CurrentLevel != Game.LEVEL.CHURCH) || Game.CurrentLevel == Game.LEVEL.PUB;
			if (!Inventory.Visible)
				return;

			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i] == null)
					continue;

				// All navigation links are cleared first, because the set of shown slots may
				// change and the links are rebuilt below.
				Items[i].Button.ComponentLeft = null;
				Items[i].Button.ComponentRight = null;

				// A button whose slot has dropped to zero is removed, freeing the slot to be
				// recreated later.
				if (Game.Players[PlayerNo].Inventory.GetItemAmount(i) == 0)
				{
					Inventory.RemoveChild(Items[i], false, true);
					Items[i] = null;
				}
			}

			//Reposition inventory HUD icons in a row
			Inventory.Position = MoneyBack.Position + new Vector2f(0, 44);
			int shown = 0, w = 0;
			int firstItem = -1, lastItem = -1;
			for (int i = 0; i < Items.Count; i++)
			{
				if (Items[i] == null)
				{
					int amount = Game.Players[PlayerNo].Inventory.GetItemAmount(i);
					if (amount == 0)
						continue;

					// Slot i maps to item (i + 1).
					Items[i] = new ItemButton(Game, (HubShop.Item)i + 1, amount, PlayerNo);
					// Buttons are placed 30 px apart by shown count, not by slot, so empty slots
					// leave no gap.
					Items[i].Position = new Vector2f(30 * shown, 0);
					Items[i].SetScale(0.6f);
					Items[i].BarContainer.ScaleY = 0.6f;
					Inventory.AddChild(Items[i], true, true);

					Items[i].Button = Game.HUD.AddButton(Items[i].BackOver, 3, new object[] { PlayerNo, i });
					Items[i].Button.HitRect = new FloatRect(0, 0, 48, 48);
					// Mouse input is allowed only for the two keyboard control types, and only
					// when the button is enabled.
					Items[i].Button.MouseEnabled = Items[i].Button.Enabled && (Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Keyboard);
					Items[i].Button.OnSelected += OnItemSelected;
					Items[i].Button.OnUnselected += OnItemUnselected;
				}

				Items[i].Amount = Game.Players[PlayerNo].Inventory.GetItemAmount(i);
				Items[i].Position = new Vector2f(30 * shown, 0);
				// Buttons can be used only on the overmap, although the row is also shown in the
				// church and pub.
				Items[i].Button.Enabled = (Game.CurrentLevel == Game.LEVEL.OVERMAP);
				Items[i].SetInUse(Game.Players[PlayerNo].ItemsInUse[i], PlayerNo == Game.ClientNo);

				// Each shown button is linked left and right with the previous shown one.
				if (i != 0 && lastItem != -1)
				{
					Items[i].Button.ComponentLeft = Items[lastItem].Button;
					Items[lastItem].Button.ComponentRight = Items[i].Button;
				}

				// From slot 3 on, the current button wraps right to the first shown button. A
				// later slot overwrites this, so the wrap ends up on the last shown button; with
				// slots 0, 3 and 4, slot 4 ends linked to slot 0.
				if (i >= 3 && firstItem != -1)
				{
					Items[i].Button.ComponentRight = Items[firstItem].Button;
					Items[firstItem].Button.ComponentLeft = Items[i].Button;
				}

				lastItem = i;
				shown++;
				// The width adds 30 px per button, minus 6 for the first, so n buttons span 30n −
				// 6; three buttons give 84.
				w += 30 - 6;
				if (shown != 1)
					w += 6;
				else
				{
					firstItem = i;
					// The first shown slot becomes FirstItem and LastUsedItem on every rebuild.
					FirstItem = Items[i];
					LastUsedItem = FirstItem.Button;
				}
			}

			// The row is centred in 137 px; with three buttons, X moves right by (137 − 84) / 2 =
			// 26.5.
			Inventory.X = Inventory.X + (137 - w) / 2f;
		}

		void OnItemSelected(object sender, EventArgs e)
		{
			// The previous selection is unselected before the new one is stored.
			if (SelectedItem != null)
				SelectedItem.Unselect();

			SelectedItem = sender as Button;
		}

		void OnItemUnselected(object sender, EventArgs e)
		{
			if (sender == SelectedItem)
				SelectedItem = null;
		}

		public void OnMapMove(int moveDistance)
		{
			// The map movement distance is passed to every existing button, but only while the row
			// is shown.
			if (Inventory.Visible && Items != null)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i] == null)
						continue;

					Items[i].Update(moveDistance);
				}
			}
		}

		public void UpdateKillStreakTracker(int count)
		{
			this.KillStreakCount = count;

			// At 16 or more kills, one glow bubble is placed on each of the tracker's 32 sprites.
			// The NumChildren check keeps repeated calls from stacking more bubbles.
			if (count >= 16)
			{
				if (KillStreakEffect.NumChildren == 0)
				{
					for (int i = 0; i < KillStreakTracker.NumChildren; i++)
					{
						Bubble bubble = new Bubble(Game, "gui/hud/yellowGlow.xml", KillStreakTracker.GetChildAt(i).Position, 180, 0.6f, new Vector2f(5, 5));
						KillStreakEffect.AddChild(bubble, true, true);
					}
				}
			}
			else if (count < 16 && KillStreakEffect.NumChildren > 0)
			{
				for (int i = 0; i < KillStreakEffect.NumChildren; i++)
					KillStreakEffect.GetChildAt(i).StartRemoval();
			}
		}

		public void SetAmmo(int ammo, int ammoReserve = 0, bool animate = true)
		{
			if (AmmoType == 5 || AmmoType == 8)
			{
				// The dynamite frame is capped at 3; for example, 7 sticks show frame 3, and 0
				// hides the graphic.
				AmmoGraphic.GotoAndStop(ammo >= 3 ? 3 : ammo);
				AmmoGraphic.Visible = ammo != 0;

				if (AmmoText != null)
				{
					// Type 8 shows the reserve as "+n" when it is above zero; type 5 shows the
					// count only when it is above 1.
					if (AmmoType == 8)
					{
						AmmoText.Visible = ammoReserve > 0;
						AmmoText.DisplayedString = "+" + ammoReserve.ToString();
					}
					else
					{
						AmmoText.Visible = ammo > 1;
						AmmoText.DisplayedString = ammo.ToString();
					}
				}
			}
			else if (AmmoType == 4)
			{
				// The bar scales its 145 px width by the fraction left; for example, 30 of 60
				// gives half width.
				AmmoBar.Scale = new Vector2f(ammo / (float)AmmoMax, 1);
			}
			else
			{
				for (int i = 0; i < AmmoBullets.Count; i++)
				{
					if (animate)
					{
						// Visible bullets at or past the new count are thrown off as fading
						// particles in the HUD's particle layer and then hidden.
						if (i >= ammo)
						{
							if (AmmoBullets[i].Visible)
							{
								// Slot 0 takes a random value from -150 to 150 where the other
								// slots take 5 to 150.
								Particle bullet = new Particle(Game, new AnimatedSprite(Game, AmmoBullets[i].Data, true, true, false), Game.Size.Y + 100, Utils.RandomInt(50, 200), i == 0 ? Utils.RandomInt(-150, 150) : Utils.RandomInt(5, 150), 500);
								// The particle sits at ground level, and its model is offset back
								// up so that it starts exactly where the bullet was drawn.
								bullet.Position = new Vector2f(X + AmmoBullets[i].X, bullet.GroundY);
								bullet.Model.Y = (this.Y + AmmoBullets[i].Y) - bullet.GroundY;
								bullet.Model.SetScale(AmmoScale);
								bullet.Fading = true;
								bullet.FadeSpeed = 255 * 8;
								bullet.CanBounce = false;
								this.Game.HUD.ParticleLayer.AddChild(bullet, true, true);
							}

							AmmoBullets[i].Visible = false;
						}
						else
						{
							if (!AmmoBullets[i].Visible)
							{
								// A bullet that reappears is pushed down by 15 × AmmoScale and
								// queued, so Update slides it back up into its slot.
								AmmoBullets[i].Y += 15 * AmmoScale;
								AnimateBullets.Add(i);
							}

							AmmoBullets[i].Visible = true;
						}
					}
					else
						AmmoBullets[i].Visible = (i < ammo);
				}
			}
		}

		public void SetAmmoMax(int ammoMax, int ammo, int type = 1, int ammoReserve = 0)
		{
			// Every call starts from an empty layer and empty lists.
			Ammo.Clear(false);
			AmmoBullets.Clear();
			AmmoBulletsGrey.Clear();
			AnimateBullets.Clear();

			// With a maximum of zero the ammo panel stays empty and AmmoType is left unchanged.
			if (ammoMax == 0)
				return;

			AmmoType = type;
			if (AmmoType == 5 || AmmoType == 8)
			{
				//Dynamite
				if (AmmoType == 8)
				{
					AnimatedSprite dynamiteBack = Graphics.GetAnimatedSprite(Game, "gui/icon/dynamite.xml", true, true);
					dynamiteBack.Position = MoneyBack.Position + new Vector2f(140, 10);
					// Type 8 also gets a faint full-stack graphic behind the live one.
					dynamiteBack.GotoAndStop(3);
					dynamiteBack.SetScale(0.5f);
					dynamiteBack.SetColor(new Color(255, 255, 255, 120));
					Ammo.AddChild(dynamiteBack, true, true);
				}

				AmmoGraphic = Graphics.GetAnimatedSprite(Game, "gui/icon/dynamite.xml", true, true);
				AmmoGraphic.Position = MoneyBack.Position + new Vector2f(140, 10);
				AmmoGraphic.SetScale(0.5f);
				Ammo.AddChild(AmmoGraphic, true, true);
				AmmoGraphic.GotoAndStop(ammo >= 3 ? 3 : ammo);

				// The counter text is smaller and sits higher for type 8 than for type 5.
				AmmoText = new TextOutlined(ammo.ToString(), Fonts.ComicBook, (uint)(AmmoType == 8 ? 11 : 15), 2, new Vector2f(0, 2));
				Ammo.AddChild(AmmoText, true, true);
				AmmoText.Position = AmmoGraphic.Position + new Vector2f(11, AmmoType == 8 ? 2 : 16);
			}
			else if (AmmoType == 4)
			{
				//Flame
				AmmoBar = new RectangleShape(new Vector2f(145, 10));
				AmmoBar.Position = MoneyBack.Position + new Vector2f(145, 16);
				AmmoBar.FillColor = new Color(255, 153, 0);
				Ammo.AddChild(AmmoBar, true, true);

				AmmoGraphic = Graphics.GetAnimatedSprite(Game, "gui/hud/ammoSmall/ammoFlamer.xml", true, true);
				AmmoGraphic.Position = AmmoBar.Position + new Vector2f(-1f, 5f);
				AmmoGraphic.SetScale(0.5f);
				Ammo.AddChild(AmmoGraphic, true, true);

				AmmoMax = ammoMax;
			}
			else
			{
				float top = 23;
				Vector2f gaps = new Vector2f(6, 24);
				// up, up2 and end are the bullet indices after which a new row starts; jump is
				// read only in column mode.
				int up = -1, up2 = -1;
				int end = -1;

				int jump = 0;
				bool fullFire = false;

				AmmoScale = 1f;
				string source = "ammoRoundPoint", small = "ammoSmaller/";
				if (type == 2)
					source = "ammoShell";
				else if (type == 3)
					source = "ammoSharpPoint";
				else if (type == 6)
				{
					source = "ammoBolt";
					small = "ammoSmall/";
				}
				else if (type == 7)
				{
					source = "ammoBall";
					small = "ammoSmall/";
					top = 13;
					gaps = new Vector2f(9, 9);
					// Type 7 fills columns of three (fullFire with jump 3).
					up = (int)(ammoMax / 3.0f) - 1;
					up2 = (int)(ammoMax / 3.0f * 2.0f) - 1;

					jump = 3;
					fullFire = true;
				}

				if (type != 7)
				{
					// From 100 bullets, four rows use the tiny sprites; for example, 120 gives
					// breaks after 29, 59 and 89, so rows of 30 with a 3.6 px step.
					if (ammoMax >= 100)
					{
						small = "ammoTiny/";
						top = 12;
						gaps.X *= 0.6f;
						gaps.Y = 6;

						up = (int)(ammoMax * 0.25f) - 1;
						up2 = (int)(ammoMax * 0.5f) - 1;
						end = (int)(ammoMax * 0.75f) - 1;
						jump = 4;
					}
					else if (ammoMax >= 60)
					{
						AmmoScale = 0.8f;
						top = 13;
						gaps.Y = 9;

						up = (int)(ammoMax / 3.0f) - 1;
						up2 = (int)(ammoMax / 3.0f * 2.0f) - 1;
						jump = 3;
					}
					else if (ammoMax > 15)
					{
						top = 15;
						up = (int)(ammoMax / 2.0f) - 1;
						gaps.Y = 12;
						jump = 1;
					}
				}

				int x = 0, y = 0;
				for (int i = 0; i < ammoMax; i++)
				{
					AnimatedSprite back = Graphics.GetAnimatedSprite(Game, "gui/hud/" + small + source + "Empty.xml", true, true);
					back.SetScale(AmmoScale);
					// Horizontal spacing is scaled by AmmoScale and vertical spacing is not.
					back.Position = MoneyBack.Position + new Vector2f(145 + gaps.X * AmmoScale * x, top + gaps.Y * y);
					back.SetColor(new Color(255, 255, 255, 120));
					AmmoBulletsGrey.Add(back);
					Ammo.AddChild(back, true, true);

					AnimatedSprite bullet = Graphics.GetAnimatedSprite(Game, "gui/hud/" + small + source + ".xml", true, true);
					bullet.SetScale(AmmoScale);
					bullet.Position = back.Position;
					AmmoBullets.Add(bullet);
					Ammo.AddChild(bullet, true, true);

					if (fullFire && jump > 0)
					{
						// In column mode, every third ball starts a new column; balls 0 to 2 fill
						// column 0 at rows 0, 1 and 2.
						if ((i + 1) % jump == 0)
						{
							x++;
							y = 0;
						}
						else
							y++;
					}
					else
					{
						if (i == up || i == up2 || i == end)
						{
							y++;
							x = 0;
						}
						else
							x++;
					}
				}
			}

			// The starting count is applied without animation, so the panel appears already
			// filled.
			this.SetAmmo(ammo, ammoReserve, false);
		}
	}
}
