/*
 * Builds the on-screen icon for a bound control. An integer code is sent to a keyboard,
 * mouse-button or joystick icon loaded from an XML sprite description. Each of those lookups can
 * also insert a faint, offset copy of the icon behind it as a drop shadow. The constructor adds
 * the chosen icon as a child. When it is also given an ID and a bindings UI, it registers the icon
 * as a hoverable button in that UI's parent.
 */
using TALBETRA;
using TALBETRA.Display;
using SFML.System;
using SFML.Window;
using SFML.Graphics;

namespace TALBETRA.UI.Components
{
    class ControlGraphic : DisplayObject
    {
        private Game Game;
        /// <summary>
        /// Icon returned by ControlToGraphic; any shadow is a separate child of this object, not a
        /// child of Graphic.
        /// </summary>
        public AnimatedSprite Graphic;
        /// <summary>
        /// Stays null unless the constructor received both an ID other than -1 and a bindings UI.
        /// </summary>
        public Button Button;

        public ControlGraphic(Game game, object code, bool shadow = true, int ID = -1, int buttonID = -1, ControlBindings ControlBindingsUI = null)
        {
            this.Game = game;
            // ControlToGraphic inserts any shadow at child index 0 before the icon is appended on
            // the next line, so the shadow comes before the icon in the child list.
            this.Graphic = ControlToGraphic(code, shadow);
            this.AddChild(this.Graphic, true, true);
            if (ID != -1 && ControlBindingsUI != null)
            {
                this.Button = ControlBindingsUI.ParentUI.AddButton(this.Graphic, ID, buttonID);
                this.Button.TintOnHover = true;
                // Hovering tints the icon with white at alpha 180 of 255.
                this.Button.TintOnHoverColor = new Color(255, 255, 255, 180);
            }
        }

        /// <summary>
        /// Codes are split by range. Below 150 are keyboard keys, 150 to 199 are mouse buttons
        /// stored as 150 plus the button value, and 200 and up are joystick inputs stored as 200
        /// plus an index. For example, 151 goes to MouseButtonToGraphic and becomes button value 1.
        /// </summary>
        public AnimatedSprite ControlToGraphic(object code, bool useShadow = true)
        {
            int Code = (int)code;
            if (Code < 200)
            {
                if (Code >= 150)
                {
                    return MouseButtonToGraphic((int)code, useShadow);
                }

                return KeyToGraphic((Keyboard.Key)code, useShadow);
            }
            return JoystickInputToGraphic(Code, useShadow);
        }

        public AnimatedSprite KeyToGraphic(Keyboard.Key key, bool useShadow = true)
        {
            string path = "gui/icon/Key/";
             // Keys 0 to 100 map to a file named by the key number padded to two digits, so key 7
             // loads gui/icon/Key/07.xml and key 42 loads 42.xml. Any other value falls back to
             // the generic key icon.
             if ((int)key >= 0 && (int)key <= 100)
            {
                int code = (int)key;
                string str = code.ToString();
                if (str.Length == 1) str = "0" + str;
                path += str + ".xml";
            }
            else path = "gui/icon/control/Key.xml";
            AnimatedSprite graphic = Graphics.GetAnimatedSprite(this.Game, path, true, true);

            if (useShadow)
            {
                // The shadow reuses the icon's sprite data, tinted black at alpha 50 and shifted 3
                // pixels left and 3 down. It is inserted as the first child of this object rather
                // than of the icon.
                AnimatedSprite shadow = new AnimatedSprite(this.Game, graphic.Data, true, true, false);
                shadow.SetBaseColor(new Color(0, 0, 0, 50));
                shadow.Position = new Vector2f(-3, 3);
                this.AddChildAt(shadow, 0, true);
            }

            return graphic;
        }

