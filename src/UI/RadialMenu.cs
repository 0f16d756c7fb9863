/*
 * A pie menu of build items drawn around a player. SetItems copies the list, and DrawSections
 * builds one slice shape, one icon and one RadialMenuSlice per item. Mouse moves for keyboard
 * players and stick moves for controller players are turned into an angle, then a slice index.
 * ChangeSelection highlights that slice and shows its price from BuildMode.GetPrice. Update keeps
 * the menu on screen next to the player and closes it once the player's build mode stops pointing
 * to it; it then shrinks to 0 and removes itself.
 */
using System;
using System.Collections.Generic;

using XInputDotNetPure;

using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;
using TALBETRA.Levels;
using TALBETRA.UI.Components;

using SFML.System;
using SFML.Window;
using SFML.Graphics;


namespace TALBETRA.UI {
	class RadialMenu : Entity {
		public Rupert Player;

		/// <summary>
		/// The radius of the slices, also used as the margin that keeps the whole circle inside the
		/// camera.
		/// </summary>
		private int Radius = 180;
		/// <summary>
		/// Radians per slice, 2π divided by the item count.
		/// </summary>
		private float CircleAngle;

		public List<ObjectSpawnType> Items = new List<ObjectSpawnType>();
		public List<RadialMenuSlice> Slices = new List<RadialMenuSlice>();
		/// <summary>
		/// A value of -1 means no slice is selected, and CurrentSelection then returns Invalid.
		/// </summary>
		private int Selected = -1;

		DisplayObject SectionsLayer;

		DisplayObject Price;
		TextOutlined PriceText;
		float PriceScaleTarget = 0;

		public Vector2f AttachOffset = new Vector2f(0, -50);

		public RadialMenu(Game game, Rupert player = null) : base(game) {
			Player = player;
			if (Player != null) {
				Position = Player.Position + Game.Camera.Position + AttachOffset;
			}
			SectionsLayer = new DisplayObject();
			AddChild(SectionsLayer, true);

			Price = new DisplayObject();
			AddChild(Price, true);

			PriceText = new TextOutlined("000", Fonts.Default, 28, 2, new Vector2f(0, 2));
			PriceText.Text.FillColor = new Color(255, 255, 255, 220);
			PriceText.SetOutlineAlpha(120);
			Price.AddChild(PriceText, true);

			AnimatedSprite mats = Graphics.GetAnimatedSprite(Game, "object/pickup/mats.xml", false, true);
			mats.SetAlpha(220);
			Price.AddChild(mats, true);

			PriceText.Position = new Vector2f(18, -PriceText.GetLocalBounds().Height / 2f);

			// The price starts hidden, and the menu grows from 0.01 toward a scale of 1.
			Price.SetScale(0);
			SetScale(0.01f);
		}

		public override void Init() {
			base.Init();
			// Without a player no input listeners are registered.
			if (Player == null) return;
			if (Player.UseKeyboard) {
				Game.MouseMoved += OnMouseMoved;
			}
			if (Player.UseController) {
				Game.Controller.JoystickMoved += OnJoystickMoved;
			}
		}

		public override void Deinit() {
			base.Deinit();
			RemoveUserEventListeners();
		}

		private void RemoveUserEventListeners() {
			Game.MouseMoved -= OnMouseMoved;
			Game.Controller.JoystickMoved -= OnJoystickMoved;
		}

		public void SetItems(List<ObjectSpawnType> items) {
			// The list is copied, so later changes to the caller's list do not change the menu.
			Items = new List<ObjectSpawnType>(items);
			DrawSections();
		}

		float ScaleTarget = 1;

		public override void Update(float dt) {
			// The menu closes when the player has no build mode or the build mode holds a
			// different menu. The ScaleTarget check makes Close run only once.
			if (ScaleTarget != 0 && (Player?.BuildMode == null || Player.BuildMode.RadialMenu != this)) {
				Close();
			}
			base.Update(dt);
			if (Scale.X != ScaleTarget) {
				SetScale(Utils.LinearInterpolate(ScaleX, ScaleTarget, (ScaleTarget == 0 ? 20 : 10) * dt, true, 0.001f, true));
				if (ScaleTarget == 0 && Scale.X == 0) {
					// After removal the method returns, so the slices and position are no longer
					// updated.
					Parent?.RemoveChild(this);
					return;
				}
			}
			if (Price.ScaleX != PriceScaleTarget) {
				Price.SetScale(Utils.LinearInterpolate(Price.ScaleX, PriceScaleTarget, (PriceScaleTarget == 0 ? 20 : 10) * dt, true, 0.001f, true));
			}
			for (int i = 0; i < Slices.Count; i++) {
				Slices[i].Update(dt);
			}
			if (Player != null) {
				Position = Player.Position + Game.Camera.Position + AttachOffset;
				// Keeps the circle inside the camera at the bottom and sides; with a width of
				// 1280, an X of 1200 becomes 1100.
				if (Y + Radius > Game.Camera.Height) Y = Game.Camera.Height - Radius;
				if (X + Radius > Game.Camera.Width) X = Game.Camera.Width - Radius;
				else if (X - Radius < 0) X = Radius;
			}
		}

