/*
 * A smoke puff that grows from zero scale, moves at a constant random velocity, fades toward zero
 * alpha, and removes itself from its parent once fully transparent. Init must run for it to join
 * the update list.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Effects
{
    class SmokeParticle : AnimatedSprite
    {
        Vector2f StartPos;
        float Alpha;
        float AlphaMax;
        public Vector2f MoveSpeed;
        float ScaleSpeed;
        float FadeSpeed;

        public SmokeParticle(Game Game, Vector2f pos, float alphaMax=255, float maxScale=1.4f) : base(Game, Graphics.GetAnimatedSpriteData("effect/smoke.xml"))
        {
            Position = pos;
            StartPos = pos;
            SetScale(0);
            // The random shade from 155 to 255 is used for all three channels, so the puff is
            // always a grey.
            byte c = (byte)Utils.RandomInt(155, 255);
            SetBaseColor(new Color(c, c, c));
            AlphaMax = alphaMax;
            // Starting alpha lies within 45 of AlphaMax. For example, 255 gives 210 to 255.
            Alpha = Utils.RandomInt(AlphaMax - 45, AlphaMax);
            SetAlpha((byte)Alpha, true);
            // The horizontal speed is -4 to 4 and the vertical speed is 4 to 20 pixels per second,
            // so every puff moves toward positive Y.
            MoveSpeed = new Vector2f(Utils.RandomInt(-40,40)/10f, Utils.RandomInt(40, 200)/10f);
            // Scale grows linearly by 0.4 to 2.0 per second.
            ScaleSpeed = Utils.RandomInt(40, 200)/100f;
            FadeSpeed = Utils.RandomInt(20, 50)/10f;
        }

        public override void Init()
        {
            InUpdateList = true;
            base.Init();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // position
            Position += MoveSpeed * dt;
            // scale
            SetScale(ScaleX + ScaleSpeed * dt);
            // alpha
            if(Alpha != 0)
            {
                // The fade rate passed here is a fixed 2 per second.
                Alpha = Utils.LinearInterpolate(Alpha, 0, 2f * dt, true, 1, true);
                SetAlpha((byte)Alpha, true);
            }

            // remove if alpha is zero
            if (Alpha == 0 && Parent != null)
            {
                Parent.RemoveChild(this, false, true);
            }
        }


    }
}
