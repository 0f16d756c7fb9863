/*
 * Polls up to four XInput gamepads and turns changes in their state into .NET events. Each
 * DispatchEvents call reads every connected pad and compares each button, trigger and stick value
 * with what it stored on the previous call. It raises JoystickButtonPressed,
 * JoystickButtonReleased, JoystickAxisDownStateChange or JoystickMoved only for values that
 * changed. It must be called repeatedly, and GetDownStatus reflects the last such call. Inputs use
 * codes 200 to 223, which are the storage index plus 200.
 */
using System;
using System.Collections.Generic;

namespace TALBETRA
{
    public class Controller
    {
        public enum Axis
        {
            LeftStickX,
            LeftStickY,
            RightStickX,
            RightStickY,
            LeftTrigger,
            RightTrigger
        }

        /**
         * These are the translated button ids to pass
         * to GetDownStatus. e.g. Controller.A for A
         * button on an xbox controller.
         */
        public const int A = 200, B = 201, X = 202, Y = 203, LB = 204, RB = 205;
        public const int Back = 206, Start = 207;
        public const int LeftStickIn = 208, RightStickIn = 209;
        public const int LeftStickUp = 210, LeftStickDown = 211, LeftStickLeft = 212, LeftStickRight = 213;
        public const int RightStickUp = 214, RightStickDown = 215, RightStickLeft = 216, RightStickRight = 217;
        public const int DPadUp = 218, DPadDown = 219, DPadLeft = 220, DPadRight = 221;
        public const int LT = 222, RT = 223;

        /// <summary>
        /// Indexed as [pad 0–3][input code − 200]; the constructor fills it with 4 × 24 false
        /// entries covering codes 200–223.
        /// </summary>
        private List<List<bool>> DownStatus;

        // used to track joystick positions
        private List<List<float>> AxisPos;

        public event EventHandler<JoyButtonEventArgs> JoystickButtonPressed, JoystickButtonReleased;
        public EventHandler<JoyAxisDownStateChangeEventArgs> JoystickAxisDownStateChange;
        public event EventHandler<JoyMoveEventArgs> JoystickMoved;

        public Controller()
        {
            // configure the DownStatus and AxisPos lists
            DownStatus = new List<List<bool>>();
            // Four rows match XInput player indices 0–3 polled in DispatchEvents; j runs 0..23 so
            // every code from A (200) to RT (223) has a slot.
            for (int i = 0; i < 4; i++)
            {
                DownStatus.Add(new List<bool>());
                for (int j = 0; j <= 23; j++)
                    DownStatus[i].Add(false);
            }

            AxisPos = new List<List<float>>();
            for (int i = 0; i < 4; i++)
            {
                AxisPos.Add(new List<float>());
                // Six entries, one per Axis value, so (int)axis indexes a row directly.
                for (int j = 0; j <= 5; j++)
                    AxisPos[i].Add(0);
            }
        }

        public bool GetDownStatus(int inputCode, int joystickID)
        {
            // -1 returns false; any other id outside 0–3, or a code outside 200–223, makes the
            // list indexer throw. For example, Controller.B (201) on pad 0 reads DownStatus[0][1].
            if (joystickID == -1)
                return false;
            return DownStatus[joystickID][inputCode - 200];
        }

