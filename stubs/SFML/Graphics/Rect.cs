// Stand-in for SFML.Net's SFML.Graphics.FloatRect and IntRect, written from the game's callers;
// same layout as CSFML's sfFloatRect/sfIntRect (left, top, width, height).
using System;
using System.Runtime.InteropServices;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Holds rectangles as Left, Top, Width and Height in float and int structs laid out for
    /// passing by value to native calls. Contains and Intersects take the min and max of each edge
    /// first, so a negative size still works: FloatRect(10, 10, -4, 5) spans x from 6 up to, but
    /// not including, 10.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FloatRect : IEquatable<FloatRect>
    {
        public float Left;
        public float Top;
        public float Width;
        public float Height;

        public FloatRect(float left, float top, float width, float height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public FloatRect(Vector2f position, Vector2f size) : this(position.X, position.Y, size.X, size.Y)
        {
        }

        public bool Contains(float x, float y)
        {
            float minX = Math.Min(Left, Left + Width), maxX = Math.Max(Left, Left + Width);
            float minY = Math.Min(Top, Top + Height), maxY = Math.Max(Top, Top + Height);
            return x >= minX && x < maxX && y >= minY && y < maxY;
        }

        public bool Intersects(FloatRect rect)
        {
            FloatRect overlap;
            return Intersects(rect, out overlap);
        }

        public bool Intersects(FloatRect rect, out FloatRect overlap)
        {
            float r1MinX = Math.Min(Left, Left + Width), r1MaxX = Math.Max(Left, Left + Width);
            float r1MinY = Math.Min(Top, Top + Height), r1MaxY = Math.Max(Top, Top + Height);
            float r2MinX = Math.Min(rect.Left, rect.Left + rect.Width), r2MaxX = Math.Max(rect.Left, rect.Left + rect.Width);
            float r2MinY = Math.Min(rect.Top, rect.Top + rect.Height), r2MaxY = Math.Max(rect.Top, rect.Top + rect.Height);

            float left = Math.Max(r1MinX, r2MinX), top = Math.Max(r1MinY, r2MinY);
            float right = Math.Min(r1MaxX, r2MaxX), bottom = Math.Min(r1MaxY, r2MaxY);

            if (left < right && top < bottom)
            {
                overlap = new FloatRect(left, top, right - left, bottom - top);
                return true;
            }

            overlap = new FloatRect();
            return false;
        }

        public static bool operator ==(FloatRect a, FloatRect b) { return a.Left == b.Left && a.Top == b.Top && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(FloatRect a, FloatRect b) { return !(a == b); }

        public bool Equals(FloatRect other) { return this == other; }
        public override bool Equals(object obj) { return obj is FloatRect && Equals((FloatRect)obj); }
        public override int GetHashCode() { return Left.GetHashCode() ^ Top.GetHashCode() * 31 ^ Width.GetHashCode() * 97 ^ Height.GetHashCode() * 131; }
        public override string ToString() { return "[FloatRect] Left(" + Left + ") Top(" + Top + ") Width(" + Width + ") Height(" + Height + ")"; }
    }

    /// <summary>
    /// Unlike SFML.Net's IntRect, this one has no Contains, only the two overlap tests.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IntRect : IEquatable<IntRect>
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        public IntRect(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public IntRect(Vector2i position, Vector2i size) : this(position.X, position.Y, size.X, size.Y)
        {
        }

        public bool Intersects(IntRect rect)
        {
            IntRect overlap;
            return Intersects(rect, out overlap);
        }

        public bool Intersects(IntRect rect, out IntRect overlap)
        {
            int r1MinX = Math.Min(Left, Left + Width), r1MaxX = Math.Max(Left, Left + Width);
            int r1MinY = Math.Min(Top, Top + Height), r1MaxY = Math.Max(Top, Top + Height);
            int r2MinX = Math.Min(rect.Left, rect.Left + rect.Width), r2MaxX = Math.Max(rect.Left, rect.Left + rect.Width);
            int r2MinY = Math.Min(rect.Top, rect.Top + rect.Height), r2MaxY = Math.Max(rect.Top, rect.Top + rect.Height);

            int left = Math.Max(r1MinX, r2MinX), top = Math.Max(r1MinY, r2MinY);
            int right = Math.Min(r1MaxX, r2MaxX), bottom = Math.Min(r1MaxY, r2MaxY);

            if (left < right && top < bottom)
            {
                overlap = new IntRect(left, top, right - left, bottom - top);
                return true;
            }

            overlap = new IntRect();
            return false;
        }

        public static bool operator ==(IntRect a, IntRect b) { return a.Left == b.Left && a.Top == b.Top && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(IntRect a, IntRect b) { return !(a == b); }

        public bool Equals(IntRect other) { return this == other; }
        public override bool Equals(object obj) { return obj is IntRect && Equals((IntRect)obj); }
        public override int GetHashCode() { return Left ^ Top * 31 ^ Width * 97 ^ Height * 131; }
        public override string ToString() { return "[IntRect] Left(" + Left + ") Top(" + Top + ") Width(" + Width + ") Height(" + Height + ")"; }
    }
}
