/*
 * A full-screen black rectangle whose opacity rises (OUT) or falls (IN) by FadeSpeed per second.
 * The End event fires each time a direction completes. OUT_IN runs OUT and then IN, so End fires
 * twice. After the last direction, the fade can remove itself from its parent, and it then stops
 * updating.
 */
using Lidgren.Network;
using SFML.Graphics;
using System;
using TALBETRA;
using TALBETRA.UI;

namespace TALBETRA.Effects
{
    class ScreenFade : UserInterface
    {
        RectangleShape Rect;
        float Alpha;
        int FadeDir;
        float FadeSpeed;
        public bool RemoveOnEnd;
        public const int OUT = 0;
        public const int IN = 1;
        public const int OUT_IN = 2;
        public bool Ended = false;
        bool FadeInOut = false;

        public event EventHandler End;

        public ScreenFade(Game game, int dir = IN, float speed = 3, bool removeOnEnd = true) : base(game)
        {
            // OUT_IN is stored as the flag plus an OUT phase; the direction flips to IN when OUT
            // finishes.
            if (dir == 2)
            {
                FadeInOut = true;
                dir = OUT;
            }
            FadeDir = dir;
            // OUT starts transparent and IN starts opaque.
            Alpha = (FadeDir == OUT) ? 0 : 1;
            FadeSpeed = speed;
            RemoveOnEnd = removeOnEnd;
            Rect = new RectangleShape(new SFML.System.Vector2f(Game.Size.X, Game.Size.Y));
            Rect.FillColor = new Color(0, 0, 0, (byte)(255 * Alpha));
            AddChild(Rect);
        }

        public override void Update(float dt)
        {
            if (Ended)
            {
                return;
            }
            // With the default speed of 3, a full fade takes about one third of a second.
            Alpha += FadeSpeed * ((FadeDir == OUT) ? 1 : -1) * dt;
            if (Alpha > 1)
            {
                Alpha = 1;
            }
            else if (Alpha < 0)
            {
                Alpha = 0;
            }

            // Alpha is clamped, so the exact comparisons with 1 and 0 are reliable here.
            if ((FadeDir == OUT && Alpha == 1) || (FadeDir == IN && Alpha == 0))
            {
                End?.Invoke(this, EventArgs.Empty);
                // The first End of an OUT_IN reverses the direction instead of ending, so the
                // screen is black when the fade-in begins.
                if (FadeInOut && FadeDir == OUT)
                {
                    FadeDir = IN;
                    FadeInOut = false;
                }
                else
                {
                    if (RemoveOnEnd)
                    {
                        Parent?.RemoveChild(this);
                    }
                    Ended = true;
                }
            }
            else
            {
                if (Rect != null)
                {
                    Rect.FillColor = new Color(0, 0, 0, (byte)(255 * Alpha));
                }
            }
        }
    }
}
