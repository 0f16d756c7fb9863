/*
 * Draws one upcoming-wave marker for the defence wave bar: an enemy icon frame, mirrored on the
 * right side, with a countdown label beneath it. It grows from scale 0 and slides inward as its
 * Time draws near. Once the current time reaches Time, it shrinks back and removes itself from its
 * parent. Update needs the bar's current time each frame.
 */
using System;
using System.Linq;

using SFML;
using SFML.Graphics;
using SFML.Window;
using SFML.System;

using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	internal class WaveIcon : DisplayObject // It's a dynamic icon for defence wave bar
	{
		AnimatedSprite Icon;
		TextOutlined Text;
		
		public int IconFrame = 0;
		public bool LeftSide = true;
		public float Time = 0;

		public float ScaleTarget = 1;
		public float TextAlpha = 255;
		public float TextAlphaTarget = 255;
		
		public WaveIcon(Game game, int icon, bool leftSide, float time)
		{
			IconFrame = icon;
			LeftSide = leftSide;
			Time = time;

			Icon = Graphics.GetAnimatedSprite(game, "gui/icon/enemies.xml", true, true);
			Icon.GotoAndStop(IconFrame);
			AddChild(Icon, true, true);

			if (!LeftSide)
				Icon.ScaleX = -1;
			
			Text = new TextOutlined("0", Fonts.ComicBook, 14, 2, new Vector2f(0, 2));
			Text.Y = 20;
			AddChild(Text, true, true);

			SetScale(0);
			X = LeftSide ? -300 : 300;
		}

		public void Update(float dt, float CurrentTime)
		{
			if (ScaleTarget != 0 && CurrentTime >= Time)
				ScaleTarget = 0;

			if (Scale.X != ScaleTarget)
			{
				SetScale(Utils.LinearInterpolate(Scale.X, ScaleTarget, (ScaleTarget == 0 ? 6 : 4) * dt, true, 0.005f));
				if (Scale.X == 0 && ScaleTarget == 0)
					Parent?.RemoveChild(this, false, true);
			}

			// Maps the remaining fraction to a distance from 300 px down to 30 px; e.g. half of
			// MaxTimeShown left gives 270*0.5+30 = 165, negated on the left side.
			if (Time - CurrentTime < DefenceWaveBar.MaxTimeShown)
				X = (270 * Math.Min((Time - CurrentTime) / DefenceWaveBar.MaxTimeShown, 1) + 30) * (LeftSide ? -1 : 1);

			if (TextAlphaTarget != 0)
				SetTime(Time - CurrentTime);

			if (TextAlpha != TextAlphaTarget)
			{
				TextAlpha = Utils.LinearInterpolate(TextAlpha, TextAlphaTarget, 8 * dt, true, 0.1f);
				Text.Color = new Color(Text.Color.R, Text.Color.G, Text.Color.B, (byte)TextAlpha);
				Text.OutlineColour = new Color(Text.OutlineColour.R, Text.OutlineColour.G, Text.OutlineColour.B, (byte)TextAlpha);
			}
		}

		public void SetTime(float time)
		{
			// Under one second, shows 0 and starts fading the label out, after which Update stops
			// refreshing it.
			if (time < 1)
			{
				time = 0;
				TextAlphaTarget = 0;
			}

			// Shows whole seconds below 61 and m:ss above, e.g. 75 becomes "1:15".
			Text.DisplayedString = time < 61 ? Math.Floor(time).ToString("0") : TimeSpan.FromSeconds(time).ToString(@"m\:ss");

			// Centres the label under the icon.
			Text.X = -(Text.GetLocalBounds().Width / 2);
		}
	}
}
