/*
 * Implements a clickable UI button that follows mouse hover, press and release and reports
 * activation to its owning UserInterface and to optional event handlers. When the sprite is an
 * AnimatedSprite, its frame shows the state: frame 1 idle, frame 2 hovered or checked, frame 3
 * held down. Toggle and tinting change that scheme. Init subscribes to the game's mouse and window
 * events, Deinit undoes it, and removal of the sprite triggers Deinit. Mouse moves drive Select
 * and Unselect through MouseOver, and a left release while Over calls Activate, which flips
 * Checked for toggle buttons and then calls UI.OnFunction and OnActivated.
 */
using System;
using System.Linq;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;

namespace TALBETRA.UI.Components
{
    /// <summary>
    /// Payload for the button events: the button's ID and the same Arguments array the button
    /// holds, passed by reference.
    /// </summary>
    public class ButtonEventArgs : EventArgs
    {
        public int ID { get; set; }
        public object[] Args { get; set; }
    }

    class Button : UserInterfaceComponent
    {
        /// <summary>
        /// Main visual. Only an AnimatedSprite gets frame changes and, without a HitRect, is the
        /// only kind that can be hit; other DisplayObjects are just tinted.
        /// </summary>
        public DisplayObject Sprite = null;
        /// <summary>
        /// Secondary visual, used by Select and Unselect only when Sprite is null; it can be shown
        /// on hover and tinted.
        /// </summary>
        public DisplayObject Graphic = null;

        public FloatRect HitRect = new FloatRect(); //New hit rect. Overrides AnimatedSprites if it exists!

        /// <summary>
        /// Raised at the end of Select; Deinit clears this and OnUnselected.
        /// </summary>
        public EventHandler<ButtonEventArgs> OnSelected = null;
        public EventHandler<ButtonEventArgs> OnUnselected = null;
        /// <summary>
        /// Raised at the end of Activate, after UI.OnFunction; Deinit leaves this handler attached.
        /// </summary>
        public EventHandler<ButtonEventArgs> OnActivated = null;

        /// <summary>
        /// With Toggle set, each activation flips Checked and the frame follows Checked (2 when
        /// checked, 1 otherwise) instead of hover and press.
        /// </summary>
        public bool Toggle = false; //Switch the button the clicked and unclicked, rather than the pressed frame.
        private bool _Checked = false;
        /// <summary>
        /// Every set runs OnChecked, so the frame is refreshed even when the value does not change.
        /// </summary>
        public bool Checked
        {
            get { return _Checked; }
            set { _Checked = value; OnChecked(); }
        }
        public bool MouseEnabled = true; //Are mouse events enabled? If false then use the activate function to emulate a mouse activation.
        public bool TintOnHover = false; //Use tint rather than change frame
        public bool TintOnHoverAlphaOnly = false; //Only affect alpha. 0-255 only
        public Color TintOnHoverColor = new Color(255, 255, 255, 120); //normal is (255, 255, 255)
        /// <summary>
        /// Tint restored on Unselect. Select overwrites it with the current tint unless that
        /// already equals TintOnHoverColor, so a repeated Select does not store the hover tint as
        /// the default.
        /// </summary>
        public Color DefaultColor = Color.White;
        public bool GraphicVisibleOnHover = false; //Only show graphic when selected
        public bool ChangeFrameOnHover = true; //Only use when hover is enabled 
        /// <summary>
        /// Read only when Sprite is set: true offsets HitRect by the sprite's global position,
        /// false tests HitRect as given.
        /// </summary>
        public bool HitRectAddPos = true;
        /// <summary>
        /// Read only when Sprite is null: true offsets HitRect by the button's own global position,
        /// false tests HitRect as given.
        /// </summary>
        public bool HitRectAddGlobalPos = false;
        /// <summary>
        /// Uses the sprite without adding it as a child. The sprite must be non-null, since its
        /// Removed event is subscribed. Arguments is a shallow copy, so later changes to the
        /// caller's array do not reach the button.
        /// </summary>
        public Button(UserInterface ui, int id, AnimatedSprite sprite, object[] arguments) : base(ui, id)
        {
            Sprite = sprite;
            if (arguments != null)
                Arguments = (object[])arguments.Clone();
            Sprite.Removed += OnSpriteRemoved;
        }

