/*
 * Shows an on-screen control hint: a ControlGraphicList with slashes, centred horizontally on the
 * entity, an optional instruction below it or to its right, and an optional text to its left.
 * GetListType picks a mode from the player setup and the last device used. GetCurrentControls then
 * filters Controls by code: codes of 200 and above are kept for gamepad, those below 200 for
 * keyboard. Setup repeats this when the device changes and rebuilds and realigns the texts.
 * ToggleShow sets a scale target, and Update eases toward it, hiding the hint once it shrinks
 * below 0.1.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;

namespace TALBETRA.UI.Components
{
    class ControlTutorial : TALBETRA.Entities.Entity
    {
        // UI component for displaying a control hint on screen (texts and control graphics)

        public List<int> Controls;
        private int CurrentListType = 0;
        // 0 = Standard, 1 = Gamepad, 2 = Keyboard
        public ControlGraphicList ControlGraphicList;
        public TextOutlined Instruction;
        public TextOutlined InstructionLeft;

        public float ScaleTarget = 1;
        private bool LimitToOne = false;

        public bool RemoveOnLevelChange = true;

        /// <summary>
        /// Used as all four colour channels, alpha included, whenever Setup or ToggleShow reapplies
        /// the colour.
        /// </summary>
        public byte Tint = 255;

        public bool InstructionRight = false;
        public bool InstructionLeftKeepClose = true;
        private bool OverrideAlpha = false;

        public bool ControllerOnly = false;
        /// <summary>
        /// -1 means no restriction; otherwise it is an index into Game.Players whose control type
        /// decides gamepad mode.
        /// </summary>
        public int PlayerNoOnly = -1;

        public bool Hide = false;
        /// <summary>
        /// Raised only from Setup, and only when ControllerOnly changes visibility.
        /// </summary>
        public EventHandler VisibleChange;

        public ControlTutorial(Game Game, List<int> controls, string instruction = "", bool limitToOne = false, bool shadows = true, bool controllerOnly = false, int playerNoOnly = -1, bool instructionRight = false, string instructionLeft = "", bool overrideAlpha = false, uint fontSize = 38)
            : base(Game, null, true)
        {
            this.Game = Game;

            Controls = controls;
            LimitToOne = limitToOne;
            ControllerOnly = controllerOnly;
            PlayerNoOnly = playerNoOnly;
            InstructionRight = instructionRight;
            OverrideAlpha = overrideAlpha;

            // Get display mode
            CurrentListType = 0;
            // The mode has to be known before the list is built, because it decides which codes
            // are shown.
            GetListType(Game.TouchedJoystickLast);

            ControlGraphicList = new ControlGraphicList(Game, GetCurrentControls(CurrentListType, LimitToOne), true, shadows);
            // Shifting left by half the width centres the row on the entity's origin.
            ControlGraphicList.Position = new SFML.System.Vector2f(-ControlGraphicList.ActualWidth / 2, 0);
            AddChild(ControlGraphicList, true, true);

            if (instruction != "")
            {
                Instruction = new TextOutlined(instruction, Fonts.Default, fontSize, 2, new SFML.System.Vector2f(0, 2));

                if(InstructionRight)
                {
                    var bounds = Instruction.Text.GetGlobalBounds();
                    // Placed 5 pixels past ActualWidth, and lifted by two thirds of the text
                    // height.
                    Instruction.Position = new SFML.System.Vector2f(ControlGraphicList.ActualWidth + 5, -bounds.Height / 1.5f);
                }
                else
                {
                    var bounds = Instruction.Text.GetGlobalBounds();
                    // Centred horizontally and set 36 pixels below the graphics.
                    Instruction.Position = new SFML.System.Vector2f(-bounds.Width / 2, 36);
                }
                AddChild(Instruction, true, true);
            }

            if(instructionLeft != "")
            {
                InstructionLeft = new TextOutlined(instructionLeft, Fonts.Default, fontSize, 2, new SFML.System.Vector2f(0, 2));

                var bounds = InstructionLeft.Text.GetGlobalBounds();
                // Shares the instruction's Y when there is one. The default X leaves a 50-pixel
                // gap.
                InstructionLeft.Position = new SFML.System.Vector2f(-bounds.Width - 50, Instruction != null ? Instruction.Y : -bounds.Height / 1.5f);

                if (ControlGraphicList.ControlGraphics.Count > 0 && InstructionLeftKeepClose)
                    InstructionLeft.X = -InstructionLeft.Text.GetGlobalBounds().Width - (ControlGraphicList.ControlGraphics[0].Graphic.Width - ControlGraphicList.ControlGraphics[0].Graphic.SpriteOrigin.X) - 10;

                AddChild(InstructionLeft, true, true);
            }
        }

        public void Setup(bool joystick, bool force = false)
        {
            // With force set, the current mode is kept, so the hint is rebuilt without looking at
            // input again.
            if (!force)
                GetListType(joystick);

            if (Hide)
                Visible = false;
            else if (ControllerOnly)
            {
                // In keyboard mode a controller-only hint hides and returns before rebuilding, so
                // its graphics remain as they were.
                if (CurrentListType == 2)
                {
                    Visible = false;
                    VisibleChange?.Invoke(this, EventArgs.Empty);
                    return;
                }
                else
                {
                    if (!Visible)
                    {
                        Visible = true;
                        VisibleChange?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            // Clears the old children and deletes their graphics, then rebuilds with slashes.
            // After this, the list and both texts need repositioning, because the width may have
            // changed.
            ControlGraphicList.Setup(Game, GetCurrentControls(CurrentListType, LimitToOne), true, true);
            ControlGraphicList.Position = new SFML.System.Vector2f(-ControlGraphicList.ActualWidth / 2, 0);
            SetColor(new SFML.Graphics.Color(Tint, Tint, Tint, Tint), true, false);

            if (Instruction != null && InstructionRight)
                Instruction.X = ControlGraphicList.ActualWidth + 5;
            if (InstructionLeft != null && InstructionLeftKeepClose && ControlGraphicList.ControlGraphics.Count > 0)
                InstructionLeft.X = -InstructionLeft.Text.GetGlobalBounds().Width - (ControlGraphicList.ControlGraphics[0].Graphic.Width - ControlGraphicList.ControlGraphics[0].Graphic.SpriteOrigin.X) - 10;
        }

        private void GetListType(bool joystick)
        {
            int t = 0;
            // In local multiplayer with the current player on keyboard, or on Joypad1_Keyboard
            // without a recent stick touch, the mode ends up 0 and all codes are shown. LimitToOne
            // skips this branch.
            if (Game.LocalMultiplayer && Game.Player != null && (Game.Player.ControlType == ControlType.Keyboard || (Game.Player.ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast)) && !LimitToOne)
            {
                if (CurrentListType == 0)
                    return;
            }
            else if ((PlayerNoOnly != 0 && Game.LocalMultiplayer) | joystick && (PlayerNoOnly == -1 || Game.Players.Count > PlayerNoOnly && !(Game.Players[PlayerNoOnly].ControlType == ControlType.Keyboard)))
                t = 1;
            else
                t = 2;

            if (CurrentListType == t)
                return;

            CurrentListType = t;
        }

        public List<int> GetCurrentControls(int c = 0, bool limitToOne = false)
        {
            // Always returns a new list, so Setup's removal of duplicates never touches Controls.
            // A mode value other than 0, 1 or 2 returns the full copy.
            List<int> controls = (c == 0 && limitToOne && Controls.Count > 0) ? new List<int>
                {
                    Controls[0]
                } 
                : new List<int>(Controls);
            if (c == 0)
                return controls;

            if (c == 1) // Gamepad
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    // With limitToOne, only the first code that survives the filter is kept. For
                    // example, [32, 205, 210] in gamepad mode: 32 is removed, 205 stays at index
                    // 0, and 210 goes, leaving [205].
                    if (controls[i] < 200 || (limitToOne && i != 0 && controls.Count > 1))
                    {
                        controls.RemoveAt(i);
                        i--;
                    }
                }
            }
            else if (c == 2) // Keyboard
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    if (controls[i] >= 200 || (limitToOne && i != 0 && controls.Count > 1))
                    {
                        controls.RemoveAt(i);
                        i--;
                    }
                }
            }

            return controls;
        }

        public override void SetColor(Color color, bool colorChildren = true, bool ignoreAlpha = false)
        {
            // With OverrideAlpha set, the base call ignores alpha, and the texts below keep their
            // existing alpha as well.
            base.SetColor(color, colorChildren, OverrideAlpha ? true : ignoreAlpha);
            if (Instruction != null)
            {
                // After the base call, only the alpha of the text fill and outline is set to
                // color.A; their RGB is left as it is at that point.
                Instruction.Color = new Color(Instruction.Color.R, Instruction.Color.G, Instruction.Color.B, OverrideAlpha ? Instruction.Color.A : color.A);
                Instruction.OutlineColour = new Color(Instruction.OutlineColour.R, Instruction.OutlineColour.G, Instruction.OutlineColour.B, OverrideAlpha ? Instruction.OutlineColour.A : color.A);
            }
            if (InstructionLeft != null)
            {
                InstructionLeft.Color = new Color(InstructionLeft.Color.R, InstructionLeft.Color.G, InstructionLeft.Color.B, OverrideAlpha ? InstructionLeft.Color.A : color.A);
                InstructionLeft.OutlineColour = new Color(InstructionLeft.OutlineColour.R, InstructionLeft.OutlineColour.G, InstructionLeft.OutlineColour.B, OverrideAlpha ? InstructionLeft.OutlineColour.A : color.A);
            }
        }

        public override void SetAlpha(byte alpha, bool colorChildren = true)
        {
            // The texts are given the alpha explicitly as well, outline included.
            base.SetAlpha(alpha, colorChildren);
            if (Instruction != null)
                Instruction.SetAlpha(alpha, true);
            if (InstructionLeft != null)
                InstructionLeft.SetAlpha(alpha, true);
        }

        public void ToggleShow(bool show, bool instant = false)
        {
            if (show)
                ScaleTarget = 1;
            else
                ScaleTarget = 0;

            // Without instant, Visible turns true only once Update has grown ScaleX past 0.1.
            if (instant)
                SetScale(ScaleTarget);

            if (ScaleX > 0.1f)
                Visible = true;

            SetColor(new SFML.Graphics.Color(Tint, Tint, Tint, Tint), true, false);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (ScaleX != ScaleTarget)
            {
                // Moves the scale toward ScaleTarget at a rate of 10 * dt through the Utils
                // helper. Visibility follows the same 0.1 threshold used in ToggleShow.
                SetScale(Utils.LinearInterpolate(ScaleX, ScaleTarget, 10 * dt, true, 0.001f, true));
                Visible = ScaleX > 0.1f;
            }
        }

        public void ChangeInstructionLeftText(string txt)
        {
            if (InstructionLeft == null)
                return;
            // Positioning repeats the constructor's formula, so a change to one must be made in
            // the other too.
            InstructionLeft.DisplayedString = txt;
            var bounds = InstructionLeft.Text.GetGlobalBounds();
            InstructionLeft.Position = new SFML.System.Vector2f(-bounds.Width - 50, Instruction != null ? Instruction.Y : -bounds.Height / 1.5f);

            if (ControlGraphicList.ControlGraphics.Count > 0 && InstructionLeftKeepClose)
                InstructionLeft.X = -InstructionLeft.Text.GetGlobalBounds().Width - (ControlGraphicList.ControlGraphics[0].Graphic.Width - ControlGraphicList.ControlGraphics[0].Graphic.SpriteOrigin.X) - 10;
        }
    }
}