		public void Close() {
			if (Player != null) Player.CanMove = true;
			RemoveUserEventListeners();
			ScaleTarget = 0;
		}

		public ObjectSpawnType CurrentSelection() {
			return Selected == -1 ? ObjectSpawnType.Invalid : Items[Selected];
		}

		public void SelectItem(ObjectSpawnType type) {
			// 2x1 blocks are looked up as 1x2; a type not in Items leaves the selection unchanged.
			if (type == ObjectSpawnType.Base_Block2x1) type = ObjectSpawnType.Base_Block1x2;
			int index = Items.IndexOf(type);
			if (index == -1) return;
			Selected = index;
			Slices[Selected].Select();
			SetPrice(BuildMode.GetPrice(CurrentSelection(), Player.GetPlayer(), (Game.Level as BaseDefenceLevel).GetSpawnAmount(CurrentSelection())));
		}

		private void OnMouseMoved(object sender, MouseMoveEventArgs e) {
			// The angle from the menu centre to the crosshair is turned 90 degrees, limited,
			// shifted by 180 and scaled by Count / 360. With 4 items a shifted angle of 200 gives
			// 2.22, which is slice 2.
			ChangeSelection((int)((Utils.LimitAngle((float)Utils.GetAngle(Position, Game.HUD.CrosshairPosition(), true) + 90) + 180) / 360 * Items.Count));
		}

		private void OnJoystickMoved(object sender, Controller.JoyMoveEventArgs e = null) {
			// Events from other controllers are ignored.
			if (Player.JoystickId() != e.JoystickId) return;
			GamePadState gState = GamePad.GetState((PlayerIndex) Player.JoystickId(), GamePadDeadZone.Circular);
			// The left stick selects only while the player cannot move; otherwise the right stick
			// does. Either stick must pass 0.4 on one axis, and Y is negated for Atan2.
			if (Player.CanMove == false && (Math.Abs(gState.ThumbSticks.Left.X) > 0.4f || Math.Abs(gState.ThumbSticks.Left.Y) > 0.4f)) {
				ChangeSelection((int) ((Utils.LimitAngle((float)(Utils.ToDegrees(Math.Atan2(-gState.ThumbSticks.Left.Y, gState.ThumbSticks.Left.X)) + 90)) + 180) / 360 * Items.Count));
			} else if (Math.Abs(gState.ThumbSticks.Right.X) > 0.4f || Math.Abs(gState.ThumbSticks.Right.Y) > 0.4f) {
				ChangeSelection((int) ((Utils.LimitAngle((float)(Utils.ToDegrees(Math.Atan2(-gState.ThumbSticks.Right.Y, gState.ThumbSticks.Right.X)) + 90)) + 180) / 360 * Items.Count));
			}
		}

		private void ChangeSelection(int newSelection) {
			// A repeated index or one past the last item is ignored.
			if (Selected == newSelection || newSelection > Items.Count - 1) return;
			if (Selected != -1) {
				Slices[Selected].Unselect();
			}
			Selected = newSelection;
			Slices[Selected].Select();
			// Raising the selected shape draws its enlarged scale over the neighbouring slices.
			SectionsLayer.MoveChildToTop(Slices[Selected].Shape);
			SetPrice(BuildMode.GetPrice(CurrentSelection(), Player.GetPlayer(), (Game.Level as BaseDefenceLevel).GetSpawnAmount(CurrentSelection())));
		}

		public void DrawSections() {
			SectionsLayer.Clear();
			Slices.Clear();
			// Splits 80 arc points among the slices; 6 items give 13 arc points plus the centre
			// point.
			uint pointCount = (uint)(80 / Items.Count);
			CircleAngle = (float)(Math.PI / (Items.Count / 2f));
			// Slices start at 90 degrees, straight below the centre in screen coordinates, and run
			// clockwise.
			float startAngle = (float)Utils.ToRadians(90);
			for (int i = 0; i < Items.Count; i++) {
				ConvexShape section = new ConvexShape(pointCount + 1);
				// Menus of 4 or 7 items alternate two shades; other counts cycle through three.
				switch ((Items.Count == 4 || Items.Count == 7) ? i % 2 : i % 3) {
					case 0:
						section.FillColor = new Color(40, 40, 40, 160);
						break;
					case 1:
						section.FillColor = new Color(60, 60, 60, 160);
						break;
					case 2:
						section.FillColor = new Color(80, 80, 80, 160);
						break;
				}
				section.SetPoint(0, new Vector2f(0, 0));
				for (uint j = 0; j < pointCount; j++) {
					// Dividing by pointCount - 1 puts the first and last arc points exactly on the
					// slice's edges.
					float angle = CircleAngle * j / (pointCount - 1) + CircleAngle * i + startAngle;
					section.SetPoint(j + 1, new Vector2f((float)Math.Cos(angle) * Radius, (float)Math.Sin(angle) * Radius));
				}
				SectionsLayer.AddChild(section, true);

				// Each icon sits at its slice's middle angle, at 65% of the radius.
				float angle2 = CircleAngle / 2 + CircleAngle * i + startAngle;
				AnimatedSprite sprite = GetItemSprite(Items[i]);
				sprite.Position = new Vector2f((float)Math.Cos(angle2) * (Radius * (float)0.65), (float)Math.Sin(angle2) * (Radius * (float)0.65));
				sprite.SetScale(0.8f);
				sprite.SetAlpha(140);
				AddChild(sprite, true);

				Slices.Add(new RadialMenuSlice(section, sprite));
			}
        }

