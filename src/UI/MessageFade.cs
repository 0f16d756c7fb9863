using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    /// <summary>
    /// Outlined text centred on its position that shows for showTime ms, then fades out (rising
    /// unless stayInPlace) and removes itself.
    /// </summary>
    class MessageFade : Entity
    {
        public TextOutlined Text;

        private float ShowTimer;
        private float Alpha = 255;
        private bool StayInPlace;

        /// <summary>
        /// Alpha lost per second once the show time is over; a full fade takes half a second.
        /// </summary>
        public float FadeSpeed = 510;

        /// <summary>
        /// Pixels a second the message rises while it fades.
        /// </summary>
        public float RiseSpeed = 60;

        public MessageFade(Game game, string message, uint characterSize, Vector2f position, Color? color = null, double showTime = 1000, bool stayInPlace = false, int outlineThickness = 2, Font font = null) : base(game, null, true)
        {
            Text = new TextOutlined(message, font ?? Fonts.Default, characterSize, outlineThickness, new Vector2f(0, 2));
            Text.Color = color ?? Color.White;

            FloatRect bounds = Text.GetLocalBounds();
            Text.Position = new Vector2f(-bounds.Width / 2f, -bounds.Height / 2f);
            AddChild(Text);

            Position = position;
            ShowTimer = (float)(showTime / 1000);
            StayInPlace = stayInPlace;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (ShowTimer > 0)
            {
                ShowTimer -= dt;
                return;
            }

            Alpha -= FadeSpeed * dt;

            if (Alpha <= 0)
            {
                Parent?.RemoveChild(this);
                return;
            }

            Text.SetAlpha((byte)Alpha, true);

            if (!StayInPlace)
                Y -= RiseSpeed * dt;
        }
    }
}