        /// <summary>
        /// Same as the AnimatedSprite overload; overload resolution picks that one when the
        /// argument's static type is AnimatedSprite.
        /// </summary>
        public Button(UserInterface ui, int id, DisplayObject sprite, object[] arguments) : base(ui, id)
        {
            Sprite = sprite;
            if (arguments != null)
                Arguments = (object[])arguments.Clone();
            Sprite.Removed += OnSpriteRemoved;
        }

        /// <summary>
        /// Loads an animated sprite by name, adds it as a child and stops it on frame 1. An empty
        /// name leaves Sprite null, so the button relies on Graphic and HitRect.
        /// </summary>
        public Button(UserInterface ui, int id, string sprite, params object[] arguments) : base(ui, id)
        {
            if (sprite != "")
            {
                Sprite = Graphics.GetAnimatedSprite(Game, sprite);
                AddChild(Sprite, true);
                ((AnimatedSprite)Sprite).GotoAndStop(1);
                Sprite.Removed += OnSpriteRemoved;
            }
            if (arguments != null)
                Arguments = (object[])arguments.Clone();
        }

        public Button(UserInterface ui, int id, params object[] arguments) : base(ui, id)
        {
            if (arguments != null)
                Arguments = (object[])arguments.Clone();
        }

        /// <summary>
        /// The Initialised guard keeps a second Init from subscribing the handlers twice.
        /// </summary>
        public override void Init()
        {
            if (Initialised)
                return;
            base.Init();
            Game.MouseMoved += OnMouseMoved;
            // Press and release belong to the current window, so OnNewWindow must attach them
            // again when the game opens a new one.
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
            Game.NewWindow += OnNewWindow;
        }

        public override void Deinit()
        {
            if (!Initialised)
                return;
            base.Deinit();
            OnSelected = null;
            OnUnselected = null;
            RemoveMouseEvents();
        }

        /// <summary>
        /// Detaches the four handlers Init attached; press and release are removed from the current
        /// Game.Window only.
        /// </summary>
        public void RemoveMouseEvents()
        {
            Game.MouseMoved -= OnMouseMoved;
            Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
            Game.NewWindow -= OnNewWindow;
        }

