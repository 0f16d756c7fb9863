/*
 * Shows one hat or facewear buff slot as a stack of buttons, one per buff, collapsed onto the
 * current choice and fanned out vertically when opened. The constructor builds every button at Y 0
 * with only the selected one visible. Open, Close, SetSelection, Scroll and the selection handler
 * only change per-button target heights, and Update slides each button toward its target every
 * frame. Buttons, ButtonsTargetY and SelectedID must therefore stay index-aligned. Unlock flags
 * come from the save data of the player who owns the parent menu's perk shop.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    internal class BuffList : UserInterfaceComponent
    {
        public Button SelectedButton;
        public int SelectedID = -1;
        public bool Opened = false;

        List<Button> Buttons;
        /// <summary>
        /// Parallel to Buttons: the Y each button eases toward, where 0 is the collapsed slot
        /// position shared by the whole stack.
        /// </summary>
        List<float> ButtonsTargetY;

        bool Facewear;


        public BuffList(UserInterface ui, int id, bool facewear, int selection, bool canSetBuffs) : base(ui, id)
        {
            Facewear = facewear;
            // When the player may choose, no selection falls back to the first buff, so -1 only
            // reaches GetBuffButton for a read-only slot.
            if (canSetBuffs && selection == -1) selection = 0;
            SelectedID = selection == -1 ? 0 : selection;
            Buttons = new List<Button>();
            ButtonsTargetY = new List<float>();
            // The selected button carries the source icon only when buffs can be set; in read-only
            // mode it is the only button and is disabled below.
            SelectedButton = GetBuffButton(selection, canSetBuffs);
            if (canSetBuffs)
            {
                int count = Facewear ? HatBuffMenu.FacewearBuffs.Count : HatBuffMenu.HatBuffs.Count;
                for (int i = 0; i < count; i++)
                {
                    Button button;
                    // Other buffs start disabled and hidden under the selected one; Open reveals
                    // them.
                    if (i != selection)
                    {
                        button = GetBuffButton(i);
                        button.Enabled = false;
                        button.Visible = false;
                    }
                    else
                        button = SelectedButton;
                    Buttons.Add(button);
                    ButtonsTargetY.Add(0f);
                    // In local multiplayer, when the main player is not player 0, these buttons
                    // ignore the mouse.
                    if (UI.MainPlayerNo != 0 && Game.LocalMultiplayer) button.MouseEnabled = false;

                    // Chains controller navigation so up and down move between neighbouring buffs.
                    if (i > 0)
                    {
                        Buttons[i].ComponentUp = Buttons[i - 1];
                        Buttons[i - 1].ComponentDown = Buttons[i]; ;
                    }
                }

                // All buttons share Y 0 while collapsed, so the selected one is drawn on top to be
                // the one seen.
                MoveChildToTop(SelectedButton);
            }
            else
                SelectedButton.Enabled = false;
        }

        public void Open()
        {
            Opened = true;
            // Re-links the selected button to its neighbours, with bounds checks for the first and
            // last buff.
            if (SelectedID != 0)
                Buttons[SelectedID].ComponentUp = Buttons[SelectedID - 1];
            if (SelectedID != Buttons.Count - 1)
                Buttons[SelectedID].ComponentDown = Buttons[SelectedID + 1];

            (UI as HatBuffMenu).SelectionDefault = SelectedButton;
            (SelectedButton.Sprite as AnimatedSprite).SetFrame(3);
            // Frame 3 marks the open selection, and hover frame switching is turned off so
            // hovering cannot replace it.
            SelectedButton.ChangeFrameOnHover = false;
            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].Visible = true;
                // Every button is shown, but only unlocked buffs become selectable.
                if (Facewear ? Game.Players[(UI as HatBuffMenu).PerkShop.PlayerNo].SaveData.FacewearUnlocks[i] : Game.Players[(UI as HatBuffMenu).PerkShop.PlayerNo].SaveData.HatUnlocks[i])
                    Buttons[i].Enabled = true;
                // Offsets by 128 per slot relative to the selection, so the selected button stays
                // where it is: with SelectedID 2, buttons 0 to 3 target -256, -128, 0 and 128.
                ButtonsTargetY[i] = 128 * (i - SelectedID);
            }
            SelectedButton.Select(UI.MainPlayerJoystickID);
        }

        public void Close()
        {
            Opened = false;
            (SelectedButton.Sprite as AnimatedSprite).SetFrame(2);
            SelectedButton.ChangeFrameOnHover = true;
            SelectedButton.Select(UI.MainPlayerJoystickID);
            for (int i = 0; i < Buttons.Count; i++)
            {
                // Only non-selected buttons are disabled; they stay visible until Update sees them
                // collapsed.
                if (i != SelectedID)
                {
                    Buttons[i].Enabled = false;
                }
                // All targets return to 0 so the stack slides back onto the selected slot.
                ButtonsTargetY[i] = 0;
            }
            (UI as HatBuffMenu).UpdateLayout();
        }

        public void SetSelection(int id)
        {
            // Ignores a repeat of the current choice, -1, and indices past the last button.
            if ((id == SelectedID || id == -1) || id >= Buttons.Count) return;

            // Returns the previous choice to frame 1 and normal hover so only one button shows the
            // open look.
            if (Opened && SelectedButton != null)
            {
                (SelectedButton.Sprite as AnimatedSprite).SetFrame(1);
                SelectedButton.ChangeFrameOnHover = true;
            }
            SelectedID = id;
            SelectedButton = Buttons[id];
            // Brings the new choice above the others so it is the visible one after collapsing.
            MoveChildToTop(SelectedButton);
            if (Opened)
            {
                (SelectedButton.Sprite as AnimatedSprite).SetFrame(3);
                SelectedButton.ChangeFrameOnHover = false;
            }

            // Recentres the fanned list on the new choice; while closed all targets stay 0.
            if (Opened)
            {
                for (int i = 0; i < Buttons.Count; i++)
                    ButtonsTargetY[i] = 128 * (i - SelectedID);
            }
        }

        public void Scroll(float amount)
        {
            if (!Opened) return;

            // Keeps position 0 between the first and last button. A step that would push the first
            // target past 0 snaps the list to start at 0. With four buttons targeting -256 to 128
            // and amount 300, the first would reach 44, so the targets become 0, 128, 256 and 384.
            if (ButtonsTargetY[0] + amount > 0f)
            {
                // Already resting at the top limit, so there is nothing to snap.
                if (Buttons[0].Y == 0) return;

                for (int i = 0; i < Buttons.Count; i++)
                    ButtonsTargetY[i] = 128 * i;
            }
            else if (ButtonsTargetY[ButtonsTargetY.Count - 1] + amount < 0f)
            {
                // Same at the other end: the list snaps so the last button ends at 0, unless it
                // already rests there.
                if (Buttons[Buttons.Count - 1].Y == 0) return;


                for (int i = 0; i < Buttons.Count; i++)
                    ButtonsTargetY[i] = 128 * ((i) - (ButtonsTargetY.Count - 1));
            }
            else
            {
                for (int i = 0; i < Buttons.Count; i++)
                    ButtonsTargetY[i] += amount;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // A read-only list has no buttons, so there is nothing to animate.
            if (Buttons.Count == 0) return;

            for (int i = 0; i < Buttons.Count; i++)
            {
                if (Buttons[i].Y != ButtonsTargetY[i])
                {
                    // Eases toward the target, faster while closed (rate 14) than while open or
                    // scrolling (rate 6).
                    Buttons[i].Y = Utils.LinearInterpolate(Buttons[i].Y, ButtonsTargetY[i], (Opened ? 6 : 14) * dt);
                    // When the mouse was the last input, a synthetic mouse move re-checks hover as
                    // buttons slide under a still cursor; it runs only for the selected button
                    // unless that button has lost selection.
                    if(Game.TouchedMouseLast && (!SelectedButton.Selected || i == SelectedID)) Buttons[i].OnMouseMoved(null, null);
                }
                // After closing, each other button is hidden once both it and the selected button
                // have reached Y 0.
                if (!Opened && i != SelectedID && Buttons[i].Y == 0 && Buttons[SelectedID].Y == 0) Buttons[i].Visible = false;
            }
        }

        Button GetBuffButton(int id, bool showSource = true)
        {
            // Each button is added to the UI, passing this list and the buff index.
            Button b = UI.AddButton("gui/menu/shop/hatBuffItemBack.xml", ID, this, id);
            // For no buff, the list itself is disabled and a bare back button is returned without
            // label or icon.
            if (id == -1)
            {
                Enabled = false;
                return b;
            }
            // A button is usable exactly when the owning player has unlocked that buff. Only
            // usable buttons get highlight handlers; locked ones are dimmed.
            b.Enabled = Facewear ? Game.Players[(UI as HatBuffMenu).PerkShop.PlayerNo].SaveData.FacewearUnlocks[id] : Game.Players[(UI as HatBuffMenu).PerkShop.PlayerNo].SaveData.HatUnlocks[id];
            if (b.Enabled)
            {
                b.OnSelected += OnButtonSelected;
                b.OnUnselected += OnButtonUnSelected;
            }
            else
                b.SetAlpha(120);

            if (showSource)
            {
                // The icon frame is id + 1, so buff 0 shows frame 1; unlocked icons are half-faded
                // and locked ones are tinted dark.
                AnimatedSprite facewearSprite = Graphics.GetAnimatedSprite(Game, Facewear ? "gui/icon/facewear.xml" : "gui/icon/hat.xml");
                facewearSprite.GotoAndStop(id + 1);
                facewearSprite.Position = new Vector2f(385, 5);
                if (b.Enabled)
                    facewearSprite.SetAlpha(120);
                else
                    facewearSprite.SetColor(new Color(0, 0, 0, 80));
                b.AddChild(facewearSprite);
            }

            string rawText = Facewear ? HatBuffMenu.FacewearBuffs[id] : HatBuffMenu.HatBuffs[id];
            // Text without manual line breaks that is longer than 28 characters is wrapped at 28
            // by the utility.
            if (rawText.IndexOf('\n') == -1 && rawText.Length > 28)
                rawText = Utils.InsertNewLines(rawText, 28);

            if (rawText.IndexOf('\n') == -1)
            {
                TextOutlined labelSingle = new TextOutlined(rawText, Fonts.Default, 27, 2, new Vector2f(0, 1.5F));
                FloatRect bounds = labelSingle.GetLocalBounds();
                // Shrinks the font one step at a time until the line fits in 400 pixels, then
                // centres it in the 432-wide button around Y 65.
                while (bounds.Width > 400)
                {
                    labelSingle.CharacterSize--;
                    bounds = labelSingle.GetLocalBounds();
                }

                labelSingle.Position = new Vector2f((432 - bounds.Width)/2, 65 - bounds.Height / 2);

                b.AddChild(labelSingle);
                if (!b.Enabled)
                {
                    labelSingle.Color = new Color(80, 80, 80, 120);
                    labelSingle.OutlineColour = new Color(0, 0, 0, 120);
                }
            }
            else
            {
                string[] labelParts = rawText.Split('\n');
                // Lines are placed at 55 + 30 × startID, stepping startID by one: two lines land
                // at 40 and 70, three at 25, 55 and 85.
                float startID = labelParts.Length == 2 ? -0.5F : -1;
                for (int i = 0; i < labelParts.Length; i++)
                {
                    TextOutlined label = new TextOutlined(labelParts[i], Fonts.Default, 27, 2, new Vector2f(0, 1.5F));
                    FloatRect bounds = label.GetLocalBounds();
                    // Each line shrinks independently, so lines can end up at different sizes.
                    while (bounds.Width > 405)
                    {
                        label.CharacterSize--;
                        bounds = label.GetLocalBounds();
                    }

                    label.Position = new Vector2f((432 - bounds.Width) / 2, 55 + (30 * startID));

                    b.AddChild(label);
                    startID += 1;
                    if (!b.Enabled)
                    {
                        label.Color = new Color(80, 80, 80, 120);
                        label.OutlineColour = new Color(0, 0, 0, 120);
                    }
                }
            }
            return b;
        }
        void OnButtonSelected(object button, EventArgs e)
        {
            for (int i = 0; i < (button as DisplayObject).NumChildren; i++)
            {
                if ((button as DisplayObject).GetChildAt(i) is TextOutlined) 
                    ((button as DisplayObject).GetChildAt(i) as TextOutlined).Color = new Color(255, 215, 55);
            }

            // Keyboard or controller selection scrolls the list so the button stays on screen;
            // with the mouse the list is left alone.
            if (!Game.TouchedMouseLast)
            {
                // The button's screen top is Parent.Y + Y + button Y. If that plus 256 reaches the
                // window height, the list scrolls up by the overlap: with height 720 and top 600
                // this calls Scroll(-136). A negative top scrolls down by its size.
                if (Parent.Y + Y + (button as DisplayObject).Y + 256 >= (int)Game.Size.Y)
                    Scroll(Game.Size.Y - (Parent.Y + Y + (button as DisplayObject).Y + 256));
                else if (Parent.Y + Y + (button as DisplayObject).Y < 0)
                    Scroll(-(Parent.Y + Y + (button as DisplayObject).Y));
            }
        }

        void OnButtonUnSelected(object button, EventArgs e)
        {
            // Restores all label text to white, undoing the gold highlight set on selection.
            for (int i = 0; i < (button as DisplayObject).NumChildren; i++)
            {
                if ((button as DisplayObject).GetChildAt(i) is TextOutlined)
                    ((button as DisplayObject).GetChildAt(i) as TextOutlined).Color = Color.White;
            }
        }
    }
}
