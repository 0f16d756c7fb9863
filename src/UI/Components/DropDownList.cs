/*
 * Implements a drop-down list drawn either from comboBox sprite assets or, when graphic is false,
 * from plain rectangles. The main box shows the selected item. Activating it while hovered opens a
 * panel of item texts, whose height and alpha Update eases toward DropScaleTarget. Activating
 * again takes the hovered item (OverText), reports its index through UI.OnFunction and closes the
 * panel. Mouse handlers subscribed in OnAdded set Over and the hovered item, and OnControlUsed
 * moves the hover with up and down controls. Opening the list disables other UI components, and
 * DisabledUIOnActivate records whether this list did so, letting it re-enable them on close.
 */
using System;
using System.Collections.Generic;       
using SFML.Graphics;            
using TALBETRA;
using TALBETRA.Display;
using SFML.System;
using SFML.Window;

namespace TALBETRA.UI.Components
{
    class DropDownList : UserInterfaceComponent
    {
        /// <summary>
        /// True selects sprite mode, false rectangle mode. End stays null in rectangle mode, and
        /// MainRect and MidRect stay null in sprite mode.
        /// </summary>
        public bool Sprite;

        public DisplayObject Main;
        private DisplayObject Mid;
        private DisplayObject End;
        /// <summary>
        /// Size of the main box used for mouse hit tests and centred item positions. In sprite mode
        /// it is only filled in by OnAdded.
        /// </summary>
        private FloatRect Bounds;
        public RectangleShape MainRect;
        public RectangleShape MidRect;
        public Font Font;

        public TextOutlined Label;
        public TextOutlined SelectedText;

        public bool ListVisible = false;
        /// <summary>
        /// Full height of the item column, set by SetupItems; in sprite mode Update stretches Mid
        /// from it.
        /// </summary>
        private float MidHeight = 0;

        public DisplayObject ItemsHolder;
        public List<TextOutlined> ItemsText = new List<TextOutlined>();
        public List<string> Items;

        public int SelectedItem = 0;

        public bool CenterSelectedText = false;
        private uint CharacterSize;

        public bool CenterItemsText = false;
        private uint CharacerSizeItems;

        /// <summary>
        /// Target for ItemsHolder.ScaleY: 1 while opening, 0 while closing.
        /// </summary>
        private float DropScaleTarget = 0;

        /// <summary>
        /// Item text currently hovered by mouse or reached with the up and down controls; Activate
        /// takes the new selection from it.
        /// </summary>
        protected TextOutlined OverText;
        private bool OverItem = false;

        public Color BackColor = new Color(255, 255, 255, 50);
        public Color ItemTextColor = new Color(117, 114, 105);
        public Color ItemTextColor_Over = new Color(0, 0, 0);

        public EventHandler OnToggled;

        private bool DisabledUIOnActivate = false;

