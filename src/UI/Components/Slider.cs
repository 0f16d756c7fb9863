/*
 * A knob on a straight track whose position becomes a 0 to 1 value, reported through
 * UI.OnFunction. The value can be set from code (SetValue), by mouse click or drag, by the wheel,
 * or by a step (IncPosition). Each path clamps to the track, may snap to set fractions, refreshes
 * the optional value text and fill bar, and sends the value. Init hooks the mouse events and
 * Deinit unhooks them. While dragging, the slider switches other components off through
 * UI.ComponentsEnabled and back on at release.
 */
using System;
using System.Linq;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
    class Slider : UserInterfaceComponent
    {
        /// <summary>
        /// Knob sprite. Its frames mark the idle, hovered and active states, so its animation is
        /// stopped at construction.
        /// </summary>
        public AnimatedSprite Sprite;
        public RectangleShape Fill;
        /// <summary>
        /// Track ends in local coordinates. Dimensions is their difference and decides which axis
        /// GetValue measures along.
        /// </summary>
        private Vector2f StartPos;
        private Vector2f EndPos;
        /// <summary>
        /// The sprite's global position at construction. It is subtracted from the mouse position
        /// to get local track coordinates.
        /// </summary>
        public Vector2f Offset;
        private Vector2f Dimensions = default;
        private FloatRect SpriteRect;
        /// <summary>
        /// Optional value readouts. If both are set, only ValueText is updated.
        /// </summary>
        public TextOutlined ValueText;
        public InputTextBox ValueInputText;

        /// <summary>
        /// Fractions of the track length to snap to when placing by mouse. They are used only when
        /// SnapToMidPoints is false.
        /// </summary>
        public float[] SnapTargets;

        /// <summary>
        /// True from a press on the slider until its release. It lets the move and release handlers
        /// run while components are disabled.
        /// </summary>
        private bool Down = false;

        public bool MouseEnabled = true;

        public bool SnapToMidPoints = true;
        /// <summary>
        /// The readout shows ValueTextMultiOffset + value * ValueTextMulti in ValueTextFormat, plus
        /// the suffix. With multiplier 100 and suffix "%", value 0.5 shows 50.00%.
        /// </summary>
        public float ValueTextMulti = 1;
        public float ValueTextMultiOffset = 0;
        public string ValueTextSuffix = "";
        public string ValueTextFormat = "00.00";

        public float SnapRange = 6;

        /// <summary>
        /// Flipped by Activate and shown by the active frame. It is cleared on release over the
        /// slider or on Unselect.
        /// </summary>
        public bool Active = false;

        /// <summary>
        /// Step added or subtracted per wheel notch.
        /// </summary>
        public float IncAmount = 0.02f;

        public Slider(UserInterface ui, int id, AnimatedSprite sprite, Vector2f end, Vector2f start = default, float defaultValue = 0, object[] arguments = null) : base(ui, id)
        {
            Sprite = sprite;
            Sprite.Stop();

            // With no start given, the track begins at the sprite's current X and at Y 0.
            if (start == default)
                StartPos = new Vector2f(sprite.X, 0);
            else
                StartPos = start;
            EndPos = end;
            Dimensions = new Vector2f(EndPos.X - StartPos.X, EndPos.Y - StartPos.Y);

            Offset = Sprite.GlobalPosition();

            if (arguments != null)
                Arguments = (object[]) arguments.Clone();

            // The initial placement sends no update.
            SetValue(defaultValue);
        }

        public override void Init()
        {
            base.Init();
            Game.MouseMoved += OnMouseMoved;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.NewWindow += OnNewWindow;
        }

        public override void Deinit()
        {
            base.Deinit();
            Game.MouseMoved -= OnMouseMoved;
            Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
            Game.Window.MouseWheelScrolled -= OnMouseWheelMoved;
            Game.NewWindow -= OnNewWindow;
        }

        /// <summary>
        /// Button and wheel events come from the window object, so a new window needs these
        /// handlers hooked again. MouseMoved comes from Game and stays hooked.
        /// </summary>
        private void OnNewWindow(object sender, EventArgs e)
        {
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
        }

        /// <summary>
        /// Maps a 0 to 1 percentage along the track and clamps it to the ends. With StartPos.X 10
        /// and span 200, 0.5 puts the knob at 110 and 1.3 clamps to 210. If an update is sent, its
        /// last element is false.
        /// </summary>
        public void SetValue(float percentage, bool sendUpdate = false)
        {
            Sprite.X = StartPos.X + (Dimensions.X * percentage);
            Sprite.Y = StartPos.Y + (Dimensions.Y * percentage);

            if (Sprite.X < StartPos.X)
                Sprite.X = StartPos.X;
            else if (Sprite.X > StartPos.X + Dimensions.X)
                Sprite.X = StartPos.X + Dimensions.X;

            if (Sprite.Y < StartPos.Y)
                Sprite.Y = StartPos.Y;
            else if (Sprite.Y > StartPos.Y + Dimensions.Y)
                Sprite.Y = StartPos.Y + Dimensions.Y;

            if (ValueText != null)
                ValueText.DisplayedString = ((ValueTextMultiOffset + (GetValue() * ValueTextMulti)).ToString(ValueTextFormat) + ValueTextSuffix);
            else if (ValueInputText != null)
                ValueInputText.DisplayedString = ((ValueTextMultiOffset + (GetValue() * ValueTextMulti)).ToString(ValueTextFormat) + ValueTextSuffix);

            // The fill width follows the knob's X.
            if (Fill != null)
                Fill.Size = new Vector2f(Sprite.Position.X, Fill.Size.Y);

            if (sendUpdate)
                UI.OnFunction(ID, -1, (Arguments != null ? new object[] { Arguments[0], GetValue(), false } : new object[] { GetValue(), false }));
        }

        /// <summary>
        /// Reads the value back from the knob position, along X unless the X span is 0, rounded to
        /// three decimals. A knob at 110 with start 10 and span 200 gives 0.5.
        /// </summary>
        public float GetValue()
        {
            if (Dimensions.X != 0)
                return (float) Math.Round(((Sprite.X - StartPos.X) / Dimensions.X), 3);

            return (float) Math.Round(((Sprite.Y - StartPos.Y) / Dimensions.Y), 3);
        }

        /// <summary>
        /// Places the knob at a local point, clamped per axis between StartPos and EndPos, then
        /// possibly snapped, and always sends an update with false.
        /// </summary>
        public void UpdatePosition(Vector2f pos)
        {
            if (pos.X > EndPos.X)
                pos.X = EndPos.X;
            else if (pos.X < StartPos.X)
                pos.X = StartPos.X;

            if (pos.Y > EndPos.Y)
                pos.Y = EndPos.Y;
            else if (pos.Y < StartPos.Y)
                pos.Y = StartPos.Y;

            // Snap points are fractions of the span itself: the half mark within 8 px, the quarter
            // and three-quarter marks within 6 px. With span 200, X 95 snaps to 100.
            if (SnapToMidPoints)
            {
                if (Math.Abs((pos.X) - ((EndPos.X - StartPos.X) / 2)) < 8)
                    pos.X = ((EndPos.X - StartPos.X) / 2);
                else if (Math.Abs((pos.X) - ((EndPos.X - StartPos.X) / 4)) < 6)
                    pos.X = ((EndPos.X - StartPos.X) / 4);
                else if (Math.Abs((pos.X) - ((EndPos.X - StartPos.X) * 0.75f)) < 6)
                    pos.X = ((EndPos.X - StartPos.X) * 0.75f);
            }
            else if (SnapTargets != null)
            {
                // The first target within SnapRange wins.
                for (int i = 0; i < SnapTargets.Length; i++)
                {
                    if (Math.Abs(pos.X - ((EndPos.X - StartPos.X) * SnapTargets[i])) < SnapRange)
                    {
                        pos.X = ((EndPos.X - StartPos.X) * SnapTargets[i]);
                        break;
                    }
                }
            }

            Sprite.Position = pos;
            if (ValueText != null)
                ValueText.DisplayedString = ((ValueTextMultiOffset + GetValue() * ValueTextMulti).ToString(ValueTextFormat) + ValueTextSuffix);
            else if (ValueInputText != null)
                ValueInputText.DisplayedString = ((ValueTextMultiOffset + GetValue() * ValueTextMulti).ToString(ValueTextFormat) + ValueTextSuffix);

            if (Fill != null)
                Fill.Size = new Vector2f(Sprite.Position.X, Fill.Size.Y);

            UI.OnFunction(ID, -1, (Arguments != null ? new object[] { Arguments[0], GetValue(), false } : new object[] {GetValue(), false }));
        }

        /// <summary>
        /// Steps the value by inc. Returns false, changing nothing, if the span on the chosen axis
        /// is not positive.
        /// </summary>
        public bool IncPosition(float inc, bool ydir = false)
        {
            if ((ydir && Dimensions.Y <= 0) || (!ydir && Dimensions.X <= 0))
                return false;

            float val = GetValue();

            // Snapping to within 0.02 of the quarter, half or three-quarter mark is skipped when
            // the step starts on one of them, so the step can leave the mark. From 0.47 a step of
            // 0.02 gives 0.49, which snaps to 0.5.
            if (SnapToMidPoints && val != 0.5f && val != 0.75f && val != 0.25f)
            {
                val += inc;

                if (Math.Abs(val - 0.5f) < 0.02f)
                    val = 0.5f;
                else if (Math.Abs(val - 0.25f) < 0.02f)
                    val = 0.25f;
                else if (Math.Abs(val - 0.75f) < 0.02f)
                    val = 0.75f;
            }
            else
                val += inc;

            SetValue(val, true);

            // If SetValue's clamping or rounding changed the value, a second update goes out with
            // the main player's joystick ID and true. For example, 0.99 + 0.02 clamps to 1.
            if (Selected && val != GetValue())
                UI.OnFunction(ID, UI.MainPlayerJoystickID, (Arguments != null ? new object[] { Arguments[0], GetValue(), true } : new object[] { GetValue(), true }));

            return true;
        }

        private void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            // UI.ComponentsEnabled is false during a drag, so Down lets this handler keep
            // tracking.
            if (!MouseEnabled || (!UI.ComponentsEnabled && !Down) || !Enabled || !Sprite.VisibleAtAll())
                return;

            SpriteRect = Sprite.GetBounds();
            // The hover area spans the whole track horizontally, not just the knob: its left edge
            // is the knob's left edge moved back to StartPos.
            Over = Utils.PointInBounds(Game.MousePos, new FloatRect(SpriteRect.Left - Sprite.X + StartPos.X, SpriteRect.Top, EndPos.X + Sprite.Width, SpriteRect.Height));

            if (Sprite != null)
            {
                // Three-frame sprites use 1 for idle, 2 for hovered and 3 for active, and hovering
                // selects. Other sprites show only 1 for idle or 2 for active.
                if (Sprite.TotalFrames == 3)
                {
                    if (Active)
                        Sprite.SetFrame(3);
                    else
                    {
                        Sprite.SetFrame(Over ? 2 : 1);
                        if (Over)
                            Select();
                    }
                }
                else
                {
                    Sprite.SetFrame(Active ? 2 : 1);
                }
            }

            if (!Over && Selected && !Down)
                Unselect();

            // Converts the mouse to local track coordinates by removing the construction-time
            // offset and the component's position.
            if (Selected && Down)
                UpdatePosition(new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Offset - Position);
        }

        private void OnMouseButtonPressed(object sender, MouseButtonEventArgs e)
        {
            if (!MouseEnabled || !UI.ComponentsEnabled || !Enabled || !Sprite.VisibleAtAll() || e.Button != Mouse.Button.Left)
                return;

            // A press on the track jumps the knob to the cursor, toggles Active and selects. It
            // then takes exclusive input by disabling other components until release.
            if (Over)
            {
                if (!Down)
                    UpdatePosition(new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Offset - Position);
                Activate();
                Select();
                Down = true;
                UI.ComponentsEnabled = false;
            }
        }

        private void OnMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            if (!MouseEnabled || (!UI.ComponentsEnabled && !Down) || !Enabled || !Sprite.VisibleAtAll() || e.Button != Mouse.Button.Left)
                return;

            // Release ends the drag. If the cursor is still over the slider, it clears Active and
            // the selection directly and keeps the hover frame. Otherwise it goes through
            // Unselect. In both cases components are re-enabled and a final update with true is
            // sent.
            if (Selected)
            {
                if (Over)
                {
                    if (Active)
                    {
                        Active = false;
                        Sprite.SetFrame(Sprite.TotalFrames == 3 ? 2 : 1);
                    }
                    Selected = false;
                    UI.Selection = null;
                }
                else
                    Unselect();

                Down = false;
                UI.ComponentsEnabled = true;
                UI.OnFunction(ID, -1, (Arguments != null ? new object[] { Arguments[0], GetValue(), true } : new object[] { GetValue(), true }));
            }
        }

        private void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e)
        {
            if (!MouseEnabled || !UI.ComponentsEnabled || !Enabled)
                return;

            if (!Over)
                return;

            // A positive wheel delta raises the value by IncAmount and a negative one lowers it.
            IncPosition(e.Delta > 0 ? IncAmount : -IncAmount);
        }

        public override void Select(int joystickID = -1)
        {
            base.Select(joystickID);

            if (Sprite.TotalFrames == 3)
                Sprite.SetFrame(Active ? 3 : 2);
        }

        /// <summary>
        /// Clears Active, shows the idle frame and ends any drag.
        /// </summary>
        public override void Unselect(int joystickID = -1)
        {
            base.Unselect(joystickID);

            if (Active)
            {
                Active = false;
                Sprite.SetFrame(1);
            }

            if (Sprite.TotalFrames == 3)
                Sprite.SetFrame(1);

            Down = false;
        }

        /// <summary>
        /// Each call toggles Active. The frame is 3 or 2 for three-frame sprites, otherwise 2 or 1.
        /// </summary>
        public override void Activate(int joystickID = -1)
        {
            base.Activate(joystickID);
            Active = !Active;

            if (Sprite.TotalFrames == 3)
                Sprite.SetFrame(Active ? 3 : 2);
            else
                Sprite.SetFrame(Active ? 2 : 1);
        }
    }
}