        public AnimatedSprite MouseButtonToGraphic(int code, bool useShadow = true)
        {
            string path = "gui/icon/control/Mouse.xml";
            // Subtracting 150 recovers the Mouse.Button value; a value matching no case keeps the
            // generic Mouse.xml icon.
            Mouse.Button mb = (Mouse.Button)(code - 150);

            switch (mb)
            {
                case Mouse.Button.Left:
                    {
                        path = "gui/icon/control/MouseLeft.xml"; 
                        break;
                    }
                case Mouse.Button.Right:
                    {
                        path = "gui/icon/control/MouseRight.xml"; 
                        break;
                    }
                case Mouse.Button.Middle:
                    {
                        path = "gui/icon/control/MouseMiddle.xml";
                        break;
                    }
                case Mouse.Button.XButton1:
                    {
                        path = "gui/icon/control/MouseSide2.xml";
                        break;
                    }
                case Mouse.Button.XButton2:
                    {
                        path = "gui/icon/control/MouseSide1.xml";
                        break;
                    }
            }


            AnimatedSprite graphic = Graphics.GetAnimatedSprite(this.Game, path, true, true);

            if (useShadow)
            {
                AnimatedSprite shadow = new AnimatedSprite(this.Game, graphic.Data, true, true, false);
                shadow.SetBaseColor(new Color(0, 0, 0, 50));
                shadow.Position = new Vector2f(-3, 3);
                this.AddChildAt(shadow, 0, true);
            }

            return graphic;
        }

        public AnimatedSprite JoystickInputToGraphic(int code, bool useShadow = true)
        {
            string path = "";

            // After subtracting 200, the index picks one of 24 icons, and several indices share
            // one. Both 6 and 7 use START, 8 and 10 to 13 use LS, 9 and 14 to 17 use RS, and 18 to
            // 21 use DPadDir.
            switch (code - 200)
            {
                case 0: { path = "gui/icon/control/A.xml"; break; }
                case 1: { path = "gui/icon/control/B.xml"; break; }
                case 2: { path = "gui/icon/control/X.xml"; break; }
                case 3: { path = "gui/icon/control/Y.xml"; break; }
                case 4: { path = "gui/icon/control/LB.xml"; break; }
                case 5: { path = "gui/icon/control/RB.xml"; break; }
                case 6: { path = "gui/icon/control/START.xml"; break; }
                case 7: { path = "gui/icon/control/START.xml"; break; }
                case 8: { path = "gui/icon/control/LS.xml"; break; }
                case 9: { path = "gui/icon/control/RS.xml"; break; }
                case 10: { path = "gui/icon/control/LS.xml"; break; }
                case 11: { path = "gui/icon/control/LS.xml"; break; }
                case 12: { path = "gui/icon/control/LS.xml"; break; }
                case 13: { path = "gui/icon/control/LS.xml"; break; }
                case 14: { path = "gui/icon/control/RS.xml"; break; }
                case 15: { path = "gui/icon/control/RS.xml"; break; }
                case 16: { path = "gui/icon/control/RS.xml"; break; }
                case 17: { path = "gui/icon/control/RS.xml"; break; }
                case 18: { path = "gui/icon/control/DPadDir.xml"; break; }
                case 19: { path = "gui/icon/control/DPadDir.xml"; break; }
                case 20: { path = "gui/icon/control/DPadDir.xml"; break; }
                case 21: { path = "gui/icon/control/DPadDir.xml"; break; }
                case 22: { path = "gui/icon/control/LT.xml"; break; }
                case 23: { path = "gui/icon/control/RT.xml"; break; }
            }


            AnimatedSprite graphic = Graphics.GetAnimatedSprite(this.Game, path, true, true);

            // Shared icons are then oriented by index. Index 6 mirrors START horizontally, and the
            // D-pad icon is rotated -90, 90 or 180 degrees for indices 18, 19 and 21, while 20
            // keeps it unrotated.
            switch (code - 200)
            {
                case 6: { graphic.ScaleX = -1; break; }
                case 18: { graphic.Rotation = -90; break; }
                case 19: { graphic.Rotation = 90; break; }
                case 21: { graphic.Rotation = 180; break; }
                case 20: {  break; }
            }

            if (useShadow)
            {
                // Same shadow as for keys; it is built from the sprite data, and no mirroring or
                // rotation is set on it here.
                AnimatedSprite shadow = new AnimatedSprite(this.Game, graphic.Data, true, true, false);
                shadow.SetBaseColor(new Color(0, 0, 0, 50));
                shadow.Position = new Vector2f(-3, 3);
                this.AddChildAt(shadow, 0, true);
            }

            return graphic;
        }

    }
}
