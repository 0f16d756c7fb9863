// Stand-in for SFML.Net's SFML.Graphics.Shape, RectangleShape, CircleShape and ConvexShape, written
// from the game's callers; hands on to CSFML 2.5's generic sfShape (csfml-graphics), which asks the
// managed GetPointCount/GetPoint through callbacks. The classes stay unsealed (the game derives
// SelectionIndicator from RectangleShape and EditorNavNode from CircleShape) and Draw is public so
// that shapes can be drawn through dynamic.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Graphics
{
    public abstract class Shape : Transformable, Drawable
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UIntPtr GetPointCountCallback(IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Vector2f GetPointCallback(UIntPtr index, IntPtr userData);

        // Kept in fields so the GC never collects delegates CSFML still calls.
        private readonly GetPointCountCallback getPointCountCallback;
        private readonly GetPointCallback getPointCallback;
        private IntPtr cPointer;
        private Texture texture;

        protected Shape()
        {
            // An exception must not escape into CSFML, so a shape that is not ready yet (CSFML asks
            // for the points as soon as the outline thickness changes) reports no points.
            getPointCountCallback = userData =>
            {
                try { return (UIntPtr)GetPointCount(); }
                catch (Exception) { return UIntPtr.Zero; }
            };
            getPointCallback = (index, userData) =>
            {
                try { return GetPoint((uint)index); }
                catch (Exception) { return new Vector2f(0, 0); }
            };
            cPointer = sfShape_create(getPointCountCallback, getPointCallback, IntPtr.Zero);
        }

        protected Shape(Shape copy) : this()
        {
            Origin = copy.Origin;
            Position = copy.Position;
            Rotation = copy.Rotation;
            Scale = copy.Scale;
            FillColor = copy.FillColor;
            OutlineColor = copy.OutlineColor;
            OutlineThickness = copy.OutlineThickness;
            Texture = copy.Texture;
            TextureRect = copy.TextureRect;
        }

        ~Shape()
        {
            if (cPointer != IntPtr.Zero)
                sfShape_destroy(cPointer);
        }

        public Color FillColor
        {
            get { return sfShape_getFillColor(cPointer); }
            set { sfShape_setFillColor(cPointer, value); }
        }

        public Color OutlineColor
        {
            get { return sfShape_getOutlineColor(cPointer); }
            set { sfShape_setOutlineColor(cPointer, value); }
        }

        public float OutlineThickness
        {
            get { return sfShape_getOutlineThickness(cPointer); }
            set { sfShape_setOutlineThickness(cPointer, value); }
        }

        public Texture Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                sfShape_setTexture(cPointer, value != null ? value.CPointer : IntPtr.Zero, false);
            }
        }

        public IntRect TextureRect
        {
            get { return sfShape_getTextureRect(cPointer); }
            set { sfShape_setTextureRect(cPointer, value); }
        }

        public abstract uint GetPointCount();

        public abstract Vector2f GetPoint(uint index);

        /// <summary>Bounds of the shape, outline included, before its transform.</summary>
        public FloatRect GetLocalBounds()
        {
            return sfShape_getLocalBounds(cPointer);
        }

        public FloatRect GetGlobalBounds()
        {
            return Transform.TransformRect(GetLocalBounds());
        }

        public void Draw(RenderTarget target, RenderStates states)
        {
            states.Transform *= Transform;
            RenderStates.MarshalData data = states.Marshal();
            ((INativeTarget)target).DrawShape(cPointer, ref data);
        }

        /// <summary>Rebuilds the geometry after the points have changed.</summary>
        protected void Update()
        {
            sfShape_update(cPointer);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfShape_create(GetPointCountCallback getPointCount, GetPointCallback getPoint, IntPtr userData);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShape_destroy(IntPtr shape);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShape_setTexture(IntPtr shape, IntPtr texture, bool resetRect);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShape_setTextureRect(IntPtr shape, IntRect rect);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntRect sfShape_getTextureRect(IntPtr shape);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShape_setFillColor(IntPtr shape, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Color sfShape_getFillColor(IntPtr shape);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShape_setOutlineColor(IntPtr shape, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Color sfShape_getOutlineColor(IntPtr shape);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShape_setOutlineThickness(IntPtr shape, float thickness);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern float sfShape_getOutlineThickness(IntPtr shape);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern FloatRect sfShape_getLocalBounds(IntPtr shape);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShape_update(IntPtr shape);
    }

    public class RectangleShape : Shape
    {
        private Vector2f size;

        public RectangleShape() : this(new Vector2f(0, 0))
        {
        }

        public RectangleShape(Vector2f size)
        {
            Size = size;
        }

        public RectangleShape(RectangleShape copy) : base(copy)
        {
            Size = copy.Size;
        }

        public Vector2f Size
        {
            get { return size; }
            set { size = value; Update(); }
        }

        public override uint GetPointCount()
        {
            return 4;
        }

        public override Vector2f GetPoint(uint index)
        {
            switch (index)
            {
                default:
                case 0: return new Vector2f(0, 0);
                case 1: return new Vector2f(size.X, 0);
                case 2: return new Vector2f(size.X, size.Y);
                case 3: return new Vector2f(0, size.Y);
            }
        }
    }

    public class CircleShape : Shape
    {
        private float radius;
        private uint pointCount;

        /// <summary>
        /// SFML.Net's CircleShape also has a default constructor, one taking a radius and a point
        /// count, and a copy constructor. Here a radius is the only way in, and the shape has 30
        /// points until SetPointCount is called.
        /// </summary>
        public CircleShape(float radius)
        {
            this.radius = radius;
            pointCount = 30;
            Update();
        }

        public float Radius
        {
            get { return radius; }
            set { radius = value; Update(); }
        }

        public void SetPointCount(uint count)
        {
            pointCount = count;
            Update();
        }

        public override uint GetPointCount()
        {
            return pointCount;
        }

        /// <summary>Points run clockwise from the top, around a circle whose bounding box starts at (0, 0).</summary>
        public override Vector2f GetPoint(uint index)
        {
            double angle = index * 2 * Math.PI / pointCount - Math.PI / 2;
            return new Vector2f(radius + (float)Math.Cos(angle) * radius, radius + (float)Math.Sin(angle) * radius);
        }
    }

    public class ConvexShape : Shape
    {
        private Vector2f[] points;

        public ConvexShape() : this(0)
        {
        }

        public ConvexShape(uint pointCount)
        {
            points = new Vector2f[pointCount];
            Update();
        }

        /// <summary>Keeps the existing points that still fit; new ones start at (0, 0).</summary>
        public void SetPointCount(uint count)
        {
            Array.Resize(ref points, (int)count);
            Update();
        }

        public override uint GetPointCount()
        {
            return points != null ? (uint)points.Length : 0;
        }

        public void SetPoint(uint index, Vector2f point)
        {
            points[index] = point;
            Update();
        }

        public override Vector2f GetPoint(uint index)
        {
            return points[index];
        }
    }
}
