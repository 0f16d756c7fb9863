/*
 * A zone overlay entity: its sprite, and an optional text indicator, grow and fade in when
 * created, then shrink, fade out and detach from their parent once closing is requested. The
 * constructor picks the sprites by type. Update drives the opening until the model reaches full
 * scale, and ClosingAnim takes priority over OpeningAnim whenever it is set.
 */
using SFML.Graphics;
using System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Objects
{
    class BattleZone : Entity
    {
        public bool Active = false;
        public int Type, OwnedClient;  
        public bool Used = false;
        public bool OpeningAnim = true, ClosingAnim = false;
        public AnimatedSprite Text;
        private float ClosingAnimDelayCount = 0;
        private byte Alpha = 0;
        public BattleZone(Game game, int clientNo = -1, int type = 0) : base(game)
        {
            this.OwnedClient = clientNo;
            this.Type = type;
            // Types 1, 2 and 3 pick dedicated overlays; any other value, including the default 0,
            // falls back to the plain battle zone. Only type 3 leaves Text null, so every later
            // use of Text checks for null.
            switch(type)
            {
                case 1:
                    Model = Graphics.GetAnimatedSprite(game, "gui/overlay/bossbattleZone.xml");
                    Text = Graphics.GetAnimatedSprite(game, "gui/overlay/bossbattleIndicator.xml");
                    break;
                case 2:
                    Model = Graphics.GetAnimatedSprite(game, "gui/overlay/miniGameZone.xml");
                    Text = Graphics.GetAnimatedSprite(game, "gui/overlay/miniGameIndicator.xml");
                    break;
                case 3:
                    Model = Graphics.GetAnimatedSprite(game, "gui/overlay/safeZone.xml");
                    Text = null;
                    break;
                default:
                    Model = Graphics.GetAnimatedSprite(game, "gui/overlay/battleZone.xml");
                    Text = Graphics.GetAnimatedSprite(game, "gui/overlay/battleIndicator.xml");
                    break;
            }
            AddChild(Model);
            // Starts nearly flat and fully transparent so the opening animation grows it from
            // there.
            Model.ScaleX = 0.001f;
            Model.SetColor(new Color(255, 255, 255, 0));
            if (Text != null)
            {
                // Places the indicator 120 units above the zone.
                Text.Y = -120;
                AddChild(Text);
                Text.ScaleX = 0.002f;
                Text.SetColor(new Color(255, 255, 255, 0));
            }
            
        }

        public override void Init()
        {
            base.Init();
            // Set after base.Init, so this value is the one left in place.
            KeepAlive = false;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (ClosingAnim)
            {
                // Closing first waits until at least 0.2 seconds of dt have accumulated.
                if(ClosingAnimDelayCount >= 0.2f)
                {
                    Model.SetScale(Utils.LinearInterpolate(Model.ScaleX, 0, 8 * dt, true, 0.01f));
                    // Alpha moves at 10 times dt while scale moves at 8 times dt; Text reuses the
                    // model's Alpha.
                    Alpha = (byte)Utils.LinearInterpolate(Alpha, 0, 10 * dt, true, 1, true);
                    Model.SetColor(new Color(255, 255, 255, Alpha));
                    if (Text != null) {
                        Text.SetScale(Utils.LinearInterpolate(Text.ScaleX, 0, 8 * dt, true, 0.01f));
                        Text.SetColor(new Color(255, 255, 255, Alpha), ignoreAlpha: false);
                    }
                    // Removal happens only when the model's scale reads exactly 0 and a parent
                    // exists.
                    if (Model.ScaleX == 0 && Parent != null)
                        Parent.RemoveChild(this);
                }
                else
                {
                    ClosingAnimDelayCount += dt;
                }
            } else if (OpeningAnim)
            {
                Model.SetScale(Utils.LinearInterpolate(Model.ScaleX, 1, 8 * dt, true, 0.01f));
                Alpha = (byte)Utils.LinearInterpolate(Alpha, 255, 10 * dt, true, 1, true);
                Model.SetColor(new Color(255, 255, 255, Alpha));
                if (Text != null) {
                    Text.SetScale(Utils.LinearInterpolate(Text.ScaleX, 1, 8 * dt, true, 0.01f));
                    Text.SetColor(new Color(255, 255, 255, Alpha), ignoreAlpha: false);
                }
                // Opening ends only when the scale reads exactly 1, but closing can interrupt it
                // at any point.
                if (Model.ScaleX == 1)
                    OpeningAnim = false;
            }

        }
    }
}
