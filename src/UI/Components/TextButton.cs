/*
 * Wraps a centred, outlined text label as a selectable button. The text sits inside a
 * DisplayObject that becomes the button's Sprite. Selecting the button switches the text to its
 * hover colour and scale, and unselecting switches it back.
 */
using SFML.Graphics;
using SFML.System;

using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
	class TextButton : Button
	{
		#region Properties

		public TextOutlined Text;

		private Color _TextDefaultColor = Color.White;
		public Color TextDefaultColor { get { return _TextDefaultColor; } set {Text.Color = value; _TextDefaultColor = value;} }
		public Color TextHoverColor = Color.White;
		public float ScaleOnHover = 1.1f;

		#endregion

		// Constructor -------------------------------------------------------------
		//
		public TextButton(UserInterface ui, int id, string text, uint characterSize, Font font, float outline = 3f, Vector2f outlineOffset = default(Vector2f)) : base(ui, id)
		{
			Sprite = new DisplayObject();
			Text = new TextOutlined(text, font, characterSize, outline, (outlineOffset == default(Vector2f) ? new Vector2f(0, 3) : outlineOffset));
			Sprite.AddChild(Text, true, true);
			AddChild(Sprite, true, true);
			FloatRect b = Text.GetLocalBounds();
			// Centring the origin puts the middle of the text at the button position, and HitRect
			// is built around that point. Its height is extended by the outline's Y offset so the
			// shadow below the text counts as part of the button. For example, bounds of 100x20
			// with offset 3 give a rect starting at (-50,-10) that is 100 wide and 23 tall.
			Text.Origin = new Vector2f(b.Width/2, b.Height / 2);
			HitRect = new FloatRect(-(b.Width / 2), -(b.Height / 2), b.Width, b.Height + Text.OutlineOffset.Y);
		}

		/// <summary>
		/// Call this after changing the text so the origin and hit area match the new bounds.
		/// </summary>
		public void Reset()
		{
			FloatRect b = Text.GetLocalBounds();
			Text.Origin = new Vector2f(b.Width / 2, b.Height / 2);
			HitRect = new FloatRect(-(b.Width / 2), -(b.Height / 2), b.Width, b.Height + Text.OutlineOffset.Y);
		}

		// Select ------------------------------------------------------------------
		//
		public override void Select(int joystickID = -1)
		{
			base.Select(joystickID);
			// base.Select returns early for a non-main player and leaves Selected false, so the
			// hover styling is applied only when the selection succeeded.
			if (!Selected)
				return;
			Text.Color = TextHoverColor;
			Text.SetScale(ScaleOnHover);
		}

		// Unselect ----------------------------------------------------------------
		//
		public override void Unselect(int joystickID = -1)
		{
			base.Unselect(joystickID);
			Text.Color = TextDefaultColor;
			Text.SetScale(1f);
		}

		public override void SetAlpha(byte alpha, bool colorChildren = true)
		{
			base.SetAlpha(alpha, colorChildren);
			Text.SetAlpha(alpha, colorChildren);
		}

		public override void SetColor(Color color, bool colorChildren = true, bool ignoreAlpha = false)
		{
			base.SetColor(color, colorChildren, ignoreAlpha);
			// The text colour is the default colour scaled channel by channel by the tint. A white
			// default with tint (128,128,128,255) gives (128,128,128,255).
			Text.Color = new Color((byte)(TextDefaultColor.R*(color.R/255f)), (byte)(TextDefaultColor.G * (color.G / 255f)), (byte)(TextDefaultColor.B * (color.B / 255f)), (byte)(TextDefaultColor.A * (color.A / 255f)));
		}
	}
}
