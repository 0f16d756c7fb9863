/*
 * Reinforced TNT crate variant with 80000 health on team 1 that ignores projectile collisions and
 * shows its Amount as an outlined red number on its model. OnAdded builds the text for non-ghost
 * crates, OnAmountChanged rewrites and recenters it, and OnDeath detaches it before the base death
 * logic runs.
 */
using SFML.System;
using SFML.Graphics;
using TALBETRA.UI.Components;

namespace TALBETRA.Entities.Objects.Base
{
    class BaseTNTCrateEnforced : BaseTNTCrate
    {
        private TALBETRA.Display.DisplayObject AmountTextObj;
        private TextOutlined AmountText;
        public BaseTNTCrateEnforced(Game game) : base(game)
        {
            this.SpawnType = ObjectSpawnType.Base_TNTCrateEnforced;
            this.BodyFrame = 2;
            this.IgnoreProjectileCollision = true;
            this.Team = 1;

            this.HealthMax = 80000;

            this.Health = this.HealthMax;

            this.Model.GetNode("glow").Hide();
            this.Model.GetNode("glow").GotoAndStop(2);
        }
		public override void OnAdded()
		{
			base.OnAdded();
            if (this.Ghost) return;

            AmountTextObj = new TALBETRA.Display.DisplayObject();
            AmountText = new TextOutlined("20", Fonts.ComicBook, 28, 5, default(Vector2f));
            AmountText.Color = new Color(177, 32, 32);
            AmountText.OutlineColour = new Color(46, 0, 0);
            AmountText.Scale = new Vector2f(0.6f, 0.6f);
            this.AmountTextObj.AddChild(AmountText, true, true);
            // Runs after AmountText is assigned, so the null guard passes and the placeholder "20"
            // is replaced by the real Amount and centered.
            OnAmountChanged();

            AmountText.Position = new Vector2f(6, -25);

            // Shear matrix: x becomes x - 0.625*y, slanting the number.
            this.AmountTextObj.TransformB = new Transform(1.0f, -0.625f, 0.0f,
                                0.0f, 1.0f, 0.0f,
                                0.0f, 0.0f, 1.0f);

            this.Model.AddChild(this.AmountTextObj);
        }
        public override void OnAmountChanged()
        {
            base.OnAmountChanged();
            if (this.AmountText == null) return;
            this.AmountText.DisplayedString = Amount.ToString();
            FloatRect bounds = this.AmountText.GetLocalBounds();
            // Origin at half the local bounds keeps the number centered on its position as its
            // digit count changes.
            AmountText.Origin = new Vector2f(bounds.Width / 2.0f, bounds.Height / 2.0f);
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            // Stays null for ghosts, which never build the text.
            if (this.AmountTextObj != null)
            {
                this.Model.RemoveChild(this.AmountTextObj);
                this.AmountTextObj = null;
                this.AmountText = null;
            }

            base.OnDeath(sourceObject, damageType);
        }


    }
}