        /// <summary>
        /// MouseMoved lives on Game and survives a window change, but press and release must be
        /// attached to the new window, and only while the button is initialised.
        /// </summary>
        private void OnNewWindow(object sender, EventArgs e)
        {
            if (!Initialised)
                return;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        /// <summary>
        /// A button whose sprite is removed shuts itself down.
        /// </summary>
        public void OnSpriteRemoved(object sender, EventArgs e)
        {
            Deinit();
        }

        public virtual void OnMouseMoved(object sender = null, MouseMoveEventArgs e = null)
        {
            if (!(VisibleAtAll() && UI.ComponentsEnabled && Enabled) || !MouseEnabled)
                return;
            // changeFrame ignores ChangeFrameOnHover and needs at least two frames. Every move
            // first resets to frame 1, so a press frame 3 is replaced by frame 2 on the next move
            // while the pointer stays over the button.
            bool changeFrame = !Toggle && Sprite is AnimatedSprite && ((AnimatedSprite)Sprite).TotalFrames > 1;
            if (changeFrame)
                ((AnimatedSprite)Sprite).SetFrame(1);

            if (MouseOver())
            {
                // Select runs only on the move that enters the button; later moves while Over just
                // restore frame 2 after the reset above.
                if (!Over)
                    Select();
                else
                { //If the button has already been pressed and a key has been held down, then belongs the press frame when the mouse is over it
                    if (changeFrame)
                        ((AnimatedSprite)Sprite).SetFrame(2);
                }
            }
            else if (Over)
            {
                // Leaving the button fires Unselect once.
                Unselect();
            }
        }

        public bool MouseOver() {
            // An all-zero HitRect means none is set. Example: HitRect (0,0,24,24), Sprite null,
            // HitRectAddGlobalPos true, button at global (19,130): the tested rectangle is
            // (19,130,24,24), so a mouse at (30,140) counts as over.
            if (HitRect != new FloatRect())
            { //New hit rect. Overrides AnimatedSprites if it exists!
                if (Sprite != null && 
                    Utils.PointInBounds(Game.MousePos,
                        new FloatRect((HitRectAddPos ? Sprite.GlobalPosition() : new Vector2f()) + new Vector2f(HitRect.Left, HitRect.Top),
                            new Vector2f(HitRect.Width, HitRect.Height))))
                    return true;
                if (Sprite == null && 
                    Utils.PointInBounds(Game.MousePos,
                        HitRectAddGlobalPos ? new FloatRect(new Vector2f(HitRect.Left, HitRect.Top) + GlobalPosition(), new Vector2f(HitRect.Width, HitRect.Height)) : HitRect))
                    return true;
                return false;
            }
            else if (Sprite is AnimatedSprite &&
                Utils.PointInBounds(Game.MousePos, ((AnimatedSprite)Sprite).GetBounds()))
                return true;
            // Reached when no HitRect is set and the sprite is not an AnimatedSprite or the mouse
            // is outside its bounds, so a plain DisplayObject or null Sprite is never hit.
            return false;
        }

        public override void Select(int joystickID = -1)
        {
            // An invisible button ignores selection entirely, including the base class.
            if (!VisibleAtAll())
                return;
            base.Select(joystickID);
            if (Sprite != null)
            {
                // Frame 2 marks hover for non-toggle buttons; toggle buttons keep their Checked
                // frame.
                if (!Toggle && ChangeFrameOnHover && Sprite is AnimatedSprite)
                    ((AnimatedSprite)Sprite).SetFrame(2); //Pressed frame. Removes need for Input.GetMouseButton(0)
                if (TintOnHover)
                {
                    if (Sprite.TintColor != TintOnHoverColor)
                        DefaultColor = Sprite.TintColor;
                    if (TintOnHoverAlphaOnly)
                        Sprite.SetAlpha(TintOnHoverColor.A, true);
                    else Sprite.SetColor(TintOnHoverColor);
                }
            }
            else if (Graphic != null)
            {
                // Graphic is handled only when Sprite is null.
                if (GraphicVisibleOnHover)
                    Graphic.Visible = true;
                if (TintOnHover)
                {
                    if (Graphic.TintColor != TintOnHoverColor)
                        DefaultColor = Graphic.TintColor;
                    if (TintOnHoverAlphaOnly)
                        Graphic.SetAlpha(TintOnHoverColor.A, true);
                    else Graphic.SetColor(TintOnHoverColor);
                }
            }
            // Fired even when no visual change was made.
            OnSelected?.Invoke(this, new ButtonEventArgs() { ID = ID, Args = Arguments });
        }

        public override void Unselect(int joystickID = -1)
        {
            // Mirrors Select: frame back to 1, graphic hidden, and DefaultColor (or only its
            // alpha) restored.
            if (!VisibleAtAll())
                return;
            base.Unselect(joystickID);
            if (Sprite != null)
            {
                if (!Toggle && ChangeFrameOnHover && Sprite is AnimatedSprite)
                    ((AnimatedSprite)Sprite).SetFrame(1);
                if (TintOnHover)
                {
                    if (TintOnHoverAlphaOnly)
                        Sprite.SetAlpha(DefaultColor.A, true);
                    else Sprite.SetColor(DefaultColor);
                }
            }
            else if (Graphic != null)
            {
                if (GraphicVisibleOnHover)
                    Graphic.Visible = false;
                if (TintOnHover)
                {
                    if (TintOnHoverAlphaOnly)
                        Graphic.SetAlpha(DefaultColor.A, true);
                    else Graphic.SetColor(DefaultColor);
                }
            }
            OnUnselected?.Invoke(this, new ButtonEventArgs() { ID = ID, Args = Arguments });
        }

        /// <summary>
        /// Keeps the frame in step with Checked: 2 when checked, 1 otherwise.
        /// </summary>
        protected virtual void OnChecked() {
            if (Sprite != null && ChangeFrameOnHover && Sprite is AnimatedSprite)
                ((AnimatedSprite)Sprite).SetFrame(_Checked ? 2 : 1); //Pressed frame. Removes need for Input.GetMouseButton(0)
        }

        private void OnMouseButtonPressed(object sender, MouseButtonEventArgs e)
        {
            if (!(VisibleAtAll() && UI.ComponentsEnabled && Enabled) || !MouseEnabled)
                return;
            if (e.Button != Mouse.Button.Left)
                return;
            if (Sprite == null)
                return;
            // Frame 3 is shown only for a non-toggle button that is already hovered.
            if (!Toggle && Over && ChangeFrameOnHover && Sprite is AnimatedSprite)
                ((AnimatedSprite)Sprite).SetFrame(3); // Mouse press frame
        }

        protected virtual void OnMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            if (!(VisibleAtAll() && UI.ComponentsEnabled && Enabled) || !MouseEnabled)
                return;
            if (e.Button != Mouse.Button.Left)
                return;
            // Activation happens on release, not press, and only if the pointer is still over the
            // button.
            if (Over)
            {
                Activate();
            }
            else if (Sprite != null && ChangeFrameOnHover && Sprite is AnimatedSprite)
            { //Reset the frame if keyboard press hasn't been released yet
                if (Toggle)
                    ((AnimatedSprite)Sprite).SetFrame(Checked ? 2 : 1);
                else ((AnimatedSprite)Sprite).SetFrame(1);
            }
        }