        public void DispatchEvents()
        {
            // The loop index doubles as the XInput PlayerIndex, so pad i always maps to row i of
            // both lists; disconnected pads are skipped and keep their stored values.
            for (int i = 0; i < 4; i++)
            {
                // try and get the state of the controller at this index
                XInputDotNetPure.GamePadState state = XInputDotNetPure.GamePad.GetState((XInputDotNetPure.PlayerIndex)i, XInputDotNetPure.GamePadDeadZone.Circular);

                // if this controller isn't connected, skip it
                if (!state.IsConnected)
                    continue;

                // go through each button and dispatch events if needed
                DispatchEvent(0, state.Buttons.A == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(1, state.Buttons.B == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(2, state.Buttons.X == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(3, state.Buttons.Y == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(4, state.Buttons.LeftShoulder == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(5, state.Buttons.RightShoulder == XInputDotNetPure.ButtonState.Pressed, i);

                DispatchEvent(6, state.Buttons.Back == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(7, state.Buttons.Start == XInputDotNetPure.ButtonState.Pressed, i);

                DispatchEvent(8, state.Buttons.LeftStick == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(9, state.Buttons.RightStick == XInputDotNetPure.ButtonState.Pressed, i);

                // D-pad indices 18–21 line up with DPadUp (218) through DPadRight (221).
                DispatchEvent(18, state.DPad.Up == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(19, state.DPad.Down == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(20, state.DPad.Left == XInputDotNetPure.ButtonState.Pressed, i);
                DispatchEvent(21, state.DPad.Right == XInputDotNetPure.ButtonState.Pressed, i);

                // Triggers count as down at any nonzero value and take the axis path, raising
                // JoystickAxisDownStateChange instead of button events; e.g. 0 → 0.4 raises Down =
                // true with code 222, while 0.4 → 0.7 raises nothing here.
                DispatchEvent(22, state.Triggers.Left != 0, i, true);
                DispatchEvent(23, state.Triggers.Right != 0, i, true);

                DispatchMoveEvent(Axis.LeftStickX, state.ThumbSticks.Left.X, i);
                DispatchMoveEvent(Axis.LeftStickY, state.ThumbSticks.Left.Y, i);

                DispatchMoveEvent(Axis.RightStickX, state.ThumbSticks.Right.X, i);
                DispatchMoveEvent(Axis.RightStickY, state.ThumbSticks.Right.Y, i);

                // Trigger values are also reported as moves, so the 0.4 → 0.7 case still raises
                // JoystickMoved.
                DispatchMoveEvent(Axis.LeftTrigger, state.Triggers.Left, i);
                DispatchMoveEvent(Axis.RightTrigger, state.Triggers.Right, i);
            }
        }

        private void DispatchEvent(int inputID, bool down, int joystickID, bool axis = false)
        {
            // don't bother if the state didn't change
            if (DownStatus[joystickID][inputID] == down)
                return;

            // The flag is updated before handlers run, so a handler calling GetDownStatus already
            // sees the new state.
            DownStatus[joystickID][inputID] = down;
            // inputID + 200 turns the storage index back into the public code, e.g. 4 → LB (204).
            if (axis)
                JoystickAxisDownStateChange?.Invoke(this, new JoyAxisDownStateChangeEventArgs
                {
                    InputCode = inputID + 200,
                    Down = DownStatus[joystickID][inputID],
                    JoystickId = joystickID
                });
            else
            {
                if (down)
                    JoystickButtonPressed?.Invoke(this, new JoyButtonEventArgs
                    {
                        InputCode = inputID + 200,
                        JoystickId = joystickID
                    });
                else
                    JoystickButtonReleased?.Invoke(this, new JoyButtonEventArgs
                    {
                        InputCode = inputID + 200,
                        JoystickId = joystickID
                    });
            }
        }

        /// <summary>
        /// Uses exact float equality: stored positions start at 0, so a stick resting at 0 on the
        /// first poll raises nothing, while any change, however small, raises JoystickMoved.
        /// </summary>
        private void DispatchMoveEvent(Axis axis, float pos, int joystickID)
        {
            // don't bother if the position for this axis stayed the same
            if (AxisPos[joystickID][(int)axis] == pos)
                return;

            AxisPos[joystickID][(int)axis] = pos;
            JoystickMoved?.Invoke(this, new JoyMoveEventArgs
            {
                Axis = axis,
                Position = pos,
                JoystickId = joystickID
            });
        }

        /// <summary>
        /// Carries the public input code (200–223) and the pad index 0–3.
        /// </summary>
        public class JoyButtonEventArgs : EventArgs
        {
            public int InputCode, JoystickId;
        }

        /// <summary>
        /// Down is true while the trigger value is nonzero.
        /// </summary>
        public class JoyAxisDownStateChangeEventArgs : EventArgs
        {
            public int InputCode, JoystickId;
            public bool Down;
        }

        /// <summary>
        /// Position is the value read from XInput with the circular dead zone; JoystickId is the
        /// pad index 0–3.
        /// </summary>
        public class JoyMoveEventArgs : EventArgs
        {
            public Axis Axis;
            public float Position;
            public int JoystickId;
        }
    }
}
