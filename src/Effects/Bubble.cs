/*
 * A sprite that wanders around a fixed anchor point, with its scale, offset and opacity changing
 * at random, and that shrinks and fades away on request. Each Update eases scale, position and
 * alpha toward their targets. When a value reaches its target, a new random target is drawn, but
 * only while the alpha target is not zero. StartRemoval sets the alpha and scale targets to zero
 * and sends the bubble back to its anchor. Once alpha or scale reaches zero, the bubble removes
 * itself from its parent.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Effects
{
    class Bubble : AnimatedSprite
    {
        float TargetScale = 0;
        float ScaleMax;
        Vector2f TargetPos;
        Vector2f DefaultPos;
        float TargetAlpha = 0;
        float Alpha = 0;
        float AlphaMax;
        Vector2f DriftDistance;

        /// <summary>
        /// A zero drift vector, which is the default, is replaced by 50 by 50, so passing zero
        /// cannot turn drift off.
        /// </summary>
        public Bubble(Game Game, string graphic, Vector2f pos, float alphaMax=255, float maxScale=1.4f, Vector2f driftDistnace = new Vector2f()):base(Game, Graphics.GetAnimatedSpriteData(graphic))
        {
            Origin = new Vector2f(46, 46);
            DefaultPos = pos;
            if (driftDistnace == new Vector2f())
            {
                DriftDistance = new Vector2f(50, 50);
            }
            else
            {
                DriftDistance = driftDistnace;
            }
            Position = pos + new Vector2f(Utils.RandomInt(-DriftDistance.X, DriftDistance.X), Utils.RandomInt(-DriftDistance.Y, DriftDistance.Y));
            // Scale bounds are kept in hundredths. For example, maxScale 1.4 becomes 140, and a
            // scale is drawn between 30 and 140 and then divided by 100.
            ScaleMax = maxScale * 100;
            SetScale(Utils.RandomInt(30, ScaleMax) / 100);
            AlphaMax = alphaMax;
            Alpha = Utils.RandomInt(60, AlphaMax);
            SetAlpha((byte)Alpha, true);
            // The position target is the anchor, so the bubble first drifts back from its random
            // start. The scale and alpha targets equal the current values, so the next Update
            // draws new ones.
            TargetPos = pos;
            TargetScale = ScaleX;
            TargetAlpha = Alpha;
        }

        public override void Init()
        {
            InUpdateList = true;
            base.Init();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // scale
            if (ScaleX != TargetScale)
            {
                // Scale moves by at most 0.2 per second toward its target.
                SetScale(Utils.StepTo(ScaleX, TargetScale, 0.2f * dt));
            }
            else if (TargetAlpha != 0)
            {
                // A new scale target is drawn only while removal has not started, because
                // StartRemoval zeroes TargetAlpha.
                TargetScale = Utils.RandomInt(30, ScaleMax) / 100;
            }
            // position drift
            if (Position != TargetPos)
            {
                Position = Utils.StepTo(Position, TargetPos, 5f * dt);
            }
            else if(TargetAlpha != 0)
            {
                // Each new drift target is a random offset within DriftDistance of the anchor, not
                // of the current position.
                TargetPos = DefaultPos + new Vector2f(Utils.RandomInt(-DriftDistance.X, DriftDistance.X), Utils.RandomInt(-DriftDistance.Y, DriftDistance.Y));
            }
            // alpha
            if (TintColor.A != TargetAlpha)
            {
                // The byte tint alpha is compared with the float target, so alpha keeps
                // interpolating until the stored byte matches exactly.
                Alpha = Utils.LinearInterpolate(Alpha, TargetAlpha, 2f * dt, true, 1, true);
                SetAlpha((byte)Alpha, true);
            }
            else if (TargetAlpha != 0)
            {
                TargetAlpha = Utils.RandomInt(60, AlphaMax);
            }

            // remove if scale or alpha is zero
            if ((Alpha == 0 || ScaleX == 0) && Parent != null)
            {
                Parent.RemoveChild(this, false, true);
            }
        }

        /// <summary>
        /// After this call, no branch in Update draws new targets, so the bubble converges on zero
        /// and is removed.
        /// </summary>
        public void StartRemoval()
        {
            TargetAlpha = 0;
            TargetPos = DefaultPos;
            TargetScale = 0;
        }


    }
}
