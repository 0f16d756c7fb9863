// Stand-in for XInputDotNetPure's GamePad and GamePadState types, written from the game's callers
// (src/Controller.cs and its callers). There is no XInput device here. Setting (environment variable,
// read at each GetState):
//   XINPUT_STANDIN_FILE  a text file of the pads a player holds, read again whenever it changes, so
//                        pressing and releasing is rewriting it. Each line is a pad index 0-3 and what is
//                        held on it: names of GamePadButtons and GamePadDPad (Start, A, RightShoulder,
//                        Up, ...) and values LeftX, LeftY, RightX, RightY (-1..1), LeftTrigger and
//                        RightTrigger (0..1). A pad on a line reads as connected with those inputs held,
//                        the others as not connected. For example "1 A LeftX=-1" holds A on pad 1 and
//                        pushes its left stick to the left.
// Without the setting every pad reads as not connected and keyboard and mouse drive the game.
// Vibration has nothing to drive. ButtonState, GamePadDeadZone and PlayerIndex are the game's own files
// in src/XInputDotNetPure/, compiled into this library.
using System;
using System.Collections.Generic;
using System.IO;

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

        private static string file;
        private static DateTime fileTime;
        private static long fileLength;
        private static readonly GamePadState[] pads = new GamePadState[4];

        /// <summary>
        /// The pad's line of XINPUT_STANDIN_FILE; without one, and for any index outside One..Four,
        /// not connected. The dead zone is the file's to choose. The file counts as changed when its
        /// last-write time or its length does (a rewrite read half-way has the same time as its end).
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
        {
            string path = Environment.GetEnvironmentVariable("XINPUT_STANDIN_FILE");
            FileInfo info = string.IsNullOrEmpty(path) ? null : new FileInfo(path);
            if (info == null || !info.Exists || (int)playerIndex < 0 || (int)playerIndex > 3)
                return Disconnected;
            if (path != file || info.LastWriteTimeUtc != fileTime || info.Length != fileLength)
            {
                file = path;
                fileTime = info.LastWriteTimeUtc;
                fileLength = info.Length;
                for (int i = 0; i < 4; i++)
                    pads[i] = Disconnected;
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    int pad;
                    if (words.Length > 0 && int.TryParse(words[0], out pad) && pad >= 0 && pad < 4)
                        pads[pad] = Held(words);
                }
            }
            return pads[(int)playerIndex];
        }

        /// <summary>
        /// A connected pad with the named inputs of a line held (words after the index).
        /// </summary>
        private static GamePadState Held(string[] words)
        {
            var held = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < words.Length; i++)
            {
                string[] pair = words[i].Split('=');
                float value = 1;
                if (pair.Length == 2)
                    float.TryParse(pair[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
                held[pair[0]] = value;
            }
            Func<string, ButtonState> b = name => held.ContainsKey(name) ? ButtonState.Pressed : ButtonState.Released;
            Func<string, float> v = name => held.ContainsKey(name) ? held[name] : 0;
            return new GamePadState(
                true,
                new GamePadButtons(b("Start"), b("Back"), b("LeftStick"), b("RightStick"), b("LeftShoulder"),
                    b("RightShoulder"), b("A"), b("B"), b("X"), b("Y")),
                new GamePadDPad(b("Up"), b("Down"), b("Left"), b("Right")),
                new GamePadThumbSticks(new GamePadThumbSticks.StickValue(v("LeftX"), v("LeftY")), new GamePadThumbSticks.StickValue(v("RightX"), v("RightY"))),
                new GamePadTriggers(v("LeftTrigger"), v("RightTrigger")));
        }

        /// <summary>
        /// There is no motor to drive.
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
        }
    }
}
