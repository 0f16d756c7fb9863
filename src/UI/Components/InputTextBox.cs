/*
 * A single-line editable text field built from SFML shapes: a background rectangle, outlined text,
 * a blinking caret and a selection highlight, all added as children of the component. Init
 * subscribes to window and game input events and Deinit removes them. Mouse events select and
 * activate the box and place the caret, key events edit, move, copy, paste and submit, and
 * text-entered events insert characters. Every text change goes through the DisplayedString
 * setter, which redraws the text, moves the caret and collapses the selection onto it. With a
 * controller on Steam, activation can open the gamepad text overlay instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Window;
using SFML.Graphics;
using SFML.System;
using System.Threading;
using System.Windows.Forms;
using Steamworks;

namespace TALBETRA.UI.Components
{
    class InputTextBox : UserInterfaceComponent
    {
        /// <summary>
        /// Backing text. The constructor writes it directly because the DisplayedString setter
        /// calls UpdateText, which needs Text and Caret, and those exist only after Setup.
        /// </summary>
        string _DisplayedString;
        public TextOutlined Text;
        public RectangleShape Back;
        /// <summary>
        /// When its Width is non-zero, CheckIfOver tests the mouse against this rectangle instead
        /// of Back's bounds, in coordinates relative to the component's global position.
        /// </summary>
        public FloatRect CustomHitRect;

        /// <summary>
        /// Caret is a 2-pixel-wide bar. Selection spans the distance between the caret and
        /// SelectPosition.
        /// </summary>
        RectangleShape Caret, Selection;

        /// <summary>
        /// Font and CharacterSize forward to Text. They are also used to build temporary Text
        /// objects that measure prefixes of the string.
        /// </summary>
        Font Font
        {
            get { return Text.Font; }
            set { Text.Font = value; }
        }
        uint CharacterSize
        {
            get { return Text.CharacterSize; }
            set { Text.CharacterSize = value; }
        }
        /// <summary>
        /// Turning this off only detaches Back from the children. The shape is kept, so styles,
        /// overflow checks and hit testing still use it.
        /// </summary>
        public bool Background
        {
            get { return _Background; }
            set
            {
                _Background = value;
                if (!_Background)
                    RemoveChild(Back, false, true);
                else
                    AddChild(Back, true, true);
            }
        }

        public override float Width
        {
            get { return _Width; }
            set
            {
                _Width = value;
            }
        }
        public override float Height
        {
            get { return _Height; }
            set
            {
                _Height = value;
            }
        }

        /// <summary>
        /// Zero means no limit. Otherwise typing, pasting and the gamepad overlay all keep the
        /// string within this many characters.
        /// </summary>
        public int MaxLength = 0;
        public bool RestrictToNumbers = false;
        /// <summary>
        /// When set, typing and pasting are refused if the measured text would be wider than Back
        /// minus 8 pixels.
        /// </summary>
        public bool NeverOverflow = true;
        /// <summary>
        /// When false, OnAdded hides the caret, and mouse clicks or drags do not move it.
        /// </summary>
        public bool Selectable = true;
        public bool CanType = true;
        bool _Background = true;

        /// <summary>
        /// Style applies when idle, StyleOver while Selected and StyleActive while Active.
        /// UpdateStyle picks one in that priority order.
        /// </summary>
        public ShapeStyle Style = new ShapeStyle { TextColour = Color.Black, BackColour = Color.White, BackOutlineColour = Color.Black, BackOutlineThickness = 2 };
        public ShapeStyle StyleOver = new ShapeStyle { TextColour = Color.Black, BackColour = new Color(245, 245, 245), BackOutlineColour = new Color(100, 100, 100), BackOutlineThickness = 3 };
        public ShapeStyle StyleActive = new ShapeStyle { TextColour = Color.Black, BackColour = new Color(220, 220, 220), BackOutlineColour = new Color(100, 100, 100), BackOutlineThickness = 3 };

        float _Width = 0, _Height = 0;
        bool CaretVisible = false;
        /// <summary>
        /// Both are character indices into DisplayedString. The selection is the range between them
        /// and is empty when they are equal.
        /// </summary>
        public int CaretPosition = 0;
        public int SelectPosition = 0;
        /// <summary>
        /// CaretBlinkTime counts down by dt in Update. Each time it reaches zero it is reset to
        /// CaretBlinkRate and the caret's visibility flips.
        /// </summary>
        public float CaretBlinkRate = 0.5f;
        float CaretBlinkTime = 0;
        bool ShiftDown = false;
        bool CtrlDown = false;
        bool LeftMouseDown = false;
        /// <summary>
        /// Set by Focus so that the first key press after a programmatic focus is swallowed. Ctrl
        /// and Shift state is still recorded for it.
        /// </summary>
        bool IgnoreNextKeyEvents = false;
        /// <summary>
        /// Set when the box is activated from the keyboard, so the release of the same Return key
        /// does not submit straight away. While set, Deactivate does nothing.
        /// </summary>
        public bool IgnoreNextReturn = false;

        public bool Active = false;

        public bool AllowGamepadTextInput = true;
        public bool MouseEnabled = true;

        public event EventHandler SubmitPressed;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Deselected;

        public Color CaretColour
        {
            get { return Caret.FillColor; }
            set { Caret.FillColor = value; }
        }
        public Color SelectionColour
        {
            get { return Selection.FillColor; }
            set { Selection.FillColor = value; }
        }

        /// <summary>
        /// Holds the Steam callback only while the gamepad overlay is open.
        /// OnGamepadTextInputDismissed unregisters it and clears it.
        /// </summary>
        Callback<GamepadTextInputDismissed_t> GamepadTextInputDismissed;

        /// <summary>
        /// A width or height of 0 lets Setup size the box from the text and character size. The
        /// arguments array is cloned, so later changes to the caller's array do not reach
        /// Arguments.
        /// </summary>
        public InputTextBox(UserInterface ui, string str, Font font, uint characterSize, float width = 0, float height = 0, object[] arguments = null)
            : base(ui)
        {
            Width = width;
            Height = height;

            _DisplayedString = str;

            if (arguments != null)
                Arguments = (object[])arguments.Clone();

            Setup(font, characterSize);
        }

        /// <summary>
        /// Each subscription here must be matched in Deinit, or the handlers keep running on a
        /// removed component.
        /// </summary>
        public override void Init()
        {
            base.Init();

            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
            Game.MouseMoved += OnMouseMoved;
            Game.Window.KeyPressed += OnKeyPressed;
            Game.Window.KeyReleased += OnKeyReleased;
            Game.Window.TextEntered += OnTextEntered;
            Game.NewWindow += OnNewWindow;
        }
        public override void Deinit()
        {
            base.Deinit();

            Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
            Game.MouseMoved -= OnMouseMoved;
            Game.Window.KeyPressed -= OnKeyPressed;
            Game.Window.KeyReleased -= OnKeyReleased;
            Game.Window.TextEntered -= OnTextEntered;
            Game.NewWindow -= OnNewWindow;
        }

        /// <summary>
        /// Moves the window-level handlers onto a newly created window. MouseMoved is subscribed on
        /// Game rather than on the window, so it is not repeated here.
        /// </summary>
        void OnNewWindow(object sender, EventArgs e)
        {
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
            Game.Window.KeyPressed += OnKeyPressed;
            Game.Window.KeyReleased += OnKeyReleased;
            Game.Window.TextEntered += OnTextEntered;
        }

        /// <summary>
        /// Setup creates the caret fully transparent. Forcing alpha to 0 here keeps it hidden for
        /// non-selectable boxes, and CaretVisible stays false so Update does not blink it.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();

            if (!Selectable)
            {
                CaretVisible = false;
                Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, 0);
            }

            UpdateStyle();
        }

        /// <summary>
        /// The order of steps matters. Height is raised to at least characterSize + 8 before the
        /// text is centred vertically and before Back and Caret take their heights. For example,
        /// with characterSize 20 and height 0, Height becomes 28 and the caret is 24 tall. Back is
        /// Width + 4 wide, starts at x = -4 and is inserted at child index 0. Selection is inserted
        /// at index 1, between Back and the text. Each part is created only if it is still null.
        /// </summary>
        void Setup(Font font, uint characterSize)
        {
            if (Back == null)
                if (Height < characterSize + 8) Height = characterSize + 8;

            if (Text == null)
            {
                Text = new TextOutlined(DisplayedString, font, characterSize);
                Text.Position = new Vector2f(0, (Height - Text.Text.GetGlobalBounds().Height) / 2);
                AddChild(Text, true, true);
            }

            if (Back == null)
            {
                if (Width < Text.Text.GetGlobalBounds().Width) Width = Text.Text.GetGlobalBounds().Width;
                Back = new RectangleShape(new Vector2f(Width + 4, Height));
                Back.Position = new Vector2f(-4, 0);
                AddChildAt(Back, 0, true);
            }
            UpdateStyle();

            if (Caret == null)
            {
                Caret = new RectangleShape(new Vector2f(2, Height - 4));
                Caret.FillColor = new Color(0, 0, 0, 0);
                // The caret starts after the last character.
                CaretPosition = DisplayedString.Length;
                Caret.Position = new Vector2f(0, 2);
                CaretBlinkTime = CaretBlinkRate;
                AddChild(Caret, true, true);
            }

            if (Selection == null)
            {
                Selection = new RectangleShape(new Vector2f(1, Caret.Size.Y));
                Selection.FillColor = new Color(66, 158, 220);
                Selection.Position = new Vector2f(0, 2);
                AddChildAt(Selection, 1, true);
            }

            UpdateText();
        }

        /// <summary>
        /// Selects and activates the box from code. IgnoreNextKeyEvents then drops the next key
        /// press so it cannot edit the text.
        /// </summary>
        public void Focus()
        {
            if (Active)
                return;

            Select();
            Activate();
            IgnoreNextKeyEvents = true;
        }

        /// <summary>
        /// Every text change collapses the selection onto the caret. Callers that change the text
        /// therefore lose any selection.
        /// </summary>
        void UpdateText()
        {
            Text.DisplayedString = DisplayedString;
            UpdateCaret();
            SelectPosition = CaretPosition;
            UpdateSelection();
        }
        /// <summary>
        /// Clamps CaretPosition to 0..Length. It then finds the caret's x by measuring the prefix
        /// before the caret with a temporary Text, scaled by ResScale. At the end of the string it
        /// uses the displayed text's own width. For example, with "hello" and CaretPosition 2, it
        /// measures "he".
        /// </summary>
        void UpdateCaret()
        {
            if (DisplayedString.Length == 0)
                CaretPosition = 0;
            if (CaretPosition > DisplayedString.Length)
                CaretPosition = DisplayedString.Length;

            float x;
            if (CaretPosition != DisplayedString.Length)
            {
                Text text = new Text(DisplayedString.Substring(0, CaretPosition), Font, CharacterSize);
                x = (text.GetGlobalBounds().Width * Text.ResScale);
            }
            else
                x = Text.Text.GetGlobalBounds().Width;

            Caret.Position = new Vector2f(x, Caret.Position.Y);
        }
        /// <summary>
        /// Measures SelectPosition the same way as UpdateCaret. The highlight starts at the smaller
        /// of the two x values and is as wide as their difference. It reads Caret.Position, so
        /// UpdateCaret must run first. SelectPosition is not clamped here.
        /// </summary>
        public void UpdateSelection()
        {
            float x;
            if (SelectPosition != DisplayedString.Length)
            {
                Text text = new Text(DisplayedString.Substring(0, SelectPosition), Font, CharacterSize);
                x = (text.GetGlobalBounds().Width * Text.ResScale);
            }
            else
                x = Text.Text.GetGlobalBounds().Width;

            if (Caret.Position.X < x)
                Selection.Position = new Vector2f(Caret.Position.X, Selection.Position.Y);
            else
                Selection.Position = new Vector2f(x, Selection.Position.Y);
            Selection.Size = new Vector2f(Math.Abs(x - Caret.Position.X), Selection.Size.Y);
        }

        /// <summary>
        /// Text and Back are checked for null, so this method can run at any stage of setup.
        /// </summary>
        public void UpdateStyle()
        {
            if (Active)
            {
                if (Text != null)
                {
                    Text.Color = StyleActive.TextColour;
                }
                if (Back != null)
                {
                    Back.FillColor = StyleActive.BackColour;
                    Back.OutlineColor = StyleActive.BackOutlineColour;
                    Back.OutlineThickness = StyleActive.BackOutlineThickness;
                }
            }
            else if (Selected)
            {
                if (Text != null)
                {
                    Text.Color = StyleOver.TextColour;
                }
                if (Back != null)
                {
                    Back.FillColor = StyleOver.BackColour;
                    Back.OutlineColor = StyleOver.BackOutlineColour;
                    Back.OutlineThickness = StyleOver.BackOutlineThickness;
                }
            }
            else
            {
                if (Text != null)
                {
                    Text.Color = Style.TextColour;
                }
                if (Back != null)
                {
                    Back.FillColor = Style.BackColour;
                    Back.OutlineColor = Style.BackOutlineColour;
                    Back.OutlineThickness = Style.BackOutlineThickness;
                }
            }
        }

        /// <summary>
        /// Blinking only runs while CaretVisible. Keyboard navigation sets the alpha to 255
        /// directly, so the caret shows right after it moves.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (CaretVisible)
            {
                if (CaretBlinkTime <= 0)
                {
                    CaretBlinkTime = CaretBlinkRate;
                    if (Caret.FillColor.A == 0)
                        Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, 255);
                    else
                        Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, 0);
                }
                else
                    CaretBlinkTime -= dt;
            }
        }

        /// <summary>
        /// Returning early when already selected avoids restyling on every mouse move over the box.
        /// </summary>
        public override void Select(int joystickID = -1)
        {
            if (Selected)
                return;

            base.Select(joystickID);
            UpdateStyle();

        }

        /// <summary>
        /// Deactivate applies the style itself, so UpdateStyle is only called here when the box was
        /// not active.
        /// </summary>
        public override void Unselect(int joystickID = -1)
        {
            base.Unselect(joystickID);

            if (Active)
                Deactivate();
            else
                UpdateStyle();
        }

        /// <summary>
        /// base.Activate runs even when the box is already active. Everything after the Active
        /// check happens only on the first activation.
        /// </summary>
        public override void Activate(int joystickID = -1)
        {
            base.Activate(joystickID);

            if (Active)
                return;

            Active = true;

            // Required to avoid deactivation with Return straight away
            if (!Game.TouchedMouseLast && !Game.TouchedJoystickLast)
                IgnoreNextReturn = true;

            // Cleared while editing. In this class, OnMouseMoved then stops selecting on hover,
            // and Deactivate sets it back.
            UI.ComponentsEnabled = false;

            UpdateStyle();

            CaretVisible = true;
            Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, CaretVisible ? (byte)255 : (byte)0);
            // Activation starts with an empty selection at the current caret.
            SelectPosition = CaretPosition;
            UpdateSelection();

            // The overlay opens only if the last input was a joystick, the box allows it and Steam
            // is enabled and running. On success, the result arrives in
            // OnGamepadTextInputDismissed. On failure, a help message is shown in whichever menu
            // exists.
            if (Game.TouchedJoystickLast && AllowGamepadTextInput && TALBETRA.Game.SteamworksEnabled && SteamAPI.IsSteamRunning())
            {
                bool success = SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, Name, (uint)MaxLength, DisplayedString);
                if (success)
                {
                    GamepadTextInputDismissed = Callback<GamepadTextInputDismissed_t>.Create(OnGamepadTextInputDismissed);
                }
                else
                {
                    if (Game.OptionsMenu != null)
                        Game.OptionsMenu.ShowHelp(Language.UI_HELP_BIG_PICTURE_CONTROLLER);
                    else if (Game.MainMenu != null)
                        Game.MainMenu.ShowHelp(Language.UI_HELP_BIG_PICTURE_CONTROLLER);
                }
            }
        }
        /// <summary>
        /// Does nothing while IgnoreNextReturn is set or when not active. Otherwise it reverses
        /// what Activate did: it restores ComponentsEnabled, hides the caret, collapses the
        /// selection, restyles and clears the menu help text.
        /// </summary>
        public void Deactivate()
        {
            if (IgnoreNextReturn)
                return;

            if (!Active)
                return;

            Active = false;
            UI.ComponentsEnabled = true;

            CaretVisible = false;
            Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, CaretVisible ? (byte)255 : (byte)0);
            SelectPosition = CaretPosition;
            UpdateSelection();

            UpdateStyle();

            if (Game.OptionsMenu != null)
                Game.OptionsMenu.ShowHelp("");
            else if (Game.MainMenu != null)
                Game.MainMenu.ShowHelp("");
        }

        /// <summary>
        /// Reads the overlay text with a buffer size of MaxLength + 1. It unregisters the callback,
        /// then deactivates. The text is applied only if RestrictToNumbers is off or every
        /// character is a digit, and TextChanged is then raised with default arguments.
        /// </summary>
        void OnGamepadTextInputDismissed(GamepadTextInputDismissed_t callback)
        {
            string text = DisplayedString;
            SteamUtils.GetEnteredGamepadTextInput(out text, (uint) (MaxLength + 1));

            if (GamepadTextInputDismissed != null)
                GamepadTextInputDismissed.Unregister();
            GamepadTextInputDismissed = null;
            Deactivate();

            if (!RestrictToNumbers || text.All(Char.IsDigit))
            {
                DisplayedString = text;

                if (TextChanged != null)
                    TextChanged(this, new TextChangedEventArgs());
            }
        }

        /// <summary>
        /// Converts the mouse position to local coordinates by subtracting the global position. It
        /// then tests against CustomHitRect or Back's bounds, which include Back's -4 offset. If
        /// Back is null, Over keeps its previous value.
        /// </summary>
        public bool CheckIfOver()
        {
            Vector2f pos = GlobalPosition();
            if (Back != null)
                Over = Utils.PointInBounds(Game.MousePos - new Vector2i((int)pos.X, (int)pos.Y), CustomHitRect.Width != 0 ? CustomHitRect : Back.GetGlobalBounds());
            return Over;
        }

        /// <summary>
        /// Hovering selects only while components are enabled. Leaving unselects only if not
        /// active. Dragging with the left button moves the caret but leaves SelectPosition where
        /// the press put it, which extends the selection.
        /// </summary>
        void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            if (!(Visible && Enabled && Back != null) || !MouseEnabled) return;

            CheckIfOver();
            if (Over)
            {
                if (UI.ComponentsEnabled) Select();
            }
            else
            {
                if (!Active) Unselect();
            }

            if (Active && Selected && LeftMouseDown && Selectable)
            {
                SetCaretPosWithMouse();
                UpdateSelection();
            }
        }
        /// <summary>
        /// Only the left button gets past the guard, so LeftMouseDown is always true from here on.
        /// </summary>
        void OnMouseButtonPressed(object sender, MouseButtonEventArgs e)
        {
            if (!(Visible && Enabled && MouseEnabled) || e.Button != Mouse.Button.Left) return;

            if (e.Button == Mouse.Button.Left)
                LeftMouseDown = true;

            // A click on the box selects and activates it. A click elsewhere clears
            // IgnoreNextReturn so that the Deactivate inside Unselect is not blocked.
            if (Over)
            {
                Select();
                if (LeftMouseDown)
                {
                    Activate();
                }
            }
            else if (!Active || Over == false && LeftMouseDown)
            {
                IgnoreNextReturn = false;
                Unselect();
            }

            // A press inside an active box places the caret and anchors the selection there. Later
            // drags in OnMouseMoved extend it.
            if (Active && Over && LeftMouseDown && Selectable)
            {
                SetCaretPosWithMouse();
                SelectPosition = CaretPosition;
                UpdateSelection();
            }

            // Raised whenever the box ends the click unselected, including clicks elsewhere when
            // it was already unselected.
            if (!Selected && Deselected != null)
                Deselected(this, EventArgs.Empty);
        }

        void OnMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            if (!(Visible && Enabled && MouseEnabled) || e.Button != Mouse.Button.Left) return;

            if (e.Button == Mouse.Button.Left)
                LeftMouseDown = false;
        }

        /// <summary>
        /// Puts the caret before the first character whose horizontal midpoint is right of the
        /// mouse, or at the end if none is. For example, with characters starting at 0, 10 and 20
        /// and the mouse at 12: i = 0 has midpoint 5, and i = 1 has midpoint 15, so the caret goes
        /// to 1. For an empty string the loop does not run and the caret is unchanged.
        /// </summary>
        void SetCaretPosWithMouse()
        {
            int mouseX = Game.MousePos.X - (int)GlobalPosition().X;

            for (uint i = 0; i < DisplayedString.Length; i++)
            {
                int a = (int)Text.FindCharacterPos(i).X;
                int b = (int)Text.FindCharacterPos(i + 1).X;
                if (mouseX < a + (int)((b - a) / 2f))
                {
                    CaretPosition = (int)i;
                    UpdateCaret();
                    break;
                }
                else if (i == DisplayedString.Length - 1)
                {
                    CaretPosition = DisplayedString.Length;
                    UpdateCaret();
                    break;
                }
            }
        }

        /// <summary>
        /// Ctrl and Shift are recorded before the IgnoreNextKeyEvents check, so their state stays
        /// correct even when the key press is swallowed.
        /// </summary>
        void OnKeyPressed(object sender, SFML.Window.KeyEventArgs e)
        {
            if (!(Active && Selected && Visible && Enabled) || !CanType) return;

            if (e.Code == Keyboard.Key.LControl || e.Code == Keyboard.Key.RControl)
                CtrlDown = true;

            if (e.Code == Keyboard.Key.LShift || e.Code == Keyboard.Key.RShift)
                ShiftDown = true;

            if (IgnoreNextKeyEvents)
            {
                IgnoreNextKeyEvents = false;
                return;
            }

            switch(e.Code)
            {
                case Keyboard.Key.BackSpace:
                    // With an empty selection, the character before the caret is removed. The
                    // caret is decremented first so the setter's UpdateCaret sees the new
                    // position. Otherwise the selection is removed, and that path raises no
                    // TextChanged.
                    if (CaretPosition != 0 && CaretPosition == SelectPosition)
                    {
                        CaretPosition--;
                        DisplayedString = DisplayedString.Remove(CaretPosition, 1);
                        if (TextChanged != null)
                            TextChanged(this, new TextChangedEventArgs { Character = "backspace", Unicode = -1 });
                    }
                    else
                        DeleteSelection();
                    break;

                case Keyboard.Key.Delete:
                    // Like Backspace, but removes the character after the caret, which stays in
                    // place.
                    if (CaretPosition != DisplayedString.Length && CaretPosition == SelectPosition)
                    {
                        DisplayedString = DisplayedString.Remove(CaretPosition, 1);
                        if (TextChanged != null)
                            TextChanged(this, new TextChangedEventArgs { Character = "delete", Unicode = -1 });
                    }
                    else
                        DeleteSelection();
                    break;

                case Keyboard.Key.A:
                    if (CtrlDown)
                        SelectAll();
                    break;

                case Keyboard.Key.C:
                    if (CtrlDown)
                    {
                        // The positions are ordered so a selection made leftwards copies the same
                        // text. An empty selection copies an empty string.
                        int start = Math.Min(CaretPosition, SelectPosition);
                        int end = Math.Max(CaretPosition, SelectPosition);
                        SetClipboardText(DisplayedString.Substring(start, end - start));
                    }
                    break;

                case Keyboard.Key.V:
                    if (CtrlDown)
                    {
                        // The selection is removed first so the paste goes in at its start. That
                        // removal stands even if the overflow check below then refuses the paste.
                        DeleteSelection();

                        string newStr = DisplayedString.Insert(CaretPosition, GetClipboardText());
                        // The truncation keeps the front of the combined string. For example, with
                        // MaxLength 5, pasting "xyz" into "abc" at the end gives "abcxyz", cut to
                        // "abcxy".
                        if (MaxLength != 0 && newStr.Length > MaxLength)
                            newStr = newStr.Substring(0, MaxLength);

                        if (NeverOverflow)
                        {
                            Text text = new Text(newStr, Font, CharacterSize);
                            if (text.GetGlobalBounds().Width * Text.ResScale > Back.Size.X - 8)
                                break;
                        }

                        // After a paste the caret goes to the end of the whole string, not just to
                        // the end of the pasted text.
                        CaretPosition = newStr.Length;
                        DisplayedString = newStr;
                        if (TextChanged != null)
                            TextChanged(this, new TextChangedEventArgs());
                    }
                    break;

                case Keyboard.Key.X:
                    if (CtrlDown)
                    {
                        int start = Math.Min(CaretPosition, SelectPosition);
                        int end = Math.Max(CaretPosition, SelectPosition);
                        SetClipboardText(DisplayedString.Substring(start, end - start));
                        DeleteSelection();
                    }
                    break;

                case Keyboard.Key.Left:
                    if (CaretPosition > 0)
                    {
                        // Selection width above 1 is used as the test for a non-empty selection,
                        // since Selection starts 1 pixel wide. Without Shift, Left with a
                        // selection collapses it to its left edge instead of moving.
                        if (!ShiftDown && Selection.Size.X > 1)
                        {
                            if (SelectPosition < CaretPosition)
                                CaretPosition = SelectPosition;
                        }
                        else
                            CaretPosition--;
                        
                        Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, 255);
                        UpdateCaret();
                    }
                    // Without Shift, the anchor follows the caret, so the selection stays empty.
                    // With Shift, the anchor stays put and the selection grows.
                    if (!ShiftDown) SelectPosition = CaretPosition;
                    UpdateSelection();
                    break;

                case Keyboard.Key.Right:
                    if (CaretPosition < DisplayedString.Length)
                    {
                        // Mirrors Left: without Shift, a selection collapses to its right edge.
                        if (!ShiftDown && Selection.Size.X > 1)
                        {
                            if (SelectPosition > CaretPosition)
                                CaretPosition = SelectPosition;
                        }
                        else
                            CaretPosition++;

                        Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, 255);
                        UpdateCaret();
                    }
                    if (!ShiftDown) SelectPosition = CaretPosition;
                    UpdateSelection();
                    break;

                case Keyboard.Key.Home:
                    // Home and End jump to either end. With Shift held they extend the selection
                    // from the existing anchor.
                    CaretPosition = 0;
                    Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, 255);
                    UpdateCaret();
                    if (!ShiftDown) SelectPosition = CaretPosition;
                    UpdateSelection();
                    break;

                case Keyboard.Key.End:
                    CaretPosition = DisplayedString.Length;
                    Caret.FillColor = new Color(Caret.FillColor.R, Caret.FillColor.G, Caret.FillColor.B, 255);
                    UpdateCaret();
                    if (!ShiftDown) SelectPosition = CaretPosition;
                    UpdateSelection();
                    break;

                case Keyboard.Key.Escape:
                    // IgnoreNextReturn is cleared so that the Deactivate inside Unselect actually
                    // runs.
                    IgnoreNextReturn = false;
                    Unselect();

                    if (Deselected != null)
                        Deselected(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Return is handled on release, which lets IgnoreNextReturn swallow the release of the key
        /// that activated the box.
        /// </summary>
        void OnKeyReleased(object sender, SFML.Window.KeyEventArgs e)
        {
            if (!(Active && Selected && Visible && Enabled) || !CanType) return;

            switch (e.Code)
            {
                case Keyboard.Key.LControl:
                case Keyboard.Key.RControl:
                    CtrlDown = false;
                    break;

                case Keyboard.Key.LShift:
                case Keyboard.Key.RShift:
                    ShiftDown = false;
                    break;

                case Keyboard.Key.Return:
                    if (IgnoreNextReturn)
                    {
                        IgnoreNextReturn = false;
                        break;
                    }

                    // Both branches deactivate through Unselect. Unless the mouse was last used
                    // and is off the box, the box is selected again so keyboard navigation keeps
                    // its place.
                    if (Game.NavigatedUIWithMouseLast == true && Over == false)
                        Unselect();
                    else
                    {
                        Unselect();
                        Select();
                    }

                    if (SubmitPressed != null)
                        SubmitPressed(this, EventArgs.Empty);
                    break;

                case Keyboard.Key.LAlt:
                    break;

                case Keyboard.Key.LSystem:
                    break;
            }
        }

        void OnTextEntered(object sender, TextEventArgs e)
        {
            // Holding Ctrl blocks insertion, so Ctrl+A/C/V/X do not also type a letter. The length
            // check counts the text after the selection is replaced. For example, with MaxLength 5
            // and "hello" with 2 characters selected, 5 - 2 = 3 allows one more character.
            if (!(Active && Selected && Visible && Enabled && CanType && !CtrlDown) || (MaxLength != 0 && DisplayedString.Length - SelectionLength() >= MaxLength)) return;

            // Backspace, carriage return and escape arrive here as characters too. They are
            // handled by the key events instead.
            if (e.Unicode[0] == 8 || e.Unicode[0] == 13 || e.Unicode[0] == 27)
                return;

            if (RestrictToNumbers && !Char.IsNumber(e.Unicode,0))
                return;

            // The selection is removed before the overflow test, so typing replaces it.
            DeleteSelection();

            if (NeverOverflow)
            {
                Text test = new Text(DisplayedString + e.Unicode, Font, CharacterSize);
                if (test.GetGlobalBounds().Width * Text.ResScale > Back.Size.X - 8)
                    return;
            }

            // The caret is advanced before the insert, so the setter's UpdateCaret places it after
            // the new character.
            CaretPosition++;
            DisplayedString = DisplayedString.Insert(CaretPosition - 1, e.Unicode);

            if (TextChanged != null)
                TextChanged(this, new TextChangedEventArgs { Character = e.Unicode, Unicode = (int)e.Unicode[0] });
        }

        /// <summary>
        /// Orders the two positions and moves the caret to the start. It then removes the range,
        /// and the setter collapses the selection there. An empty selection removes nothing.
        /// </summary>
        void DeleteSelection()
        {
            int start = Math.Min(CaretPosition, SelectPosition);
            int end = Math.Max(CaretPosition, SelectPosition);
            CaretPosition = start;
            
            DisplayedString = DisplayedString.Remove(start, end - start);
        }
        int SelectionLength()
        {
            return Math.Abs(CaretPosition - SelectPosition);
        }
        /// <summary>
        /// Puts the caret at the start and the anchor at the end. Because of this, Left without
        /// Shift afterwards stays at 0.
        /// </summary>
        public void SelectAll()
        {
            CaretPosition = 0;
            SelectPosition = DisplayedString.Length;
            UpdateCaret();
            UpdateSelection();
        }

        /// <summary>
        /// Every assignment goes through UpdateText, which redraws the text, clamps the caret and
        /// collapses the selection.
        /// </summary>
        public string DisplayedString
        {
            get { return _DisplayedString; }
            set
            {
                _DisplayedString = value;
                UpdateText();
            }
        }

        /// <summary>
        /// The Windows Forms clipboard needs an STA thread, so the call runs on a new STA thread
        /// and the caller blocks on Join. If the clipboard call throws, the exception is caught and
        /// the method returns an empty string.
        /// </summary>
        public static string GetClipboardText()
        {
            string ret = "";
            Exception threadEx = null;
            Thread staThread = new Thread(
                delegate()
                {
                    try
                    {
                        ret = Clipboard.GetText();
                    }
                    catch (Exception ex)
                    {
                        threadEx = ex;
                    }
                });
            staThread.Name = "Get Clipboard Text";
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            staThread.Join();

            return ret;
        }

        /// <summary>
        /// Uses the same STA thread and Join pattern as GetClipboardText. A failing clipboard call
        /// is caught, so it does not reach the caller.
        /// </summary>
        public static void SetClipboardText(string text)
        {
            Exception threadEx = null;
            Thread staThread = new Thread(
                delegate()
                {
                    try
                    {
                        Clipboard.SetText(text);
                    }
                    catch (Exception ex)
                    {
                        threadEx = ex;
                    }
                });
            staThread.Name = "Set Clipboard Text";
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            staThread.Join();
        }
    }

    /// <summary>
    /// Typing sets Character to the entered text and Unicode to its first code. Backspace and
    /// Delete use "backspace" or "delete" with Unicode -1. Paste and the gamepad overlay pass
    /// default values.
    /// </summary>
    public class TextChangedEventArgs : EventArgs
    {
        public string Character;
        public int Unicode;
    }
}
