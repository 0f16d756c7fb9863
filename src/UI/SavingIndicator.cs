/*
 * Displays a saving icon near the bottom centre that fades in on Show and, after Hide, fades out
 * once a one-shot 1.2 second timer elapses; Update steps the alpha each frame and makes the
 * control invisible when the fade-out ends.
 */
using TALBETRA.Display;

namespace TALBETRA.UI {
    class SavingIndicator : UserInterface {

        AnimatedSprite Sprite;

        System.Timers.Timer SavingIndicatorShowTimer;

        float Alpha = 0;
        float TargetAlpha = 0;

        public SavingIndicator(Game Game) : base(Game) {
            SavingIndicatorShowTimer = new System.Timers.Timer(1200);
            SavingIndicatorShowTimer.AutoReset = false;
            SavingIndicatorShowTimer.Elapsed += SavingIndicatorShowTimerHandler;
        }

        public override void SetupGraphics(bool recreated) {
            base.SetupGraphics(recreated);

            if (recreated) Clear();

            Visible = false;

            Sprite = Graphics.GetAnimatedSprite(Game, "gui/hud/saving.xml", true);
            Sprite.Deinit();
            Sprite.GetNode("head").Deinit();
            Sprite.GetNode("head").Stop();
            AddChild(Sprite);
            Sprite.SetAlpha(0);

            Sprite.Position = new SFML.System.Vector2f(Game.Size.X / 2f, Game.Size.Y - 42);
        }

        public void Show() {
            // Starts the head animation from a random frame.
            Sprite.GetNode("head").GotoAndPlay(Utils.RandomInt(1, 70));

            Visible = true;
            TargetAlpha = 255;

            // A Show during the hide delay cancels the pending fade-out.
            SavingIndicatorShowTimer.Stop();
        }

        public void Hide() {
            SavingIndicatorShowTimer.Start();
        }

        public override void Update(float dt) {
            base.Update(dt);
            if (!Visible) return;

            Sprite.GetNode("head").Update(dt);

            if (Alpha != TargetAlpha) {
                // At 400 units per second, fading from 0 to 255 takes about 0.64 seconds.
                Alpha = Utils.StepTo(Alpha, TargetAlpha, 400 * dt);
                SetAlpha((byte)Alpha);

                // Once invisible, Update returns early until the next Show.
                if (TargetAlpha == 0 && Alpha == 0) Visible = false;
            }

        }

        private void SavingIndicatorShowTimerHandler(object sender, System.Timers.ElapsedEventArgs e) {
            // Only lowers the target; Update performs the fade.
            TargetAlpha = 0;
        }
    }
}
