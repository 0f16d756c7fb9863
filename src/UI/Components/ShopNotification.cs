/*
 * Shows a speech-bubble notice: an optional coloured label, then a message that can be extended
 * with a wrapped, separator-joined list of items, all over a translucent box whose triangular tail
 * points at a given spot. The constructor lays everything out and starts an eight-second timer.
 * The owner must keep calling Update with the elapsed time. Update first unfolds the bubble, and
 * once the timer has fired it folds and fades it, then detaches it from its parent and sets
 * Finished.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using System;
using System.Collections.Generic;
using System.Timers;
using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
    class ShopNotification : DisplayObject
    {
        private DisplayObject Container;
        private TextOutlined Label;
        private TextOutlined Message;
        private RectangleShape Box;
        private ConvexShape BoxPoint;

        /// <summary>
        /// Runs once, after 8000 ms. OnShowTimerEnd and OnRemoved both stop it, unhook the handler
        /// and null it, so whichever runs first releases it and the other skips.
        /// </summary>
        private Timer ShowTimer;

        /// <summary>
        /// Update eases toward these targets. They start at the shown state (full height, Y 0,
        /// opaque), and OnShowTimerEnd switches them to the hidden state.
        /// </summary>
        private float TargetScaleY = 1;
        private float TargetY = 0;
        private float TargetAlpha = 255;
        /// <summary>
        /// Current fade level from 0 to 255. The box alpha is scaled from it and peaks at 140.
        /// </summary>
        private float Alpha = 255;

        /// <summary>
        /// Update sets this after the fade reaches zero and the bubble removes itself from its
        /// parent. It stays false if there was no parent.
        /// </summary>
        public bool Finished = false;

        public ShopNotification(string label = "", string message = "", List<string> itemList = null, Vector2f pos = default, Color labelColor = default)
        {
            Container = new DisplayObject();

            if (label != "")
            {
                Label = new TextOutlined(label, Fonts.GetBestFitFont(label), 24, 2, new Vector2f(0, 2));
                Label.Color = (labelColor == default ? Color.White : labelColor);

                // The label is drawn at the same origin as the message, so the message is pushed
                // right by two spaces per label character. A four-character label adds 8 spaces.
                string preLabel = "";

                for (int i = 0; i < label.Length; i++)
                    preLabel += "  ";

                message = preLabel + message;
            }

            Message = new TextOutlined(message, Fonts.Default, 24, 2, new Vector2f(0, 2));
            string check = "";
            int lines = 0;

            // Each item is measured on the full string, and if adding it makes the text wider than
            // 800 px it starts a new line. A separator follows every item but the last, with UI_OR
            // before the final item and quotes stripped, so three items give A, separator, B, or,
            // C.
            if (itemList != null)
            {
                for (int i = 0; i < itemList.Count; i++)
                {
                    Message.DisplayedString = message + check + itemList[i];
                    FloatRect textRect = Message.GetLocalBounds();

                    if (textRect.Width > 800)
                    {
                        lines++;
                        check += "\n" + itemList[i];
                    }
                    else
                        check += itemList[i];

                    if (i == itemList.Count - 2)
                        check += Language.UI_OR.Replace("\"", "");
                    else if (i != itemList.Count - 1)
                        check += Language.UI_LIST_ITEM_SEPARATOR.Replace("\"", "");
                }
            }

            FloatRect rect = Message.GetLocalBounds();
            // Pads the text bounds by 4 px on every side, hence size +8 at position -4.
            Box = new RectangleShape(new Vector2f(rect.Width + 8, rect.Height + 8));
            Box.Position = new Vector2f(-4, -4);

            // Tail triangle under the box's bottom-right corner, one character size wide and half
            // a character size tall, with its tip on the right edge. At size 24 it is 24 wide and
            // 12 tall.
            BoxPoint = new ConvexShape(3);
            BoxPoint.SetPoint(0, new Vector2f(Box.Position.X + Box.Size.X - Message.Text.CharacterSize, Box.Position.Y + Box.Size.Y));
            BoxPoint.SetPoint(1, new Vector2f(Box.Position.X + Box.Size.X, Box.Position.Y + Box.Size.Y));
            BoxPoint.SetPoint(2, new Vector2f(Box.Position.X + Box.Size.X, Box.Position.Y + Box.Size.Y + (int) ((float) Message.Text.CharacterSize / 2)));
            Box.FillColor = new Color(0, 0, 0, 140);
            BoxPoint.FillColor = new Color(0, 0, 0, 140);

            Container.AddChild(Box, true);
            Container.AddChild(BoxPoint, true);
            Container.AddChild(Label, true);
            Container.AddChild(Message, true);
            AddChild(Container, true);

            // Puts the tail tip on pos: the box's right edge sits at pos.X, and the box bottom
            // plus the tail height ends at pos.Y.
            Position = new Vector2f(pos.X - Box.Size.X - Box.Position.X, pos.Y - Box.Position.Y - Box.Size.Y - (int) ((float) Message.Text.CharacterSize / 2));
            // The container starts collapsed and shifted down by the full bubble height, so Update
            // unfolds it toward Y 0 and ScaleY 1.
            Container.Position = new Vector2f(0, Box.Position.Y + Box.Size.Y + (int) ((float) Message.Text.CharacterSize / 2));
            Container.ScaleY = 0;

            ShowTimer = new Timer(8000);
            ShowTimer.Elapsed += OnShowTimerEnd;
            ShowTimer.Start();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            if (ShowTimer != null)
            {
                ShowTimer.Stop();
                ShowTimer.Elapsed -= OnShowTimerEnd;
                ShowTimer = null;
            }
        }

        /// <summary>
        /// Scale and position ease at rate dt*6 and alpha faster at dt*20. Colours are rebuilt only
        /// while alpha is still changing. Box alpha is 140*Alpha/255, so Alpha 128 gives about 70.
        /// </summary>
        public void Update(float dt)
        {
            if (Container.ScaleY != TargetScaleY)
            {
                Container.ScaleY = Utils.LinearInterpolate(Container.ScaleY, TargetScaleY, dt * 6, true, 0.005f);
            }

            if (Container.Y != TargetY)
            {
                Container.Y = Utils.LinearInterpolate(Container.Y, TargetY, dt * 6, true, 0.005f);
            }

            if (Alpha != TargetAlpha)
            {
                Alpha = Utils.LinearInterpolate(Alpha, TargetAlpha, dt * 20, true, 1);

                Box.FillColor = new Color(Box.FillColor.R, Box.FillColor.G, Box.FillColor.B, (byte) (140 * (Alpha / 255)));
                BoxPoint.FillColor = Box.FillColor;

                Message.Color = new Color(Message.Color.R, Message.Color.G, Message.Color.B, (byte) Alpha);
                Message.OutlineColour = new Color(Message.OutlineColour.R, Message.OutlineColour.G, Message.OutlineColour.B, (byte) Alpha);

                if (Label != null)
                {
                    Label.Color = new Color(Label.Color.R, Label.Color.G, Label.Color.B, (byte) Alpha);
                    Label.OutlineColour = new Color(Label.OutlineColour.R, Label.OutlineColour.G, Label.OutlineColour.B, (byte) Alpha);
                }

                // Removal happens only once the fade reaches exactly 0. On the next call Alpha
                // equals TargetAlpha, so this block is skipped.
                if (Alpha == 0 && Parent != null)
                {
                    Parent.RemoveChild(this, false);
                    Finished = true;
                }
            }
        }

        /// <summary>
        /// Sets the hidden-state targets, the reverse of the constructor's start: fade to 0,
        /// collapse, and slide down by the bubble height.
        /// </summary>
        private void OnShowTimerEnd(object sender, ElapsedEventArgs e)
        {
            if (ShowTimer != null)
            {
                ShowTimer.Stop();
                ShowTimer.Elapsed -= OnShowTimerEnd;
                ShowTimer = null;
            }

            TargetAlpha = 0;
            TargetScaleY = 0;
            TargetY = Box.Position.Y + Box.Size.Y + (int) ((float) Message.Text.CharacterSize / 2);
        }

        /// <summary>
        /// Full bubble height including the tail, truncated to int. A 40 px box at size 24 gives
        /// 52.
        /// </summary>
        public int Height()
        {
            return (int) (Box.Size.Y + ((float) Message.Text.CharacterSize / 2));
        }
    }
}
