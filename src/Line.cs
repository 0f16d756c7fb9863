using SFML.System;
using System.Linq;

namespace TALBETRA
{
    namespace Display
    {
        /// <summary>
        /// Displays a simple 2D line.
        /// </summary>
        class Line : DisplayObject
        {
            private SFML.Graphics.RectangleShape Shape;
            private SFML.Graphics.CircleShape CapA;//for pretty ends.
            private SFML.Graphics.CircleShape CapB;
            /// <summary>
            /// Gets or sets the end point of the line.
            /// </summary>
            public SFML.System.Vector2f EndPoint
            {
                get { return _EndPoint; }
                set 
                {
                    // Equal values return early so an unchanged assignment does not rebuild the
                    // shapes.
                    if (_EndPoint != value) 
                    { 
                        _EndPoint = value;
                        Setup();
                    }
                }
            }
            /// <summary>
            /// Gets or sets the thickness of the line in pixels.
            /// </summary>
            public float Thickness
            {
                get { return _Thickness; }
                set { 
                    if (_Thickness != value)
                    {
                        _Thickness = value;
                        Setup();
                    }
                }
            }
            /// <summary>
            /// Gets or sets the color of the line.
            /// </summary>
            public SFML.Graphics.Color Color
            {
                get { return _Color; }
                set
                {
                    if (_Color != value)
                    {
                        _Color = value;
                        UpdateLineColor();
                    }
                }
            }
            /// <summary>
            /// Gets or sets whether or not to have caps on the ends of the line or not.
            /// </summary>
            public bool Caps
            {
                get { return _Caps; }
                set
                {
                    if (_Caps != value)
                    {
                        _Caps = value;
                        Setup();
                    }
                }
            }
            /// <summary>
            /// Gets or sets the color of the outline of the line.
            /// </summary>
            public SFML.Graphics.Color OutlineColor
            {
                get { return _OutlineColor; }
                set
                {
                    // Outline changes go straight to Shape without a full Setup. Setup also
                    // reapplies the stored outline values, so they persist across rebuilds.
                    _OutlineColor = value;
                    Shape.OutlineColor = value;
                }
            }
            /// <summary>
            /// Gets or sets the thickness of the outline.
            /// </summary>
            public int OutlineThickness
            {
                get { return _OutlineThickness; }
                set
                {
                    _OutlineThickness = value;
                    Shape.OutlineThickness = value;
                }
            }
            /// <summary>
            /// The length of the line in pixels.
            /// This is the distance between Position and EndPoint.
            /// Changing this value will change the position of the EndPoint.
            /// </summary>
            public float Length
            {
                get
                {
                    return _Length;
                }
                set
                {
                    // The current direction is kept and only the distance changes. If the length
                    // stays the same, EndPoint compares equal and Setup is skipped.
                    EndPoint = Utils.GetPointInDirection(Position, (float)Utils.GetAngle(Position, EndPoint, true), value);
                }
            }
            /// <summary>
            /// Sets the EndPoint of the line to a point in the direction of the angle, that has a distance of length.
            /// </summary>
            /// <param name="angle">The angle to use on the position.</param>
            /// <param name="length">The distance away from Position.</param>
            public void SetLength(float angle, float length)
            {
                // The angle uses the same convention that Setup passes to Utils.GetAngle, so the
                // stored Rotation matches the direction requested here.
                EndPoint = Utils.GetPointInDirection(Position, angle, length);
            }

            private SFML.System.Vector2f _EndPoint = new Vector2f(0, 0);
            private float _Thickness = 1;
            private SFML.Graphics.Color _Color = SFML.Graphics.Color.Black;
            private bool _Caps = true;
            private SFML.Graphics.Color _OutlineColor = SFML.Graphics.Color.Black;
            private int _OutlineThickness = 0;
            private float _Length = -1;
            public bool UseTexture = true;

