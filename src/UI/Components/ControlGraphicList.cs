/*
 * Builds a horizontal row of control graphics for display or editing, with optional "/" separators
 * between them. The display constructor leaves ID at -1 and runs Setup at once. The bindings
 * constructor sets ID to 50 plus the row id, creates a Plus button and a hidden prompt, and leaves
 * Setup to be called later. In bindings mode, Setup ends by calling SortPositions, which lays the
 * row out again and links button navigation left and right within the row and up and down to the
 * row above in ControlBindingsUI.ControlGraphics.
 */
using System.Collections.Generic;
using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
    class ControlGraphicList : DisplayObject
    {
        // Ordered list of Control Graphics
        public Button Plus;
        public ControlBindings ControlBindingsUI;
        /// <summary>
        /// Replaced by a new list on every Setup call, and null until the first one, so the
        /// bindings constructor must be followed by Setup before SortPositions runs.
        /// </summary>
        public List<ControlGraphic> ControlGraphics;
        /// <summary>
        /// -1 means display mode; in bindings mode, SortPositions derives the row above from this
        /// value.
        /// </summary>
        public int ID = -1;
        /// <summary>
        /// Span from the left edge of the first graphic to the right edge of the last, without the
        /// trailing 14-pixel gap.
        /// </summary>
        public float ActualWidth = 0;
        public bool Shadows = true;

        public TextOutlined RecordText;

        public ControlGraphicList(ControlBindings ControlBindingsUI, int id, bool shadows = true)
        {
            this.ControlBindingsUI = ControlBindingsUI;

            ID = 50 + id;
            Shadows = shadows;
            Plus = ControlBindingsUI.ParentUI.AddButton("gui/button/simplePlus.xml", ID, this, new object[] { 0 });
            AddChild(Plus, true, true);

            RecordText = new TextOutlined(Language.UI_SET_CONTROLS_PRESSKEY, Fonts.Default, 38, 2, new SFML.System.Vector2f(0, 1));
            // Right-aligns the prompt so that it ends 10 pixels before x = 680.
            RecordText.Position = new SFML.System.Vector2f(680 - RecordText.Text.GetGlobalBounds().Width - 10, -20);
            RecordText.Visible = false;
        }

        public ControlGraphicList(Game Game, List<int> controls, bool slashes = false, bool shadows = true)
        {
            Shadows = shadows;
            Setup(Game, controls, false, slashes);
        }

        public void Setup(Game Game, List<int> controls, bool clear = true, bool slashes = false, bool deleteGraphics = true)
        {
            ControlGraphics = new List<ControlGraphic>();

            if (clear)
            {
                // Every child except Plus is removed, RecordText included; SortPositions adds it
                // back later. The index steps back after each removal because the later children
                // shift down by one.
                for (int i = 0; i < NumChildren; i++)
                {
                    if (GetChildAt(i) is Button && (GetChildAt(i) as Button) == Plus)
                        continue;
                    RemoveChildAt(i, !deleteGraphics, true);
                    i--;
                }
            }

            if (controls == null)
                return;

            // Sort out "doubles" of the same key
            if (controls.Count == 2 && controls[0] == controls[1])
                controls.RemoveAt(1);

            float x = 0;

            for (int i = 0; i < controls.Count; i++)
            {
                ControlGraphic g = new ControlGraphic(Game, controls[i], Shadows, ID, i + 1, ControlBindingsUI);
                // Each graphic is centred at x, which advances by half widths. For two 40-wide
                // graphics with no slashes, the centres fall at 20 and 74 and x ends at 108.
                x += g.Graphic.Width / 2f;
                g.Position = new SFML.System.Vector2f(x, -3);
                AddChild(g, true, true);
                ControlGraphics.Add(g);

                if (slashes && i != controls.Count - 1)
                {
                    // With slashes and two 40-wide graphics, the slash sits at 48, x then moves to
                    // 66, and the second graphic's centre lands at 86.
                    x += g.Graphic.Width / 2f + 8;
                    TextOutlined t = new TextOutlined("/", Fonts.Default, 40, 2, new SFML.System.Vector2f(0, 2));
                    t.Position = new SFML.System.Vector2f(x, -20);
                    AddChild(t, true, true);
                    x += 18;
                }
                else
                    x += g.Graphic.Width / 2f + 14;
            }

            // Drops the gap added after the last graphic: 108 - 14 = 94 in the example above.
            ActualWidth = x - 14;

            if (ID != -1)
                SortPositions();
        }

        public void SortPositions()
        {
            float x = 0;
            for (int i = 0; i < NumChildren; i++)
            {
                // Slash texts, Plus and RecordText are skipped, so only graphics are repositioned,
                // with plain 14-pixel gaps.
                if (!(GetChildAt(i) is ControlGraphic))
                    continue;
                x += (GetChildAt(i).Graphic.Width / 2f);
                GetChildAt(i).Position = new SFML.System.Vector2f(x, -3);
                x += (GetChildAt(i).Graphic.Width / 2f + 14);
            }

            if (Plus != null)
            {
                // Plus goes 20 pixels after the last gap. RecordText only exists in the bindings
                // constructor, which also creates Plus.
                Plus.Position = new SFML.System.Vector2f(x + 20, -3);
                if (RecordText.Parent == null)
                    AddChild(RecordText, true, true);
            }

            ActualWidth = x - 14;

            // Navigation is linked only when the graphics have buttons.
            if (ControlGraphics.Count == 0 || ControlGraphics[0].Button == null)
                return;

            // ID is 50 plus the row id, so d is the index of the row above.
            int d = ID - 51;
            for (int i = 0; i < ControlGraphics.Count; i++)
            {
                // Matches the 1-based index that Setup passes to each ControlGraphic.
                ControlGraphics[i].Button.Arguments[0] = i + 1;
                if (i < ControlGraphics.Count - 1)
                {
                    ControlGraphics[i].Button.ComponentRight = ControlGraphics[i+1].Button;
                }
                else
                {
                    ControlGraphics[i].Button.ComponentRight = Plus;
                    Plus.ComponentLeft = ControlGraphics[i].Button;
                }
                if (i > 0)
                {
                    ControlGraphics[i].Button.ComponentLeft = ControlGraphics[i - 1].Button;
                }
                else
                {
                    ControlGraphics[i].Button.ComponentLeft = null;
                }

                if (ControlBindingsUI != null && ID != -1 && ID != 50)
                {
                    // If the row above has no list, it falls back one more row; its buttons' down
                    // link is then pointed at this row's Plus.
                    if (ControlBindingsUI.ControlGraphics[d] == null)
                        d--;
                    ControlGraphics[i].Button.ComponentUp = ControlBindingsUI.ControlGraphics[d].Plus;
                    for (int j = 0; j < ControlBindingsUI.ControlGraphics[d].ControlGraphics.Count; j++)
                    {
                        ControlBindingsUI.ControlGraphics[d].ControlGraphics[j].Button.ComponentDown = Plus;
                    }
                }
            }
        }
    }
}
