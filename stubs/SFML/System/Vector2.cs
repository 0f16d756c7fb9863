// Stand-in for SFML.Net's SFML.System.Vector2f/Vector2i/Vector2u, written from the game's callers.
// Same memory layout as CSFML's sfVector2f/sfVector2i/sfVector2u, so they pass straight to P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace SFML.System
{
    /// <summary>
    /// Lacks SFML.Net's explicit conversions between Vector2f, Vector2i and Vector2u.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2f : IEquatable<Vector2f>
    {
        public float X;
        public float Y;

        public Vector2f(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2f operator -(Vector2f v) { return new Vector2f(-v.X, -v.Y); }
        public static Vector2f operator -(Vector2f a, Vector2f b) { return new Vector2f(a.X - b.X, a.Y - b.Y); }
        public static Vector2f operator +(Vector2f a, Vector2f b) { return new Vector2f(a.X + b.X, a.Y + b.Y); }
        public static Vector2f operator *(Vector2f v, float x) { return new Vector2f(v.X * x, v.Y * x); }
        public static Vector2f operator *(float x, Vector2f v) { return new Vector2f(v.X * x, v.Y * x); }
        public static Vector2f operator /(Vector2f v, float x) { return new Vector2f(v.X / x, v.Y / x); }
        public static bool operator ==(Vector2f a, Vector2f b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2f a, Vector2f b) { return !(a == b); }

        public bool Equals(Vector2f other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector2f && Equals((Vector2f)obj); }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397); }
        public override string ToString() { return "[Vector2f] X(" + X + ") Y(" + Y + ")"; }
    }

    /// <summary>
    /// Has no unary minus, multiply or divide operators, all of which SFML.Net's Vector2i has.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2i : IEquatable<Vector2i>
    {
        public int X;
        public int Y;

        public Vector2i(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static Vector2i operator -(Vector2i a, Vector2i b) { return new Vector2i(a.X - b.X, a.Y - b.Y); }
        public static Vector2i operator +(Vector2i a, Vector2i b) { return new Vector2i(a.X + b.X, a.Y + b.Y); }
        public static bool operator ==(Vector2i a, Vector2i b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2i a, Vector2i b) { return !(a == b); }

        public bool Equals(Vector2i other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector2i && Equals((Vector2i)obj); }
        public override int GetHashCode() { return X ^ (Y * 397); }
        public override string ToString() { return "[Vector2i] X(" + X + ") Y(" + Y + ")"; }
    }

    /// <summary>
    /// Has only equality operators, while SFML.Net's Vector2u can also be added, subtracted,
    /// multiplied and divided.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2u : IEquatable<Vector2u>
    {
        public uint X;
        public uint Y;

        public Vector2u(uint x, uint y)
        {
            X = x;
            Y = y;
        }

        public static bool operator ==(Vector2u a, Vector2u b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2u a, Vector2u b) { return !(a == b); }

        public bool Equals(Vector2u other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector2u && Equals((Vector2u)obj); }
        public override int GetHashCode() { return (int)(X ^ (Y * 397)); }
        public override string ToString() { return "[Vector2u] X(" + X + ") Y(" + Y + ")"; }
    }
}
