/*
 * Shows one animated sprite that scales from a start size toward a main size, holds for a set
 * time, then optionally shrinks toward an end size while fading out, and finally removes itself.
 * An optional delay keeps it hidden and frozen until the delay ends, then raises DelayEnded. A
 * start alpha below 255 makes it fade in while it holds.
 */
using System;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.UI
{
    class GraphicPopup : UserInterface
    {
        /// <summary>
        /// Seconds left in the hold phase; Start sets it to ShowTime.
        /// </summary>
        private float ShowTimer;
        
        private float Alpha = 255;
        /// <summary>
        /// Public, so other code can start the fade-out early.
        /// </summary>
        public bool Fading = false;
        private bool Fade = false;
        /// <summary>
        /// Alpha units per second: 1024 takes alpha from 255 to 0 in about a quarter of a second.
        /// </summary>
        public float FadeSpeed = 256 * 4;

        public float StartScale = 1f;
        public float MainScale = 1f;
        public float EndScale = 1f;
        public float ScaleSpeed = 10f;
        
        private float ShowTime = 0;

        private float Delay = 0;

        public event EventHandler DelayEnded;

        public GraphicPopup(Game Game, string xmlFileName, float showTime = 4f, bool fade = true, float startScale = 1f, float mainScale = 1f, float endScale = 1f, float startAlpha = 255, float scaleSpeed = 10, float delay = 0) : base(Game)
        {
            AddChild(Graphics.GetAnimatedSprite(Game, xmlFileName), true);
            Fade = fade;
            ShowTime = showTime;

            StartScale = startScale;
            MainScale = mainScale;
            EndScale = endScale;

            SetScale(StartScale);
            ScaleSpeed = scaleSpeed;

            Alpha = startAlpha;
            SetColor(new SFML.Graphics.Color(255, 255, 255, (byte)Alpha), true);

            // A positive delay postpones Start and keeps the popup hidden; otherwise it appears at
            // once.
            if (delay > 0)
            {
                this.Delay = delay;
                Visible = false;
            }
            else Start();
        }

        private void Start()
        {
            Visible = true;
            ShowTimer = ShowTime;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            
            // While the delay is still pending, Update returns early, so no scaling or fading
            // happens.
            if (Delay > 0)
            {
                Delay -= dt;

                if (Delay <= 0)
                {
                    Delay = 0;

                    Start();
                    DelayEnded?.Invoke(this, EventArgs.Empty);
                }
                else return;
            }

            // With a ShowTime of 0 the timer never runs, so fading starts only if Fading is set
            // from outside.
            if (ShowTimer > 0)
            {
                ShowTimer -= dt;
                if (ShowTimer <= 0)
                {
                    ShowTimer = 0;
                    // If fade is false, the popup stays at MainScale until something else removes
                    // it.
                    Fading = Fade;
                }
            }

            if (Fading)
            {
                Alpha -= FadeSpeed * dt;
                if (ScaleX != EndScale) SetScale(Utils.LinearInterpolate(ScaleX, EndScale, ScaleSpeed * dt, true, 0.005f, true));

                // The popup is removed when either alpha or scale reaches zero, so an EndScale of
                // 0 can end it before alpha runs out.
                if (Alpha <= 0 || ScaleX <= 0) Parent.RemoveChild(this, false, true);
                else SetColor(new SFML.Graphics.Color(255, 255, 255, (byte)Alpha), true);
            }
            else
            {
                if (ScaleX != MainScale) SetScale(Utils.LinearInterpolate(ScaleX, MainScale, ScaleSpeed * dt, true, 0.005f, true));
                if (Alpha != 255)
                {
                    // A popup created with startAlpha below 255 steps back up to opaque at the
                    // same rate it fades out.
                    Alpha = Utils.StepTo(Alpha, 255, FadeSpeed * dt);
                    SetColor(new SFML.Graphics.Color(255, 255, 255, (byte)Alpha), true);
                }
            }
        }
    }
}
