using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Graphics;
using SFML.Window;
using SFML.Audio;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    ///<summary>Represents a user interface popup for confirmation prompts.</summary>
    class Prompt : UserInterface
    {
        ///<summary>This popup's background. Set to null to make this UI transparent.</summary>
        public RectangleShape Grey;
        ///<summary>The container for all components.</summary>
        AnimatedSprite Menu;
        ///<summary>The parent UI to relay use signals to.</summary>
        UserInterface ParentUI;
        ///<summary>The ID to send to the parent UI when Yes is pressed.</summary>
        int FuncID_Yes;
        ///<summary>The ID to send to the parent UI when No is pressed.</summary>
        int FuncID_No;
        ///<summary>The alpha value to interpolate the background to.</summary>
        byte GreyAlphaTarget = 100;
        ///<summary>Button allowing Yes to be true.</summary>
        Button Button_Yes;
        ///<summary>Button allowing No to be false (or cancel).</summary>
        Button Button_No;
        ///<summary>Is this ui in the closing phase?</summary>
        bool Closing = false;
        ///<summary>The start X position of the Menu. Used for animating.</summary>
        float StartX = 0;
        ///<summary>The target X position of the Menu.</summary>
        float PosDestinationX;
        ///<summary>The % of current position from StartX and PosDestinationX.</summary>
        float PosDestinationXPerc = 0;
        ///<summary>Control prompt for accepting prompts.</summary>
        Components.ControlTutorial ControlPromptAccept;
        ///<summary>Used in funcid_yes or funcid_no parameters.</summary>
        public const int YES = 0, NO = 1;
        ///<summary>The new prompt that provides the user with an interactive menu.</summary>
        /// <param name="game">The game class that this menu should use.</param>
        /// <param name="parentUI">The parent UI to pass selections on to.</param>
        /// <param name="funcID_yes">The ID to send to the parent UI when Yes is pressed.</param>
        /// <param name="funcID_no">The ID to send to the parent UI when No is pressed.</param>
        /// <param name="showYes">Show the yes option?</param>
        /// <param name="message">The message displayed in the prompt.</param>
        /// <param name="greyTint">Should a grey background tint be drawn?</param>
        /// <param name="defaultNo">Should the No option be selected first instead of Yes?</param>
        /// <param name="messageFont">Override the default font, use the ID code, or set to -1 to use the default.</param>
        public Prompt(Game game, UserInterface parentUI, int funcID_yes = -1, int funcID_no = -1, bool showYes = true, string message = "", bool greyTint = true, bool defaultNo = false, int messageFont = -1)
            : base(game)
        {
            ParentUI = parentUI;
            FuncID_Yes = funcID_yes;
            FuncID_No = funcID_no;

            //Draw grey background?
            if (greyTint)
            {
                Grey = new RectangleShape(new Vector2f((float)game.Size.X, (float)game.Size.Y));
                Grey.FillColor = new Color(0, 0, 0, 0);
                AddChild(Grey, true, true);
            }

            //Create menu
            Menu = Graphics.GetAnimatedSprite(game, "gui/menu/prompt.xml", true, true);
            // The menu starts 100 pixels past the left edge, fully off screen, and slides right to
            // the horizontal centre.
            Menu.SetPosition(-Menu.Width - 100, ((float)Game.Size.Y - Menu.Height) / 2);
            PosDestinationX = ((float)Game.Size.X - Menu.Width) / 2;
            // StartX must match the starting position, because Update interpolates between StartX
            // and PosDestinationX by a 0 to 1 fraction.
            StartX = Menu.X;
            AddChild(Menu, true, true);

            //Add buttons
            Button_Yes = null;
            if (showYes)
            {
                Button_Yes = AddButton("gui/button/tick.xml", YES, Menu);
                Button_Yes.Position = new Vector2f(1168, 227);
            }

            Button_No = AddButton("gui/button/close.xml", NO, Menu);
            Button_No.Position = new Vector2f(1348, 227);

            //Add message to the prompt
            // Each line of the message becomes its own text object. Two or more lines start higher
            // (45 instead of 70) so the block stays inside the menu.
            List<string> messages = message.Equals("") ? new List<string>() : message.Split(new char[] { '\n' }).ToList();
            float offsetY = 70;
            if (messages.Count >= 2) offsetY = 45;
            for (int i = 0; i < messages.Count; i++)
            {
                TextOutlined text = new TextOutlined(messages[i], Fonts.GetFont(messageFont), 60U, 0, default(Vector2f));
                FloatRect bounds = text.Text.GetGlobalBounds();
                // Shrinks the font 2 points at a time until the line fits within the menu width
                // less 60 pixels of margin.
                while (bounds.Width >= Menu.Width - 60)
                {
                    text.CharacterSize -= 2;
                    bounds = text.Text.GetGlobalBounds();
                }
                text.Color = new Color(117, 114, 105);
                // Centres each line horizontally. The line spacing is 60 when the language
                // word-wraps by character and 50 otherwise.
                text.Position = new Vector2f((Menu.Width - bounds.Width) / 2, offsetY + ((Language.CHAR_WORD_WRAP == 1 ? 60 : 50) * i));
                Menu.AddChild(text, true, true);
            }

            //Add control tutorial to the prompt if there is no Yes button
            if (!showYes)
            {
                // With no Yes button, a control prompt for the accept key is shown instead,
                // anchored 20 pixels in from the menu's bottom-right corner.
                ControlPromptAccept = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[0].Control_AcceptUse,
                    new Vector2f(Menu.Width - 20, Menu.Height - 20), Menu, true, true, true, 0);
                ControlPromptAccept.VisibleChange += new EventHandler(OnControlPromptVisibleChange);
                // Called once by hand so the No button's state matches the prompt's visibility
                // before any change event fires.
                OnControlPromptVisibleChange();
            }

            //Select default button
            SelectionDefault = Button_Yes != null && !defaultNo ? Button_Yes : Button_No;

            //Setup navigation if yes is possible
            if (Button_Yes != null)
            {
                // Left/right navigation is only linked when both buttons exist. Otherwise
                // Button_Yes is null and No has no neighbour.
                Button_Yes.ComponentRight = Button_No;
                Button_No.ComponentLeft = Button_Yes;
            }

            //Select component if last input was not through the mouse
            if (!Game.NavigatedUIWithMouseLast && SelectionDefault != null)
                SelectionDefault.Select();
        }
        public override void OnRemoved()
        {
            base.OnRemoved();
            if (ControlPromptAccept != null)
            {
                // The control prompt is owned by the shared tutorial manager rather than this
                // menu, so it has to be released here or it stays on screen.
                Game.ControlTutorials.RemovePrompt(ControlPromptAccept);
                ControlPromptAccept = null;
            }
        }
        public override void Update(float dt)
        {
            base.Update(dt);

            //Interpolate grey
            if (Grey != null && Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt, true, 1));

            //Interpolate menu position
            if (Menu == null) return;
            if (Menu.X != PosDestinationX)
            {
                // The fraction eases toward 1, snapping once within 0.005. The cosine curve below
                // then turns it into a position that slows at both ends.
                PosDestinationXPerc = Utils.LinearInterpolate(PosDestinationXPerc, 1, 7 * dt, true, 0.005f); //Change % from initial destination
                Menu.X = Utils.CosineInterpolate(StartX, PosDestinationX, PosDestinationXPerc, true);
            }

            //Remove from parent
            if (Closing && Menu.Position.X >= Game.Size.X && (Grey == null || Grey.FillColor.A == 0)) Parent.RemoveChild(this, false, true);
        }
        public override void Close(bool esc = false)
        {
            base.Close(esc);
            GreyAlphaTarget = 0;
            // Closing reuses the same slide: the old position becomes the start, and the target is
            // 100 pixels past the right edge, with the fraction reset to 0.
            PosDestinationX = Game.Size.X + 100;
            StartX = Menu.X;
            PosDestinationXPerc = 0;
            Closing = true;
        }
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);
            switch(id)
            {
                case YES:
                    // Close runs before the parent is notified, so the parent can react (e.g. open
                    // another prompt) while this one is already marked closing.
                    Close(false);
                    // -1 means no function is sent for this choice.
                    if (FuncID_Yes != -1) ParentUI.OnFunction(FuncID_Yes);
                    break;
                case NO:
                    Close(false);
                    if (FuncID_No != -1) ParentUI.OnFunction(FuncID_No);
                    break;
            }
        }
        protected override void OnControlUsed(object key, bool value, int joystickID = -1)
        {
            base.OnControlUsed(key, value, joystickID);
            if (!ComponentsEnabled) return;

            //Get current button pressed per player
            int controlPlayerNum = GetPlayerNo(joystickID);
            if (controlPlayerNum == -1) return;

            //Release buttons
            if (!value && controlPlayerNum == MainPlayerNo &&
                (Config.IsControl(key, Game.Config.PlayerControls[MainPlayerNo].Control_Menu) ||
                Config.IsControl(key, Game.Config.PlayerControls[MainPlayerNo].Control_Cancel)))
            {
                //Cancel - if not currently typing in a textbox
                if (Selection is Components.InputTextBox && (Selection as Components.InputTextBox).Active) return;
                Close(false);
                if (FuncID_No != -1) ParentUI.OnFunction(FuncID_No);
            }
        }
        private void OnSubmit(object sender, EventArgs e)
        {
            OnFunction(YES);
        }
        private void OnControlPromptVisibleChange(object obj = null, EventArgs e = null)
        {
            // While the accept prompt is visible, the No button is disabled and hidden; the two
            // swap in and out together.
            Button_No.Enabled = !ControlPromptAccept.Visible;
            Button_No.Sprite.Visible = Button_No.Enabled;
        }
    }
}
