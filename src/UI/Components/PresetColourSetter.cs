/*
 * Shows a grid of hair colour buttons on a translucent, outlined panel. The buttons are registered
 * with the parent UI in OnAdded, in two rows of seven, and linked to each other for left, right,
 * up and down navigation. Each button is added with one less than the sprite frame its colour
 * sprite shows, and HighlightCurrent maps CurrentColourSelection back to its button.
 */
using System;
using System.Collections.Generic;
using TALBETRA;
using TALBETRA.Display;
using System.Xml.Serialization;
using SFML.System;
using SFML.Window;
using SFML.Graphics;

namespace TALBETRA.UI.Components
{
    class PresetColourSetter : UserInterface
    {
        private UserInterface ParentUI;
        private int ID;
        public int CurrentColourSelection = 0;

        private List<Button> ColourButtons = new List<Button>();
        /// <summary>
        /// Display order of the colours, as sprite frame numbers 1 to 14. A colour's position in
        /// this list is its grid slot.
        /// </summary>
        private List<int> HairColours = new List<int> { 1, 12, 2, 3, 13, 4, 14, 5, 6, 7, 8, 9, 11, 10 };

        public PresetColourSetter(UserInterface parentUI, int id, Vector2f pos = default(Vector2f)) : base(parentUI.Game)
        {
            this.ParentUI = parentUI;
            this.ID = id;
            this.Position = pos;
            RectangleShape background = new RectangleShape(new Vector2f(322, 94));
            background.FillColor = new Color(0, 0, 0, 100);
            background.OutlineThickness = 3;
            background.OutlineColor = new Color(255, 255, 255, 230);
            this.AddChild(background);
        }

        public override void OnAdded()
        {
            base.OnAdded();

            int XPos = 0;
            int YPos = 0;
            for (int i = 0; i < this.HairColours.Count; i++)
            {
                Button b = this.ParentUI.AddButton("", this.ID, this, this.HairColours[i] - 1);
                // Slots are 45 pixels apart starting at (25, 24), which keeps every circle inside
                // the 322 by 94 panel.
                b.Position = new Vector2f(25 + 45 * XPos, 24 + 45 * YPos);

                // A white circle serves as the hover highlight. It starts hidden and is shown only
                // when the button is hovered.
                b.Graphic = new DisplayObject();

                CircleShape shape = new CircleShape(22);
                shape.Origin = new Vector2f(shape.Radius, shape.Radius);
                shape.FillColor = Color.White;
                b.Graphic.AddChild(shape);

                b.AddChild(b.Graphic);

                AnimatedSprite colourSprite = Graphics.GetAnimatedSprite(this.Game, "gui/component/hairColourButton.xml");
                colourSprite.GotoAndStop(this.HairColours[i]);
                b.AddChild(colourSprite);

                b.GraphicVisibleOnHover = true;
                b.Graphic.Visible = false;

                b.HitRectAddGlobalPos = true;
                // The 40 by 40 hit box is centred on the button position, as is the circle, whose
                // origin is its centre.
                b.HitRect = new FloatRect(-20, -20, 40, 40);

                this.ColourButtons.Add(b);

                // The code treats this button as the last entry of ParentUI.Components, so Count -
                // 2 is the previous button. The row starts, slots 0 and 7, get no left neighbour.
                if (i != 0 && i != 7)
                {
                    b.ComponentLeft = this.ParentUI.Components[this.ParentUI.Components.Count - 2];
                    this.ParentUI.Components[this.ParentUI.Components.Count - 2].ComponentRight = b;
                }
                // Second-row slots, 7 to 13, link upward to the entry seven places earlier, which
                // is the button directly above.
                if (i > 6)
                {
                    b.ComponentUp = this.ParentUI.Components[this.ParentUI.Components.Count - 8];
                    this.ParentUI.Components[this.ParentUI.Components.Count - 8].ComponentDown = b;
                }


                XPos++;
                if (i == 6) { YPos++; XPos = 0; }
            }
        }

        public void HighlightCurrent(int joystickID = -1)
        {
            // CurrentColourSelection is the zero-based number, so 11 looks up frame 12, which is
            // slot 1. A value outside 0 to 13 gives an IndexOf of -1, which the list indexer
            // rejects with an exception.
            this.ColourButtons[this.HairColours.IndexOf(this.CurrentColourSelection + 1)].Select(joystickID);
        }
    }
}
