// Stand-in for XInputDotNetPure's GamePad and GamePadState types, written from the game's callers
// (src/Controller.cs and its callers). There is no XInput device here, so every pad reads as not
// connected: all buttons Released, sticks and triggers 0, and vibration has nothing to drive. Keyboard
// and mouse drive the game. ButtonState, GamePadDeadZone and PlayerIndex are the game's own files in
// src/XInputDotNetPure/, compiled into this library.
namespace XInputDotNetPure
{
    public struct GamePadButtons
    {
        private readonly ButtonState start, back, leftStick, rightStick, leftShoulder, rightShoulder, a, b, x, y;

        public GamePadButtons(ButtonState start, ButtonState back, ButtonState leftStick, ButtonState rightStick,
            ButtonState leftShoulder, ButtonState rightShoulder, ButtonState a, ButtonState b, ButtonState x, ButtonState y)
        {
            this.start = start;
            this.back = back;
            this.leftStick = leftStick;
            this.rightStick = rightStick;
            this.leftShoulder = leftShoulder;
            this.rightShoulder = rightShoulder;
            this.a = a;
            this.b = b;
            this.x = x;
            this.y = y;
        }

        public ButtonState Start { get { return start; } }
        public ButtonState Back { get { return back; } }
        public ButtonState LeftStick { get { return leftStick; } }
        public ButtonState RightStick { get { return rightStick; } }
        public ButtonState LeftShoulder { get { return leftShoulder; } }
        public ButtonState RightShoulder { get { return rightShoulder; } }
        public ButtonState A { get { return a; } }
        public ButtonState B { get { return b; } }
        public ButtonState X { get { return x; } }
        public ButtonState Y { get { return y; } }
    }

    public struct GamePadDPad
    {
        private readonly ButtonState up, down, left, right;

        public GamePadDPad(ButtonState up, ButtonState down, ButtonState left, ButtonState right)
        {
            this.up = up;
            this.down = down;
            this.left = left;
            this.right = right;
        }

        public ButtonState Up { get { return up; } }
        public ButtonState Down { get { return down; } }
        public ButtonState Left { get { return left; } }
        public ButtonState Right { get { return right; } }
    }

    public struct GamePadThumbSticks
    {
        public struct StickValue
        {
            private readonly float x, y;

            public StickValue(float x, float y)
            {
                this.x = x;
                this.y = y;
            }

            public float X { get { return x; } }
            public float Y { get { return y; } }
        }

        private readonly StickValue left, right;

        public GamePadThumbSticks(StickValue left, StickValue right)
        {
            this.left = left;
            this.right = right;
        }

        public StickValue Left { get { return left; } }
        public StickValue Right { get { return right; } }
    }

    public struct GamePadTriggers
    {
        private readonly float left, right;

        public GamePadTriggers(float left, float right)
        {
            this.left = left;
            this.right = right;
        }

        public float Left { get { return left; } }
        public float Right { get { return right; } }
    }

    public struct GamePadState
    {
        private readonly bool isConnected;
        private readonly GamePadButtons buttons;
        private readonly GamePadDPad dPad;
        private readonly GamePadThumbSticks thumbSticks;
        private readonly GamePadTriggers triggers;

        public GamePadState(bool isConnected, GamePadButtons buttons, GamePadDPad dPad, GamePadThumbSticks thumbSticks, GamePadTriggers triggers)
        {
            this.isConnected = isConnected;
            this.buttons = buttons;
            this.dPad = dPad;
            this.thumbSticks = thumbSticks;
            this.triggers = triggers;
        }

        public bool IsConnected { get { return isConnected; } }
        public GamePadButtons Buttons { get { return buttons; } }
        public GamePadDPad DPad { get { return dPad; } }
        public GamePadThumbSticks ThumbSticks { get { return thumbSticks; } }
        public GamePadTriggers Triggers { get { return triggers; } }
    }

    public static class GamePad
    {
        /// <summary>
        /// ButtonState's default is Pressed (0), so the released state is spelt out.
        /// </summary>
        private static readonly GamePadState Disconnected = new GamePadState(
            false,
            new GamePadButtons(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released),
            new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released),
            new GamePadThumbSticks(new GamePadThumbSticks.StickValue(0, 0), new GamePadThumbSticks.StickValue(0, 0)),
            new GamePadTriggers(0, 0));

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return GetState(playerIndex, GamePadDeadZone.IndependentAxes);
        }

        /// <summary>
        /// No pad is ever connected; any index, even one outside One..Four, reads as not connected.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
        {
            return Disconnected;
        }

        /// <summary>
        /// No pad is connected, so there is no motor to drive.
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
        }
    }
}
