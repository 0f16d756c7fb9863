using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Display
{
    /// <summary>
    /// The Display Object is the basis of all drawable things.
    /// You can use it to display and draw other display objects too. 
    /// Most times, this will be a layer.
    /// </summary>
    class DisplayObject : Transformable, Drawable
    {
        /// <summary>
        /// Name of Display Object.
        /// You can use this for whatever you want.
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Dynamic child list
        /// </summary>
        protected List<dynamic> Children = new List<dynamic>();

        /// <summary>
        /// Helper var
        /// </summary>
        protected int DrawListIndex = 0;

        /// <summary>
        /// Parent of this Display object
        /// </summary>
        public DisplayObject Parent = null;

        /// <summary>
        /// Whether this is visible or not
        /// </summary>
        public bool Visible = true;

        /// <summary>
        /// Basic color when changing colors.
        /// Used in SetColor()
        /// </summary>
        public Color BaseColor = Color.White;

        /// <summary>
        /// Current tint color
        /// </summary>
        public Color TintColor = Color.White;

        /// <summary>
        /// Transform all transformations prior to current display object.
        /// Typically this will be false, and your object transformations will be before your parents.
        /// </summary>
        public bool ReverseTransformOrder = false;

        /// <summary>
        /// Shaders you can choose to apply to any display object.
        /// </summary>
        public Shader Shader = null;

        /// <summary>
        /// Shaders which will run after any other shaders regardless if this shader isn't null.
        /// E.g. grey scale will still work even if another shader is applied.
        /// </summary>
        public Shader AdditionalShader = null;

        /// <summary>
        /// True while the AdditionalShader pass of Draw is running.
        /// </summary>
        private bool drawingAdditionalShader = false;

        /// <summary>
        /// Forces to ignore shaders so any shader applied won't effect this display object.
        /// </summary>
        public bool IgnoreShaders = false;

        /// <summary>
        /// Forces to ignore color changing for the object.
        /// </summary>
        public bool IgnoreTinting = false;
        
        /// <summary>
        /// TransformB to apply separate values after normal transformations, but before drawables.
        /// Can be used for centering.
        /// </summary>
        public Transform TransformB;

        /// <summary>
        /// Event for when display object is removed
        /// </summary>
        public event EventHandler Removed;

        //Child functions

        /// <summary>
        /// Number of children in this display object
        /// </summary>
        public int NumChildren { get { return Children.Count; } }

        /// <summary>
        /// Adds a child at the front of the draw list
        /// </summary>
        /// <param name="child"></param>
        /// <param name="callOnAdded"></param>
        /// <param name="updateTransformB"></param>
        public void AddChild(dynamic child, bool callOnAdded = true, bool updateTransformB = true)
        {
            // This object's TransformB, not the child's, is set to identity on every add unless
            // updateTransformB is false, so any earlier value is discarded.
            if(updateTransformB)
                TransformB = Transform.Identity;

            lock (Children)
            {
                Children.Add(child);
            }

            //If child is a display object, set its parent, and do onadded
            if (child is DisplayObject)
            {
                // Parent is set before OnAdded so an override can reach it.
                child.Parent = this;

                if (callOnAdded)
                    child.OnAdded();
            }
        }

        /// <summary>
        /// Adds a child at a certain index, e.g index 0 is the back of the draw list (unless ignored).
        /// </summary>
        /// <param name="child"></param>
        /// <param name="index"></param>
        /// <param name="callOnAdded"></param>
        public void AddChildAt(dynamic child, int index, bool callOnAdded = true)
        {
            // Unlike AddChild, this leaves TransformB as it is.
            lock (Children)
            {
                // Out-of-range indices are clamped instead of throwing: a negative index goes to
                // the back and one past the end appends. Example: with 3 children, index 7 inserts
                // at 3.
                if (index <= -1)
                    index = 0;

                if (index > Children.Count)
                    index = Children.Count;

                Children.Insert(index, child);
            }

            //If child is a display object, set its parent, and do onadded
            if (child is DisplayObject)
            {
                child.Parent = this;

                if (callOnAdded)
                    child.OnAdded();
            }
        }

        /// <summary>
        /// Removes a child from the list at a set position in the child list.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="keepChildsChildrenIntact"></param>
        /// <param name="callOnRemoved"></param>
        public void RemoveChildAt(int index, bool keepChildsChildrenIntact = false, bool callOnRemoved = true)
        {
            lock (Children)
            {
                // This also covers the -1 from GetChildIndex, so removing an object that is not a
                // child does nothing.
                if (index >= Children.Count || index < 0)
                    return;

                if (index < Children.Count) //redundant, but doesn't hurt
                { 
                    var child = Children[index];

                    //Remove all the child's children
                    if (child is DisplayObject)
                    {
                        // Order matters. The subtree is emptied first, then OnRemoved runs while
                        // Parent is still set and the child is still in this list, and Parent is
                        // cleared last.
                        if (!keepChildsChildrenIntact)
                            child.RemoveAllChildren();

                        if (callOnRemoved)
                            child.OnRemoved();

                        child.Parent = null;
                    }

                    //Remove it
                    try
                    {
                        // After the child leaves the list, DrawListIndex steps back when the
                        // removed slot is at or before it. This keeps a Draw loop running on this
                        // object from skipping the child that slides down. Example: while index 2
                        // is being drawn, index 1 is removed; the old index 2 moves to 1, the
                        // index drops to 1, and Draw's increment brings it to 2, which is the old
                        // index 3.
                        Children.RemoveAt(index);
                    }

                    //Don't worry if this fails, this shouldn't happen anyway
                    catch (Exception)
                    {
                    }

                    //Get out of the draw list if we're out of bounds
                    if (index <= DrawListIndex && DrawListIndex > 0)
                        DrawListIndex--;
                }
            }
        }

        /// <summary>
        /// Removes a child from the list by instantiated object.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="keepChildsChildrenIntact"></param>
        /// <param name="callOnRemoved"></param>
        public void RemoveChild(dynamic child, bool keepChildsChildrenIntact = false, bool callOnRemoved = true)
        {
            RemoveChildAt(GetChildIndex(child), keepChildsChildrenIntact, callOnRemoved);
        }

        /// <summary>
        /// Remove all children in the child list
        /// </summary>
        public void Clear(bool keepChildsChildrenIntact = false)
        {
            // Removing one at a time from the front raises OnRemoved and clears Parent for each
            // DisplayObject child. callOnRemoved is always true here.
            while (NumChildren > 0)
                RemoveChildAt(0, keepChildsChildrenIntact, true);

            Children.Clear(); //Get rid of any leftovers
            DrawListIndex = 0; //Reset list index back to 0
        }

        /// <summary>
        /// Remove all children (renamed to not conflict with System.Data)
        /// </summary>
        public void RemoveAllChildren(bool keepChildsChildrenIntact = false)
        {
            Clear(keepChildsChildrenIntact);
        }

        /// <summary>
        /// Gets a display object at a certain index.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public dynamic GetChildAt(int i)
        {
            // Returns null instead of throwing when the index is out of range.
            return((i > -1 && i < Children.Count)? Children[i]: null);
        }

        /// <summary>
        /// Gets the index of a certain display object or variable in the child list.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public int GetChildIndex(dynamic child)
        {
            return Children.IndexOf(child);
        }

        /// <summary>
        /// Swaps display objects in the draw list for changing draw orders
        /// by index
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public void SwapChildrenAt(int a, int b)
        {
            lock (Children)
            {
                // A child that SwapChildren did not find arrives here as -1 and leaves the order
                // unchanged.
                if (a == -1 || b == -1 || a >= Children.Count || b >= Children.Count)
                    return;

                if (a < Children.Count && b < Children.Count)
                {
                    var t = Children[a];
                    Children[a] = Children[b];
                    Children[b] = t;
                }
            }
        }

        /// <summary>
        /// Swaps display objects in the draw list for changing draw orders
        /// by instantiated object.
        /// </summary>
        /// <param name="child1"></param>
        /// <param name="child2"></param>
        public void SwapChildren(dynamic child1, dynamic child2)
        {
            SwapChildrenAt(GetChildIndex(child1), GetChildIndex(child2));
        }

        /// <summary>
        /// Moves a child to the top of the draw list by index.
        /// </summary>
        /// <param name="index"></param>
        public void MoveChildAtToTop(int index)
        {
            if (index == -1)
                return;

            lock (Children)
            {
                if (index >= Children.Count) //Don't allow us to go out of bounds
                    return;

                // The end of the list is drawn last, so the child lands on top.
                var tmp = Children[index];
                Children.RemoveAt(index); //Remove from index
                Children.Add(tmp); //Add object to end of list
            }
        }

        /// <summary>
        /// Moves a child to the top of the draw list by instantiated object.
        /// </summary>
        /// <param name="child"></param>
        public void MoveChildToTop(dynamic child)
        {
            MoveChildAtToTop(GetChildIndex(child));
        }

        /// <summary>
        /// Moves a child object to a different parent, removing it from the current.
        /// </summary>
        /// <param name="newParent"></param>
        /// <param name="callONRemovedAndAdded"></param>
        public void MoveToDifferentParent(DisplayObject newParent, bool callONRemovedAndAdded = false)
        {
            // The subtree is kept intact so it moves along with this object. OnRemoved and OnAdded
            // run only when callONRemovedAndAdded is true. newParent must not be null, and
            // AddChild also resets newParent's TransformB.
            if (Parent != null)
                Parent.RemoveChild(this, true, callONRemovedAndAdded);

            newParent.AddChild(this, callONRemovedAndAdded);
        }

        /// <summary>
        /// Empty method that can be used for logic later on.
        /// </summary>
        public virtual void OnAdded()
        { }

        /// <summary>
        /// Raises the Removed event. Can be overridden for logic later on.
        /// </summary>
        public virtual void OnRemoved()
        {
            // An override that does not call this never raises Removed.
            Removed?.Invoke(this, EventArgs.Empty);
        }

        //Drawing

        /// <summary>
        /// Draws the display object and its children on a render target.
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="states"></param>
        public void Draw(RenderTarget Target, RenderStates states)
        {
            //Set shader if one isn't there, or set normal shader
            if (AdditionalShader != null && states.Shader == null)
            {
                // With no shader coming from the parent, this recursive call draws the whole
                // object and its children once with AdditionalShader. Drawing then continues below
                // a second time with Shader or with no shader. The recursive call receives a
                // non-null shader, so it does not recurse again.
                states.Shader = AdditionalShader;
                drawingAdditionalShader = true;
                try
                {
                    Draw(Target, states);
                }
                finally
                {
                    drawingAdditionalShader = false;
                }
                // Cleared so the second pass below does not reuse AdditionalShader when Shader is
                // null.
                states.Shader = null;
            }

            // The object's own Shader replaces any inherited one, except during the
            // AdditionalShader pass. IgnoreShaders, checked next,
            // clears it for this object and everything it draws below.
            if (Shader != null && !drawingAdditionalShader)
                states.Shader = Shader;

            //Ignore shaders altogether
            if (IgnoreShaders && states.Shader != null)
                states.Shader = null;

            //Transform object
            //  If a transform b exists, it gets drawn after transforming the object
            //  Great for setting origin and for other external factors
            if (ReverseTransformOrder)
                states.Transform *= Transform * TransformB;
            else
                states.Transform *= TransformB * Transform;

            //Draw all children
            DrawListIndex = 0;
            // Count is read on every pass and DrawListIndex is a field, so children removed during
            // drawing do not cause a skip, because RemoveChildAt adjusts the index. The bound is
            // checked again inside the lock because the list can shrink in between.
            while (DrawListIndex < Children.Count)
            {
                //Lock the child list and try to draw the list
                try
                {
                    // Only DisplayObject children are checked for Visible; any other drawable is
                    // always drawn. Exceptions from one child are swallowed so the rest still
                    // draw.
                    lock (Children)
                    { 
                        //Getout if out of bounds
                        if (Children.Count <= DrawListIndex)
                            break;

                        //Remove if its null
                        if (Children[DrawListIndex] == null)
                        {
                            // Null entries are dropped during drawing instead of being drawn. The
                            // index is stepped back, never below zero, before the shared
                            // increment.
                            Children.RemoveAt(DrawListIndex);

                            if (DrawListIndex <= 0)
                                DrawListIndex = 0;
                            else
                                DrawListIndex--;
                        }

                        //Draw
                        else if (Children.Count > 0 && (!(Children[DrawListIndex] is DisplayObject) || Children[DrawListIndex].Visible))
                            Children[DrawListIndex].Draw(Target, states);
                    }
                }

                //Ignore drawing errors rather than have a crash on our hands
                catch (Exception)
                {
                }

                //Increase drawing index
                DrawListIndex++;
            }
        }

        public Transform FullTransform()
        {
            // Stops at the root or at a parent that is a Layer, so the Layer's transform and
            // everything above it are left out. Always multiplies TransformB * Transform, whatever
            // ReverseTransformOrder holds.
            if (Parent == null || Parent is Layer)
                return TransformB * Transform;

            return Parent.FullTransform() * TransformB * Transform;
        }

        //Transform wrappers

        /// <summary>
        /// Location of X
        /// </summary>
        public float X { get { return Position.X; } set { Position = new Vector2f(value, Position.Y); } }

        /// <summary>
        /// Location of Y
        /// </summary>
        public float Y { get { return Position.Y; } set { Position = new Vector2f(Position.X, value); } }
        
        /// <summary>
        /// Sets x and y at the same time
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SetPosition(float x, float y)
        {
            Position = new Vector2f(x, y);
        }

        /// <summary>
        /// Sets x and y at the same time by a vector2f
        /// </summary>
        public void SetPosition(Vector2f pos)
        {
            Position = pos;
        }

        /// <summary>
        /// Sets x and y at the same time by a vector2i
        /// </summary>
        public void SetPosition(Vector2i pos)
        {
            Position = new Vector2f(pos.X, pos.Y);
        }

        /// <summary>
        /// Gets a local position in globalspace
        /// </summary>
        public Vector2f LocalToGlobal(Vector2f pos)
        {
            //First, check if we even have a parent, in which, if we don't, there is no local point
            if (Parent == null)
                return pos;

            //Setup helpers
            Transform t = SFML.Graphics.Transform.Identity;
            // Unlike FullTransform, this walks up to the root and includes every ancestor, Layers
            // too, as well as this object's own transform.
            DisplayObject p = this;
            List<DisplayObject> l = new List<DisplayObject>();

            //Get all parents
            while (p != null)
            {
                l.Add(p);
                p = p.Parent;
            }

            //Start from the topmost parent
            l.Reverse();

            //Search each transform through each display object and apply to current
            foreach (DisplayObject o in l)
                t *= (o.TransformB * o.Transform);

            //Return point transformed
            return t.TransformPoint(pos);
        }

        public Vector2f GlobalPosition()
        {
            // Example with pure translations and no origins: parent at (100,50), this at (10,20).
            // LocalToGlobal(Position) gives (120,90), and subtracting Position leaves (110,70),
            // the parent offset plus this object's own position.
            return LocalToGlobal(Position) - Position;
        }

        /// <summary>
        /// Gets the full position of an object, accumulating all parent positions with its own
        /// </summary>
        /// <returns></returns>
        public Vector2f FullPosition(bool removeOrigins = false)
        {
            // Only positions are summed; the scale, rotation and TransformB of ancestors are
            // ignored. Example with removeOrigins: Position (10,10), Origin (4,2) and Scale (2,2)
            // give (2,6). A parent at (100,0) with no origin brings this to (102,6).
            Vector2f res = Position;

            if (removeOrigins)
                res -= new Vector2f(Origin.X * ScaleX, Origin.Y * ScaleY);

            DisplayObject tp = Parent;
            while (tp != null)
            {
                res += tp.Position;

                if (removeOrigins)
                    res -= new Vector2f(tp.Origin.X * tp.ScaleX, tp.Origin.Y * tp.ScaleY);
                tp = tp.Parent;
            }

            return res;
        }

        /// <summary>
        /// Gets the position of the object when position is transformed by Transform B
        /// </summary>
        /// <returns></returns>
        public virtual Vector2f PositionTransformed()
        {
            return TransformB.TransformPoint(Position);
        }

        /// <summary>
        /// Gets the size of this object after its full transformation
        /// </summary>
        /// <returns></returns>
        public virtual Vector2f TransformedSize()
        {
            // The result is the extent of the axis-aligned box around the four transformed
            // corners. Example: a 10 by 20 object rotated 90 degrees gives (20, 10). With the base
            // Width and Height of 0 the result is (0, 0).
            Vector2f newSize = new Vector2f();

            //4 vectors to determine real world size of object
            Vector2f[] positions = new Vector2f[]
            {
                new Vector2f(),
                new Vector2f(Width, 0),
                new Vector2f(Width, Height),
                new Vector2f(0, Height)
            };

            //Transform all positions
            Transform t = FullTransform();
            Vector2f trans = new Vector2f();

            // An AnimatedSprite's SpriteOrigin is subtracted from each corner before transforming.
            if (this is AnimatedSprite)
                trans = ((AnimatedSprite)this).SpriteOrigin;

            for (uint i = 0; i < positions.Length; i++)
                positions[i] = t.TransformPoint(positions[i] - trans);

            // yMax tracks the smallest Y and yMin the largest, so the height below is yMin.Y -
            // yMax.Y and is never negative.
            Vector2f xMax = positions[0], xMin = xMax;
            Vector2f yMax = xMax, yMin = xMax;

            for (uint i = 1; i < positions.Length; i++)
            { 
                //Min max Y
                if (positions[i].Y < yMax.Y)
                    yMax = positions[i];

                if (positions[i].Y > yMin.Y)
                    yMin = positions[i];

                //Max min X
                if (positions[i].X < xMin.X)
                    xMin = positions[i];

                if (positions[i].X > xMax.X)
                    xMax = positions[i];
            }

            newSize = new Vector2f(xMax.X - xMin.X, yMin.Y - yMax.Y);

            return newSize;
        }

        /// <summary>
        /// Moves to a different spot
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public void Move(float offsetX, float offsetY)
        {
            Position = new Vector2f(X + offsetX, Y + offsetY);
        }

        /// <summary>
        /// Moves to a different sport by Vector2
        /// </summary>
        /// <param name="offset"></param>
        public void Move(Vector2f offset)
        {
            Position = new Vector2f(X + offset.X, Y + offset.Y);
        }

        /// <summary>
        /// X Scale
        /// </summary>
        public float ScaleX { get { return Scale.X; } set { Scale = new Vector2f(value, Scale.Y); } }

        /// <summary>
        /// Y Scale
        /// </summary>
        public float ScaleY { get { return Scale.Y; } set { Scale = new Vector2f(Scale.X, value); } }

        /// <summary>
        /// Set the scale x any y of an object
        /// </summary>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        public void SetScale(float scaleX, float scaleY)
        {
            Scale = new Vector2f(scaleX, scaleY);
        }

        /// <summary>
        /// Sets both x and y scale by the same amount
        /// </summary>
        /// <param name="scale"></param>
        public void SetScale(float scale)
        {
            Scale = new Vector2f(scale, scale);
        }

        /// <summary>
        /// Sets scale by a vector2f
        /// </summary>
        /// <param name="scale"></param>
        public void SetScale(Vector2f scale)
        {
            Scale = scale;
        }

        /// <summary>
        /// Rotates the object by a certain amount.
        /// </summary>
        /// <param name="amount"></param>
        public void Rotate(float amount)
        {
            // Wraps by one 360 step when the sum leaves -180..180. Example: 170 + 30 = 200 becomes
            // -160.
            if (Rotation + amount > 180)
                Rotation = (Rotation + amount) - 360;

            else if (Rotation + amount < -180)
                Rotation = (Rotation + amount) + 360;

            else Rotation += amount;
        }

        /// <summary>
        /// Wrapper for display objects to get their real sprite width.
        /// This should be overriden in other children so you don't have to rewrite things.
        /// </summary>
        public virtual float Width { get { return 0; } set { } }
        
        /// <summary>
        /// Wrapper for display objects to get their real sprite height.
        /// This should be overriden in other children so you don't have to rewrite things.
        /// </summary>
        public virtual float Height { get { return 0; } set { } }

        /// <summary>
        /// Checks if you and all its parents are visible.
        /// </summary>
        /// <returns></returns>
        public bool VisibleAtAll()
        {
            // Draw skips an invisible DisplayObject together with its subtree, so one hidden
            // ancestor hides this object.
            if(!Visible)
                return false;

            DisplayObject p = Parent;
            while (p != null)
            {
                if (!p.Visible)
                    return false;

                p = p.Parent;
            }

            return true;
        }
        

        //Color manipulation

        /// <summary>
        /// Sets the color for all child objects.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="colorChildren"></param>
        /// <param name="ignoreAlpha"></param>
        public virtual void SetColor(Color color, bool colorChildren = true, bool ignoreAlpha = false)
        {
            // With ignoreAlpha, this object keeps its current tint alpha.
            if (ignoreAlpha)
                TintColor = new Color(color.R, color.G, color.B, TintColor.A);
            else
                TintColor = color;

            UpdateColor(colorChildren, ignoreAlpha);
        }

        public Color GetColor()
        {
            return TintColor;
        }

        /// <summary>
        /// Sets the base color for all child objects.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="colorChildren"></param>
        /// <param name="ignoreAlpha"></param>
        public virtual void SetBaseColor(Color color, bool colorChildren = true, bool ignoreAlpha = false)
        {
            if (ignoreAlpha)
                BaseColor = new Color(color.R, color.G, color.B, BaseColor.A);
            else
                BaseColor = color;

            UpdateColor(colorChildren, ignoreAlpha);
        }

        /// <summary>
        /// Recalculate the color changes for the object
        /// </summary>
        public virtual void UpdateColor(bool colorChildren = false, bool ignoreAlpha = false)
        {
            for (int i = 0; i < NumChildren; i++)
            {
                var c = GetChildAt(i);

                if (c == null)
                    continue;

                // colorChildren only gates DisplayObject children; Sprite, Shape and Text children
                // are always updated.
                if (c is DisplayObject)
                {
                    // The child recurses with colorChildren set to true, so its whole subtree is
                    // recoloured. A child with IgnoreTinting is skipped along with its subtree.
                    if (colorChildren && !c.IgnoreTinting)
                        c.SetColor(TintColor, true, ignoreAlpha);
                }

                else if (c is Sprite)
                {
                    // A white BaseColor passes the tint straight through. Otherwise each channel
                    // is BaseColor times TintColor / 255, truncated. Example: base R 200 and tint
                    // R 128 give 200 * 128 / 255 = 100.39, stored as 100. With ignoreAlpha the
                    // sprite keeps its own alpha.
                    if (BaseColor == Color.White)
                        c.Color = (ignoreAlpha? new Color(TintColor.R, TintColor.G, TintColor.B, c.Color.A): TintColor);

                    else
                    {
                        c.Color = new Color(
                            (byte)(BaseColor.R * (TintColor.R / 255f)),
                            (byte)(BaseColor.G * (TintColor.G / 255f)),
                            (byte)(BaseColor.B * (TintColor.B / 255f)),
                            (byte)(ignoreAlpha?
                                   ((Sprite)c).Color.A:
                                   BaseColor.A * (TintColor.A / 255f)));
                    }
                }

                //Loop through our shapes and set color changes
                //based on a.) color to use and b.) whether we should ignore alpha or not.
                else if (c is Shape)
                { 
                    // BaseColor is not applied to shapes; only FillColor changes.
                    Shape s = c;

                    s.FillColor = (ignoreAlpha ? 
                        new Color(TintColor.R, TintColor.G, TintColor.B, s.FillColor.A) : 
                        TintColor);
                }

                //Same type of logic, but for Text
                else if (c is Text && !ignoreAlpha)
                {
                    // Text keeps its RGB and takes only the tint alpha. With ignoreAlpha, Text is
                    // left untouched.
                    Text t = c;

                    t.FillColor = new Color(
                        t.FillColor.R, t.FillColor.G, t.FillColor.B, TintColor.A);
                }
            }
        }

        public virtual void SetAlpha(byte alpha, bool colorChildren = true)
        {
            TintColor = new Color(TintColor.R, TintColor.G, TintColor.B, alpha);
            // ignoreAlpha is false here, so children get the whole TintColor, RGB included, not
            // only the new alpha.
            UpdateColor(colorChildren);
        }

        public virtual void SetBaseAlpha(byte alpha, bool colorChildren = true)
        {
            BaseColor = new Color(BaseColor.R, BaseColor.G, BaseColor.B, alpha);
            // ignoreAlpha is false here, so children get the whole TintColor, RGB included, not
            // only the base alpha.
            UpdateColor(colorChildren);
        }

        /// <summary>
        /// Recalculate the alpha changes for the object
        /// </summary>
        public void UpdateAlpha()
        {
            // Every DisplayObject child gets SetAlpha, whatever its IgnoreTinting. Text children
            // are not changed.
            for (int i = 0; i < NumChildren; i++)
            {
                var c = GetChildAt(i);

                if (c == null)
                    continue;

                if (c is DisplayObject)
                    c.SetAlpha(TintColor.A);

                else if (c is Sprite)
                {
                    // The sprite takes TintColor.A directly; BaseColor alpha is not multiplied in.
                    c.Color = new Color(c.Color.R, c.Color.G, c.Color.B, TintColor.A);
                }

                //Keep the shape's color, only change its alpha
                else if (c is Shape)
                {
                    Shape s = c;

                    s.FillColor = new Color(s.FillColor.R, s.FillColor.G, s.FillColor.B, TintColor.A);
                }
            }
        }
    }
}
