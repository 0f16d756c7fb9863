/*
 * Keeps an optional display object visible for showTime seconds, then lowers its alpha by
 * FadeSpeed per second and removes itself from its parent once alpha reaches zero.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Effects
{
	internal class FadeObject : Entity
	{
		public float FadeSpeed = 60;

		float ShowTime;
		float FadeAlpha = 255;
		bool Fading = false;

		public FadeObject(Game Game, DisplayObject obj = null, float showTime = 3, float startAlpha = 255) : base(Game, null, true)
		{
			if (obj != null)
				AddChild(obj);

			ShowTime = showTime;
			FadeAlpha = startAlpha;
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			if (!Fading)
			{
				ShowTime -= dt;
				if (ShowTime <= 0)
					Fading = true;
			}

			if (!Fading)
				return;

			FadeAlpha -= FadeSpeed * dt;
			// With the defaults, a start alpha of 255 at 60 per second fades out over 4.25 seconds
			// after the show time.
			if (FadeAlpha > 0)
				SetAlpha((byte)FadeAlpha);
			else
				Parent.RemoveChild(this);
		}
	}
}
