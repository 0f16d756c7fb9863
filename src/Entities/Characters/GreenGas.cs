/*
 * A drifting gas puff that randomizes its start frame, rotation, scale, mirroring, alpha and
 * offset when built, then re-randomizes all but scale each time its animation reaches the last
 * frame, or hides itself there when looping is off.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    class GreenGas : Entity
    {
        public bool Loop
        {
            get
            {
                return _Loop;
            }
            set
            {
                _Loop = value;
                // Keeps the animation's own looping flag in step with this field.
                Model.Anim.Looping = value;
            }
        }

        float DefaultRotation = 0.0f;
        bool _Loop = true;

        public GreenGas(Game Game, float rotation = 0f) : base(Game, Graphics.GetAnimatedSprite(Game, "effect/greenGas/greenGas.xml", true, true), true)
        {
            DefaultRotation = rotation;

            Model.GotoAndStop(Utils.RandomInt(1, Model.TotalFrames));

            Model.Rotation = DefaultRotation + Utils.RandomInt(-30, 30);
            Model.SetScale(Utils.RandomInt(80, 100) / 100f);
            if(Utils.RandomInt(0, 1) == 1)
            {
                Model.ScaleX = -Model.ScaleX;
            }

            SetAlpha((byte)Utils.RandomInt(200, 255), true);
            Position = new Vector2f(Utils.RandomInt(-50, 50), Utils.RandomInt(-25, 20));
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Checked after base.Update, so the reaction uses the frame reached in this tick.
            if(Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
            {
                if(!Loop)
                {
                    Model.Anim.Stop();
                    Visible = false;
                    return;
                }

                Model.GotoAndStop(Utils.RandomInt(1, Model.TotalFrames));

                Model.Rotation = DefaultRotation + Utils.RandomInt(-30, 30);
                // This flips the current sign of ScaleX, so mirroring toggles relative to the
                // previous cycle instead of being set fresh.
                if (Utils.RandomInt(0, 1) == 1)
                {
                    Model.ScaleX = -Model.ScaleX;
                }

                SetAlpha((byte)Utils.RandomInt(200, 255), true);
                Position = new Vector2f(Utils.RandomInt(-50, 50), Utils.RandomInt(-25, 20));
            }
        }
    }
}
