/*
 * Runs an in-game editor for a level's collision polygons, triggers, zones and navigation nodes,
 * driven by key releases, mouse clicks, drags and the mouse wheel. The mouse handlers claim or
 * clear a selection, Update applies drags each frame from the mouse delta, and key releases
 * delete, copy, restore, switch mode or export. Mode decides which Game.Level list every edit
 * touches. SelectedColShape with its PointNodes handles, and SelectedNode, are shared by all
 * handlers, and SelectedNode holds either a vertex handle or a nav node. Edits write straight into
 * the level's lists and shape points and are followed by UpdateNormals or UpdateNavNodeLines to
 * rebuild the derived collision data and overlays. ExportToConsole turns the current mode's data
 * into C# call text on the clipboard and the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML;
using SFML.Graphics;
using SFML.Audio;
using SFML.System;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.UI.Components;
using TALBETRA.UI;
using TALBETRA.Levels;

namespace TALBETRA.UI.Editor
{
    class LevelCollisionEditor : UserInterface
    {
        // Editor Functions //
        const int ADD_SHAPE = 0;
        const int EXPORT_TO_CONSOLE = 1;
        const int SHAPETYPE_SELECTION = 2;

        public int Mode = 0; // collision: 0, triggers: 1, zones: 2, navNodes: 3

        /// <summary>
        /// Screen-space mouse position from the previous drag step. Update moves things by the
        /// difference to the current position and then overwrites it, so each frame applies only
        /// that frame's motion.
        /// </summary>
        Vector2i LastMousePos;
        /// <summary>
        /// Set only by a left press and cleared by any release; while it is true, Update drags the
        /// selected node or shape.
        /// </summary>
        bool MouseDown = false;
        /// <summary>
        /// Set by a left Shift press and cleared by any key release; while it is set, dragged
        /// points snap to neighbours within 8 units.
        /// </summary>
        bool ShiftDown = false;
        /// <summary>
        /// The shape being edited. It is the same object stored in the level's lists, so changing
        /// its points changes the level directly.
        /// </summary>
        Shape SelectedColShape;
        /// <summary>
        /// One handle circle per vertex of SelectedColShape, in point order, so a handle's list
        /// index equals its vertex index.
        /// </summary>
        List<CircleShape> PointNodes = new List<CircleShape>();
        /// <summary>
        /// Either a vertex handle from PointNodes or, in mode 3, an EditorNavNode; code that needs
        /// nav node members casts it.
        /// </summary>
        CircleShape SelectedNode;
        /// <summary>
        /// Index of SelectedNode in PointNodes or in NavNodes, used to address the matching vertex
        /// or to find its neighbours.
        /// </summary>
        uint SelectedNodeIndex = 0;

        // NavNodes //
        public List<EditorNavNode> NavNodes = new List<EditorNavNode>();
        /// <summary>
        /// Node circles, connection lines and distance labels get separate display objects, so each
        /// can be cleared and rebuilt on its own.
        /// </summary>
        DisplayObject NavNodeLayer = new DisplayObject();
        DisplayObject NavNodeLines = new DisplayObject();
        DisplayObject NavNodeDebug = new DisplayObject();

        /////////////////////////////////////////////////////////////



        Shape LastDeletedShape;
        /// <summary>
        /// True from the press that selects a shape until release, so that same press does not also
        /// drag the shape.
        /// </summary>
        bool JustSelectedShape = false;
        /// <summary>
        /// When false, UpdateNormals still rebuilds CollisionShapesInfo but skips drawing the
        /// arrows.
        /// </summary>
        bool ShowNormals = true;
        Layer NormalsLayer;
        

        // Shortcuts //
        Keyboard.Key Key_SpawnConvexShape = Keyboard.Key.BackSlash;
        /// <summary>
        /// Both shortcut keys act on release, in OnKeyReleased.
        /// </summary>
        Keyboard.Key Key_Export = Keyboard.Key.F4;

        /////////////////////////////////////////////////////////////


        public LevelCollisionEditor(Game game) : base(game)
        {
            // The editor shows no panel of its own; input arrives through the window events hooked
            // in Init and through the key handlers.
            Visible = false;
            ComponentsEnabled = false;
            LastMousePos = Game.MousePos;
            NormalsLayer = new Layer();
            Game.Layer_OtherAbove.AddChild(NormalsLayer, true, true);
            // Turns on the level's debug drawing for all three shape kinds so every editable shape
            // is visible; OnRemoved turns it off again.
            Game.Level.Debug_ShowCollision(true);
            Game.Level.Debug_ShowTriggers(true);
            Game.Level.Debug_ShowZones(true);
            // Mode 0 highlights the collision shapes and draws their normals before any input
            // arrives.
            SetMode(0);

            Game.Layer_OtherAbove.AddChild(NavNodeLines, true, true);
            Game.Layer_OtherAbove.AddChild(NavNodeDebug, true, true);
            Game.Layer_OtherAbove.AddChild(NavNodeLayer, true, true);
            if(Game.Level.NavNodes != null)
            {
                // Mirrors the level's nav graph. The first pass makes one radius-10 EditorNavNode
                // per level node in the same order, so the second pass can map each connection to
                // an editor node through its index in Game.Level.NavNodes.
                for(int i = 0; i < Game.Level.NavNodes.Count; i++)
                {
                    EditorNavNode node = new EditorNavNode(game.Level.NavNodes[i].Position, 10);
                    NavNodeLayer.AddChild(node, true, true);
                    NavNodes.Add(node);
                }
                for(int i = 0; i < Game.Level.NavNodes.Count; i++)
                {
                    for(int c = 0; c < Game.Level.NavNodes[i].Connections.Count; c++)
                    {
                        int index = Game.Level.NavNodes.IndexOf(Game.Level.NavNodes[i].Connections[c]);
                        // A connection to a node that is not in the level list gives -1 and is
                        // dropped.
                        if(index != -1)
                            NavNodes[i].ConnectTo(NavNodes[index]);
                    }
                }
                UpdateNavNodeLines();
            }
        }

        public override void Init()
        {
            base.Init();
            Game.Window.MouseButtonPressed += new EventHandler<MouseButtonEventArgs>(OnMouseButtonPressed);
            Game.Window.MouseButtonReleased += new EventHandler<MouseButtonEventArgs>(OnMouseButtonReleased);
            Game.Window.MouseWheelScrolled += new EventHandler<MouseWheelScrollEventArgs>(OnMouseWheelMoved);
        }
        public override void Deinit()
        {
            base.Deinit();
            // Removing with a fresh delegate works because C# delegates compare equal when they
            // point at the same method on the same instance.
            Game.Window.MouseButtonPressed -= new EventHandler<MouseButtonEventArgs>(OnMouseButtonPressed);
            Game.Window.MouseButtonReleased -= new EventHandler<MouseButtonEventArgs>(OnMouseButtonReleased);
            Game.Window.MouseWheelScrolled -= new EventHandler<MouseWheelScrollEventArgs>(OnMouseWheelMoved);
        }
        protected override void OnNewWindow(object sender, EventArgs e)
        {
            base.OnNewWindow(sender, e);
            // Hooks the mouse handlers again, so they are attached to whatever Game.Window refers
            // to after OnNewWindow.
            Game.Window.MouseButtonPressed += new EventHandler<MouseButtonEventArgs>(OnMouseButtonPressed);
            Game.Window.MouseButtonReleased += new EventHandler<MouseButtonEventArgs>(OnMouseButtonReleased);
            Game.Window.MouseWheelScrolled += new EventHandler<MouseWheelScrollEventArgs>(OnMouseWheelMoved);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            // The null-conditional calls let removal run even when the level or a layer has
            // already been detached.
            Game.Level?.Debug_ShowCollision(false);
            Game.Level?.Debug_ShowTriggers(false);
            Game.Level?.Debug_ShowZones(false);
            NormalsLayer?.Parent?.RemoveChild(NormalsLayer, false, true);
            NavNodeLines?.Parent?.RemoveChild(NavNodeLines, false, true);
            NavNodeDebug?.Parent?.RemoveChild(NavNodeDebug, false, true);
            NavNodeLayer?.Parent?.RemoveChild(NavNodeLayer, false, true);
        }

        /// <summary>
        /// Most editor commands fire on key release. Backslash adds a shape or a nav node, F4
        /// exports, Delete or Backspace removes the selected vertex, shape or nav node, C copies
        /// the selected shape, Z restores the last deleted shape, and 1 to 4 switch the mode.
        /// </summary>
        protected override void OnKeyReleased(object sender, KeyEventArgs e)
        {
            base.OnKeyReleased(sender, e);
            // Any key release clears the Shift state, not only the release of Shift itself.
            ShiftDown = false;
            if (e.Code == Key_SpawnConvexShape)
            {
                if (Mode == 3) AddNavNode();
                else AddShape();
            }
            else if (e.Code == Key_Export)
                ExportToConsole();
            else if (e.Code == Keyboard.Key.Delete || e.Code == Keyboard.Key.BackSpace)
            {
                if(SelectedColShape is ConvexShape)
                {
                    // With a vertex handle selected, only that vertex is removed; otherwise the
                    // whole shape is removed.
                    if (SelectedNode != null)
                    {
                        Game.Layer_Foreground.RemoveChild(SelectedNode, false, true);
                        PointNodes.RemoveAt((int)SelectedNodeIndex);
                        // The remaining points are copied out, the point count is lowered by one
                        // and the copies are written back in order. Example: deleting index 1 of
                        // A, B, C, D gives A, C, D. PointNodes lost the same handle above, so
                        // handle and vertex indices stay aligned.
                        List<Vector2f> points = new List<Vector2f>();
                        for (uint i = 0; i < SelectedColShape.GetPointCount(); i++)
                        {
                            if (i != SelectedNodeIndex)
                                points.Add(SelectedColShape.GetPoint(i));
                        }
                        (SelectedColShape as ConvexShape).SetPointCount(SelectedColShape.GetPointCount() - 1);
                        for (uint i = 0; i < SelectedColShape.GetPointCount(); i++)
                            (SelectedColShape as ConvexShape).SetPoint(i, points[(int)i]);
                        SelectedNode = null;
                        UpdateNormals();
                    }
                    else
                    {
                        // Kept for Z. Only one deletion is remembered, and a later deletion
                        // replaces it.
                        LastDeletedShape = SelectedColShape;
                        if (Mode == 1)
                        {
                            // Triggers wrap their shape, so the trigger is found by reference and
                            // the first match is removed.
                            for (int i = 0; i < Game.Level.Triggers.Count; i++)
                            {
                                if (Game.Level.Triggers[i].Shape == SelectedColShape)
                                {
                                    Game.Level.Triggers.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        else if (Mode == 2)
                        {
                            Game.Level.Zones.Remove(SelectedColShape);
                            Game.Level.Debug_ShowZones(true);
                        }
                        else if (Mode == 0)
                            Game.Level.CollisionShapes.Remove(SelectedColShape);
                        // Takes the shape off Layer_OtherAbove, where AddShape, AddShapeCopy and
                        // the Z restore place shapes.
                        Game.Layer_OtherAbove.RemoveChild(SelectedColShape, false, true);
                        DeselectShape();
                        UpdateNormals();
                    }
                }
                else if (Mode == 3 && SelectedNode != null)
                {
                    // Reads Connections[0] until the list is empty, so this loop depends on
                    // DisconnectFrom removing that entry each time.
                    while ((SelectedNode as EditorNavNode).Connections.Count > 0)
                        (SelectedNode as EditorNavNode).DisconnectFrom((SelectedNode as EditorNavNode).Connections[0]);
                    NavNodes.Remove((EditorNavNode)SelectedNode);
                    NavNodeLayer.RemoveChild(SelectedNode, false, true);
                    // The index is reset because the removed node no longer has a place in
                    // NavNodes.
                    SelectedNodeIndex = 0;
                    SelectedNode = null;
                    UpdateNavNodeLines();
                }
            }
            else if (e.Code == Keyboard.Key.C)
            {
                AddShapeCopy();
            }
            else if (e.Code == Keyboard.Key.Z)
            {
                // Z puts the shape into the list of the current mode, which need not be the list
                // it was removed from, and a restored trigger gets id 0.
                if(LastDeletedShape != null)
                {
                    if (Mode == 1)
                        Game.Level.Triggers.Add(new Trigger(0, LastDeletedShape));
                    else if (Mode == 2)
                        Game.Level.Zones.Add(LastDeletedShape);
                    else if (Mode == 0)
                        Game.Level.CollisionShapes.Add(LastDeletedShape);
                    Game.Layer_OtherAbove.AddChild(LastDeletedShape, true, true);
                    // Reselects the shape so its vertex handles reappear.
                    SelectShape(LastDeletedShape);
                    LastDeletedShape = null;
                    if (Mode == 2)
                        Game.Level.Debug_ShowZones(true);
                }
            }
            else if (e.Code == Keyboard.Key.Num1)
                SetMode(0);
            else if (e.Code == Keyboard.Key.Num2)
                SetMode(1);
            else if (e.Code == Keyboard.Key.Num3)
                SetMode(2);
            else if (e.Code == Keyboard.Key.Num4)
                SetMode(3);
        }

        protected override void OnKeyPressed(object sender, KeyEventArgs e)
        {
            base.OnKeyPressed(sender, e);
            // Only left Shift turns on snapping.
            if(e.Code == Keyboard.Key.LShift)
            {
                ShiftDown = true;
            }
        }

        /// <summary>
        /// Sets which level list edits affect and recolours the debug overlays: the active kind is
        /// drawn at alpha 100, while the others dim to 40 for collision, 70 for triggers and 30 for
        /// zones. Any shape selection is dropped.
        /// </summary>
        public void SetMode(int mode)
        {
            Mode = mode;
            DeselectShape();
            if (Mode == 0)
            {
                Game.Level.Debug_CollisionChangeColor(new Color(0, 255, 0, 100));
                // Normals and CollisionShapesInfo are rebuilt only when entering collision mode.
                UpdateNormals();
            }
            else
                Game.Level.Debug_CollisionChangeColor(new Color(0, 255, 0, 40));
            if (Mode == 1)
                Game.Level.Debug_TriggerChangeColor(new Color(255, 214, 10, 100));
            else
                Game.Level.Debug_TriggerChangeColor(new Color(255, 214, 10, 70));
            if (Mode == 2)
                Game.Level.Debug_ZoneChangeColor(new Color(104, 170, 255, 100));
            else
                Game.Level.Debug_ZoneChangeColor(new Color(104, 170, 255, 30));
            
        }

        /// <summary>
        /// Resolves a click in priority order: nav nodes in mode 3, then vertex handles of the
        /// selected shape, then a right-click vertex insert, then picking a shape under the cursor.
        /// If none of these claims the click, the current selection is cleared. creatingShape stays
        /// true while no step has claimed the click.
        /// </summary>
        void OnMouseButtonPressed(object sender, MouseButtonEventArgs e = null)
        {
            if (OverControl() || !Game.Running) return;

            bool creatingShape = true;
            // Converts screen to level coordinates by subtracting the camera position and then
            // scaling by ZoomScale. Example: mouse (300, 200), camera (100, 50) and zoom scale 2
            // give (400, 300). AddShapeCopy and AddNavNode use the same formula.
            Vector2f mousePos = (new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Game.Camera.Position) * Game.Camera.ZoomScale();

            if(Mode == 3) //NavNodes mode
            {
                // Every node is tested, so where circles overlap, the last one in the list ends up
                // selected. A right click with a node already selected toggles the link to the
                // clicked node before the clicked node becomes the selection.
                for (int i = 0; i < NavNodes.Count; i++)
                {
                    if(Collision.InCircle(NavNodes[i], mousePos))
                    {
                        creatingShape = false;
                        //Connecting NavNodes
                        if (e.Button == Mouse.Button.Right && SelectedNode != null)
                            ConnectNavNode(i);
                        SelectNavNode(i);
                                
                    }
                } 
            }

            if (SelectedColShape != null)
            {
                // Select point node
                foreach(CircleShape node in PointNodes)
                {
                    if(Collision.InCircle(node, mousePos))
                    {
                        creatingShape = false;
                        SelectNode(node);
                    }
                }
            }

            // RClick to add point to selected shape
            if(e.Button == Mouse.Button.Right & creatingShape && SelectedColShape != null && SelectedColShape is ConvexShape)
            {
                ConvexShape cs = SelectedColShape as ConvexShape;
                // Deselecting first removes the old handles, so SelectShape below builds a handle
                // list that includes the new vertex.
                DeselectShape();
                uint index = 0;
                List<Vector2f> points = new List<Vector2f>();
                for (uint i = 0; i < cs.GetPointCount(); i++)
                    points.Add(cs.GetPoint(i));
                Vector2f largestPoint = Collision.CalculateConvexShapeCenter(cs);
                Vector2f directionalPoint = Utils.GetPointInDirection(mousePos, (float)Utils.GetAngle(largestPoint, mousePos), 1000);
                for (int i = 0; i < points.Count; i++)
                {
                    Vector2f? inter = Collision.LineIntersectLine(points[(i == 0 ? points.Count : i) - 1], points[i], largestPoint, directionalPoint, true);
                    if (inter is Vector2f)
                        index = (uint)i;
                }
                // The point count grows by one and every point is rewritten from the list.
                // Example: four points with edge 2 hit give the order p0, p1, new, p2, p3.
                cs.SetPointCount(cs.GetPointCount() + 1);
                points.Insert((int)index, mousePos);
                for(uint i = 0; i < cs.GetPointCount(); i++)
                    cs.SetPoint(i, points[(int)i]);
                SelectShape(cs);
                // The new vertex is selected at once, so a following left drag moves it.
                SelectNode(PointNodes[(int)index]);
                creatingShape = false;
                UpdateNormals();
            }

            // Outside mode 3, a click inside a polygon of the current mode's list selects that
            // polygon. Only ConvexShape entries are tested, and the first hit in list order wins.
            // Clicking the shape that is already selected keeps it and its handles.
            if (creatingShape && Mode!=3)
            {
                int on = 0;
                if (Mode == 1)
                    on = Game.Level.Triggers.Count;
                else if (Mode == 2)
                    on = Game.Level.Zones.Count;
                else
                    on = Game.Level.CollisionShapes.Count;

                for (int i = 0; i < on; i++)
                {
                    Shape cShape;
                    if (Mode == 1)
                        cShape = Game.Level.Triggers[i].Shape;
                    else if (Mode == 2)
                        cShape = Game.Level.Zones[i];
                    else
                        cShape = Game.Level.CollisionShapes[i];
                    if (cShape is ConvexShape && Collision.InPolygon(cShape, mousePos))
                    {
                        creatingShape = false;
                        if (SelectedColShape != cShape)
                        {
                            SelectShape(cShape);
                            DeselectNode();
                            // Blocks dragging the shape during this same press; see Update.
                            JustSelectedShape = true;
                        }
                        break;
                    }
                }

            }

            // For an unclaimed click, clears the shape selection, or in mode 3 the nav node
            // selection.
            if (creatingShape)
            {
                if (SelectedColShape != null)
                    DeselectShape();
                else if (Mode == 3)
                    DeselectNode(); 
            }

            // LastMousePos is reset only when no drag is running, so a press starts the drag delta
            // from the click point.
            if (!MouseDown)
                LastMousePos = Game.MousePos;
            // Only the left button starts a drag; right clicks never move anything.
            if (e.Button == Mouse.Button.Left)
                MouseDown = true;

        }

        void OnMouseButtonReleased(object sender, MouseButtonEventArgs e = null)
        {
            MouseDown = false;
            JustSelectedShape = false;
        }

        /// <summary>
        /// In mode 3 the wheel resizes the selected nav node by the scroll delta, never below
        /// radius 8, and recentres the origin so the circle stays centred on its position. Example:
        /// radius 10 with delta -3 gives 8, not 7.
        /// </summary>
        void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e)
        {
            if (Mode == 3 && SelectedNode != null)
            {
                SelectedNode.Radius = Math.Max(SelectedNode.Radius + e.Delta, 8);
                SelectedNode.Origin = new Vector2f(SelectedNode.Radius, SelectedNode.Radius);
                Console.WriteLine(SelectedNode.Radius);
            }
        }

        /// <summary>
        /// Brightens the fill by 10% per colour channel and by 40% alpha, each capped at 255, so
        /// alpha 100 becomes 140. It then places a radius-10 handle on each vertex in point order.
        /// DeselectShape restores the fill from the level's default colour for the current mode
        /// rather than reversing this scaling.
        /// </summary>
        void SelectShape(Shape shape)
        {
            if (SelectedColShape == shape)
                return; 
            if (SelectedColShape != null)
                DeselectShape();
            SelectedColShape = shape;
            SelectedColShape.FillColor = new Color(
                (byte)Math.Min(SelectedColShape.FillColor.R * 1.1f, 255),
                (byte)Math.Min(SelectedColShape.FillColor.G * 1.1f, 255),
                (byte)Math.Min(SelectedColShape.FillColor.B * 1.1f, 255),
                (byte)Math.Min(SelectedColShape.FillColor.A * 1.4f, 255)
                );


            for (uint i = 0; i < SelectedColShape.GetPointCount(); i++)
            {
                CircleShape node = new CircleShape(10);
                node.Position = SelectedColShape.GetPoint(i);
                node.Origin = new Vector2f(node.Radius, node.Radius);
                node.FillColor = new Color(255, 255, 255, 180);
                node.OutlineColor = new Color(0, 0, 0, 180);
                node.OutlineThickness = 6;
                PointNodes.Add(node);
                Game.Layer_Foreground.AddChild(node, true, true);
            }
                
        }
        /// <summary>
        /// Also clears SelectedNode, since any selected handle belongs to this shape, and removes
        /// every handle from the foreground layer.
        /// </summary>
        void DeselectShape()
        {
            if (SelectedColShape == null)
                return;
            if (Mode == 0)
                SelectedColShape.FillColor = Game.Level.Debug_CollisionDefaultColor;
            else if (Mode == 1)
                SelectedColShape.FillColor = Game.Level.Debug_TriggerDefaultColor;
            else if (Mode == 2)
                SelectedColShape.FillColor = Game.Level.Debug_ZoneDefaultColor;
            SelectedColShape = null;
            SelectedNode = null;
            foreach(CircleShape node in PointNodes)
                Game.Layer_Foreground.RemoveChild(node, false, true);
            PointNodes.Clear();
        }

        void SelectNode(CircleShape node)
        {
            if (SelectedNode == node)
                return;
            if (SelectedNode != null)
                DeselectNode();
            SelectedNode = node;
            // The index is the handle's place in PointNodes, which matches its vertex index.
            SelectedNodeIndex = (uint)PointNodes.IndexOf(node);
            SelectedNode.FillColor = new Color(0, 255, 0, 180);
        }
        /// <summary>
        /// Restores the white handle colour. In mode 3 the lines are redrawn so the links of the
        /// previously selected node lose their green.
        /// </summary>
        void DeselectNode()
        {
            if (SelectedNode == null)
                return;
            SelectedNode.FillColor = new Color(255, 255, 255, 180);
            SelectedNode = null;
            if(Mode == 3)
                UpdateNavNodeLines();
        }

        /// <summary>
        /// Used for nav nodes instead of SelectNode because the index refers to NavNodes, not
        /// PointNodes.
        /// </summary>
        public void SelectNavNode(int index)
        {
            if (SelectedNode == NavNodes[index])
                return;
            if (SelectedNode != null)
                DeselectNode();
            SelectedNode = NavNodes[index];
            SelectedNodeIndex = (uint)index;
            SelectedNode.FillColor = new Color(0, 255, 0, 180);
            UpdateNavNodeLines();
        }

        /// <summary>
        /// Toggles the link between the selected node and NavNodes[index]; clicking the selected
        /// node itself does nothing.
        /// </summary>
        void ConnectNavNode(int index)
        {
            if (SelectedNode == null || SelectedNode == NavNodes[index])
                return;
            if ((SelectedNode as EditorNavNode).ConnectedTo(NavNodes[index]))
                (SelectedNode as EditorNavNode).DisconnectFrom(NavNodes[index]);
            else
                (SelectedNode as EditorNavNode).ConnectTo(NavNodes[index]);
            UpdateNavNodeLines();

        }

        /// <summary>
        /// Colours the nav nodes whose indices are in nodes blue and the rest white, then labels
        /// each with the Distance of the Game.Level.NavNodes entry at the same index, to one
        /// decimal. This expects Game.Level.NavNodes to hold at least as many entries as NavNodes,
        /// in the same order, as set up by the constructor.
        /// </summary>
        public void DebugNavNodes(List<int> nodes)
        {
            for(int i = 0; i < NavNodes.Count; i++)
                if (nodes.Contains(i))
                    NavNodes[i].FillColor = new Color(0, 0, 255, 180);
                else
                    NavNodes[i].FillColor = Color.White;
            // Old labels are dropped before new ones are added, so repeated calls don't stack.
            NavNodeDebug.Clear(false);
            for(int i = 0; i < NavNodes.Count; i++)
            {
                TextOutlined text = new TextOutlined(Game.Level.NavNodes[i].Distance.ToString("0.0"), Fonts.ComicBook, 18, 2, new Vector2f(0, 2));
                text.Position = NavNodes[i].Position + new Vector2f(20, 0);
                NavNodeDebug.AddChild(text, true, true);
            }

        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // While the left button is held, a selected vertex or nav node follows the mouse; with
            // no node selected, a selected shape moves as a whole.
            if (MouseDown)
            {
                if(SelectedNode != null) //If a specific part of the shape selected
                {
                    // Adds the mouse delta since the last frame, scaled to level units, then
                    // rounds the result to whole units. It is then clamped to 0 .. Left+Width
                    // horizontally and 0 .. Top+Height vertically.
                    Vector2f newCoords = SelectedNode.Position + new Vector2f(Game.MousePos.X - LastMousePos.X, Game.MousePos.Y - LastMousePos.Y) * Game.Camera.ZoomScale();
                    newCoords = new Vector2f((int)Math.Round(newCoords.X), (int)Math.Round(newCoords.Y));

                    if (newCoords.X < 0)
                        newCoords.X = 0;
                    if (newCoords.X >= Game.Level.Boundaries.Left + Game.Level.Boundaries.Width)
                        newCoords.X = Game.Level.Boundaries.Left + Game.Level.Boundaries.Width;
                    if (newCoords.Y < 0)
                        newCoords.Y = 0;
                    if (newCoords.Y >= Game.Level.Boundaries.Top + Game.Level.Boundaries.Height)
                        newCoords.Y = Game.Level.Boundaries.Top + Game.Level.Boundaries.Height;

                    if(SelectedColShape != null)
                    {
                        // Snapping compares the rounded position against the previous and next
                        // vertices, wrapping around the ends, and copies an axis that lies within
                        // 8 units. Example: index 0 of 4 points uses points 3 and 1. With two
                        // points both neighbours are the same vertex, so the next-vertex check
                        // runs only above two points, and it wins when both are close.
                        if (ShiftDown) //Alignment with neighbouring nodes
                        {
                            uint pointCount = SelectedColShape.GetPointCount();
                            uint nodeA = (SelectedNodeIndex == 0 ? pointCount - 1 : SelectedNodeIndex - 1);
                            uint nodeB = (SelectedNodeIndex == pointCount - 1 ? 0 : SelectedNodeIndex + 1);
                            Vector2f PrevNode = SelectedColShape.GetPoint(nodeA);
                            Vector2f NextNode = SelectedColShape.GetPoint(nodeB);
                            if (Math.Abs(newCoords.X - PrevNode.X) < 8)
                                newCoords.X = PrevNode.X;
                            if (Math.Abs(newCoords.Y - PrevNode.Y) < 8)
                                newCoords.Y = PrevNode.Y;
                            if (pointCount > 2)
                            {
                                if (Math.Abs(newCoords.X - NextNode.X) < 8)
                                    newCoords.X = NextNode.X;
                                if (Math.Abs(newCoords.Y - NextNode.Y) < 8)
                                    newCoords.Y = NextNode.Y;
                            }
                        }

                        // Handle and vertex move together, and then normals plus
                        // CollisionShapesInfo are rebuilt so the collision data matches the edited
                        // shape.
                        SelectedNode.Position = newCoords;
                        (SelectedColShape as ConvexShape).SetPoint(SelectedNodeIndex, newCoords);
                        UpdateNormals();
                    }
                    else if (Mode == 3)
                    {
                        // A nav node snaps on each axis to any connected node within 8 units;
                        // later connections override earlier ones.
                        if (ShiftDown) //Alignment with connected nodes
                        {
                            uint pointCount = (uint)NavNodes.Count;
                            uint nodeA = (SelectedNodeIndex == 0 ? pointCount - 1 : SelectedNodeIndex - 1);
                            uint nodeB = (SelectedNodeIndex == pointCount - 1 ? 0 : SelectedNodeIndex + 1);
                            for (int i = 0; i < (SelectedNode as EditorNavNode).Connections.Count; i++)
                            {
                                Vector2f ConnectionNode = (SelectedNode as EditorNavNode).Connections[i].Position;

                                if (Math.Abs(newCoords.X - ConnectionNode.X) < 8)
                                    newCoords.X = ConnectionNode.X;
                                if (Math.Abs(newCoords.Y - ConnectionNode.Y) < 8)
                                    newCoords.Y = ConnectionNode.Y;
                            }
                        }
                        // Lines are rebuilt only when the node actually moved.
                        if (SelectedNode.Position != newCoords)
                        {
                            SelectedNode.Position = newCoords;
                            UpdateNavNodeLines();
                        }
                    }
                }
                else if(SelectedColShape != null && !JustSelectedShape)
                {
                    // A whole-shape move adds the same rounded delta to every vertex and clamps
                    // each vertex on its own.
                    Vector2f move = new Vector2f(Game.MousePos.X - LastMousePos.X, Game.MousePos.Y - LastMousePos.Y) * Game.Camera.ZoomScale();
                    move = new Vector2f((int)Math.Round(move.X), (int)Math.Round(move.Y));

                    for (uint i = 0; i < SelectedColShape.GetPointCount(); i++)
                    {
                        Vector2f newCoords = SelectedColShape.GetPoint(i) + move;

                        if (newCoords.X < 0)
                            newCoords.X = 0;
                        if (newCoords.X >= Game.Level.Boundaries.Left + Game.Level.Boundaries.Width)
                            newCoords.X = Game.Level.Boundaries.Left + Game.Level.Boundaries.Width;
                        if (newCoords.Y < 0)
                            newCoords.Y = 0;
                        if (newCoords.Y >= Game.Level.Boundaries.Top + Game.Level.Boundaries.Height)
                            newCoords.Y = Game.Level.Boundaries.Top + Game.Level.Boundaries.Height;

                        (SelectedColShape as ConvexShape).SetPoint(i, newCoords);
                        // Handles are read back from the shape so they stay on the vertices.
                        PointNodes[(int)i].Position = SelectedColShape.GetPoint(i);
                    }
                    
                    UpdateNormals();
                }

                // Stored after the move is applied, so the next frame moves by only the new
                // motion.
                LastMousePos = Game.MousePos;


                // A dragged zone's number label is moved to the zone center; the label index is
                // the zone's index in Zones.
                if (Mode == 2)
                {
                    int zoneNumberIndex = Game.Level.Zones.IndexOf(SelectedColShape);
                    if (zoneNumberIndex != -1)
                    {
                        Game.Level.Debug_ZoneNumbers[zoneNumberIndex].Position = Collision.CalculateConvexShapeCenter(SelectedColShape as ConvexShape);
                    }
                }
            }
        }

        
        /// <summary>
        /// Maps the function ids to the same actions as the backslash and F4 shortcuts.
        /// </summary>
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);
            switch (id)
            {
                case ADD_SHAPE:
                    AddShape();
                    break;
                case EXPORT_TO_CONSOLE:
                    ExportToConsole();
                    break;
            }
        }

        /// <summary>
        /// Adds a 100-unit square to the current mode's list and draws it. The 50-unit offset is
        /// taken in screen space before scaling, so the square centres on the cursor at zoom scale
        /// 1. At zoom scale 2 its first corner starts 100 units up and left of the cursor point.
        /// </summary>
        public void AddShape()
        {
            float size = 100;
            Vector2f mousePos = (new Vector2f(Game.MousePos.X - size / 2.0f, Game.MousePos.Y - size / 2.0f) - Game.Camera.Position) * Game.Camera.ZoomScale();
            ConvexShape Shape = new ConvexShape(4);
            Shape.SetPoint(0, mousePos + new Vector2f(0, 0));
            Shape.SetPoint(1, mousePos + new Vector2f(size, 0));
            Shape.SetPoint(2, mousePos + new Vector2f(size, size));
            Shape.SetPoint(3, mousePos + new Vector2f(0, size));
            if (Mode == 0)
                Game.Level.CollisionShapes.Add(Shape);
            else if (Mode == 1)
                Game.Level.Triggers.Add(new Trigger(0, Shape));
            else if (Mode == 2)
                Game.Level.Zones.Add(Shape);

            Game.Layer_OtherAbove.AddChild(Shape, true, true);
            if (Mode == 2)
                Game.Level.Debug_ShowZones(true);
            // Re-runs the mode setup: the selection is cleared, the overlay colours are reapplied,
            // and in mode 0 the normals and CollisionShapesInfo are rebuilt.
            SetMode(Mode);
        }

        /// <summary>
        /// Duplicates the selected polygon so the top-left corner of its bounding box sits at the
        /// cursor. leftmost holds the smallest X and the smallest Y, found separately, so it need
        /// not be a vertex. Example: points (10, 50), (40, 20) and (30, 60) give (10, 20); with the
        /// cursor at (200, 200) the copy is (200, 230), (230, 200), (220, 240).
        /// </summary>
        public void AddShapeCopy()
        {
            if (!(SelectedColShape is ConvexShape))
                return;
            Vector2f mousePos = (new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Game.Camera.Position) * Game.Camera.ZoomScale();
            Vector2f leftmost = SelectedColShape.GetPoint(0);
            for (uint i = 1; i < SelectedColShape.GetPointCount(); i++)
            {
                if (SelectedColShape.GetPoint(i).X < leftmost.X)
                    leftmost.X = SelectedColShape.GetPoint(i).X;
                if (SelectedColShape.GetPoint(i).Y < leftmost.Y)
                    leftmost.Y = SelectedColShape.GetPoint(i).Y;
            }
            ConvexShape Shape = new ConvexShape(SelectedColShape.GetPointCount());
            for (uint i = 0; i < SelectedColShape.GetPointCount(); i++)
            {
                Vector2f newPoint = mousePos + (SelectedColShape.GetPoint(i) - leftmost);
                newPoint.X = (float)Math.Round(newPoint.X);
                newPoint.Y = (float)Math.Round(newPoint.Y);
                Shape.SetPoint(i, newPoint);
            }
            if (Mode == 0)
                Game.Level.CollisionShapes.Add(Shape);
            else if (Mode == 1)
                Game.Level.Triggers.Add(new Trigger(0, Shape));
            else if (Mode == 2)
                Game.Level.Zones.Add(Shape);
            Game.Layer_OtherAbove.AddChild(Shape, true, true);
            if (Mode == 2)
                Game.Level.Debug_ShowZones(true);
            SetMode(Mode);
        }

        /// <summary>
        /// Adds an unconnected radius-10 nav node at the cursor without selecting it.
        /// </summary>
        public void AddNavNode()
        {
            Vector2f mousePos = (new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Game.Camera.Position) * Game.Camera.ZoomScale();
            EditorNavNode node = new EditorNavNode(mousePos, 10);
            NavNodeLayer.AddChild(node, true, true);
            NavNodes.Add(node);
        }

        /// <summary>
        /// Draws one 2-unit line per entry in each node's Connections, green when either end is the
        /// selected node and white otherwise.
        /// </summary>
        public void UpdateNavNodeLines()
        {
            NavNodeLines.Clear(false);
            foreach (EditorNavNode a in NavNodes)
                foreach (EditorNavNode b in a.Connections)
                {
                    Line line = new Line(a.Position, b.Position, 2, ((a == SelectedNode || b == SelectedNode) ? Color.Green : Color.White ));
                    NavNodeLines.AddChild(line, true, true);
                }
        }

        /// <summary>
        /// Rebuilds CollisionShapesInfo from every collision shape on each call, even with normals
        /// hidden. Any edit of a collision shape therefore needs this call to keep the collision
        /// data current.
        /// </summary>
        public void UpdateNormals()
        {
            Game.Level.CollisionShapesInfo.Clear();
            for (int i = 0; i < Game.Level.CollisionShapes.Count; i++)
                Game.Level.CollisionShapesInfo.Add(new CollisionShapeInfo(Game.Level.CollisionShapes[i]));
            //Normals
            if (!ShowNormals) return;
            NormalsLayer.Clear(false);
            foreach(Shape shape in Game.Level.CollisionShapes)
            {
                for (uint i = 0; i < shape.GetPointCount(); i++)
                {
                    Vector2f pointA = shape.GetPoint(i);
                    // Each edge runs from point i to the next point, wrapping to 0. The direction
                    // is the normalised A - B, the normal is its (-y, x), and the arrow runs 20
                    // units along the normal from the edge midpoint. Example: A (0, 0) and B (10,
                    // 0) give direction (-1, 0), normal (0, -1), midpoint (5, 0) and end (5, -20).
                    Vector2f NormalizedLine = Utils.NormaliseVector2f(pointA - shape.GetPoint((i + 1 >= shape.GetPointCount() ? 0 : i + 1)));
                    Vector2f NormalVector = new Vector2f(-NormalizedLine.Y, NormalizedLine.X);
                    Vector2f lineHalfPoint = pointA - NormalizedLine * (Utils.Distance(pointA, shape.GetPoint((i + 1 >= shape.GetPointCount() ? 0 : i + 1))) / 2);
                    Vector2f endPoint = lineHalfPoint + (NormalVector * 20);
                    Line line = new Line(lineHalfPoint, endPoint, 1, Color.Green);
                    NormalsLayer.AddChild(line, true, true);

                    // A small triangle is attached to the line as its arrowhead, rotated 90 and
                    // placed at the line's length, so its position is given in the line's own
                    // space.
                    ConvexShape backend = new ConvexShape(3);
                    backend.FillColor = line.Color;
                    backend.SetPoint(0, new Vector2f(0, 0));
                    backend.SetPoint(1, new Vector2f(4, 6));
                    backend.SetPoint(2, new Vector2f(-4, 6));
                    backend.Rotation = 90;
                    line.AddChild(backend, true, true);
                    backend.Position = new Vector2f(line.Length, 0);

                }
            }
        }

        /// <summary>
        /// Writes the current mode's data as C# source text, copies it to the clipboard and prints
        /// it between separator lines. codeLayoutType only affects mode 0: 0 writes one col block
        /// per shape, and any other value writes a single AddConvexShapes call.
        /// </summary>
        public void ExportToConsole(int codeLayoutType = 1)
        {
            string export = "";
            if (Mode == 0)
            {
                if (codeLayoutType == 0)
                {
                    export += "var ";
                    foreach (Shape shape in Game.Level.CollisionShapes)
                    {
                        if (shape is ConvexShape)
                        {
                            export += "col = new ConvexShape(" + shape.GetPointCount() + ");\n";
                            for (uint i = 0; i < shape.GetPointCount(); i++)
                                export += "col.SetPoint(" + i + ", new Vector2f(" + shape.GetPoint(i).X + ", " + shape.GetPoint(i).Y + "));\n";
                            export += "Collision.Add(col);";
                        }
                    }
                }
                else
                {
                    // Each shape is written as its point count followed by its flat X, Y pairs.
                    // Example: a square with corners (0, 0), (100, 0), (100, 100), (0, 100) gives
                    // AddConvexShapes(4, 0, 0, 100, 0, 100, 100, 0, 100);. Later shapes are
                    // separated by a comma, a newline and tabs.
                    export += "AddConvexShapes(";
                    for (int i = 0; i < Game.Level.CollisionShapes.Count; i++)
                    {
                        if (!(Game.Level.CollisionShapes[i] is ConvexShape))
                            continue;
                        ConvexShape shape = Game.Level.CollisionShapes[i] as ConvexShape;
                        if (i != 0)
                            export += ",\n\t\t\t\t";
                        export += shape.GetPointCount() + ", ";
                        for (uint w = 0; w < shape.GetPointCount(); w++)
                        {
                            if (w != 0)
                                export += ", ";
                            export += shape.GetPoint(w).X + ", " + shape.GetPoint(w).Y;
                        }
                    }
                    export += ");";
                }
            }
            else if (Mode == 1)
            {
                // Writes one AddTrigger call per trigger with the flat point coordinates; the id
                // argument is written as 0 for every trigger.
                for (int i = 0; i < Game.Level.Triggers.Count; i++)
                {
                    export += "AddTrigger(0, ";
                    for(uint w = 0; w < Game.Level.Triggers[i].Shape.GetPointCount(); w++)
                    {
                        export += Game.Level.Triggers[i].Shape.GetPoint(w).X + ", " + Game.Level.Triggers[i].Shape.GetPoint(w).Y;
                        if (w != Game.Level.Triggers[i].Shape.GetPointCount() - 1)
                            export += ", ";
                    }
                    export += ");\n";
                }
            }
            else if (Mode == 2)
            {
                foreach (Shape shape in Game.Level.Zones)
                {
                    // Writes one AddZone call per zone, in list order, with the flat point
                    // coordinates.
                    export += "AddZone(";
                    for (uint w = 0; w < shape.GetPointCount(); w++)
                    {
                        export += shape.GetPoint(w).X + ", " + shape.GetPoint(w).Y;
                        if (w != shape.GetPointCount() - 1)
                            export += ", ";
                    }
                    export += ");\n";
                }
            }
            else if (Mode == 3)
            {
                // Nodes are written first so the ConnectTo lines can refer to them by index.
                foreach(EditorNavNode i in NavNodes)
                    export += "NavNodes.Add(new NavNode(new Vector2f(" + i.Position.X + ", " + i.Position.Y + ")));\n";
                for(int i = 0; i < NavNodes.Count; i++)
                {
                    string str = "\nNavNodes[" + i + "].ConnectTo(";
                    int count = 0;
                    for (int c = 0; c < NavNodes[i].Connections.Count; c++)
                    {
                        int index = NavNodes.IndexOf(NavNodes[i].Connections[c]);
                        // Only links to a higher index are written, so a link held by both nodes
                        // appears once, and a link to a node missing from NavNodes (index -1) is
                        // dropped. Example: node 0 linked to 2 and 1 writes
                        // NavNodes[0].ConnectTo(NavNodes[2], NavNodes[1]); and node 2's link back
                        // to 0 is skipped. A node with no such link writes nothing.
                        if (index <= i)
                            continue;
                        if (count != 0)
                            str += ", ";
                        str += "NavNodes[" + index + "]";
                        count++;
                    }
                    if(count > 0)
                        export += str + ");";
                }
            }

            InputTextBox.SetClipboardText(export);
            Console.WriteLine("\n-----------------------------\n\n" + export + "\n\n-----------------------------");
        }
    }
}