        public DropDownList(UserInterface ui, int id, string label, List<string> items, uint characterSize = 45, uint characterSizeItems = 0, bool graphic = true, Vector2f size = default(Vector2f), Font font = null, Font labelFont = null, bool centerItemsText = true) : base(ui, id) 
        {
            this.Items = items;

            this.CharacterSize = characterSize;
            // A characterSizeItems of 0 means the items use the same size as the selected text.
            this.CharacerSizeItems = characterSizeItems == 0 ? characterSize : characterSizeItems;

            this.Font = font == null ? Fonts.Default : font;
            labelFont = labelFont == null ? this.Font : labelFont;

            this.Sprite = graphic;

            if (this.Sprite)
            {
                // Children are added in the order shadow, Mid, End, Main, so the main sprite comes
                // last among them.
                AnimatedSprite Shadow = Graphics.GetAnimatedSprite(this.Game, "gui/component/comboBox/shadow.xml");
                this.AddChild(Shadow, true, true);

                this.Mid = Graphics.GetAnimatedSprite(this.Game, "gui/component/comboBox/dropMid.xml");
                this.AddChild(this.Mid, true, true);

                this.End = Graphics.GetAnimatedSprite(this.Game, "gui/component/comboBox/dropEnd.xml");
                this.AddChild(this.End, true, true);
                // Mid and End start just under the main sprite; Update moves End down as Mid is
                // stretched.
                this.Mid.Y = 84;
                this.End.Y = 85;

                this.Main = Graphics.GetAnimatedSprite(this.Game, "gui/component/comboBox/main.xml");
                this.AddChild(this.Main, true, true);

                this.Mid.Visible = false;
                this.End.Visible = false;
            }
            else
            {
                // Without a size, the rectangle box defaults to 360 by 75.
                if (size == default(Vector2f)) size = new Vector2f(360, 75);
                this.MainRect = new RectangleShape(size);
                this.MainRect.FillColor = this.BackColor;
                this.Main = new DisplayObject();
                this.Main.AddChild(this.MainRect);

                this.MidRect = new RectangleShape(new Vector2f(size.X, 50));
                this.MidRect.FillColor = this.BackColor;
                this.Mid = new DisplayObject();
                // Mid sits directly under the main rectangle and is added before Main.
                this.Mid.Position = new Vector2f(0, this.MainRect.Size.Y);
                this.Mid.Visible = false;
                this.Mid.AddChild(this.MidRect);

                this.AddChild(this.Mid, true, true);
                this.AddChild(this.Main, true, true);

                this.Bounds = new FloatRect(this.MainRect.Position.X, this.MainRect.Position.Y, this.MainRect.Size.X, this.MainRect.Size.Y);
            }
            

            if (label != "")
            {
                this.Label = new TextOutlined(label, labelFont, 42);
                this.Label.Color = new Color(117, 114, 105);
                float width = this.Sprite ? this.Main.Width : this.MainRect.Size.X;
                // The label is centred over the main box with a 12 pixel gap above it.
                this.Label.Position = new Vector2f((width - this.Label.Text.GetGlobalBounds().Width)/2, -this.Label.Text.GetGlobalBounds().Height - 12);
                this.AddChild(this.Label);
            }
            

            if (this.Sprite)
            {
                this.SelectedText = new TextOutlined(this.Items.Count == 0 ? "" : this.Items[this.SelectedItem], this.Font, this.CharacterSize);
                // An origin at half the text height makes the position's y the vertical centre of
                // the text, here 50 pixels down the sprite.
                this.SelectedText.Origin = new Vector2f(0, this.SelectedText.GetLocalBounds().Height / 2);
                this.SelectedText.Color = new Color(117, 114, 105);
                this.SelectedText.Position = new Vector2f(28, 50);
                this.AddChild(this.SelectedText);
            }
            else
            {
                // Rectangle mode always centres the selected text, and Activate and SelectItem
                // recentre it from MainRect whenever the text changes.
                this.CenterSelectedText = true;
                this.CenterItemsText = centerItemsText;
                this.SelectedText = new TextOutlined(this.Items.Count == 0 ? "" : this.Items[this.SelectedItem], this.Font, this.CharacterSize, 2, new Vector2f(0, 2));
                this.SelectedText.Origin = new Vector2f(0, this.SelectedText.GetLocalBounds().Height / 2);
                this.SelectedText.Position = new Vector2f((this.MainRect.Size.X - this.SelectedText.GetLocalBounds().Width) / 2, this.MainRect.Size.Y / 2);
                this.AddChild(this.SelectedText);

                this.ItemTextColor = Color.White;
                this.ItemTextColor_Over = new Color(255, 212, 86);
            }
            
            this.ItemsHolder = new DisplayObject();
            // Items start 105 pixels down in sprite mode, or 6 pixels below the rectangle in
            // rectangle mode.
            this.ItemsHolder.Position = new Vector2f(0, this.Sprite ? 105 : this.MainRect.Size.Y + 6);
            this.ItemsHolder.Visible = false;
            this.AddChild(this.ItemsHolder);

            // All drop pieces start collapsed at scale 0 and are grown by Update once ShowList
            // sets the target to 1.
            this.Mid.ScaleY = 0;
            if (this.End != null) this.End.ScaleY = 0;
            this.ItemsHolder.ScaleY = 0; 

            SetupItems();
        }

        public override void OnAdded()
        {
            base.OnAdded();
            if (this.Sprite)
            {
                // The sprite size is read here, after the sprite has been added.
                this.Bounds = new FloatRect(0, 0, this.Main.Width, this.Main.Height);
            }
            else
            {
                this.Bounds = new FloatRect(this.MainRect.Position.X, this.MainRect.Position.Y, this.Bounds.Width, this.Bounds.Height);
                this.MainRect.FillColor = this.BackColor;
                this.MidRect.FillColor = this.BackColor;
            }

            // Each handler added here is removed again in OnRemoved.
            this.Game.MouseMoved += OnMouseMoved;
            this.Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            this.Game.NewWindow += OnNewWindow;
        }

        public override void Deinit() 
        {
            base.Deinit();
            this.OnToggled = null;
        }

