// Stand-in for SFML.Net's SFML.Graphics.Transform, written from the game's callers. A 3x3 matrix
// stored row by row exactly like CSFML's sfTransform (float matrix[9]); the math is done here.
using System;
using System.Runtime.InteropServices;
using SFML.System;

namespace SFML.Graphics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Transform
    {
        private float m00, m01, m02;
        private float m10, m11, m12;
        private float m20, m21, m22;

        public Transform(float a00, float a01, float a02,
                         float a10, float a11, float a12,
                         float a20, float a21, float a22)
        {
            m00 = a00; m01 = a01; m02 = a02;
            m10 = a10; m11 = a11; m12 = a12;
            m20 = a20; m21 = a21; m22 = a22;
        }

        public static Transform Identity
        {
            get { return new Transform(1, 0, 0, 0, 1, 0, 0, 0, 1); }
        }

        public Transform GetInverse()
        {
            float det = m00 * (m22 * m11 - m12 * m21) -
                        m10 * (m22 * m01 - m02 * m21) +
                        m20 * (m12 * m01 - m02 * m11);

            if (det == 0)
                return Identity;

            return new Transform( (m22 * m11 - m12 * m21) / det,
                                 -(m22 * m01 - m02 * m21) / det,
                                  (m12 * m01 - m02 * m11) / det,
                                 -(m22 * m10 - m12 * m20) / det,
                                  (m22 * m00 - m02 * m20) / det,
                                 -(m12 * m00 - m02 * m10) / det,
                                  (m21 * m10 - m11 * m20) / det,
                                 -(m21 * m00 - m01 * m20) / det,
                                  (m11 * m00 - m01 * m10) / det);
        }

        public Vector2f TransformPoint(float x, float y)
        {
            return new Vector2f(m00 * x + m01 * y + m02, m10 * x + m11 * y + m12);
        }

        public Vector2f TransformPoint(Vector2f point)
        {
            return TransformPoint(point.X, point.Y);
        }

        /// <summary>Bounding box of the four transformed corners.</summary>
        public FloatRect TransformRect(FloatRect rect)
        {
            Vector2f[] points =
            {
                TransformPoint(rect.Left, rect.Top),
                TransformPoint(rect.Left, rect.Top + rect.Height),
                TransformPoint(rect.Left + rect.Width, rect.Top),
                TransformPoint(rect.Left + rect.Width, rect.Top + rect.Height)
            };

            float left = points[0].X, top = points[0].Y, right = points[0].X, bottom = points[0].Y;
            for (int i = 1; i < 4; i++)
            {
                left = Math.Min(left, points[i].X);
                right = Math.Max(right, points[i].X);
                top = Math.Min(top, points[i].Y);
                bottom = Math.Max(bottom, points[i].Y);
            }

            return new FloatRect(left, top, right - left, bottom - top);
        }

        /// <summary>Combines this transform with a scaling, applied before it.</summary>
        public void Scale(float scaleX, float scaleY)
        {
            this = this * new Transform(scaleX, 0, 0, 0, scaleY, 0, 0, 0, 1);
        }

        public static Transform operator *(Transform l, Transform r)
        {
            return new Transform(
                l.m00 * r.m00 + l.m01 * r.m10 + l.m02 * r.m20,
                l.m00 * r.m01 + l.m01 * r.m11 + l.m02 * r.m21,
                l.m00 * r.m02 + l.m01 * r.m12 + l.m02 * r.m22,
                l.m10 * r.m00 + l.m11 * r.m10 + l.m12 * r.m20,
                l.m10 * r.m01 + l.m11 * r.m11 + l.m12 * r.m21,
                l.m10 * r.m02 + l.m11 * r.m12 + l.m12 * r.m22,
                l.m20 * r.m00 + l.m21 * r.m10 + l.m22 * r.m20,
                l.m20 * r.m01 + l.m21 * r.m11 + l.m22 * r.m21,
                l.m20 * r.m02 + l.m21 * r.m12 + l.m22 * r.m22);
        }

        public override string ToString()
        {
            return "[Transform] " + m00 + " " + m01 + " " + m02 + " / " + m10 + " " + m11 + " " + m12 + " / " + m20 + " " + m21 + " " + m22;
        }
    }
}
