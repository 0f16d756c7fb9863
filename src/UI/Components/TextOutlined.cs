/*
 * Draws a string with an optional black shadow copy behind it, sized for the current screen height
 * against a 1080-pixel baseline. Both Text objects sit in an inner Layer, which UpdateOffset
 * shifts so the top-left of the glyphs lands at this object's origin. Property setters forward
 * changes to both copies and then re-run that shift. ResScale and ResScale2 are reciprocal
 * factors: character sizes are multiplied by ResScale2 and the drawing scale by ResScale.
 */
using System;
using SFML.Graphics;
using SFML.System;

using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
	class TextOutlined : DisplayObject
	{
		// Properties --------------------------------------------------------------
		//
		public float OutlineThickness
		{ get { return OutlineText == null ? 0 : OutlineText.OutlineThickness; } set { if (OutlineText == null) return; OutlineText.OutlineThickness = value; } }
		public Vector2f OutlineOffset
		{ get { return OutlineText == null ? new Vector2f() : OutlineText.Position; } set { if (OutlineText == null) return; OutlineText.Position = value; } }
		public Color OutlineColour
		{ get { return OutlineText == null ? new Color() : OutlineText.OutlineColor; } set { if (OutlineText == null) return; OutlineText.FillColor = value; OutlineText.OutlineColor = value; } }
		public Color Color
		{ get { return Text.FillColor; } set { Text.FillColor = value; } }
		public Font Font
		{ get { return Text.Font; } set { Text.Font = value; if (OutlineText != null) OutlineText.Font = value; UpdateOffset(); } }
		/// <summary>
		/// A new size within 4 of the current one is used as given. Any other size is multiplied by
		/// ResScale2 and rounded up, so the one-step decrements made by LimitToWidth are never
		/// rescaled.
		/// </summary>
		public uint CharacterSize
		{ get { return Text.CharacterSize; } set { uint s = (Math.Abs((long)Text.CharacterSize - value) <= 4 ? value : (uint)Math.Ceiling(value * ResScale2)); Text.CharacterSize = s; if (OutlineText != null) OutlineText.CharacterSize = s; UpdateOffset(); } }
		public string DisplayedString
		{ get { return Text.DisplayedString; } set { Text.DisplayedString = value; if (OutlineText != null) { OutlineText.DisplayedString = value; UpdateOffset(); } } }

		// Text and outline
		public Text Text;
		/// <summary>
		/// Null when the constructor receives a zero outline; every member that touches it checks
		/// for null first.
		/// </summary>
		private Text OutlineText;

		// Members -----------------------------------------------------------------
		//
		public DisplayObject Layer;
		public float ResScale = 1f;
		float ResScale2 = 1f;

		// Constructor -------------------------------------------------------------
		//
		public TextOutlined(string str, Font font, uint characterSize, float outline = 2, Vector2f outlineOffset = default(Vector2f))
		{
			ResScale = 1080f / Game.Resoltion.Y;
			ResScale2 = Game.Resoltion.Y / 1080f;
			// At a screen height of 720, ResScale2 is 0.667 and ResScale is 1.5. A size of 30
			// therefore becomes 20 and is drawn at scale 1.5, which is about 30 units tall again.
			if (ResScale2 != 1f)
			{
				characterSize = (uint)Math.Ceiling(characterSize * ResScale2);
				outline *= ResScale2;
			}

			Text = new Text(str, font, characterSize);
			Text.FillColor = Color.White;
			if (outline != 0)
			{
				OutlineText = new Text(str, font, characterSize);
				// The outline copy is filled and outlined in black, offset by outlineOffset, and
				// added to Layer before Text.
				OutlineText.Position = outlineOffset;
				OutlineText.OutlineThickness = outline;
				OutlineText.FillColor = Color.Black;
				OutlineText.OutlineColor = Color.Black;
			}

			if (ResScale2 != 1f)
			{
				Text.Scale = new Vector2f(ResScale, ResScale);
				if (outline != 0)
					OutlineText.Scale = new Vector2f(ResScale, ResScale);
			}

			Layer = new DisplayObject();
			if (outline != 0)
				Layer.AddChild(OutlineText, true, true);
			Layer.AddChild(Text, true, true);
			AddChild(Layer, true, true);

			UpdateOffset();
		}

		// GetGlobalBounds ---------------------------------------------------------
		//
		public FloatRect GetGlobalBounds()
		{
			FloatRect r = Text.GetGlobalBounds();
			return new FloatRect(X+r.Left*ResScale, Y-r.Top*ResScale - Origin.Y, r.Width * ResScale, r.Height * ResScale);
		}

		// GetLocalBounds ----------------------------------------------------------
		//
		public FloatRect GetLocalBounds()
		{
			FloatRect r = Text.GetLocalBounds();
			// Text's local bounds ignore its Scale, so they are multiplied by ResScale to match
			// the drawn size.
			r.Width *= ResScale;
			r.Height *= ResScale;
			r.Left *= ResScale;
			r.Top *= ResScale;
			return r;
		}

		// SetAlpha ----------------------------------------------------------------
		//
		public override void SetAlpha(byte alpha, bool colorChildren = true)
		{
			base.SetAlpha(alpha, colorChildren);
			Text.FillColor = new Color(Text.FillColor.R, Text.FillColor.G, Text.FillColor.B, alpha);
			if (OutlineText != null)
			{
				OutlineText.OutlineColor = new Color(OutlineText.OutlineColor.R, OutlineText.OutlineColor.G, OutlineText.OutlineColor.B, alpha);
				// The outline's fill is kept equal to its outline colour so the shadow copy stays
				// one solid colour.
				OutlineText.FillColor = OutlineText.OutlineColor;
			}
		}

		// SetTextAlpha ------------------------------------------------------------
		//
		public void SetTextAlpha(byte alpha)
		{
			Text.FillColor = new Color(Text.FillColor.R, Text.FillColor.G, Text.FillColor.B, alpha);
		}

		// SetOutlineAlpha ---------------------------------------------------------
		//
		public void SetOutlineAlpha(byte alpha)
		{
			if (OutlineText == null) return;
			OutlineText.OutlineColor = new Color(OutlineText.OutlineColor.R, OutlineText.OutlineColor.G, OutlineText.OutlineColor.B, alpha);
			OutlineText.FillColor = OutlineText.OutlineColor;
		}

		// SetOffsetY --------------------------------------------------------------
		//
		public void SetOffsetY(float offsetY)
		{
			Layer.Y = offsetY;
		}

		// UpdateOffset ------------------------------------------------------------
		//
		private void UpdateOffset()
		{
			try
			{
				FloatRect r = Text.GetLocalBounds();
				// SFML text bounds start at a nonzero Left and Top that come from the font
				// metrics. Moving Layer by their scaled negatives aligns the top-left of the
				// glyphs with (0,0).
				Layer.Position = new Vector2f(-r.Left * ResScale, -r.Top * ResScale);
			} catch (Exception) { }
		}

		public Vector2f FindCharacterPos(uint index)
		{
			return Text.FindCharacterPos(index)*ResScale;
		}

		public void LimitToWidth(float width)
		{
			float wide = Text.GetGlobalBounds().Width;
			// Shrinks the text one size at a time until its width fits. The width comes from
			// global bounds, which include Text's Scale.
			while (wide > width)
			{
				CharacterSize--;
				wide = Text.GetGlobalBounds().Width;
			}
		}
	}
}