        public override void OnRemoved() 
        {
            base.OnRemoved();
            this.Game.MouseMoved -= OnMouseMoved;
            this.Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            this.Game.NewWindow -= OnNewWindow;
        }

        void OnNewWindow(object sender, EventArgs e)
        {
            // The click handler is attached to a window object, so a newly created window needs
            // its own subscription.
            this.Game.Window.MouseButtonPressed += OnMouseButtonPressed;
        }

        public override void Select(int joystickID = -1)
        {
            base.Select(joystickID);
            if (this.Sprite) this.Main.SetColor(new Color(220, 220, 220), true);
            else this.Main.SetColor(new Color(this.BackColor.R, this.BackColor.G, this.BackColor.B, (byte)(this.BackColor.A + 40)), true);

            if (this.Sprite) this.SelectedText.Color = Color.Black; else this.SelectedText.Color = new Color(255, 199, 17);
        }
        public override void Unselect(int joystickID = -1)
        {
            base.Unselect(joystickID);
            if (this.Sprite) this.Main.SetColor(Color.White, true);
            else this.Main.SetColor(this.BackColor, true);

            if (this.Sprite) this.SelectedText.Color = new Color(117, 114, 105); else this.SelectedText.Color = Color.White;
        }

        public override void Activate(int joystickID = -1)
        {
            // The joystick ID is not passed on; base.Activate receives -1.
            base.Activate(-1);
            if (this.OverText != null)
            {
                int change = this.SelectedItem;
                // ItemsText is built in the same order as Items, so the index of the hovered text
                // is the item index.
                this.SelectedItem = this.ItemsText.IndexOf(this.OverText);

                if (this.SelectedItem != change)
                {
                    this.SelectedText.DisplayedString = this.OverText.DisplayedString;
                    if (this.CenterSelectedText)
                    {
                        this.SelectedText.Origin = new Vector2f(0, this.SelectedText.GetLocalBounds().Height / 2);
                        this.SelectedText.Position = new Vector2f((this.MainRect.Size.X - this.SelectedText.GetLocalBounds().Width) / 2, this.MainRect.Size.Y / 2);
                    }

                    // Listeners are told only about an actual change, with the new index as the
                    // single argument.
                    UI.OnFunction(this.ID, -1, new object[] { this.SelectedItem });
                }
            }

            // Activation toggles the list. An open list closes, restores components only if this
            // list disabled them, and loses its highlight if the mouse has left. A closed list
            // opens only while Over is true.
            if (this.ListVisible)
            {
                this.HideList();
                if (this.DisabledUIOnActivate)
                {
                    UI.ComponentsEnabled = true;
                    this.DisabledUIOnActivate = false;
                }
                if (!this.Over) this.Unselect();
            }
            else if (Over)
            {
                this.ShowList();
                if (UI.ComponentsEnabled)
                {
                    UI.ComponentsEnabled = false;
                    this.DisabledUIOnActivate = true;
                }
            }
        }

        void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            // Events are ignored while the UI is disabled, unless this list is the one that
            // disabled it.
            if ((!UI.ComponentsEnabled && !this.DisabledUIOnActivate) || !this.Enabled) return;
            Vector2f g = GlobalPosition();
            this.Over = Utils.PointInBounds(Game.MousePos, new FloatRect(g.X, g.Y, this.Bounds.Width, this.Bounds.Height));

            // An open list is not unselected when the mouse leaves. That way OnMouseButtonPressed
            // still activates it on a click elsewhere, and the click closes the list.
            if (this.Over) this.Select();
            else if (!this.ListVisible) this.Unselect();

            if (!this.ListVisible) return;

            // The hit area for the open panel starts under the main box. Its height is MidRect's
            // height in rectangle mode, or the main box height plus End's current Y in sprite
            // mode.
            this.OverItem = Utils.PointInBounds(Game.MousePos, new FloatRect(g.X, g.Y + this.Bounds.Height, this.Bounds.Width, this.End == null ? this.MidRect.Size.Y : this.Bounds.Height + this.End.Y));

            if (!this.OverItem)
            {
                SelectOverText(null);
                return;
            }
            foreach (TextOutlined t in this.ItemsText)
            {
                // Each item's band spans the whole box width and 1.1 times the text height,
                // matching the scale of a hovered item. The first band containing the mouse wins.
                FloatRect rect = t.GetGlobalBounds();
                rect.Left = g.X;
                rect.Top += g.Y + this.ItemsHolder.Y;
                rect.Width = this.Bounds.Width;
                rect.Height *= 1.1f;
                if (Utils.PointInBounds(Game.MousePos, rect))
                {
                    SelectOverText(t);
                    break;
                }
            }
        }

