/*
 * Turns keyboard, joystick and mouse input into menu navigation, selection and activation for a
 * set of UI components, and draws nothing itself until a subclass overrides SetupGraphics. Init
 * subscribes the key, joystick, mouse and window events, and each handler funnels into
 * OnControlUsed. OnControlUsed resolves the input to a player and a direction or action, then
 * either activates the Selection or calls MoveSelection. MoveSelection walks NavGrid when one is
 * set and otherwise asks the selected component for its neighbour. Update ticks every component
 * and, for the main player's joystick only, repeats a held stick direction. Deinit must undo
 * Init's subscriptions; OnRemoved calls it.
 */
using System.Collections.Generic;
using System;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    /// <summary>
    /// Holds a list of components and the navigation state shared by the input handlers, the
    /// per-frame Update and MoveSelection.
    /// </summary>
    class UserInterface : DisplayObject
    {
        public Game Game;
        /// <summary>
        /// Only input that GetPlayerNo resolves to this player number gets past the first check in
        /// OnControlUsed and MoveSelection.
        /// </summary>
        public int MainPlayerNo = 0;
        /// <summary>
        /// Filled from MainPlayerNo in Init. A value of -1 makes the joystick handlers accept input
        /// from any joystick.
        /// </summary>
        public int MainPlayerJoystickID = 0;
        /// <summary>
        /// When false, control presses are dropped in OnControlUsed but releases are still handled,
        /// and the focused InputTextBox gets Tab and up/down handling.
        /// </summary>
        public bool ComponentsEnabled = true;
        public bool CapturingKeyboard = false;
        /// <summary>
        /// Indexed [row, column], so lookups read NavGrid[pos.Y, pos.X]. A component may fill
        /// several cells; empty cells are null and are skipped while moving.
        /// </summary>
        public UserInterfaceComponent[,] NavGrid;
        /// <summary>
        /// The (x, y) cell the grid cursor is on. MoveSelection takes it back from the selected
        /// component when the two no longer match.
        /// </summary>
        public Vector2i NavGridPos;
        protected Vector2i NavGridPosDefault;
        /// <summary>
        /// When set and components are enabled, releasing the menu or cancel control calls
        /// Close(true).
        /// </summary>
        public bool CloseOnEsc = false;
        /// <summary>
        /// When false, stick movement is ignored entirely, so there is no emulated arrow press and
        /// no hold-to-repeat.
        /// </summary>
        protected bool ControllerEmulateArrowKeys = true;
        protected bool ArrowKeyNavigation = true;
        /// <summary>
        /// Set by any mouse move and cleared by a direction press. While set, the accept control
        /// does nothing for main player 0.
        /// </summary>
        public bool NavigatedWithMouseLast = false;
        /// <summary>
        /// Set on the UI that MoveSelection moved into from another UI. This lets the same arrow
        /// press, when it reaches this UI's handler, be swallowed instead of moving the selection a
        /// second time.
        /// </summary>
        public bool JustNavigatedToThisUI = false;
        /// <summary>
        /// 0 up, 1 down, 2 left, 3 right, -1 centred; this is the same numbering MoveSelection uses
        /// for dir.
        /// </summary>
        public int JoystickCurrentDir = -1;
        /// <summary>
        /// With JoystickHoldCounter, this drives the auto-repeat in Update: the first repeat comes
        /// after a 0.40 s delay and later ones every 0.08 s.
        /// </summary>
        public bool JostickHoldingDir = false;
        public float JoystickHoldCounter = 0.0f;

        public event EventHandler Closed;
        public List<UserInterfaceComponent> Components = new List<UserInterfaceComponent>();
        /// <summary>
        /// Loop index used by both Update and OverControl.
        /// </summary>
        int ComponentsIndex = 0;

        public UserInterfaceComponent SelectionDefault = null; //for arrow key navigation (if null, don't navigate with them)
        public UserInterfaceComponent Selection = null;
        public UserInterfaceComponent SelectionLast = null;

        // ------------------------------------------------------------------------------------
        public UserInterface(Game game)
        {
            // Init runs before SetupGraphics so the events and the main player's joystick are set
            // up before any graphics are built. Both are virtual, so subclass overrides run here
            // before the subclass constructor body has run.
            Game = game;
            Init();
            SetupGraphics(false);
            // The default control is highlighted at once only when the last UI navigation was not
            // by mouse, or a joystick was touched last.
            if (!Game.NavigatedUIWithMouseLast || Game.TouchedJoystickLast)
                if (SelectionDefault != null)
                    SelectionDefault.Select();
        }

        // ------------------------------------------------------------------------------------
        public virtual void Init()
        {
            // Registers with the game's UI update list, which Deinit removes it from again.
            Game.AddToUIUpdateList(this);
            // Must run after Game.Players is populated; when there is no such player, this gives
            // -1 and the UI accepts every joystick.
            MainPlayerJoystickID = GetJoystickID(MainPlayerNo);
            Game.Window.KeyPressed += OnKeyPressed;
            Game.Window.KeyReleased += OnKeyReleased;
            Game.Controller.JoystickButtonPressed += OnJoystickButtonPressed;
            Game.Controller.JoystickButtonReleased += OnJoystickButtonReleased;
            Game.Controller.JoystickMoved += OnJoystickMoved;
            Game.Controller.JoystickAxisDownStateChange += OnJoystickDownStateChange;
            Game.MouseMoved += OnMouseMoved;
            // NewWindow is handled so that key handlers can be attached to the window that
            // replaces the old one.
            Game.NewWindow += OnNewWindow;
        }

        // ------------------------------------------------------------------------------------
        public virtual void SetupGraphics(bool recreated)
        {
        }

        // ------------------------------------------------------------------------------------
        public virtual void Deinit()
        {
            // Undoes everything Init did, then tears down each component. Components are
            // deinitialised and cleared under the same lock Update uses, so an update cannot walk
            // the list while it is being emptied.
            Game.RemoveFromUIUpdateList(this);
            DeinitControlEventListeners();
            Game.MouseMoved -= OnMouseMoved;
            Game.NewWindow -= OnNewWindow;

            lock (Components)
            {
                for (int c = 0; c < Components.Count; c++)
                    Components[c].Deinit();
                Components.Clear();
            }
        }

        // ------------------------------------------------------------------------------------
        protected void DeinitControlEventListeners()
        {
            // Only key events are re-subscribed in OnNewWindow, so after a window change these
            // removals act on whatever Game.Window is current.
            Game.Window.KeyPressed -= OnKeyPressed;
            Game.Window.KeyReleased -= OnKeyReleased;
            Game.Controller.JoystickButtonPressed -= OnJoystickButtonPressed;
            Game.Controller.JoystickButtonReleased -= OnJoystickButtonReleased;
            Game.Controller.JoystickMoved -= OnJoystickMoved;
            Game.Controller.JoystickAxisDownStateChange -= OnJoystickDownStateChange;
        }

        // ------------------------------------------------------------------------------------
        public override void OnRemoved()
        {
            base.OnRemoved();
            // Runs after the base removal logic, so taking the UI off the display also detaches
            // all its input handlers.
            Deinit();
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnNewWindow(object sender, EventArgs e)
        {
            // Only keyboard events belong to the window; joystick and mouse subscriptions are left
            // alone. SetupGraphics(true) then lets a subclass rebuild its graphics for the new
            // window.
            Game.Window.KeyPressed += OnKeyPressed;
            Game.Window.KeyReleased += OnKeyReleased;
            SetupGraphics(true);
        }

        // ------------------------------------------------------------------------------------
        public virtual void Update(float dt)
        {
            // Clears the cross-UI flag each frame, so a flag left over from an earlier move cannot
            // swallow an unrelated later press.
            if (JustNavigatedToThisUI)
                JustNavigatedToThisUI = false;

            // Update may be ticked while components are added or removed elsewhere, so the loop
            // holds the list lock; null entries are skipped.
            lock (Components)
            {
                for (ComponentsIndex = 0; ComponentsIndex < Components.Count; ComponentsIndex++)
                    Components[ComponentsIndex]?.Update(dt);
            }

            // Hold-to-repeat: the counter starts at 0.40 and drops by dt each frame. With dt of
            // 0.016, a repeat fires roughly 25 frames later, and after that the counter is reset
            // to 0.08 for about one repeat every 5 frames.
            if (JostickHoldingDir)
            {
                if (JoystickHoldCounter <= dt)
                {
                    // Repeats are sent as arrow keys but tagged with MainPlayerJoystickID, so
                    // GetPlayerNo still maps them to the main player.
                    if (JoystickCurrentDir == 3)
                        OnControlUsed(Keyboard.Key.Right, true, MainPlayerJoystickID);
                    else if (JoystickCurrentDir == 2)
                        OnControlUsed(Keyboard.Key.Left, true, MainPlayerJoystickID);
                    else if (JoystickCurrentDir == 0)
                        OnControlUsed(Keyboard.Key.Up, true, MainPlayerJoystickID);
                    else if (JoystickCurrentDir == 1)
                        OnControlUsed(Keyboard.Key.Down, true, MainPlayerJoystickID);
                    JoystickHoldCounter = 0.08f;
                }
                else
                    JoystickHoldCounter -= dt;
            }
        }

        // ------------------------------------------------------------------------------------
        public virtual void Close(bool esc = false)
        {
            // OnControlUsed passes esc as true when closing through the menu or cancel control;
            // the base class only raises Closed.
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnKeyPressed(object sender, KeyEventArgs e)
        {
            // Keyboard input carries no joystick id, so OnControlUsed treats it as -1, which
            // GetPlayerNo maps to player 0.
            OnControlUsed(e.Code, true);
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnKeyReleased(object sender, KeyEventArgs e)
        {
            OnControlUsed(e.Code, false);
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnJoystickButtonPressed(object sender, Controller.JoyButtonEventArgs e = null)
        {
            // Buttons from other players' joysticks are dropped unless MainPlayerJoystickID is -1.
            if (e.JoystickId == MainPlayerJoystickID || MainPlayerJoystickID == -1)
                OnControlUsed(e.InputCode, true, e.JoystickId);
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnJoystickButtonReleased(object sender, Controller.JoyButtonEventArgs e = null)
        {
            if (e.JoystickId == MainPlayerJoystickID || MainPlayerJoystickID == -1)
                OnControlUsed(e.InputCode, false, e.JoystickId);
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnJoystickMoved(object sender, Controller.JoyMoveEventArgs e = null)
        {
            // Leaves early when emulation is off, or when the event comes from another joystick
            // while the UI is bound to a specific one.
            if (!ControllerEmulateArrowKeys || (MainPlayerJoystickID != e.JoystickId && !(MainPlayerJoystickID == -1)))
                return;

            // The direction before this event, compared below to tell a new push from a stick
            // still held in the same direction.
            int tempDir = JoystickCurrentDir;
            if (e.Axis == Controller.Axis.LeftStickX)
            {
                // A stick position past ±0.75 counts as a press, and only a position of exactly
                // 0.0 resets the direction. For example, X at -0.8 sends the code OnControlUsed
                // treats as Left; X at -0.9 sends nothing new; X at 0.4 changes nothing.
                if (e.Position <= -0.75f && JoystickCurrentDir != 2)
                {
                    OnControlUsed(220, true, e.JoystickId);
                    JoystickCurrentDir = 2;
                }
                else if (e.Position >= 0.75f && JoystickCurrentDir != 3)
                {
                    OnControlUsed(221, true, e.JoystickId);
                    JoystickCurrentDir = 3;
                }
                else if (e.Position == 0.0f && (JoystickCurrentDir == 2 || JoystickCurrentDir == 3))
                    JoystickCurrentDir = -1;
            }
            else if (e.Axis == Controller.Axis.LeftStickY)
            {
                // Negative Y is treated as down (dir 1), and the code sent here is the one
                // OnControlUsed matches with Keyboard.Key.Down.
                if (e.Position <= -0.75f && JoystickCurrentDir != 1)
                {
                    OnControlUsed(219, true, e.JoystickId);
                    JoystickCurrentDir = 1;
                }
                else if (e.Position >= 0.75f && JoystickCurrentDir != 0)
                {
                    OnControlUsed(218, true, e.JoystickId);
                    JoystickCurrentDir = 0;
                }
                else if (e.Position == 0.0f && (JoystickCurrentDir == 0 || JoystickCurrentDir == 1))
                    JoystickCurrentDir = -1;
            }

            // Hold tracking runs only for the bound joystick, so with MainPlayerJoystickID at -1
            // no auto-repeat happens.
            if (e.JoystickId == MainPlayerJoystickID)
            {
                // The first push changes the direction and so clears the hold. A later event in
                // the same non-zero direction starts the 0.40 s delay once; further such events
                // return so they don't restart the delay.
                if (tempDir != -1 && tempDir == JoystickCurrentDir && e.Position != 0.0f)
                {
                    if (JostickHoldingDir)
                        return;
                    JostickHoldingDir = true;
                    JoystickHoldCounter = 0.40f;
                }
                else
                    JostickHoldingDir = false;
            }
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnJoystickDownStateChange(object sender, Controller.JoyAxisDownStateChangeEventArgs e = null)
        {
            // Axes reported as digital down/up changes are forwarded like buttons, with the same
            // player filter.
            if (e.JoystickId == MainPlayerJoystickID || MainPlayerJoystickID == -1)
                OnControlUsed(e.InputCode, e.Down, e.JoystickId);
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            NavigatedWithMouseLast = true;
        }

        // ------------------------------------------------------------------------------------
        public int GetPlayerNo(int joystickID)
        {
            // Keyboard (-1) and single-player games always give player 0, and so does an unmatched
            // joystick. For example, with player joystick ids [3, 5], id 5 gives 1 and id 7 gives
            // 0.
            if (joystickID == -1 || Game.Players.Count <= 1)
                return 0;
            for (int p = 0; p < Game.Players.Count; p++)
            {
                if (Game.Players[p].JoystickId == joystickID)
                    return p;
            }
            return 0;
        }

        // ------------------------------------------------------------------------------------
        public int GetJoystickID(int playerNo)
        {
            // Gives -1 for an out-of-range index or a null player; Init then treats that as
            // "accept any joystick".
            if (playerNo <= -1 || playerNo >= Game.Players.Count || Game.Players.Count == 0 || Game.Players[playerNo] == null)
                return -1;
            return Game.Players[playerNo].JoystickId;
        }

        // ------------------------------------------------------------------------------------
        protected virtual void OnControlUsed(object key, bool value, int joystickID = -1)
        {
            // Keyboard input maps to player 0, so a UI whose MainPlayerNo is not 0 ignores the
            // keyboard except for auto-repeats, which carry a joystick id.
            int playerNo = GetPlayerNo(joystickID);
            if (playerNo != MainPlayerNo)
                return;

            // DropDownList - keyboard navigation
            if (Selection is DropDownList)
                (Selection as DropDownList).OnControlUsed(key, value);

            // TextBox
            if (Selection is InputTextBox && !ComponentsEnabled)
            {
                // On Tab release, moves to the InputTextBox below. Activate, IgnoreNextReturn and
                // SelectAll act on whatever Selection holds after Select returns.
                if (!value && (Keyboard.Key)key == SFML.Window.Keyboard.Key.Tab)
                {
                    // Move to next textbox
                    if (Selection.ComponentDown != null && Selection.ComponentDown is InputTextBox)
                    {
                        Selection.ComponentDown.Select();
                        Selection.Activate();
                        (Selection as InputTextBox).IgnoreNextReturn = false;
                        (Selection as InputTextBox).SelectAll();
                        return;
                    }
                }
                // An up or down input, as a key or the matching joystick code, deactivates the
                // text box, but only when it has neighbours both above and below. This runs on
                // press and on release.
                if (Selection.ComponentDown != null && Selection.ComponentUp != null && (key.Equals(219) || (Keyboard.Key)key == Keyboard.Key.Down || key.Equals(218) || (Keyboard.Key)key == Keyboard.Key.Up))
                {
                    // Deactivate textbox
                    (Selection as InputTextBox).Deactivate();
                }
            }

            // Presses stop here while components are disabled; releases continue so they can still
            // close or deactivate things.
            if (!ComponentsEnabled && value)
                return;

            if (!ArrowKeyNavigation)
                return;

            // Ignore arrow keys just moved to this menu
            if (JustNavigatedToThisUI)
            {
                // Swallows the arrow that just moved focus into this UI from another one; see
                // MoveSelection.
                JustNavigatedToThisUI = false;
                return;
            }

            // Arrow, dpad, left stick keys
            if (value)
            {
                // Each direction matches the player's configured move control, the matching
                // joystick code, or the arrow key. The first match wins, in the order up, down,
                // left, right.
                int dir = -1;
                if (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_MoveUp) || key.Equals(218) || (Keyboard.Key)key == Keyboard.Key.Up)
                    dir = 0;
                else if (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_MoveDown) || key.Equals(219) || (Keyboard.Key)key == Keyboard.Key.Down)
                    dir = 1;
                else if (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_MoveLeft) || key.Equals(220) || (Keyboard.Key)key == Keyboard.Key.Left)
                    dir = 2;
                else if (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_MoveRight) || key.Equals(221) || (Keyboard.Key)key == Keyboard.Key.Right)
                    dir = 3;
                if (dir != -1)
                {
                    // A direction press means keyboard or pad navigation, so the mouse-last flag
                    // is cleared here.
                    NavigatedWithMouseLast = false;
                    // With nothing selected, the first direction press only selects the default
                    // control and puts the grid cursor at its default cell. It falls through to
                    // MoveSelection only when the default ended up selected but disabled, so the
                    // selection steps off it.
                    if ((Game.Players.Count <= 1 || Game.Multiplayer || playerNo == MainPlayerNo) && Selection == null && SelectionDefault != null && SelectionDefaultOnlyIf())
                    {
                        // Select the SelectionDefault
                        SelectionDefault.Select(joystickID);
                        if (NavGrid != null)
                            NavGridPos = NavGridPosDefault;
                        if (Selection == null || Selection.Enabled)
                            return;
                    }

                    // Move to adjacent control
                    if (Selection == null)
                        return;
                    // Everything after this runs only on release.
                    MoveSelection(dir, joystickID);
                }
            }
            // Key release
            else
            {
                // TextBox
                if (Selection is InputTextBox && (Selection as InputTextBox).Active && !(key is Keyboard.Key) && joystickID != -1 && (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_Cancel) || Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_AcceptUse)))
                {
                    (Selection as InputTextBox).Deactivate();
                }

                // Slider
                else if (Selection is Slider && (Selection as Slider).Active && !(key is Keyboard.Key) && joystickID != -1 && (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_Cancel) || Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_AcceptUse)))
                {
                    (Selection as Slider).Activate(joystickID);
                }

                // Close menu if escape or triangle
                else if (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_Menu) || Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_Cancel))
                {
                    // Menu and cancel are checked after the active text box and slider cases, so
                    // those release their focus first instead of closing the menu.
                    if (CloseOnEsc && ComponentsEnabled)
                        Close(true);
                }

                // Activate - return, space, joystick accept
                else if (Config.IsControl(key, Game.Config.PlayerControls[playerNo].Control_AcceptUse))
                {
                    // For main player 0, accept does nothing after a mouse move, until a direction
                    // press clears NavigatedWithMouseLast.
                    if (MainPlayerNo != 0 || !NavigatedWithMouseLast)
                    {
                        if (Selection != null && Selection.Enabled)
                            Selection.Activate(joystickID);
                    }
                }
            }
        }

        // ------------------------------------------------------------------------------------
        public void MoveSelection(int dir, int joystickID = -1)
        {
            // Can be called directly, so it repeats the player check. It returns when nothing is
            // selected.
            int playerNo = GetPlayerNo(joystickID);
            if (playerNo != MainPlayerNo || Selection == null)
                return;
            // Records for the whole game that navigation was not by mouse; the constructor checks
            // this flag.
            Game.NavigatedUIWithMouseLast = false;
            // While a slider is active, directions change its value instead of moving focus. Up
            // and down pass an extra true to IncPosition and left and right do not; up and left
            // use a negative step.
            if (Selection != null && Selection is Slider && (Selection as Slider).Active)
            {
                // Slider is active - move value
                bool oldPos = false;
                switch (dir)
                {
                    case 0:
                        oldPos = (Selection as Slider).IncPosition(-(Selection as Slider).IncAmount, true);
                        break;
                    case 1:
                        oldPos = (Selection as Slider).IncPosition((Selection as Slider).IncAmount, true);
                        break;
                    case 2:
                        oldPos = (Selection as Slider).IncPosition(-(Selection as Slider).IncAmount);
                        break;
                    case 3:
                        oldPos = (Selection as Slider).IncPosition((Selection as Slider).IncAmount);
                        break;
                }
            }
            else
            {
                // Move to adjacent control
                if (Selection != null && Selection is DropDownList && (Selection as DropDownList).ListVisible)
                    return;
                // An open drop-down list or an active text box keeps focus, so arrows don't move
                // away from them.
                if (Selection != null && Selection is InputTextBox && (Selection as InputTextBox).Active)
                    return;

                UserInterfaceComponent comp = null;
                Vector2i pos = NavGridPos;
                if (NavGrid != null)
                {
                    // If the cursor cell no longer holds the selection, for example after a mouse
                    // selection, the cursor is taken from the selection's stored NavGridPos, which
                    // InitNavGrid filled in.
                    if (NavGrid[NavGridPos.Y, NavGridPos.X] != Selection)
                    {
                        NavGridPos = Selection.NavGridPos;
                        pos = NavGridPos;
                    }
                    switch (dir)
                    {
                        case 0: // up
                            // Each scan steps at least once and skips empty cells and cells
                            // holding the same component. It stops at the grid edge even if that
                            // cell is empty.
                            do
                            {
                                pos.Y--;
                            } while (pos.Y > 0 && (NavGrid[pos.Y, pos.X] == null || NavGrid[pos.Y, pos.X] == Selection));
                            break;
                        case 1: // down
                            do
                            {
                                pos.Y++;
                            } while (pos.Y < NavGrid.GetLength(0) - 1 && (NavGrid[pos.Y, pos.X] == null || NavGrid[pos.Y, pos.X] == Selection));
                            break;
                        case 2: // left
                            do
                            {
                                pos.X--;
                            } while (pos.X > 0 && (NavGrid[pos.Y, pos.X] == null || NavGrid[pos.Y, pos.X] == Selection));
                            break;
                        case 3: // right
                            do
                            {
                                pos.X++;
                            } while (pos.X < NavGrid.GetLength(1) - 1 && (NavGrid[pos.Y, pos.X] == null || NavGrid[pos.Y, pos.X] == Selection));
                            break;
                    }
                    // Rejects positions that stepped off the grid. For example, moving down from
                    // the last of 3 rows gives Y 3, which fails Y <= 2, so comp stays null and
                    // nothing moves.
                    if (pos.X >= 0 && pos.Y >= 0 && pos.Y <= NavGrid.GetLength(0) - 1 && pos.X <= NavGrid.GetLength(1) - 1 && Selection != NavGrid[pos.Y, pos.X])
                    {
                        if (NavGrid[pos.Y, pos.X] != null)
                            comp = NavGrid[pos.Y, pos.X];
                    }
                }
                else
                    comp = Selection.GetAdjacentComponent(dir);
                if (comp == null)
                    return;

                // Unselect current control
                if (Selection.Enabled && comp.UI != Selection.UI)
                    Selection.Unselect(joystickID);

                // Select the control at dir
                if (!comp.Enabled)
                {
                    // A disabled target is skipped by following GetAdjacentComponent in the same
                    // direction until an enabled one is found and selected, or the chain ends in
                    // null. This walk uses component links, not NavGrid.
                    while (comp != null && !comp.Enabled)
                    {
                        comp = comp.GetAdjacentComponent(dir);
                        if (comp != null && comp.Enabled)
                            comp.Select(joystickID);
                    }
                }
                else
                    comp.Select(joystickID);
                if (comp != null && comp.Selected)
                {
                    // Marks the other UI so its own handler for this same press does not move
                    // again.
                    if (comp.UI != this)
                        comp.UI.JustNavigatedToThisUI = true;
                    if (NavGrid != null)
                        NavGridPos = pos;
                }
            }
        }

        // ------------------------------------------------------------------------------------
        protected void InitNavGrid()
        {
            // Stores each component's own (x, y) cell so MoveSelection can resync the cursor, then
            // resets the cursor to the default cell. Call this after NavGrid and NavGridPosDefault
            // are set.
            if (NavGrid == null)
                return;
            for (int y = 0; y < NavGrid.GetLength(0); y++)
            {
                for (int x = 0; x < NavGrid.GetLength(1); x++)
                {
                    if (NavGrid[y, x] != null)
                        NavGrid[y, x].NavGridPos = new Vector2i(x, y);
                }
            }
            NavGridPos = NavGridPosDefault;
        }

        // ------------------------------------------------------------------------------------
        public void RemoveComponent(UserInterfaceComponent component)
        {
            // Takes the same lock as Update and Deinit.
            lock (Components)
                Components.Remove(component);
        }

        // ------------------------------------------------------------------------------------
        public Button AddButton(AnimatedSprite button, int id, params object[] args)
        {
            // Shows the sprite's first frame before wrapping it. Unlike the string overload, the
            // button is not added to the display here.
            button.GotoAndStop(1);
            Button btn = new Button(this, id, button, args);
            Components.Add(btn);
            return btn;
        }

        // ------------------------------------------------------------------------------------
        public Button AddButton(DisplayObject button, int id, params object[] args)
        {
            Button btn = new Button(this, id, button, args);
            Components.Add(btn);
            return btn;
        }

        // ------------------------------------------------------------------------------------
        public Button AddButton(string button, int id, DisplayObject layer = null, params object[] args)
        {
            // Puts the button on layer when one is given, and on this UI otherwise.
            Button b = new Button(this, id, button, args);
            Components.Add(b);
            if (layer == null)
                AddChild(b);
            else
                layer.AddChild(b);
            return b;
        }

        // ------------------------------------------------------------------------------------
        public Button AddTextButton(string text, uint characterSize, int id, DisplayObject layer = null, Font font = null, float outline = 3.0f, Vector2f outlineOffset = default(Vector2f))
        {
            // A default outlineOffset is replaced with (0, 3), so an explicit (0, 0) cannot be
            // asked for.
            TextButton b = new TextButton(this, id, text, characterSize, font == null ? Fonts.Default : font, outline, outlineOffset == default(Vector2f) ? new Vector2f(0, 3) : outlineOffset);
            Components.Add(b);
            if (layer == null)
                AddChild(b);
            else
                layer.AddChild(b);
            return b;
        }

        // ------------------------------------------------------------------------------------
        public DropDownList AddDropDownList(int id, string label, List<string> items, uint characterSize = 45, uint characterSizeItems = 0, bool graphic = true, Vector2f size = default(Vector2f), Font font = null, Font labelFont = null, bool centerItemsText = true)
        {
            // Added to Components only; the caller must place it in the display tree.
            DropDownList ddl = new DropDownList(this, id, label, items, characterSize, characterSizeItems, graphic, size, font, labelFont, centerItemsText);
            Components.Add(ddl);
            return ddl;
        }

        // ------------------------------------------------------------------------------------
        public Button AddCheckboxWidthLabel(DisplayObject layer, string text, Vector2f pos, int id, float limitToWidth = 0.0f)
        {
            // Builds a toggle button from the checkbox sprite with a text label to its right. The
            // label's left edge sits at x 40 and it is vertically centred on the box.
            AnimatedSprite checkbox = Graphics.GetAnimatedSprite(Game, "gui/button/checkbox.xml");
            Button t = AddButton(checkbox, id);
            t.Toggle = true;
            t.TintOnHover = true;
            t.TintOnHoverAlphaOnly = true;
            FloatRect boundsT = checkbox.GetBounds();
            TextOutlined clickDesc = new TextOutlined(text, Fonts.Default, 42);
            if (limitToWidth != 0)
                clickDesc.LimitToWidth(limitToWidth);
            FloatRect descBounds = clickDesc.Text.GetGlobalBounds();
            clickDesc.Color = new Color(117, 114, 105);
            clickDesc.Position = new Vector2f(40, -(descBounds.Height / 2));
            checkbox.AddChild(clickDesc);
            checkbox.Position = pos;
            t.AddChild(checkbox);
            // The hit area starts at the box's top-left corner, taking the box as centred on its
            // position, and widens to cover the label. For example, a 30×30 box with a 200-wide
            // label gives (-15, -15, 250, 30).
            t.HitRect = new FloatRect(-(boundsT.Width / 2), -(boundsT.Height / 2), boundsT.Width + descBounds.Width + 20, boundsT.Height);
            t.HitRectAddPos = true;
            layer.AddChild(t);
            return t;
        }

        // ------------------------------------------------------------------------------------
        public virtual void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
        }

        // ------------------------------------------------------------------------------------
        public bool OverControl()
        {
            // True when the pointer is over any component, checked under the list lock.
            lock (Components)
            {
                for (ComponentsIndex = 0; ComponentsIndex < Components.Count; ComponentsIndex++)
                {
                    if (Components[ComponentsIndex].Over)
                        return true;
                }
            }
            return false;
        }

        // ------------------------------------------------------------------------------------
        public virtual void OnSelectionChange(UserInterfaceComponent component)
        {
        }

        // ------------------------------------------------------------------------------------
        protected virtual bool SelectionDefaultOnlyIf()
        {
            // Gate for auto-selecting SelectionDefault on the first direction press; overrides can
            // return false to stop it.
            return true;
        }
    }
}