            #region MAKINGLINES
            /// <summary>
            /// Creates Line with the given parameters.
            /// </summary>
            /// <param name="pos">The point to start drawing the line.</param>
            /// <param name="endPos">The point to end the line.</param>
            /// <param name="thickness">How thick the line is.</param>
            public Line(Vector2f pos, Vector2f endPos, float thickness = 1, SFML.Graphics.Color? color = null, bool useTexture = false)
            {
                this.Position = pos;
                // Backing fields are set directly because the property setters call Setup, which
                // needs Shape, and Shape does not exist until Init runs.
                this._EndPoint = endPos;
                this._Thickness = thickness;
                if (color.HasValue) this._Color = color.Value;
                this.UseTexture = useTexture;
                // Init must run before Setup. Init sizes Shape from Length while _Length is still
                // -1, and Setup then recomputes the length and overwrites that size.
                Init();
                Setup();
            }
            /// <summary>
            /// Creates a Line with the given parameters.
            /// </summary>
            /// <param name="pos">The point to start drawing the line.</param>
            /// <param name="angle">The angle to draw the line in.</param>
            /// <param name="length">The length of the line.</param>
            /// <param name="thickness">How thick the line is.</param>
            public Line(Vector2f pos, float angle, float length, float thickness = 1, SFML.Graphics.Color? color = null, bool useTexture = false)
            {
                this.Position = pos;
                this._EndPoint = Utils.GetPointInDirection(Position, angle, length);
                this._Thickness = thickness;
                if (color.HasValue) this._Color = color.Value;
                this.UseTexture = useTexture;
                Init();
                Setup();
            }
            #endregion
            #region LINEFUNCTIONS
            private void Init()
            {
                Shape = new SFML.Graphics.RectangleShape(new Vector2f(this.Length, Thickness));
                AddChild(Shape, true, true);
                // _Caps starts as true, so both constructors always create CapA and CapB. That is
                // why Setup and UpdateLineColor can use them later even after Caps is toggled.
                if (Caps)
                {
                    CapA = new SFML.Graphics.CircleShape(Thickness / 2);
                    CapB = new SFML.Graphics.CircleShape(Thickness / 2);
                    AddChild(CapA, true, true);
                    AddChild(CapB, true, true);
                }
            }
            private void Setup()
            {
                // The length is cached here. Moving Position alone does not refresh it; only Setup
                // does.
                _Length = Utils.Distance(Position, EndPoint);
                // The whole object is rotated towards EndPoint, so the children are laid out along
                // the local x axis from 0 to Length.
                Rotation = (float)Utils.GetAngle(Position, EndPoint, true);
                Shape.Size = new Vector2f(Length, Thickness);
                // Centring the rectangle vertically keeps the line's axis on Position and
                // EndPoint. For example, thickness 4 gives an origin of (0, 2), so the line spans
                // 2 pixels on each side.
                Shape.Origin = new Vector2f(0, Thickness / 2);
                if (UseTexture) Shape.Texture = Utils.TextureColor(Color); else Shape.FillColor = Color;
                Shape.OutlineThickness = OutlineThickness;
                Shape.OutlineColor = OutlineColor;
                if (Caps)
                {
                    CapA.Radius = Thickness / 2;
                    // Centring each circle puts its middle on the line's end. For example,
                    // thickness 4 gives radius 2 and an origin of (2, 2).
                    CapA.Origin = new Vector2f(CapA.Radius, CapA.Radius);
                    if (UseTexture) CapA.Texture = Utils.TextureColor(Color); else CapA.FillColor = Color;
                    CapB.Radius = Thickness / 2;
                    CapB.Origin = new Vector2f(CapB.Radius, CapB.Radius);
                    // This places CapB at the far end in local coordinates. For example, a line
                    // from (0,0) to (30,40) has length 50, so CapB sits at (50, 0) before
                    // rotation.
                    CapB.Position = new Vector2f(Length, 0);
                    if (UseTexture) CapB.Texture = Utils.TextureColor(Color); else CapB.FillColor = Color;
                }
                else
                {
                    CapA.Radius = 0;
                    CapB.Radius = 0;
                }

            }
            /// <summary>
            /// This updates only the colour, using the texture or the fill depending on UseTexture.
            /// It touches all three shapes, so the caps keep matching the line even while Caps is
            /// false.
            /// </summary>
            private void UpdateLineColor()
            {
                if(UseTexture)
                {
                    Shape.Texture = Utils.TextureColor(Color);
                    CapA.Texture = Utils.TextureColor(Color);
                    CapB.Texture = Utils.TextureColor(Color);
                }
                else
                {
                    Shape.FillColor = Color;
                    CapA.FillColor = Color;
                    CapB.FillColor = Color;
                }
            }
            #endregion
        }
    }
}