        void OnMouseButtonPressed(object sender, MouseButtonEventArgs e)
        {
            // Only a left click counts, and it activates only while the list is selected.
            if ((!UI.ComponentsEnabled && !this.DisabledUIOnActivate) || !this.Enabled || e.Button != Mouse.Button.Left) return;
            if (this.Selected) this.Activate();
        }

        public void OnControlUsed(object key, bool value)
        {
            // Input is handled only while the list is open. A false value with the first player's
            // cancel or menu control closes it without choosing, because SelectOverText(null)
            // clears the hover before Activate reads it.
            if (!this.ListVisible) return;
            if (!value)
            {
                if (this.Selected && (Config.IsControl(key, this.Game.Config.PlayerControls[0].Control_Cancel) || Config.IsControl(key, this.Game.Config.PlayerControls[0].Control_Menu)))
                {
                    this.SelectOverText(null); this.Activate(); 
                }
                return;
            }
            // The codes 218 and 219 also move up and down the list. With no item hovered, either
            // direction starts at the first item, if there is one.
            if (Config.IsControl(key, Game.Config.PlayerControls[0].Control_MoveUp) || (int)key == 218) 
            {
                if (this.OverText != null)
                {
                    int index = this.ItemsText.IndexOf(this.OverText);
                    // Moving up from the first item keeps the hover where it is.
                    if (index > 0) SelectOverText(this.ItemsText[index - 1]);
                }
                else if (this.ItemsText.Count > 0) SelectOverText(this.ItemsText[0]);
                UI.NavigatedWithMouseLast = false;
            }
            else if (Config.IsControl(key, Game.Config.PlayerControls[0].Control_MoveDown) || (int)key == 219) 
            {
                if (this.OverText != null)
                {
                    int index = this.ItemsText.IndexOf(this.OverText);
                    // Moving down from the last item keeps the hover where it is.
                    if (index < this.ItemsText.Count - 1) SelectOverText(this.ItemsText[index + 1]);
                }
                else if (this.ItemsText.Count > 0) SelectOverText(this.ItemsText[0]);
                UI.NavigatedWithMouseLast = false;
            }
        }

        public void ShowList()
        {
            if (this.ListVisible) return;

            // The item whose text equals the current selection is highlighted before ListVisible
            // is set, so SelectOverText plays no sound. With duplicate texts, the last match stays
            // highlighted.
            string displayedString = this.SelectedText.DisplayedString;
            for (int i = 0; i < this.ItemsText.Count; i++)
            {
                if (displayedString == this.ItemsText[i].DisplayedString) this.SelectOverText(this.ItemsText[i]);
            }

            this.Mid.Visible = true;
            if (this.End != null) this.End.Visible = true;
            this.ItemsHolder.Visible = true;
            this.ListVisible = true;
            // The panel only becomes visible here; Update grows it over the following frames.
            this.DropScaleTarget = 1;

            if (this.OnToggled != null) this.OnToggled(this, EventArgs.Empty);
        }

        public void HideList()
        {
            if (!this.ListVisible) return;

            // Hover styling is reset so the next opening starts with no highlighted item.
            if (this.OverText != null)
            {
                this.OverText.Color = this.ItemTextColor;
                this.OverText.SetScale(1);
                this.OverText = null;
            }

            this.ListVisible = false;
            // Mid, End and ItemsHolder stay visible until Update has shrunk them to 0.
            this.DropScaleTarget = 0;

            if (this.OnToggled != null) this.OnToggled(this, EventArgs.Empty);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (this.ItemsHolder.ScaleY != this.DropScaleTarget)
            {
                // Eases the scale toward the target with a step based on 16 times dt.
                this.ItemsHolder.ScaleY = Utils.LinearInterpolate(this.ItemsHolder.ScaleY, this.DropScaleTarget, 16*dt, true, 0.005f, true);

                // Item alpha follows the scale, so at scale 0.5 the items draw at alpha 127.
                for (int i = 0; i < this.ItemsText.Count; i++) this.ItemsText[i].SetAlpha((byte)(255 * this.ItemsHolder.ScaleY), true);

                if (this.Sprite)
                {
                    // Mid is stretched to MidHeight times the scale minus 60 pixels, never below
                    // 0, and divided by the texture scale. End is then moved to Mid's bottom. For
                    // MidHeight 200 at full scale, Mid covers 140 pixels and End sits at Y 224.
                    this.Mid.ScaleY = Math.Max((this.MidHeight) * this.ItemsHolder.ScaleY - 60, 0) / ((AnimatedSprite)this.Mid).Data.TextureScale;
                    this.End.Y = this.Mid.Y + Math.Max((this.MidHeight) * this.ItemsHolder.ScaleY - 60, 0);
                    this.End.ScaleY = this.ItemsHolder.ScaleY;
                }
                else
                {
                    // Rectangle mode can scale Mid directly because SetupItems already sized
                    // MidRect to the full column.
                    this.Mid.ScaleY = this.ItemsHolder.ScaleY;
                }
                // Once fully closed, the pieces are hidden again.
                if (this.ItemsHolder.ScaleY == 0)
                {
                    this.Mid.Visible = false;
                    if (this.End != null) this.End.Visible = false;
                    this.ItemsHolder.Visible = false;
                }  
            }
        }

