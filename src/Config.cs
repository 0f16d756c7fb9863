using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using SFML.System;
using SFML.Window;

namespace TALBETRA
{
    /// <summary>
    /// The player's settings. Every public field is kept in a plain "Name=Value" text file beside
    /// the game (config.txt); a missing file is written with the defaults on the first start.
    /// Control bindings are kept per player as the same tokens SetControls reads ("ENTER, E, JOYA").
    /// </summary>
    class Config
    {
        const string FileName = "config.txt";

        // Controls, one set per player (keyboard and first pad for player 1, pads only for the rest)
        public List<PlayerControlSettings> PlayerControls = new List<PlayerControlSettings>()
        {
            new PlayerControlSettings(ControlType.Joypad1_Keyboard),
            new PlayerControlSettings(),
            new PlayerControlSettings(),
            new PlayerControlSettings()
        };

        // Audio (0-100)
        public int MasterVolume = 100;
        public int SoundVolume = 50;
        public int MusicVolume = 50;
        public int UIVolume = 100;
        public int VoiceVolume = 50;
        public bool UIButtonSFX = true;
        public bool KeepMusicInMemory = false;
        public bool BaseDefenceMusicPreloading = true;

        // Display
        public Vector2i Resolution = new Vector2i(1280, 720);
        public int Fullscreen = 0; // 0 windowed, 1 fullscreen, 2 fullscreen windowed
        public bool VSync = true;
        public int AALevel = 0;
        public int FPSLimit = 60;
        public bool ShadersEnabled = true;
        public int GraphicPack = 0; // 1 = gibz_graphics_4k.dat
        public int CameraSpeed = 800; // percent

        // Game
        public int Crosshair = 1;
        public int AimLine = 2; // 0 off, 1 always, 2 when using a controller
        public bool AimLineCoopColours = true;
        public bool CrosshairCheckEnemies = true;
        public PlayerOutlineType PlayerOutline = PlayerOutlineType.ColourByPlayer;
        public bool JoyVibrateOnDamage = true;
        public bool ShowPingOnHud = false;
        public bool SkipTitleScreen = false;
        public bool ShowHatInfoPopups = true;

        // Gore and effects
        public int CorpseShowTime = 10000; // ms
        public int ParticleShowTime = 10000; // ms
        public int BloodAmount = 100; // percent
        public bool LessZombieGibs = false;
        public bool GibShadows = true;
        public bool BulletHoleDecals = true;
        public bool CasingEjecting = true;

        // Loading
        public bool PreloadGameAssets = false;
        public bool SingleThreadLoading = false;

        // Input
        public bool XInputDotNetEnabled = true;

        // Language
        public string Language = "english";
        public bool ShowLanguageDropDown = true;

        // Online
        public int MaxPlayers = 4;
        public int ServerTickRate = 40; // ms between packed updates
        public bool FriendsOnly = false;
        public bool OpenJoinAFriendMenuInstantly = false;

        // Level collision editor
        public bool Editor = false;

        static string DefaultPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
        }

        /// <summary>
        /// Writes every setting. An empty file name means the default file beside the game.
        /// </summary>
        public void Save(string fileName = "")
        {
            if (fileName == "") fileName = DefaultPath();

            List<string> lines = new List<string>();
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(List<PlayerControlSettings>))
                    continue;
                object value = field.GetValue(this);
                if (value is Vector2i)
                    lines.Add(field.Name + "=" + ((Vector2i)value).X + " x " + ((Vector2i)value).Y);
                else
                    lines.Add(field.Name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            for (int p = 0; p < PlayerControls.Count; p++)
            {
                foreach (FieldInfo field in typeof(PlayerControlSettings).GetFields(BindingFlags.Public | BindingFlags.Instance))
                    lines.Add("Player" + (p + 1) + "." + field.Name + "=" + ControlsToString((List<int>)field.GetValue(PlayerControls[p])));
            }

            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// Reads the settings file back over the current values (the options menu undoes its live
        /// edits this way) and sets the audio volumes from them. Without a file the defaults are
        /// kept and written out.
        /// </summary>
        public void Load()
        {
            string fileName = DefaultPath();
            if (!File.Exists(fileName))
                Save(fileName);
            else
                Read(fileName);

            Audio.MasterVolume = MasterVolume;
            Audio.GeneralVolume = SoundVolume;
            Audio.MusicVolume = MusicVolume;
            Audio.UIVolume = UIVolume;
            Audio.VoiceVolume = VoiceVolume;
        }

        void Read(string fileName)
        {
            foreach (string line in File.ReadAllLines(fileName))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string name = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();

                // Player<n>.Control_X=TOKEN, TOKEN
                if (name.StartsWith("Player") && name.IndexOf('.') > 0)
                {
                    int playerNo;
                    if (!int.TryParse(name.Substring(6, name.IndexOf('.') - 6), out playerNo) || playerNo < 1 || playerNo > PlayerControls.Count)
                        continue;
                    FieldInfo controlField = typeof(PlayerControlSettings).GetField(name.Substring(name.IndexOf('.') + 1));
                    if (controlField == null) continue;
                    List<int> binding = (List<int>)controlField.GetValue(PlayerControls[playerNo - 1]);
                    binding.Clear();
                    if (value != "")
                        SetControls(binding, value.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries));
                    continue;
                }

                FieldInfo field = GetType().GetField(name);
                if (field == null) continue;
                try
                {
                    if (field.FieldType == typeof(Vector2i))
                    {
                        string[] xy = value.Replace(" ", "").Split('x');
                        field.SetValue(this, new Vector2i(int.Parse(xy[0]), int.Parse(xy[1])));
                    }
                    else if (field.FieldType.IsEnum)
                        field.SetValue(this, Enum.Parse(field.FieldType, value));
                    else
                        field.SetValue(this, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    // A value that does not parse keeps the current setting.
                }
            }
        }