        public override void Activate(int joystickID = -1)
        {
            // The base always receives -1, whatever joystickID is passed; UI.OnFunction below
            // receives the real value.
            base.Activate(-1);
            // For toggle buttons, flipping Checked sets the frame through OnChecked; other buttons
            // show frame 2.
            if (Toggle)
                Checked = !Checked;
            else if (Sprite != null && ChangeFrameOnHover && Sprite is AnimatedSprite)
                ((AnimatedSprite)Sprite).SetFrame(2);

            // The owning UI is told first, then OnActivated listeners.
            UI.OnFunction(ID, joystickID, Arguments);
            OnActivated?.Invoke(this, new ButtonEventArgs() { ID = ID, Args = Arguments });
        }

        public void ReplaceSprite(string newSprite)
        {
            if (Sprite != null)
            {
                // Unhooking first means the old sprite's Removed event no longer reaches
                // OnSpriteRemoved, which would deinitialise the button.
                Sprite.Removed -= OnSpriteRemoved;
                RemoveChild(Sprite);
            }
            // The replacement is always an AnimatedSprite, so the cast below holds.
            Sprite = Graphics.GetAnimatedSprite(Game, newSprite, true);
            AddChild(Sprite, true);
            ((AnimatedSprite)Sprite).GotoAndStop(1);
            Sprite.Removed += OnSpriteRemoved;
        }

        /// <summary>
        /// Adds a translucent green rectangle at the sprite's bounds to the given layer; only
        /// AnimatedSprites have bounds to show.
        /// </summary>
        public void DebugShow(DisplayObject layer)
        {
            if (!(Sprite is AnimatedSprite))
                return;
            var bounds = ((AnimatedSprite)Sprite).GetBounds();
            RectangleShape r = new RectangleShape();
            r.Position = new Vector2f(bounds.Left, bounds.Top);
            r.Size = new Vector2f(bounds.Width, bounds.Height);
            r.FillColor = new Color(0, 255, 0, 120);
            layer.AddChild(r, true);
        }
    }
}