        public void SetupItems()
        {
            // The previous texts are removed from ItemsHolder first, so SetupItems can be called
            // again after Items changes.
            if (this.ItemsText.Count != 0) 
            {
                foreach (TextOutlined t in this.ItemsText) this.ItemsHolder.RemoveChild(t);
                this.ItemsText.Clear();
            }

            // Items are stacked from y 8, each placed its text height plus 12 below the previous
            // one. Three items 40 pixels tall end with yPos 164 and a MidHeight of 174.
            float yPos = 8;
            for (int i = 0; i < this.Items.Count; i++) //Setup all the text items in the list
            {
                string text = this.Items[i];
                Font font = this.Font;
                uint characterSize = this.CharacerSizeItems;
                float outlineThickness = this.Sprite ? 0 : 2;
                Vector2f outlineOffset = this.Sprite ? new Vector2f() : new Vector2f(0, 2);
                TextOutlined t = new TextOutlined(text, font, characterSize, outlineThickness, outlineOffset);

                FloatRect rect = t.GetLocalBounds();
                // Text 390 pixels or wider is shrunk by 2 points once and is not measured again.
                if (rect.Width >= 390) //Resize text to fit
                {
                    t.CharacterSize -= 2;
                    rect = t.GetLocalBounds();
                }

                // Centred items use a half-width origin placed at the middle of Bounds; others are
                // left-aligned at x 28.
                t.Origin = new Vector2f(this.CenterItemsText ? rect.Width / 2 : 0, 0);
                t.Color = this.ItemTextColor;
                t.Position = new Vector2f(this.CenterItemsText ? this.Bounds.Width/2 : 28, yPos);
                yPos += rect.Height + 12;

                this.ItemsHolder.AddChild(t);
                this.ItemsText.Add(t);
            }
            if (this.Sprite)
            {
                this.Mid.ScaleY = Math.Max((this.MidHeight) * this.ItemsHolder.ScaleY - 60, 0);
                this.End.Y = this.Mid.Y + this.Mid.ScaleY;
            }
            else
            {
                this.MidRect.Size = new Vector2f(this.MidRect.Size.X, yPos + 10);
            }
            this.MidHeight = yPos + 10;
        }

        public void SelectItem(int item)
        {
            // Out-of-range indices are ignored. Unlike Activate, this neither calls UI.OnFunction
            // nor changes the hovered item.
            if (item < 0 || item >= this.Items.Count) return;
            this.SelectedItem = item;
            this.SelectedText.DisplayedString = this.Items[this.SelectedItem];
            if (this.CenterSelectedText)
            {
                this.SelectedText.Origin = new Vector2f(0, this.SelectedText.GetLocalBounds().Height / 2);
                this.SelectedText.Position = new Vector2f((this.MainRect.Size.X - this.SelectedText.GetLocalBounds().Width)/2, this.MainRect.Size.Y / 2);
            }
        }

        private void SelectOverText(TextOutlined text)
        {
            // Hovering the same text again returns early, so the select sound plays once per
            // change.
            if (this.OverText == text) return;

            if (this.OverText != null) 
            {
                this.OverText.Color = this.ItemTextColor;
                this.OverText.SetScale(1);
                this.OverText = null;
            }
            // Passing null only clears the current hover.
            if (text == null) return;
            this.OverText = text;
            this.OverText.Color = this.ItemTextColor_Over;
            this.OverText.SetScale(1.1f);
            // The sound plays only while the list is open and UI button sounds are enabled in the
            // config.
            if (Game.Config.UIButtonSFX && this.ListVisible) Audio.PlaySound(SFX_Select, 2, 2, 0.05f);
        }
    }   
}