        // ------------------------------------------------------------------------------------
        // Control bindings. A binding is a list of input codes: 0-100 Keyboard.Key, 150-199 mouse
        // buttons + 150, 200-223 pad inputs (Controller's codes).

        /// <summary>
        /// Pad input names, index = code - 200.
        /// </summary>
        static readonly string[] JoyNames = {
            "JOYA", "JOYB", "JOYX", "JOYY", "JOYLB", "JOYRB", "JOY6", "JOY7", "JOYLS", "JOYRS",
            "JOYLSUP", "JOYLSDOWN", "JOYLSLEFT", "JOYLSRIGHT", "JOYRSUP", "JOYRSDOWN", "JOYRSLEFT", "JOYRSRIGHT",
            "JOYDPADUP", "JOYDPADDOWN", "JOYDPADLEFT", "JOYDPADRIGHT", "JOYLT", "JOYRT"
        };

        static readonly string[] MouseNames = { "MOUSELEFT", "MOUSERIGHT", "MOUSEMIDDLE", "MOUSEX1", "MOUSEX2" };

        /// <summary>
        /// Key names that differ from Keyboard.Key's own names.
        /// </summary>
        static readonly Dictionary<string, Keyboard.Key> KeyNames = new Dictionary<string, Keyboard.Key>()
        {
            { "ENTER", Keyboard.Key.Return },
            { "ESC", Keyboard.Key.Escape },
            { "<", Keyboard.Key.Comma },
            { ">", Keyboard.Key.Period },
            { "?", Keyboard.Key.Slash },
            { "0", Keyboard.Key.Num0 }, { "1", Keyboard.Key.Num1 }, { "2", Keyboard.Key.Num2 }, { "3", Keyboard.Key.Num3 }, { "4", Keyboard.Key.Num4 },
            { "5", Keyboard.Key.Num5 }, { "6", Keyboard.Key.Num6 }, { "7", Keyboard.Key.Num7 }, { "8", Keyboard.Key.Num8 }, { "9", Keyboard.Key.Num9 }
        };

        /// <summary>
        /// True when the key (a Keyboard.Key, a Mouse.Button or a pad input code) is in the binding.
        /// </summary>
        public static bool IsControl(object key, List<int> binding)
        {
            if (binding == null || key == null)
                return false;
            int code;
            if (key is Keyboard.Key)
                code = (int)(Keyboard.Key)key;
            else if (key is Mouse.Button)
                code = (int)(Mouse.Button)key + 150;
            else
                code = Convert.ToInt32(key);
            return binding.Contains(code);
        }

        /// <summary>
        /// Adds the named inputs to the binding (see ControlsToString for the names).
        /// </summary>
        public static void SetControls(List<int> target, params string[] keys)
        {
            foreach (string k in keys)
            {
                string key = k.Trim().ToUpperInvariant();
                int code = -1;
                Keyboard.Key namedKey;

                if (KeyNames.TryGetValue(key, out namedKey))
                    code = (int)namedKey;
                else if (Array.IndexOf(MouseNames, key) != -1)
                    code = 150 + Array.IndexOf(MouseNames, key);
                else if (Array.IndexOf(JoyNames, key) != -1)
                    code = 200 + Array.IndexOf(JoyNames, key);
                else if (key.StartsWith("JOY") && int.TryParse(key.Substring(3), out int joyNo))
                    code = 200 + joyNo;
                else if (!char.IsDigit(key[0]) && Enum.TryParse(key, true, out namedKey))
                    code = (int)namedKey;

                if (code != -1 && !target.Contains(code))
                    target.Add(code);
            }
        }

        /// <summary>
        /// The binding as a comma separated list of input names, e.g. "ENTER, E, JOYA".
        /// </summary>
        public static string ControlsToString(List<int> binding)
        {
            if (binding == null)
                return "";

            List<string> names = new List<string>();
            foreach (int code in binding)
            {
                if (code >= 200)
                    names.Add(code - 200 < JoyNames.Length ? JoyNames[code - 200] : "JOY" + (code - 200));
                else if (code >= 150)
                    names.Add(code - 150 < MouseNames.Length ? MouseNames[code - 150] : "MOUSE" + (code - 150));
                else
                {
                    string name = null;
                    foreach (KeyValuePair<string, Keyboard.Key> pair in KeyNames)
                        if ((int)pair.Value == code) name = pair.Key;
                    names.Add(name ?? ((Keyboard.Key)code).ToString().ToUpperInvariant());
                }
            }
            return string.Join(", ", names);
        }
    }
}