		public AnimatedSprite GetItemSprite(ObjectSpawnType item) {
			AnimatedSprite sprite = Graphics.GetAnimatedSprite(Game, "gui/icon/build.xml", false, true);
			int difference = 83; // default frame number before item starts
			if ((int) item >= 86) {
				difference = item == ObjectSpawnType.Base_Block2x1 ? 82 : 84;
			}
			// For item value 90 the frame is 90 - 84 = 6.
			sprite.GotoAndStop((int) item - difference);
			return sprite;
        }

		public void SetPrice(int price) {
			// The price is centred over the menu with thousands separators, turns red when it is
			// above the player's materials, and is hidden when it is 0.
			PriceText.DisplayedString = string.Format("{0:n0}", price);
			Price.X = -(PriceText.GetLocalBounds().Width + 20) / 2;
			PriceText.Text.FillColor = price > Player.GetPlayer().Materials ? new Color(255, 100, 100, 220) : new Color(255, 255, 255, 220);
			PriceScaleTarget = price == 0 ? 0 : 1;
		}
	}

	/// <summary>
	/// Eases one slice's shape and icon toward the scale, tint and alpha targets set by Select and
	/// Unselect.
	/// </summary>
	class RadialMenuSlice : DisplayObject {
		public ConvexShape Shape;
		public AnimatedSprite Sprite;

		/// <summary>
		/// The grey level comes from the fill's red channel and is written to all three colour
		/// channels.
		/// </summary>
		float ShapeTintDefault;
		float ShapeTint;
		float ShapeTintTarget;
		float ShapeScale = 1;
		float ShapeScaleTarget = 1;

		float ShapeAlpha = 160;
		/// <summary>
		/// An alpha of 160 with a target of 200 makes every new slice fade up from DrawSections'
		/// 160.
		/// </summary>
		float ShapeAlphaTarget = 200;

		float SpriteScale = 0.8f;
		float SpriteScaleTarget = 0.8f;

		float SpriteAlpha = 140;
		float SpriteAlphaTarget = 140;

		public RadialMenuSlice(ConvexShape shape, AnimatedSprite sprite) {
			Shape = shape;
			Sprite = sprite;
			ShapeTintDefault = shape.FillColor.R;
			ShapeTint = ShapeTintDefault;
			ShapeTintTarget = ShapeTintDefault;
		}

		public void Update(float dt) {
			if (ShapeScale != ShapeScaleTarget) {
				ShapeScale = Utils.LinearInterpolate(ShapeScale, ShapeScaleTarget, 12 * dt, true, 0.001f, true);
				Shape.Scale = new Vector2f(ShapeScale, ShapeScale);
			}
			if (ShapeAlpha != ShapeAlphaTarget) {
				// Tint advances only inside the alpha check, and Select and Unselect change both
				// targets together. Easing back to the default is faster, at 16.
				ShapeTint = Utils.LinearInterpolate(ShapeTint, ShapeTintTarget, (ShapeTintTarget == ShapeTintDefault ? 16 : 8) * dt, true, 1f, true);
				ShapeAlpha = Utils.LinearInterpolate(ShapeAlpha, ShapeAlphaTarget, (ShapeTintTarget == ShapeTintDefault ? 16 : 8) * dt, true, 1f, true);
				Shape.FillColor = new Color((byte) ShapeTint, (byte) ShapeTint, (byte) ShapeTint, (byte) ShapeAlpha);
			}
			if (SpriteScale != SpriteScaleTarget) {
				SpriteScale = Utils.LinearInterpolate(SpriteScale, SpriteScaleTarget, 12 * dt, true, 0.001f, true);
				Sprite.SetScale(SpriteScale);
			}
			if (SpriteAlpha != SpriteAlphaTarget) {
				SpriteAlpha = Utils.LinearInterpolate(SpriteAlpha, SpriteAlphaTarget, 8 * dt, true, 1f, true);
				Sprite.SetAlpha((byte) SpriteAlpha);
			}
		}

		public void Select() {
			// A selected slice enlarges to 1.08, lightens to grey 200, and has its icon grow to
			// full size.
			ShapeScaleTarget = 1.08f;
			ShapeTintTarget = 200;
			ShapeAlphaTarget = 225;
			SpriteScaleTarget = 1;
			SpriteAlphaTarget = 200;
		}

		public void Unselect() {
			ShapeScaleTarget = 1;
			ShapeTintTarget = ShapeTintDefault;
			ShapeAlphaTarget = 200;
			SpriteScaleTarget = 0.8f;
			SpriteAlphaTarget = 140;
		}
	}
}
