/*
 * Builds a colour picker panel as a nested UserInterface: three sliders and three numeric text
 * boxes for red, green and blue, optional preset swatch buttons, and a translucent background.
 * AddPresets must run before the panel is added, because OnAdded wires navigation through
 * PresetButtons. Slider and preset events reach OnFunction, which tells them apart by args[0] (20
 * to 22 for channels, 30 upward for presets). Text box edits arrive through the TextChanged
 * handlers. Both paths end in OnColourChanged, which rebuilds Colour from the text boxes and
 * passes it to ColourChanged listeners and the parent UI's OnFunction.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
    class ColourSetter : UserInterface
    {
        /// <summary>
        /// Receives the chosen colour through its OnFunction and supplies the player number and
        /// joystick ID.
        /// </summary>
        private UserInterface ParentUI = null;
        /// <summary>
        /// Given to every slider and preset button and passed back to the parent, so all controls
        /// share one ID and differ only by their first argument.
        /// </summary>
        private int ID = 0;

        /// <summary>
        /// Only R, G and B are edited; alpha keeps the value given to the constructor.
        /// </summary>
        public Color Colour = Color.White;
        
        /// <summary>
        /// Filled by AddPresets; preset i is reported with argument 30 + i.
        /// </summary>
        private List<Color> Presets = null;
        private List<Button> PresetButtons = null;

        private AnimatedSprite Sprite;

        public Slider SliderRed = null;
        public Slider SliderGreen = null;
        public Slider SliderBlue = null;
        public InputTextBox InputRed = null;
        public InputTextBox InputGreen = null;
        public InputTextBox InputBlue = null;

        /// <summary>
        /// Channel arguments read back in OnFunction; presets start at 30, so these must stay below
        /// 30.
        /// </summary>
        private const int RED = 20;
        private const int GREEN = 21;
        private const int BLUE = 22;

        /// <summary>
        /// Raised by OnColourChanged after Colour is rebuilt and before the parent is told.
        /// </summary>
        public event EventHandler ColourChanged;

        /// <summary>
        /// Copies the parent's main player number and joystick ID; OnAdded reads MainPlayerNo to
        /// decide whether mouse input stays on.
        /// </summary>
        public ColourSetter(UserInterface parentUI, int id, Color colour) : base(parentUI.Game) {
            ParentUI = parentUI;
            ID = id;
            Colour = colour;
            MainPlayerNo = ParentUI.MainPlayerNo;
            MainPlayerJoystickID = ParentUI.MainPlayerJoystickID;

            RectangleShape back = new RectangleShape(new Vector2f(310, 168));
            back.FillColor = new Color(0, 0, 0, 100);
            back.OutlineThickness = 3;
            back.OutlineColor = new Color(255, 255, 255, 230);
            AddChild(back, true);
        }

        /// <summary>
        /// Builds one channel slider: a 190 by 6 grey track centred on the slider's y (top at -3),
        /// the handle sprite, and a 1-pixel-wide Fill bar at the same spot whose colour shows the
        /// channel value. The channel constant is the slider's only argument.
        /// </summary>
        private Slider AddSlider(int argument) {
            RectangleShape sliderBack = new RectangleShape(new Vector2f(190, 6));
            sliderBack.FillColor = new Color(160, 160, 160, 255);
            sliderBack.Position = new Vector2f(0, -3);
            AnimatedSprite s = Graphics.GetAnimatedSprite(Game, "gui/component/colourSetterSlider.xml");
            Slider slider = new Slider(this, ID, s, new Vector2f(sliderBack.Size.X, 0), new Vector2f(), 0, new object[] { argument });
            // The offset is the setter's global position at the moment the slider is built, during
            // OnAdded.
            slider.Offset = GlobalPosition();
            slider.Fill = new RectangleShape(new Vector2f(1, sliderBack.Size.Y));
            slider.Fill.Position = sliderBack.Position;
            slider.AddChild(s, true);
            slider.AddChild(sliderBack, true);
            slider.AddChild(slider.Fill, true);
            AddChild(slider, true);

            return slider;
        }

        /// <summary>
        /// PresetButtons is read without a null check, so AddPresets must have been called. Sliders
        /// sit 36 px apart at y 26, 62 and 98; each text box is 16 px higher at x 224.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();

            SliderRed = AddSlider(RED);            
            SliderRed.Position = new Vector2f(15, 26);
            SliderGreen = AddSlider(GREEN);
            SliderGreen.Position = new Vector2f(15, 62);
            SliderBlue = AddSlider(BLUE);
            SliderBlue.Position = new Vector2f(15, 98);
            
            // At most three characters, so values up to 999 can be typed; the TextChanged handlers
            // clamp them to 255. The starting "255" is replaced by UpdateValues below.
            InputRed = new InputTextBox(this, "255", Fonts.ComicBook, 24, 70, 31);
            InputRed.Position = new Vector2f(224, 10);
            InputRed.Name = "Red Value";
            InputRed.Style.BackColour = new Color(255, 255, 255, 120);
            InputRed.StyleOver.BackColour = new Color(255, 255, 255, 150);
            InputRed.StyleActive.BackColour = new Color(255, 255, 255, 200);
            InputRed.RestrictToNumbers = true;
            InputRed.MaxLength = 3;
            InputRed.TextChanged += InputRed_TextChanged;
            AddChild(InputRed, true);
            // Only the text boxes are put in Components here; the sliders are added as children
            // only.
            Components.Add(InputRed);
            InputGreen = new InputTextBox(this, "255", Fonts.ComicBook, 24, 70, 31);
            InputGreen.Position = new Vector2f(224, 46);
            InputGreen.Name = "Green Value";
            InputGreen.Style.BackColour = new Color(255, 255, 255, 120);
            InputGreen.StyleOver.BackColour = new Color(255, 255, 255, 150);
            InputGreen.StyleActive.BackColour = new Color(255, 255, 255, 200);
            InputGreen.RestrictToNumbers = true;
            InputGreen.MaxLength = 3;
            InputGreen.TextChanged += InputGreen_TextChanged;
            AddChild(InputGreen, true);
            Components.Add(InputGreen);
            InputBlue = new InputTextBox(this, "255", Fonts.ComicBook, 24, 70, 31);
            InputBlue.Position = new Vector2f(224, 82);
            InputBlue.Name = "Blue Value";
            InputBlue.Style.BackColour = new Color(255, 255, 255, 120);
            InputBlue.StyleOver.BackColour = new Color(255, 255, 255, 150);
            InputBlue.StyleActive.BackColour = new Color(255, 255, 255, 200);
            InputBlue.RestrictToNumbers = true;
            InputBlue.MaxLength = 3;
            InputBlue.TextChanged += InputBlue_TextChanged;
            AddChild(InputBlue, true);
            Components.Add(InputBlue);

            // Slider values are fractions from 0 to 1: R = 128 gives 128/255 ≈ 0.502, which
            // UpdateValues turns back into Math.Round(255 × 0.502) = 128.
            SliderRed.SetValue((float)Colour.R / 255, false);
            SliderGreen.SetValue((float)Colour.G / 255, false);
            SliderBlue.SetValue((float)Colour.B / 255, false);
            UpdateValues();
            // When the main player is not 0, mouse input is turned off on the sliders and text
            // boxes; the preset buttons keep theirs.
            if (MainPlayerNo != 0)
            {
                SliderRed.MouseEnabled = false;
                SliderGreen.MouseEnabled = false;
                SliderBlue.MouseEnabled = false;
                InputRed.MouseEnabled = false;
                InputGreen.MouseEnabled = false;
                InputBlue.MouseEnabled = false;
            }

            // Navigation grid: the sliders form one column and the text boxes another, with left
            // and right joining each channel's pair.
            SliderRed.ComponentDown = SliderGreen;
            SliderGreen.ComponentUp = SliderRed;
            SliderGreen.ComponentDown = SliderBlue;
            SliderBlue.ComponentUp = SliderGreen;
            SliderRed.ComponentRight = InputRed;
            SliderGreen.ComponentRight = InputGreen;
            SliderBlue.ComponentRight = InputBlue;
            InputRed.ComponentLeft = SliderRed;
            InputRed.ComponentDown = InputGreen;
            InputGreen.ComponentUp = InputRed;
            InputGreen.ComponentLeft = SliderGreen;
            InputGreen.ComponentDown = InputBlue;
            InputBlue.ComponentUp = InputGreen;
            InputBlue.ComponentLeft = SliderBlue;

            // Down from the blue row leads to the first preset, and every preset leads up to the
            // blue slider.
            if (PresetButtons.Count > 0) {
                SliderBlue.ComponentDown = PresetButtons[0];
                InputBlue.ComponentDown = PresetButtons[0];
            }

            for (int i = 0; i < PresetButtons.Count; i++) {
                // Sets again the swatch-sized hit rect measured from each button's global
                // position, as AddPresets did.
                PresetButtons[i].HitRectAddGlobalPos = true;
                PresetButtons[i].HitRect = new FloatRect(0, 0, PresetButtons[i].HitRect.Width, PresetButtons[i].HitRect.Height);
                PresetButtons[i].ComponentUp = SliderBlue;
            }
        }

        public override void Deinit()
        {
            // The null check skips the sliders when OnAdded never built them or an earlier Deinit
            // already cleared them; only the sliders are handled here.
            base.Deinit();
            if (SliderRed != null) {
                SliderRed.Deinit();
                SliderGreen.Deinit();
                SliderBlue.Deinit();
                SliderRed = null;
                SliderGreen = null;
                SliderBlue = null;
            }
        }

        /// <summary>
        /// Replaces any earlier presets. Each 24 by 24 swatch sits in a button made with an empty
        /// sprite name, so the button has no Sprite and hover shows its Graphic, a 3 px white
        /// outline. Buttons are 34 px apart from x = 19 at y = 130, so preset 2 is at x = 87.
        /// </summary>
        public void AddPresets(params Color[] presets) {
            Presets = presets.ToList();
            PresetButtons = new List<Button>();
            for (int i = 0; i < Presets.Count; i++) {
                RectangleShape swatch = new RectangleShape(new Vector2f(24, 24));
                swatch.OutlineThickness = 1.5f;
                swatch.OutlineColor = new Color(255, 255, 255, 200);
                swatch.FillColor = Presets[i];
                Button button = AddButton("", ID, this, 30 + i);
                button.Graphic = new DisplayObject();
                button.GraphicVisibleOnHover = true;
                button.Graphic.Visible = false;
                RectangleShape over = new RectangleShape(new Vector2f(24, 24));
                over.OutlineThickness = 3;
                over.OutlineColor = new Color(255, 255, 255, 220);
                over.FillColor = new Color(0, 0, 0, 0);
                button.AddChild(swatch, true);
                button.AddChild(button.Graphic, true);
                button.Graphic.AddChild(over, true);
                button.Position = new Vector2f(19 + 34 * i, 130);
                button.HitRectAddGlobalPos = true;
                // Since the button has no Sprite, this swatch-sized rect is offset by the button's
                // global position.
                button.HitRect = new FloatRect(0, 0, swatch.Size.X, swatch.Size.Y);
                
                PresetButtons.Add(button);

                // Chains each preset to its neighbour for left and right navigation.
                if (i > 0) {
                    button.ComponentLeft = PresetButtons[i - 1];
                    PresetButtons[i - 1].ComponentRight = button;
                }
            }
        }

        /// <summary>
        /// Redraws all three fills and texts from the slider values; Colour is not touched.
        /// </summary>
        public void UpdateValues() {
            SliderRed.Fill.FillColor = new Color((byte)Math.Round(255 * (SliderRed.GetValue())), 0, 0);
            SliderGreen.Fill.FillColor = new Color(0, (byte)Math.Round(255 * SliderGreen.GetValue()), 0);
            SliderBlue.Fill.FillColor = new Color(0, 0, (byte)Math.Round(255 * SliderBlue.GetValue()));
            InputRed.DisplayedString = ((byte)Math.Round(255 * (SliderRed.GetValue()))).ToString();
            InputGreen.DisplayedString = ((byte)Math.Round(255 * SliderGreen.GetValue())).ToString();
            InputBlue.DisplayedString = ((byte)Math.Round(255 * SliderBlue.GetValue())).ToString();
        }

        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            // args must be non-null with an int first element; a preset argument of 30 + i maps
            // back to Presets[i] below.
            int argID = (int)args[0];
            switch (argID)
            {
                case RED:
                    SliderRed.Fill.FillColor = new Color((byte)Math.Round(255 * (SliderRed.GetValue())), 0, 0);
                    InputRed.DisplayedString = ((byte)Math.Round(255 * (SliderRed.GetValue()))).ToString();
                    break;
                case GREEN:
                    SliderGreen.Fill.FillColor = new Color(0, (byte)Math.Round(255 * SliderGreen.GetValue()), 0);
                    InputGreen.DisplayedString = ((byte)Math.Round(255 * SliderGreen.GetValue())).ToString();
                    break;
                case BLUE:
                    SliderBlue.Fill.FillColor = new Color(0, 0, (byte)Math.Round(255 * SliderBlue.GetValue()));
                    InputBlue.DisplayedString = ((byte)Math.Round(255 * SliderBlue.GetValue())).ToString();
                    break;
                default:
                    break;
            }

            // A preset rewrites Colour and every control. Sliders and text boxes change only their
            // own channel, and Colour is then rebuilt in OnColourChanged.
            if (argID >= 30) {
                Colour = Presets[(int)args[0] - 30];
                SliderRed.SetValue((float)Colour.R / 255, false);
                SliderGreen.SetValue((float)Colour.G / 255, false);
                SliderBlue.SetValue((float)Colour.B / 255, false);
                UpdateValues();
            }
            OnColourChanged();
        }

        private void OnColourChanged() {
            // Colour and the colour sent to the parent are rebuilt from the text boxes. An
            // empty box counts as 0, and values are clamped to 255.
            Colour = new Color(
                InputRed.DisplayedString == "" ? (byte)0 : (byte)Math.Min(int.Parse(InputRed.DisplayedString), 255),
                InputGreen.DisplayedString == "" ? (byte)0 : (byte)Math.Min(int.Parse(InputGreen.DisplayedString), 255),
                InputBlue.DisplayedString == "" ? (byte)0 : (byte)Math.Min(int.Parse(InputBlue.DisplayedString), 255),
                Colour.A);
            // Listeners hear first. The parent then gets this setter's ID, its main joystick ID
            // and one Color built with the three-argument constructor, so its alpha is 255
            // whatever Colour.A is.
            ColourChanged?.Invoke(this, EventArgs.Empty);
            if (ParentUI != null)
                ParentUI.OnFunction(ID, ParentUI.MainPlayerJoystickID,
                    new object[] {
                        new Color(Colour.R, Colour.G, Colour.B)
                    });
        }

        /// <summary>
        /// An empty box returns early, so the slider keeps its old value, while OnColourChanged
        /// later reads the box as 0. Typing 300 clamps to 255, rewrites the text and sets the
        /// slider to 1.
        /// </summary>
        private void InputRed_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InputRed.DisplayedString == "")
                return;
            int r = int.Parse(InputRed.DisplayedString);
            if (r > 255) {
                r = 255;
                InputRed.DisplayedString = "255";
            }
            SliderRed.SetValue((float)r / 255, false);
            SliderRed.Fill.FillColor = new Color((byte)Math.Round(255 * (SliderRed.GetValue())), 0, 0);
            OnColourChanged();
        }

        /// <summary>
        /// Same steps as the red handler, for green.
        /// </summary>
        private void InputGreen_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InputGreen.DisplayedString == "")
                return;
            int g = int.Parse(InputGreen.DisplayedString);
            if (g > 255) {
                g = 255;
                InputGreen.DisplayedString = "255";
            }
            SliderGreen.SetValue((float)g / 255, false);
            SliderGreen.Fill.FillColor = new Color(0, (byte)Math.Round(255 * SliderGreen.GetValue()), 0);
            OnColourChanged();
        }

        /// <summary>
        /// Same steps as the red handler, for blue.
        /// </summary>
        private void InputBlue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InputBlue.DisplayedString == "")
                return;
            int b = int.Parse(InputBlue.DisplayedString);
            if (b > 255) {
                b = 255;
                InputBlue.DisplayedString = "255";
            }
            SliderBlue.SetValue((float)b / 255, false);
            SliderBlue.Fill.FillColor = new Color(0, 0, (byte)Math.Round(255 * SliderBlue.GetValue()));
            OnColourChanged();
        }

        /// <summary>
        /// Sets sliders, fills and text boxes directly. SetValue itself neither rebuilds Colour nor
        /// calls OnColourChanged, so no ColourChanged event or parent call comes from it.
        /// </summary>
        public void SetValue(byte r, byte g, byte b) {
            SliderRed.SetValue((float)r / 255, false);
            SliderRed.Fill.FillColor = new Color(r, 0, 0);
            InputRed.DisplayedString = r.ToString();
            SliderGreen.SetValue((float)g / 255, false);
            SliderGreen.Fill.FillColor = new Color(0, g, 0);
            InputGreen.DisplayedString = g.ToString();
            SliderBlue.SetValue((float)b / 255, false);
            SliderBlue.Fill.FillColor = new Color(0, 0, b);
            InputBlue.DisplayedString = b.ToString();
        }
    }
}
