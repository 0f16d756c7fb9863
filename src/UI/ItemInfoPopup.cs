/*
 * Shows an item name over its buff text as a tooltip that pops in and out by scaling its
 * Container. The constructor measures the content into TotalWidth and TotalHeight. UpdatePosition
 * uses those sizes to keep the tooltip on screen, and Update eases the scale toward the target set
 * by Show or Hide. Once a hide shrinks it to zero, it detaches itself from its parent.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    internal class ItemInfoPopup : Entities.Entity
    {
        public DisplayObject Container;
        float ScaleTarget = 0;

        public float TotalWidth = 0f, TotalHeight = 0f;

        public ItemInfoPopup(Game Game, string itemName, string buff, SFML.System.Vector2f position = new SFML.System.Vector2f()) : base(Game)
        {
            Position = position;
            Container = new DisplayObject();
            AddChild(Container);

            TextOutlined title = new TextOutlined(itemName, Fonts.Default, 30, 2, new Vector2f(0, 2));
            FloatRect titleBounds = title.Text.GetGlobalBounds();

            TextBox bodyTextBox = new TextBox(null, buff, Fonts.Default, 24, 2, 260);
            bodyTextBox.DefaultColour = new Color(200, 200, 200, 190);
            bodyTextBox.OutlineOffset = new Vector2f(0, 2);
            bodyTextBox.Position = new Vector2f(0, title.Y + titleBounds.Height + 2);
            bodyTextBox.MaxLineLength = -1;
            bodyTextBox.CenterLines = true;
            // Only buff text without its own line breaks gets the width-limiting flags.
            if (buff.IndexOf("\n") == -1)
            {
                bodyTextBox.LimitToWidth = true;
                bodyTextBox.LimitToWidthFlexible = true;
            }
            bodyTextBox.UpdateText();

            TotalWidth = System.Math.Max(bodyTextBox.ActualWidth, titleBounds.Width);
            TotalHeight = bodyTextBox.Y + bodyTextBox.ActualHeight;

            // Shifts the body left by half the amount its width exceeds the title's, centring it
            // under the title.
            bodyTextBox.X = -((bodyTextBox.Width -titleBounds.Width) / 2);

            Container.AddChild(title);
            Container.AddChild(bodyTextBox);

            // Starts collapsed and invisible. Because ScaleTarget is also 0, Update does nothing
            // until Show raises the target.
            Container.SetScale(0);
            Visible = false;
        }

        public void Show()
        {
            ScaleTarget = 1;
            Visible = true;
        }

        public void Hide()
        {
            ScaleTarget = 0;
        }

        public void UpdatePosition(Vector2f pos)
        {
            // If the tooltip plus a 35-pixel margin would pass the camera's right edge, its origin
            // is shifted so its right side sits 5 pixels inside that edge; otherwise it sits 30
            // pixels right of the point.
            if(pos.X+TotalWidth + 35 >= -Game.Camera.X + Game.Camera.Width)
            {
                Container.X = 0;
                Container.Origin = new Vector2f(-(-Game.Camera.X + Game.Camera.Width - TotalWidth - 5 - pos.X), 0);
            }
            else
            {
                Container.X = 30;
                Container.Origin = new Vector2f();
            }

            // Bottom overflow is clamped to 5 pixels above the window bottom.
            if (pos.Y + TotalHeight > Game.Size.Y-5) pos.Y = Game.Size.Y - TotalHeight-5;

            Position = pos;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if(Container.ScaleX != ScaleTarget)
            {
                // Shrinks faster (rate 15) than it grows (rate 10); reaching zero scale ends the
                // popup's life.
                Container.SetScale(Utils.LinearInterpolate(Container.ScaleX, ScaleTarget, (ScaleTarget == 0 ? 15 : 10) * dt));
                if(Container.ScaleX <= 0)
                    Parent?.RemoveChild(this);
            }
        }
    }
}
