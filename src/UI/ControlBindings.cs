/*
 * Builds the controls page of the options menu, with one row per entry of Controls showing player
 * PlayerNo's current bindings, either as an InputTextBox or, when ShowControlGraphics is set, as a
 * ControlGraphicList. Row index i is the shared key: GetBindings(i) returns the live list in
 * Game.Config, and Bindings or ControlGraphics hold null at separator rows so their index equals
 * i. StartRecording enters a recording state in which the next released key, joystick button,
 * stick or mouse button is appended to a row's list, and StopRecording restores the UI. Window
 * mouse events, attached in Init and OnNewWindow and detached in Deinit, also drive scrolling.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    internal class ControlBindings : OptionsSubMenu
    {
        public UserInterface ParentUI;

        /// <summary>
        /// Filled only when ShowControlGraphics is false, indexed like Controls with null at
        /// separator rows.
        /// </summary>
        public List<InputTextBox> Bindings = new List<InputTextBox>();
        private List<string> Controls;
        private List<string> ControlsHelp;
        /// <summary>
        /// Filled only when ShowControlGraphics is true, with the same indexing as Bindings;
        /// StartRecording and StopRecording tell the modes apart by whether its Count is non-zero.
        /// </summary>
        public List<ControlGraphicList> ControlGraphics = new List<ControlGraphicList>();

        public bool Recording = false;
        /// <summary>
        /// Row index being recorded in graphics mode, or -1 when none; set by ClickControlGraphic
        /// and reset by StopRecording.
        /// </summary>
        private int RecordingFor = -1;
        /// <summary>
        /// Set when ClickControlGraphic starts recording, so each release handler swallows the
        /// first release afterwards when the UI was not last navigated with the mouse; otherwise
        /// that release would be appended as the new binding.
        /// </summary>
        private bool JustStartedRecording = false;

        /// <summary>
        /// Time since the last counted click, advanced in Update; values under 0.5 count as a
        /// recent click for the double-click start and for the Plus debounce.
        /// </summary>
        private float LastClick = 0;
        private UserInterfaceComponent LastClickSelection = null;

        /// <summary>
        /// Right thumbstick Y, read each Update when XInput is enabled; beyond plus or minus 0.4 it
        /// scrolls the page.
        /// </summary>
        float RightStickPos = 0;

        /// <summary>
        /// Drag-scroll state: set on press and cleared on release; DragLastY is the mouse Y at the
        /// last applied drag step.
        /// </summary>
        bool MouseDown = false;
        float DragLastY;

        /// <summary>
        /// Read by the constructor to choose the row widgets, so changing it afterwards leaves the
        /// rows already built in the other mode.
        /// </summary>
        public bool ShowControlGraphics = true;

        /// <summary>
        /// Zero-based index into Game.Config.PlayerControls, shown to the user as PlayerNo + 1.
        /// </summary>
        public int PlayerNo = 0;
        TextOutlined LabelPlayerNo;
        public Button ChangePlayerRight;
        public Button ChangePlayerLeft;

        public ControlBindings(OptionsMenu optionsMenu, UserInterface parentUI, Vector2f pos) : base(optionsMenu, "controls", pos)
        {
            ParentUI = parentUI;

            // A label's position in this list is the row index passed to GetBindings; the empty
            // entry at index 12 is a separator, which GetBindings maps to null.
            Controls = new List<string>()
            { Language.UI_SET_CONTROLS_MOVEUP, Language.UI_SET_CONTROLS_MOVEDOWN, Language.UI_SET_CONTROLS_MOVELEFT, Language.UI_SET_CONTROLS_MOVERIGHT, Language.UI_SET_CONTROLS_SHOOT,
            Language.UI_SET_CONTROLS_MELEE, Language.UI_SET_CONTROLS_EVADE, Language.UI_SET_CONTROLS_TOGGLE, Language.UI_SET_CONTROLS_RELOAD  , Language.UI_SET_CONTROLS_SELECT_THROWABLE, Language.UI_SET_CONTROLS_PERKSHOP, Language.UI_SET_CONTROLS_BUILD_MODE, ""   ,Language.UI_SET_CONTROLS_ACCEPT, Language.UI_SET_CONTROLS_CANCEL, Language.UI_SET_CONTROLS_MENU,
            Language.UI_SET_CONTROLS_CHAT,Language.UI_SET_CONTROLS_CHAT_SCROLLU, Language.UI_SET_CONTROLS_CHAT_SCROLLD , Language.UI_SET_CONTROLS_ITEM_LEFT, Language.UI_SET_CONTROLS_ITEM_RIGHT, Language.UI_SET_CONTROLS_ITEM_USE, Language.UI_SET_CONTROLS_CURSOR_LOCK
            };
            ControlsHelp = new List<string>() { "", "", "", "", "", "", "", "", "", Language.UI_SET_CONTROLS_PERKSHOP_HELP, "", "", "", "", "", "", "", "", Language.UI_SET_CONTROLS_ITEM, Language.UI_SET_CONTROLS_ITEM, Language.UI_SET_CONTROLS_ITEM, Language.UI_SET_CONTROLS_CURSOR_LOCK_HELP };

            // The "^" is replaced by the one-based player number, e.g. PlayerNo 0 shows 1, and the
            // X position centres the label on Background.X.
            LabelPlayerNo = new TextOutlined(Language.UI_PLAYER_NO.Replace("^", (PlayerNo + 1).ToString()), Fonts.Default, 43, 3, new Vector2f());
            LabelPlayerNo.Position = new Vector2f(Background.X - LabelPlayerNo.GetLocalBounds().Width / 2f, 104);
            LabelPlayerNo.Color = Entities.Player.GetColor(PlayerNo + 1);
            AddChild(LabelPlayerNo, true, true);

            // The arrows sit 30 pixels beyond either edge of the label at its vertical middle; the
            // left arrow reuses the same art, mirrored by ScaleX = -1.
            ChangePlayerRight = ParentUI.AddButton("gui/button/arrow.xml", ButtonAction.ChangePlayerRight, this, new object[] { 2 });
            ChangePlayerRight.Position = new Vector2f(LabelPlayerNo.X + LabelPlayerNo.GetLocalBounds().Width + 30, LabelPlayerNo.Y + LabelPlayerNo.GetLocalBounds().Height / 2 - 1);
            ChangePlayerLeft = ParentUI.AddButton("gui/button/arrow.xml", ButtonAction.ChangePlayerLeft, this, new object[] { 2 });
            ChangePlayerLeft.ScaleX = -1;
            ChangePlayerLeft.Position = new Vector2f(LabelPlayerNo.X - 30, ChangePlayerRight.Y);

            TextOutlined t1 = new TextOutlined(Language.UI_SET_CONTROLS_CONTROL, Fonts.Default, 50);
            t1.Color = new Color(117, 114, 105);
            t1.Position = new Vector2f(80, 180);
            AddChild(t1);

            TextOutlined t2 = new TextOutlined(Language.UI_SET_CONTROLS_BINDINGS, Fonts.Default, 50);
            t2.Color = new Color(117, 114, 105);
            t2.Position = new Vector2f(t1.Position.X + 400, 180);
            AddChild(t2);

            // j counts only real rows, so the dark stripe keeps alternating across the separator:
            // rows 0 to 10 even are striped, row 11 is not, and row 13 (j = 12) is. Meanwhile i
            // keeps advancing the Y position.
            int j = 0;
            for(int i = 0; i < Controls.Count; i++)
            {
                // A separator still adds a null to whichever list this mode fills, keeping that
                // list's index equal to i.
                if(Controls[i] == "")
                {
                    if (!ShowControlGraphics)
                        Bindings.Add(null);
                    else
                        ControlGraphics.Add(null);
                    continue;
                }

                // Rows are 44 pixels apart starting at 240; e.g. row 13 sits at y = 812, which
                // leaves a blank gap where the separator row would be.
                Vector2f pos_ = new Vector2f(80, 240 + i * 44);

                if(j % 2 == 0)
                {
                    RectangleShape rs = new RectangleShape(new Vector2f(Background.Width - 130, 46));
                    rs.Position = pos_ + new Vector2f(-20, -1);
                    rs.FillColor = new Color(0, 0, 0, 50);
                    AddChild(rs);
                }

                j++;

                TextOutlined t = new TextOutlined(Controls[i], Fonts.Default, 34);
                t.Color = new Color(87, 84, 75);
                t.Position = pos_ + new Vector2f(0, 3);

                // Shrinks the label one point at a time until it is narrower than 382, keeping it
                // inside the label column, since the bindings column starts 400 to the right.
                float w = t.GetLocalBounds().Width;
                while (w >= 382)
                {
                    t.CharacterSize -= 1;
                    w = t.GetLocalBounds().Width;
                }

                AddChild(t);

                if (!ShowControlGraphics)
                {
                    // Text mode: the box shows the bindings as text, and CanType is off so new
                    // bindings arrive only through the release handlers, not by typing.
                    var box = new Components.InputTextBox((this.ParentUI == null ? this : ParentUI), Config.ControlsToString(GetBindings(i, PlayerNo)), Fonts.Default, 34, 640, 38);
                    box.Position = t.Position + new Vector2f(400, 0);
                    box.Style = new Components.ShapeStyle() { BackColour = new Color(0, 0, 0, 0), BackOutlineColour = new Color(0, 0, 0, 0) };
                    box.StyleOver = new Components.ShapeStyle() { BackColour = new Color(255, 255, 255, 60), BackOutlineColour = new Color(0, 0, 0, 0) };
                    box.StyleActive = new Components.ShapeStyle() { BackColour = new Color(255, 255, 255, 120), BackOutlineColour = new Color(0, 0, 0, 0) };
                    box.CanType = false;
                    box.Selectable = false;
                    AddChild(box, true, true);
                    Bindings.Add(box);
                    box.Help = ControlsHelp[i];
                }
                else
                {
                    // Graphics mode: the list is built with row index i and filled from the live
                    // binding list for the current player.
                    ControlGraphicList graphicList = new ControlGraphicList(this, i);
                    graphicList.Setup(Game, GetBindings(i, PlayerNo), deleteGraphics: false);
                    graphicList.Position = t.Position + new Vector2f(400, 22);
                    AddChild(graphicList, true, true);
                    ControlGraphics.Add(graphicList);
                }
            }
        }

        public override void Init()
        {
            base.Init();
            // Mouse events come straight from Game.Window, so these three subscriptions must stay
            // paired with the removals in Deinit, or a second Init would attach the handlers
            // twice.
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
        }

        public override void Deinit()
        {
            base.Deinit();
            Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
            Game.Window.MouseWheelScrolled -= OnMouseWheelMoved;
        }

        protected override void OnNewWindow(object sender, EventArgs e)
        {
            // Attaches the same three mouse handlers that Init attaches, this time to Game.Window
            // after the new-window notification.
            base.OnNewWindow(sender, e);
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
        }

        public void UpdateBindings()
        {
            // Reloads every non-separator row from the current PlayerNo's bindings; only one of
            // the two loops finds entries, depending on the mode.
            for (int i = 0; i < Bindings.Count; i++)
            {
                if (Bindings[i] == null)
                    continue;

                Bindings[i].DisplayedString = Config.ControlsToString(GetBindings(i, PlayerNo));
            }
            for (int i = 0; i < ControlGraphics.Count; i++)
            {
                if (ControlGraphics[i] == null)
                    continue;

                ControlGraphics[i].Setup(Game, GetBindings(i, PlayerNo), deleteGraphics: false);
            }
        }

        /// <summary>
        /// Handles element id of row list: id 0 is the row's Plus button and starts recording for
        /// that row, and any other id removes the binding shown by graphic id - 1. Rows outside
        /// ControlGraphics are ignored.
        /// </summary>
        public void ClickControlGraphic(int list, int id)
        {
            if (list <= -1 || list >= ControlGraphics.Count)
                return;

            if (id == 0)
            {
                // Ignored while already recording or while LastClick is under 0.5; e.g. right
                // after a mouse binding is recorded LastClick is 0, so a Plus click in the next
                // 0.5 does nothing.
                if (Recording || LastClick < 0.5f)
                    return;

                StartRecording();
                // Set after StartRecording so that the release which caused this click is not
                // taken as the binding when the UI was navigated without the mouse.
                JustStartedRecording = true;

                RecordingFor = list;
                // Hides and disables the Plus and shows RecordText for this row until
                // StopRecording reverses it.
                ControlGraphics[list].Plus.Visible = false;
                ControlGraphics[list].Plus.MouseEnabled = false;
                ControlGraphics[RecordingFor].RecordText.Visible = true;
            }
            else
            {
                // Any open recording is cancelled before a binding is removed.
                StopRecording();
                if (!Game.NavigatedUIWithMouseLast)
                {
                    // Without mouse navigation, the selection is moved before the button is
                    // removed; the first MoveSelection argument depends on whether that button has
                    // a left neighbour.
                    if (ControlGraphics[list].ControlGraphics[id - 1].Button.ComponentLeft == null)
                        ParentUI.MoveSelection(3, -1);
                    else
                        ParentUI.MoveSelection(2, -1);
                }
                // Graphics sit 1-based behind the Plus, so id 2 removes ControlGraphics[1] and
                // binding entry 1; the graphics and the binding list must stay in the same order
                // for the matching binding to be removed.
                id--;
                ControlGraphics[list].ControlGraphics[id].Parent.RemoveChild(ControlGraphics[list].ControlGraphics[id], false, true);
                ControlGraphics[list].ControlGraphics.RemoveAt(id);
                ControlGraphics[list].SortPositions();

                // GetBindings returns the list held in Game.Config, so RemoveAt edits the
                // configuration directly; ChangesMade is set only when ParentUI is an OptionsMenu.
                if (GetBindings(list, PlayerNo) != null)
                    GetBindings(list, PlayerNo).RemoveAt(id);

                if (ParentUI is OptionsMenu)
                    (ParentUI as OptionsMenu).ChangesMade = true;
            }
        }

        protected override void OnKeyReleased(object sender, KeyEventArgs e)
        {
            // Recording bypasses the ComponentsEnabled check because StartRecording turns
            // ComponentsEnabled off in graphics mode.
            if (!ComponentsEnabled && !Recording)
                return;

            base.OnKeyReleased(sender, e);

            // Swallows the first release after ClickControlGraphic started recording, unless the
            // mouse was the last navigation input, in which case the key is handled normally.
            if (JustStartedRecording)
            {
                JustStartedRecording = false;
                if (!Game.NavigatedUIWithMouseLast)
                    return;
            }

            if (!Recording)
            {
                // Return starts recording; in text mode StartRecording only proceeds when the
                // selection is an InputTextBox.
                if (e.Code == Keyboard.Key.Return) StartRecording();
            }
            else
            {
                // While recording, Escape cancels, Backspace (text mode only) clears every binding
                // of the selected row, and any other key is appended.
                if (e.Code == Keyboard.Key.Escape)
                {
                    StopRecording();
                }
                else if (!ShowControlGraphics && e.Code == Keyboard.Key.BackSpace)
                {
                    GetBindings(Bindings.IndexOf(ParentUI.Selection as InputTextBox), PlayerNo).Clear();
                    (ParentUI.Selection as InputTextBox).DisplayedString = "";
                    StopRecording();
                    if (ParentUI is OptionsMenu)
                        (ParentUI as OptionsMenu).ChangesMade = true;
                }
                else
                {
                    // The row comes from the selected box's index in Bindings in text mode, or
                    // from RecordingFor in graphics mode.
                    int i = 0;
                    InputTextBox box = null;
                    if (!ShowControlGraphics)
                    {
                        box = ParentUI.Selection as InputTextBox;
                        i = Bindings.IndexOf(box);
                    }
                    else
                        i = RecordingFor;

                    List<int> bind = GetBindings(i, PlayerNo);

                    // Nothing is added for a separator or unmapped row (null list), for an unknown
                    // key, or for a key already in the list; recording just ends, so pressing a
                    // bound key again never duplicates it.
                    if (bind == null || e.Code == Keyboard.Key.Unknown || Config.IsControl(e.Code, bind))
                    {
                        StopRecording();
                        return;
                    }
                    // Keys are stored as their Keyboard.Key value cast to int, in the same int
                    // list that also holds joystick and mouse codes.
                    bind.Add((int)e.Code);
                    if (!ShowControlGraphics)
                        box.DisplayedString = Config.ControlsToString(bind);
                    else
                        ControlGraphics[RecordingFor].Setup(Game, bind, deleteGraphics: false);
                    StopRecording();
                    if (ParentUI is OptionsMenu)
                        (ParentUI as OptionsMenu).ChangesMade = true;
                }
            }
        }

        /// <summary>
        /// Follows the key path without Escape or Backspace handling: after the same swallow, null
        /// and duplicate checks, e.InputCode is appended to the row's list.
        /// </summary>
        protected override void OnJoystickButtonReleased(object sender, Controller.JoyButtonEventArgs e = null)
        {
            if (!ComponentsEnabled && !Recording)
                return;

            base.OnJoystickButtonReleased(sender, e);

            if (JustStartedRecording)
            {
                JustStartedRecording = false;
                if (!Game.NavigatedUIWithMouseLast)
                    return;
            }

            InputTextBox box = ParentUI.Selection as InputTextBox;

            int i = 0;
            if (!ShowControlGraphics)
                i = Bindings.IndexOf(box);
            else
                i = RecordingFor;

            List<int> bind = GetBindings(i, PlayerNo);

            if (bind == null || Config.IsControl(e.InputCode, bind))
            {
                StopRecording();
                return;
            }

            bind.Add(e.InputCode);
            if (!ShowControlGraphics)
                box.DisplayedString = Config.ControlsToString(bind);
            else
                ControlGraphics[RecordingFor].Setup(Game, bind, deleteGraphics: false);
            StopRecording();
            if (ParentUI is OptionsMenu)
                (ParentUI as OptionsMenu).ChangesMade = true;
        }

        /// <summary>
        /// The base class sees every axis change, but only a change out of the down state (e.Down
        /// false) reaches the checks below, so a stick push is bound when it is let go.
        /// </summary>
        protected override void OnJoystickDownStateChange(object sender, Controller.JoyAxisDownStateChangeEventArgs e = null)
        {
            base.OnJoystickDownStateChange(sender, e);
            if (e.Down)
                return;

            if (!ComponentsEnabled && !Recording)
                return;

            if (JustStartedRecording)
            {
                JustStartedRecording = false;
                if (!Game.NavigatedUIWithMouseLast)
                    return;
            }

            InputTextBox box = ParentUI.Selection as InputTextBox;

            int i = 0;
            if (!ShowControlGraphics)
                i = Bindings.IndexOf(box);
            else
                i = RecordingFor;

            List<int> bind = GetBindings(i, PlayerNo);

            if (bind == null || Config.IsControl(e.InputCode, bind))
            {
                StopRecording();
                return;
            }

            bind.Add(e.InputCode);
            if (!ShowControlGraphics)
                box.DisplayedString = Config.ControlsToString(bind);
            else
                ControlGraphics[RecordingFor].Setup(Game, bind, deleteGraphics: false);
            StopRecording();
            if (ParentUI is OptionsMenu)
                (ParentUI as OptionsMenu).ChangesMade = true;
        }

        private void OnMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            // Cleared before any early return, so a drag always ends on release.
            MouseDown = false;

            if (!ComponentsEnabled && !Recording)
                return;
            
            // Text mode when not recording: two left releases within 0.5 on the same selection
            // start recording, e.g. a second release at LastClick 0.3 with an unchanged Selection.
            // Every left release then restarts the timer and remembers the selection.
            if(!Recording && !ShowControlGraphics)
            {
                if (e.Button != Mouse.Button.Left)
                    return;

                if (LastClick < 0.5f && !Recording && LastClickSelection == ParentUI.Selection)
                {
                    StartRecording();
                }

                LastClick = 0;
                LastClickSelection = ParentUI.Selection;
            }
            else
            {
                if (!Recording)
                    return;

                // In text mode, a release that is not over the selected box cancels recording
                // instead of binding that button.
                if(!ShowControlGraphics && (ParentUI.Selection == null || !(ParentUI.Selection.Over) || !(ParentUI.Selection as InputTextBox).CheckIfOver()))
                {
                    StopRecording();
                    return;
                }

                InputTextBox box = ParentUI.Selection as InputTextBox;
                int i = 0;

                if (!ShowControlGraphics)
                    i = Bindings.IndexOf(box);
                else
                    i = RecordingFor;

                List<int> bind = GetBindings(i, PlayerNo);

                // The timer is reset here as well, so the release that ended recording counts as a
                // fresh click for the 0.5 checks.
                if (bind == null || Config.IsControl(e.Button, bind))
                {
                    StopRecording();
                    LastClick = 0;
                    return;
                }
                // Mouse buttons are stored offset by 150 from their Mouse.Button value, so Left
                // (0) is stored as 150 and Right (1) as 151; Config.IsControl above receives the
                // unoffset button.
                bind.Add((int)e.Button + 150);
                if (!ShowControlGraphics)
                    box.DisplayedString = Config.ControlsToString(bind);
                else
                    ControlGraphics[RecordingFor].Setup(Game, bind, deleteGraphics: false);
                StopRecording();
                if (ParentUI is OptionsMenu)
                    (ParentUI as OptionsMenu).ChangesMade = true;
                LastClick = 0;
            }
        }

        private void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e)
        {
            if (!ComponentsEnabled)
                return;

            // Each wheel notch (Delta 1) moves the page 20 units, and the sign of Delta gives the
            // direction.
            Scroll(e.Delta * 20);
        }

        /// <summary>
        /// Clamps PosDestination.Y to the range -180 to 150; e.g. from -170 an amount of -20 would
        /// reach -190, so Y is set to -180.
        /// </summary>
        public void Scroll(float amount)
        {
            if (PosDestination.Y + amount <= -180)
                PosDestination.Y = -180;
            else if (PosDestination.Y + amount >= 150)
                PosDestination.Y = 150;
            else
                PosDestination.Y += amount;
        }

        protected override void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            base.OnMouseMoved(sender, e);

            // Drag scrolling: the page follows the mouse by its Y change since the last step, so a
            // 30 pixel drag downward scrolls by +30.
            if (MouseDown && ComponentsEnabled)
            {
                Scroll(Game.MousePos.Y - DragLastY);
                DragLastY = Game.MousePos.Y;
            }
        }

        protected void OnMouseButtonPressed(object sender, MouseButtonEventArgs e = null)
        {
            // DragLastY is taken only on the first press, so further presses during a drag do not
            // reset the reference point.
            if (!MouseDown)
                DragLastY = Game.MousePos.Y;
            MouseDown = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (!ComponentsEnabled)
                return;

            // Stops adding once the timer reaches 1, since only the 0.5 threshold is ever read.
            if (LastClick < 1)
                LastClick += dt;

            // Reads MainPlayerJoystickID's right stick with a circular dead zone; when XInput is
            // disabled, RightStickPos keeps its last value.
            if (Game.Config.XInputDotNetEnabled)
                RightStickPos = XInputDotNetPure.GamePad.GetState((XInputDotNetPure.PlayerIndex)MainPlayerJoystickID, XInputDotNetPure.GamePadDeadZone.Circular).ThumbSticks.Right.Y;

            // Past plus or minus 0.4 the page scrolls 400 * dt per update; pushing the stick up
            // gives a positive amount.
            if (RightStickPos > 0.4f)
                Scroll(400 * dt);
            else if (RightStickPos < -0.4f)
                Scroll(-(400 * dt));
        }

        /// <summary>
        /// Graphics mode (ControlGraphics not empty) only locks input, disabling both this page and
        /// ParentUI. Text mode also needs an InputTextBox selection and InDefaultPos() false; it
        /// leaves this page enabled and brightens the box's active background to alpha 200.
        /// </summary>
        public void StartRecording()
        {
            if (Recording)
                return;

            if (ControlGraphics.Count != 0)
            {
                Recording = true;
                ParentUI.ComponentsEnabled = false;
                ComponentsEnabled = false;
            }
            else if (ParentUI.Selection == null || !(ParentUI.Selection is InputTextBox))
                return;
            else if (InDefaultPos())
                return;
            else
            {
                Recording = true;
                ParentUI.ComponentsEnabled = false;

                (ParentUI.Selection as InputTextBox).StyleActive.BackColour = new Color(255, 255, 255, 200);
                (ParentUI.Selection as InputTextBox).UpdateStyle();
            }
        }

        /// <summary>
        /// Undoes StartRecording in either mode: restores the recording row's Plus and hides its
        /// RecordText, clears RecordingFor, re-enables this page and ParentUI, and sets the
        /// selected box's active alpha back to 120. Does nothing when not recording.
        /// </summary>
        public void StopRecording()
        {
            if (!Recording)
                return;

            if (ControlGraphics.Count != 0 && RecordingFor != -1)
            {
                ControlGraphics[RecordingFor].Plus.Visible = true;
                ControlGraphics[RecordingFor].Plus.MouseEnabled = true;
                ControlGraphics[RecordingFor].RecordText.Visible = false;
            }

            Recording = false;
            RecordingFor = -1;
            ParentUI.ComponentsEnabled = true;
            ComponentsEnabled = true;
            if (ParentUI.Selection != null && ParentUI.Selection is InputTextBox)
            {
                (ParentUI.Selection as InputTextBox).StyleActive.BackColour = new Color(255, 255, 255, 120);
                (ParentUI.Selection as InputTextBox).UpdateStyle();
            }
        }

        /// <summary>
        /// Maps a row index to that player's binding list in Game.Config.PlayerControls and returns
        /// the live list, so the callers' Add, RemoveAt and Clear change the configuration. Index
        /// 12 (the separator) and any index outside 0 to 22, such as -1, return null, which the
        /// handlers treat as nothing to record.
        /// </summary>
        private List<int> GetBindings(int i, int playerNo = 0)
        {
            switch (i)
            {
                case 0:
                    return Game.Config.PlayerControls[playerNo].Control_MoveUp;
                case 1:
                    return Game.Config.PlayerControls[playerNo].Control_MoveDown;
                case 2:
                    return Game.Config.PlayerControls[playerNo].Control_MoveLeft;
                case 3:
                    return Game.Config.PlayerControls[playerNo].Control_MoveRight;
                case 4:
                    return Game.Config.PlayerControls[playerNo].Control_Shoot;
                case 5:
                    return Game.Config.PlayerControls[playerNo].Control_Attack;
                case 6:
                    return Game.Config.PlayerControls[playerNo].Control_Evade;
                case 7:
                    return Game.Config.PlayerControls[playerNo].Control_ToggleWeapon;
                case 8:
                    return Game.Config.PlayerControls[playerNo].Control_Reload;
                case 9:
                    return Game.Config.PlayerControls[playerNo].Control_Select_Throwable;
                case 10:
                    return Game.Config.PlayerControls[playerNo].Control_PerkShop;
                case 11:
                    return Game.Config.PlayerControls[playerNo].Control_BuildMode;

                case 13:
                    return Game.Config.PlayerControls[playerNo].Control_AcceptUse;
                case 14:
                    return Game.Config.PlayerControls[playerNo].Control_Cancel;
                case 15:
                    return Game.Config.PlayerControls[playerNo].Control_Menu;
                case 16:
                    return Game.Config.PlayerControls[playerNo].Control_Chat;
                case 17:
                    return Game.Config.PlayerControls[playerNo].Control_ChatPageUp;
                case 18:
                    return Game.Config.PlayerControls[playerNo].Control_ChatPageDown;
                case 19:
                    return Game.Config.PlayerControls[playerNo].Control_ItemLeft;
                case 20:
                    return Game.Config.PlayerControls[playerNo].Control_ItemRight;
                case 21:
                    return Game.Config.PlayerControls[playerNo].Control_ItemUse;
                case 22:
                    return Game.Config.PlayerControls[playerNo].Control_ToggleCursorLock;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Refreshes the label's text, centring and colour for the current PlayerNo, then reloads
        /// every row from that player's bindings, so it must run after PlayerNo changes.
        /// </summary>
        public void OnChangePlayer()
        {
            LabelPlayerNo.DisplayedString = Language.UI_PLAYER_NO.Replace("^", (PlayerNo + 1).ToString());
            LabelPlayerNo.Position = new Vector2f(Background.X - LabelPlayerNo.GetLocalBounds().Width / 2f, 104);
            LabelPlayerNo.Color = Entities.Player.GetColor(PlayerNo + 1);
            UpdateBindings();
        }
    }
}
