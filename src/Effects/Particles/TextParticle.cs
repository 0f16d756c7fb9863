/*
 * Shows one or two outlined text labels as a particle that the base Particle class launches, moves
 * and fades. The constructor hangs the labels on a fresh display object used as the model, and
 * each Update copies the base fade alpha onto them.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.UI.Components;

namespace TALBETRA.Effects.Particles
{
    internal class TextParticle : Particle
    {
        public TextOutlined Text;
        private TextOutlined Text2;

        public TextParticle(Game Game, string txt, float groundY, float forceY, float forceX, float frictionX = 500f, string txt2 = "", Color text2Color = new Color(), Color textColor = new Color(), uint fontSize = 35)
            : base(Game, null, groundY, forceY, forceX, frictionX)
        {
            Model = new Display.DisplayObject();
            AddChild(Model);

            // A default-constructed Color is the "not given" value, so passing exactly that color
            // also yields white.
            if (textColor == new Color())
                textColor = Color.White;

            Text = new TextOutlined(txt, Fonts.ComicBook, fontSize, 2.0f, new Vector2f(0, 2));
            var localBounds = Text.GetLocalBounds();
            // Shifts the label left by half its width to centre it on the model's origin. For
            // example, a width of 100 gives x = -50.
            Text.Position = new Vector2f(-localBounds.Width / 2.0f, 0.0f);
            Text.Color = textColor;
            Model.AddChild(Text);

            // An empty second string means no second label is created.
            if (txt2 != "")
            {
                Text2 = new TextOutlined(txt2, Fonts.ComicBook, fontSize, 2.0f, new Vector2f(0, 2));
                Text2.Position = new Vector2f(Text.X + localBounds.Width / 2.0f + 15, 0.0f);
                Text2.Color = text2Color;
                Model.AddChild(Text2);
            }
            CanBounce = false;
            FadeOnHitGround = true;
            ShowTime = 0.0f;
            FadeSpeed = 1536f;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // The alpha is only applied while fading and above zero.
            if (Fading && FadeAlpha > 0.0f)
            {
                Text.SetAlpha((byte)FadeAlpha, true);
                if (Text2 != null)
                    Text2.SetAlpha((byte)FadeAlpha, true);
            }
        }
    }
}
