/*
 * Shows one player a sequence of messages in a framed panel, each message paired with a profile
 * icon frame, and animates the panel growing in, settling and shrinking out. The constructor
 * copies the message and icon lists and builds the graphics. Releasing the player's accept control
 * advances CurrentMessage and redraws through SetMessage. On the last message it calls Close,
 * which sets the scale target to zero, and Update removes the box from its parent once the panel
 * has shrunk away.
 */
using System;
using System.Collections.Generic;

using SFML.System;
using SFML.Graphics;

using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class SpeechBox : UserInterface
    {
        #region Private Declarations

        Layer Main;
        AnimatedSprite Back, ProfileIcon, SpeechBubble;
        ControlTutorial ControlTut;
        Layer TextMessage;

        public List<string> Messages;
        public List<int> Icons;

        /// <summary>
        /// Opening animation: X scale eases toward the 1.05 overshoot at speed 18, then Update
        /// retargets to 1 at speed 8, while MainScaleY separately ramps the vertical squash from
        /// 0.1 up to 1.
        /// </summary>
        float MainScaleTarget = 1.05f, MainScaleSpeed = 18, MainScaleY = 0.1f;
        bool Closing = false;

        public int PlayerNo = -1;
        public int CurrentMessage = 0;

        #endregion

        public SpeechBox(Game Game, int playerNo, int profileIcon, List<string> messages, List<int> icons = null) : base(Game)
        {
            PlayerNo = playerNo;
            Messages = new List<string>(messages);
            if (icons == null) Icons = new List<int>();
            else Icons = new List<int>(icons);

            // With no icon list, or an empty one, every message reuses profileIcon.
            if (Icons.Count == 0)
            {
                for (int i = 0; i < Messages.Count; i++) Icons.Add(profileIcon);
            }

            SetupGraphics(false);
        }

        public override void SetupGraphics(bool recreated)
        {
            // A PlayerNo of -1 means no player owns the box, so no graphics are built.
            if (PlayerNo == -1) return;

            if (recreated)
                Clear(false);

            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/speechBack.xml");
            Main = new Layer();
            // The Y value keeps the panel's bottom edge at Back.Height + 40 whatever the vertical
            // scale, since Y plus Back.Height * ScaleY always equals that.
            Main.Position = new Vector2f((Game.Size.X - Back.Width) / 2, Back.Height + 40 - Back.Height * Main.ScaleY);
            AddChild(Main);
            Main.AddChild(Back);

            ProfileIcon = Graphics.GetAnimatedSprite(Game, "gui/icon/npcIcons.xml");
            ProfileIcon.Position = new Vector2f(46, 38);
            ProfileIcon.GotoAndStop(Icons[CurrentMessage]);
            Main.AddChild(ProfileIcon);

            SpeechBubble = Graphics.GetAnimatedSprite(Game, "gui/menu/hubShop/speechBubble.xml");
            SpeechBubble.Position = new Vector2f(210, 200);
            Main.AddChild(SpeechBubble);
            TextMessage = new Layer();
            Main.AddChild(TextMessage);

            SetMessage(Messages[CurrentMessage]);

            // The panel starts almost invisible so that Update can grow it in.
            Main.SetScale(0.01f);

            List<int> controlPrompt = new List<int>(Game.Config.PlayerControls[PlayerNo].Control_AcceptUse);
            // When accept has several bindings, the left mouse button code (encoded as button +
            // 150) is dropped so the prompt shows a different binding.
            if (controlPrompt.Count > 1)
                controlPrompt.Remove((int)SFML.Window.Mouse.Button.Left + 150);

            ControlTut = Game.ControlTutorials.AddPrompt(controlPrompt, new Vector2f(), Main, true, true, false, -1, true, "", "");
            ControlTut.Position = new Vector2f(Back.Width - 10, Back.Height - 10);
        }
        public override void OnAdded()
        {
            base.OnAdded();
            if (PlayerNo != -1) MainPlayerNo = PlayerNo;
        }

        public void SetMessage(string message)
        {
            TextMessage.Clear(false);

            ProfileIcon.GotoAndStop(Icons[CurrentMessage]);

            // Only single-line messages longer than 28 characters are wrapped; text that already
            // holds newlines keeps its own breaks.
            if (message.IndexOf('\n') == -1 && message.Length > 28) message = Utils.InsertNewLines(message, 28);
            var strings = message.Split('\n');
            // For 3 lines, off = 1 + 1 = 2, so the lines sit at steps -2, -1 and 0 relative to the
            // bubble.
            int off = (int)Math.Floor(strings.Length / 2f) + 1;

            for (int i = 0; i < strings.Length; i++)
            {
                TextOutlined text = new TextOutlined(strings[i], Fonts.Default, 24, 1, new Vector2f(0, 3));
                var bounds = text.GetLocalBounds();
                // Each line is centred in a 420-pixel area 30 pixels in from the bubble. Several
                // lines use a 40-pixel pitch, while a single line uses its own height.
                text.Position = SpeechBubble.Position + new Vector2f(30 + (420 - bounds.Width) / 2, (-SpeechBubble.Height + (strings.Length > 1 ? 40 : bounds.Height) * (i - off)) / 2);
                // Multi-line text is centred within each 40-pixel slot and spread by a further 6
                // pixels per line.
                if (strings.Length > 1) text.Y += (40 - bounds.Height) / 2 + i * 6;
                if (strings.Length == 5) text.Y -= 12;

                TextMessage.AddChild(text);
            }
        }

        public override void Close(bool esc = false)
        {
            base.Close(esc);
            // Closing uses a fixed shrink rate of 30, and in that branch MainScaleY is no longer
            // applied.
            MainScaleTarget = 0;
            Closing = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (Main.ScaleX != MainScaleTarget)
            {
                if (Closing)
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, 30 * dt, true, 0.005f));
                else
                {
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, MainScaleSpeed * dt, true, 0.005f));
                    MainScaleY = Utils.StepTo(MainScaleY, 1, 5 * dt);
                    Main.ScaleY = Main.ScaleX * MainScaleY;
                }

                // Re-centres horizontally and keeps the bottom edge anchored after each scale
                // step.
                Main.Position = new Vector2f((Game.Size.X - Back.Width * Main.ScaleX) / 2, Back.Height + 40 - Back.Height * Main.ScaleY);
            }
            else if (MainScaleTarget == 1.05f)
            {
                // The overshoot has been reached, so the panel now settles back to 1 more slowly.
                MainScaleTarget = 1;
                MainScaleSpeed = 8;
            }

            if (Closing)
                if (Main.ScaleX <= 0)
                    Parent.RemoveChild(this);
        }

        protected override void OnControlUsed(object key, bool value, int joystickID = -1)
        {
            base.OnControlUsed(key, value, joystickID);
            // Advances only on release of the accept control, not on press.
            if (!value && Config.IsControl(key, Game.Config.PlayerControls[PlayerNo].Control_AcceptUse))
            {
                if (CurrentMessage == Messages.Count - 1)
                {
                    Close();
                }
                else
                {
                    CurrentMessage++;
                    SetMessage(Messages[CurrentMessage]);
                }
            }
        }
    }
}
