/*
 * Static helpers for an SFML game. They cover random integers, stepping and interpolating numbers,
 * angles and vectors toward a target, angle wrapping and turn direction, 2D vector math, tests on
 * any object with X and Y members, random points around or inside a rectangle, one-colour
 * textures, text and byte conversions, and MD5 file checks. The rotate-towards methods build on
 * RotateClockwise and LimitAngle and work in degrees within -180..180. The interpolators share one
 * rounding scheme. The only state is one Random, which every random helper draws from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA
{
    class Utils
    {
        /// <summary>
        /// Shared by both RandomInt overloads, so every random point or side choice comes from one
        /// sequence.
        /// </summary>
        static readonly Random rnd = new Random();

        /// <summary>
        /// Sound categories of Audio.PlaySound by how much a sound matters.
        /// </summary>
        public static class SoundParamPriority
        {
            public const int None = Audio.GENERAL, High = Audio.WEAPON;
        }

        /// <summary>
        /// Radians, with UP negative because SFML's Y axis grows downward on screen.
        /// </summary>
        public const float
            ANGLE_UP = -(float)(System.Math.PI / 2),
            ANGLE_DOWN = (float)(System.Math.PI / 2),
            ANGLE_LEFT = (float)System.Math.PI,
            ANGLE_RIGHT = 0f;

        /// <summary>
        /// Side codes that GetPointOutsideBounds collects into its candidate list.
        /// </summary>
        public const int
            UP = 0,DOWN = 1,LEFT = 2, RIGHT = 3;

        public static int RandomInt(int min = 0,int max = 1)
        {
            // Random.Next excludes its upper bound, so the +1 makes max inclusive: RandomInt(0, 1)
            // yields 0 or 1.
            return rnd.Next(min,max + 1);
        }

        public static int RandomInt(float min, float max)
        {
            // Both bounds are truncated toward zero first, so (2.7, 5.9) draws from 2..5
            // inclusive.
            return rnd.Next((int)min, (int)max + 1);
        }

        /// <summary>
        /// Moves no toward to by at most by and never overshoots. For example, StepTo(3, 10, 4)
        /// gives 7, the next call gives 10, and StepTo(9, 10, 4) snaps straight to 10.
        /// </summary>
        public static float StepTo(float no, float to,float by)
        {
            if (no == to)
                return no;
            if (System.Math.Abs(no - to) <= by)
                return to;
            if (no > to)
                no -= by;
            else
                if (no < to) no += by;
            return no;
        }

        /// <summary>
        /// Same stepping rule as the float version, with integer arithmetic.
        /// </summary>
        public static int StepTo(int no, int to, int by)
        {
            if(no != to)
            {
                if (System.Math.Abs(no - to) <= by) 
                    return to;
                if (no > to)
                    no -= by;
                else
                    if (no < to) no += by;
            }
            return no;
        }

        public static Vector2f StepTo(Vector2f no, Vector2f to, float by)
        {
            // Each axis steps on its own, so on a diagonal one axis can arrive before the other.
            return new Vector2f(StepTo(no.X, to.X, by), StepTo(no.Y, to.Y, by));
        }

        public static float Interpolate(float a, float b, float m)
        {
            // Not clamped: m outside 0..1 extrapolates. Interpolate(10, 20, 0.25) is 12.5.
            return (a + (b - a) * m);
        }

        public static Vector2f Interpolate(Vector2f a, Vector2f b, float m)
        {
            return new Vector2f(Interpolate(a.X, b.X, m), Interpolate(a.Y, b.Y, m));
        }

        public static float LinearInterpolate(float a, float b, float m,
            bool round = true,float roundRange = 1f,
            bool floating = true)
        {
            // The round test compares a with b, not the result. When start and target are already
            // within roundRange, b is returned outright, so 10 toward 10.5 gives 10.5 at once.
            double j = a * (1f - m) + b * m;
            if (round && System.Math.Abs(a - b) < roundRange)
                j = b;
            else
                if (!floating)
                    j = j < b ? System.Math.Ceiling(j) : System.Math.Floor(j);
            return (float)j;
        }

        public static Vector2f Lerp(Vector2f pos1, Vector2f pos2, float m, 
            bool round = true, float roundRange = 1f,
            bool floating = true)
        {
            return new Vector2f(LinearInterpolate(pos1.X, pos2.X, m,round,roundRange,floating)
                , LinearInterpolate(pos1.Y, pos2.Y, m,round,roundRange,floating));
        }

        public static float CosineInterpolate(float a, float b, float m,
            bool round = true, float roundRange = 1f,
            bool floating = true)
        {
            // Eased fraction: m = 0 gives 0, m = 0.5 gives 0.5 and m = 1 gives 1, with slow change
            // near both ends. Rounding follows LinearInterpolate.
            double m2 = (1d - System.Math.Cos(m * System.Math.PI)) / 2d;
            double j = a * (1d - m2) + b * m2;
            if (round && System.Math.Abs(a - b) < roundRange)
                j = b;
            else
                if (!floating)
                    j = j < b ? System.Math.Ceiling(j) : System.Math.Floor(j);
            return (float)j;
        }

        public static Vector2f Cerp(Vector2f pos1, Vector2f pos2, float m,
            bool round = true, float roundRange = 1f,
            bool floating = true)
        {
            return new Vector2f(CosineInterpolate(pos1.X, pos2.X, m, round, roundRange, floating)
                , CosineInterpolate(pos1.Y, pos2.Y, m, round, roundRange, floating));
        }

        public static double GetAngle(Vector2f p1, Vector2f p2,bool inDegrees = true)
        {
            // Atan2 gives -π..π, so degrees fall in -180..180. With Y pointing down, positive
            // angles turn clockwise on screen.
            return System.Math.Atan2(p2.Y - p1.Y, p2.X - p1.X) * (inDegrees ? (180/System.Math.PI) : 1);
        }

        /// <summary>
        /// Converts a angle in radians to degrees
        /// </summary>
        public static double ToDegrees(double angle)
        {
            return angle * (180/System.Math.PI);
        }

        /// <summary>
        /// Converts a angle in degrees to radians
        /// </summary>
        public static double ToRadians(double angle)
        {
            return angle * (System.Math.PI / 180);
        }

        public static bool RotateClockwise(float currentRotation,float targetRotation)
        {
            // True when increasing the angle is the shorter way. From 10 to 90: (10-90+360)%360 =
            // 280 > 180, so true. From -170 to 170: 20, so false, and decreasing crosses ±180. The
            // +360 keeps the % operand positive only for inputs within -180..180.
            return (currentRotation - targetRotation + 360) % 360 > 180;
        }

        public static float RotateTowards(float no, float to, float by)
        {
            if (no != to)
            {
                bool clockW = RotateClockwise(no, to);
                // After the step the angle is wrapped. If the turn direction has flipped, the step
                // went past the target, so it snaps: no = 85, to = 90, by = 10 gives 95, whose
                // direction differs, so the result is 90.
                if (!clockW) no -= by; else no += by;
                no = LimitAngle(no);
                if (RotateClockwise(no, to) != clockW || (no > to - by && no < to + by)) no = to;
            }
            return no;
        }

        public static float LinearRotateTowards(float no, float to,float m,float snapRange = 0.002f)
        {
            if (no != to)
            {
                bool clockW = RotateClockwise(no, to);
                float to2 = to;
                // to2 is to shifted by 360 onto no's side of the ±180 seam, so the blend takes the
                // short arc. From 170 toward -170 (clockwise), to2 is 190, and m = 0.5 gives 180.
                if (clockW && to < no)
                    to2 = 180 + (to + 180);
                else if(!clockW && to > no)
                    to2 = -180 + (to -180);
                // Each call covers the fraction m of the remaining arc, so repeated calls ease
                // out; the direction flip or snapRange ends the approach.
                no = LimitAngle(no * (1 - m) + to2 * m);
                if (RotateClockwise(no, to) != clockW || System.Math.Abs(no - to2) < snapRange) no = to;
            }
            return no;
        }

        public static float CosineRotateTowards(float no, float to, float m, float snapRange = 0.002f)
        {
            if (no != to)
            {
                bool clockW = RotateClockwise(no, to);
                float to2 = to;
                if (clockW && to < no)
                    to2 = 180 + (to + 180);
                else if (!clockW && to > no)
                    to2 = -180 + (to - 180);
                // Same cosine easing as CosineInterpolate, applied to the unwrapped target to2.
                double m2 = (1d - System.Math.Cos(m * System.Math.PI)) / 2d;
                no = no * (1f - (float)m2) + to2 * (float)m2;
                no = LimitAngle(no);
                // Here the snap distance is measured against to itself rather than to2.
                if (RotateClockwise(no, to) != clockW || System.Math.Abs(no - to) < snapRange) no = to;
            }
            return no;
        }

        /// <summary>
        /// Removes whole turns until the angle lies in -180..180. For example, 900 becomes 540 and
        /// then 180, which is kept.
        /// </summary>
        public static float LimitAngle(float angle)
        {
            if(angle > 180)
            {
                while (angle > 180)
                    angle -= 360;
            } else if(angle < -180)
            {
                while (angle < -180)
                    angle += 360;
            } 
            return angle;
        }

        /// <summary>
        /// Arc length travelled from from to to in the given direction, for inputs within
        /// -180..180. Clockwise from 170 to -170 gives 180-170+(180-170) = 20; counter-clockwise
        /// from -170 to 170 also gives 20.
        /// </summary>
        public static float DistanceAngle(float from,float to,bool clockwise = true)
        {
            if (from == to)
                return 0;
            else if (clockwise)
            {
                if (to > from)
                    return to - from;
                else
                    return 180 - from + (180 + to);
            } else
            {
                if (to > from)
                    return 180 + from + (180 - to);
                else
                    return from - to;
            }
        }

        public static float DistanceAngleShortest(float from, float to)
        {
            // The smaller of the two directed arcs, so the result is at most 180 for wrapped
            // inputs.
            return System.Math.Min(DistanceAngle(from, to, true),
                DistanceAngle(from, to, false));
        }

        public static Vector2f NormaliseVector2f(Vector2f vector)
        {
            // A zero vector comes back unchanged instead of dividing by zero. The later m == 0
            // check also catches tiny components whose squares underflow to zero.
            if (vector.X == 0 && vector.Y == 0)
                return vector;
            float m = (float)System.Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
            if (m == 0)
                return vector;
            float s = 1.0f / m;
            Vector2f final = new Vector2f(vector.X * s, vector.Y * s);
            return final;
        }

        public static float Vector2fDotProduct(Vector2f vector1,Vector2f vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y;
        }

        public static float Vector2fCrossProduct(Vector2f vector1, Vector2f vector2)
        {
            // The z part of the 3D cross product. Its sign tells which side of vector1 vector2
            // lies on.
            return vector1.X * vector2.Y - vector1.Y * vector2.X;
        }
        
        public static float Vector2fLength(Vector2f vector)
        {
            return (float)System.Math.Sqrt(Vector2fDotProduct(vector, vector));
        }

        public static float SignedAngle(Vector2f lhs,
            Vector2f rhs)
        {
            // Signed angle in degrees from lhs to rhs, within -180..180. For lhs (1, 0) and rhs
            // (0, 1), cross is 1 and dot is 0, giving 90, which is clockwise on screen.
            return (float)ToDegrees(System.Math.Atan2(Vector2fCrossProduct(lhs, rhs), Vector2fDotProduct(lhs, rhs)));
        }

        public static float Vector2fLengthSquared(Vector2f vector)
        {
            // Avoids the square root when only comparing lengths.
            return vector.X * vector.X + vector.Y * vector.Y;
        }

        /// <summary>
        /// point is dynamic, so any type with X and Y works; a missing member fails at run time
        /// with a binder exception. angle is in degrees, with 0 pointing right and 90 pointing down
        /// on screen.
        /// </summary>
        public static Vector2f GetPointInDirection(dynamic point,float angle,float distance)
        {
            angle = (float)ToRadians(angle);
            return new Vector2f(point.X + (float)System.Math.Cos(angle)*distance,point.Y + (float)System.Math.Sin(angle)*distance);
        }

        public static float Distance(dynamic obj1, dynamic obj2)
        {
            // The dynamic arithmetic is converted to float on assignment, so integer or double
            // inputs both work.
            float distanceX = System.Math.Abs(obj1.X - obj2.X), distanceY = System.Math.Abs(obj1.Y - obj2.Y);
            float distance = (float)System.Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
            return distance;
        }

        public static bool IsStraightLine(dynamic point1,dynamic point2)
        {
            return (point1.X == point2.X) || (point1.Y == point2.Y);
        }

        public static bool IsHorizontal(dynamic point1, dynamic point2)
        {
            // Both coordinates are rounded to the nearest integer before comparing, so sub-pixel
            // differences still count as level. Math.Round sends .5 to the even neighbour.
            return System.Math.Round(point1.Y) == System.Math.Round(point2.Y);
        }

        public static bool IsVertical(dynamic point1, dynamic point2)
        {
            return System.Math.Round(point1.X) == System.Math.Round(point2.X);
        }

        public static bool PointInBounds(dynamic point, FloatRect bounds)
        {
            // Strict comparisons, so a point exactly on an edge counts as outside.
            return (point.X > bounds.Left) && (point.X < bounds.Left + bounds.Width) && // in X
                (point.Y > bounds.Top) && (point.Y < bounds.Top + bounds.Height); // in Y
        }

        public static Vector2f GetPointOutsideBounds(FloatRect bounds
            ,int gap_min = 100,int gap_max = 200
            ,bool up = true,bool down = true,bool left = true,bool right = true)
        {
            Vector2f result = new Vector2f();
            // With every side disabled, the result is (0, 0).
            if (!left && !right && !up && !down)
                return result;
            List<int> sides = new List<int>();
            if (left)
                sides.Add(LEFT);
            if (right)
                sides.Add(RIGHT);
            if (up)
                sides.Add(UP);
            if (down)
                sides.Add(DOWN);
            // Each allowed side is equally likely.
            int side = sides[RandomInt(0, sides.Count-1)];
            if(side == LEFT)
            {
                // The point lies gap_min..gap_max units (inclusive) beyond the chosen edge. The
                // other coordinate is a whole number along that edge, drawn through the float
                // overload, which truncates the bounds.
                result.X = bounds.Left - RandomInt(gap_min, gap_max);
                result.Y = RandomInt(bounds.Top, bounds.Top + bounds.Height);
            } else if (side == RIGHT)
            {
                result.X = bounds.Left + bounds.Width + RandomInt(gap_min, gap_max);
                result.Y = RandomInt(bounds.Top, bounds.Top + bounds.Height);
            } else if (side == UP)
            {
                result.X = RandomInt(bounds.Left, bounds.Left + bounds.Width);
                result.Y = bounds.Top - RandomInt(gap_min, gap_max);
            } else if (side == DOWN)
            {
                result.X = RandomInt(bounds.Left, bounds.Left + bounds.Width);
                result.Y = bounds.Top + bounds.Height + RandomInt(gap_min, gap_max);
            }
            return result;
        }

        public static Vector2f GetPointInsideBounds(FloatRect bounds)
        {
            // The offsets are integers in 0..Width and 0..Height inclusive, so the point can land
            // on the far edges, which PointInBounds treats as outside.
            return new Vector2f(bounds.Left + RandomInt(0, bounds.Width),bounds.Top + RandomInt(0, bounds.Height));
        }

        public static Texture TextureColor(Color color)
        {
            // A 1×1 image of the colour. The texture holds its own copy of the pixels, so the
            // image can be released; the caller owns the returned texture.
            Image img = new Image(new Color[,] { { color } });
            Texture texture = new Texture(img);
            img.Dispose();
            return texture;
        }

        public static string ConvertBytesToString(byte[] bytes)
        {
            // ASCII only: bytes or characters outside 0..127 become '?'.
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        public static byte[] ConvertStringToBytes(string str)
        {
            return System.Text.Encoding.ASCII.GetBytes(str);
        }

        public static int GetCharCode(char character)
        {
            // UTF-32 gives four little-endian bytes per character, read back as an int, so 'A'
            // gives 65.
            UTF32Encoding encoder = new UTF32Encoding();
            byte[] data = encoder.GetBytes(character.ToString().ToCharArray());
            return BitConverter.ToInt32(data, 0);
        }

        public static string InsertNewLines(string str, int lineLength)
        {
            if (str.Length <= lineLength)
                return str;
            // Greedy wrap on single spaces, where after marks the index where the current line
            // starts. For "aa bb cc" with lineLength 5: "aa bb" fits, "cc" would make 8, so the
            // result is "aa bb\ncc". A word longer than lineLength stays whole on its own line.
            List<string> split = new List<string>(str.Split(' '));
            string result = split[0];
            int after = 0;
            for (int i = 1; i < split.Count; i++)
            {
                string withWord = result + " " + split[i];
                if ((withWord.Length - after) > lineLength)
                {
                    after = result.Length + 1;
                    result = result + "\n" + split[i];
                } else
                {
                    result = withWord;
                }
            }
            return result;
        }

        public static byte[] ConvertVector2fToBytes(Vector2f vec)
        {
            float[] floats = { vec.X, vec.Y };
            // Two floats become 8 bytes in the machine's byte order.
            byte[] bytes = new byte[floats.Length * sizeof(float)];
            Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static Vector2f ConvertBytesToVector2f(byte[] bytes)
        {
            // Expects at least 8 bytes; only the first two floats are used.
            float[] floats = new float[bytes.Length / sizeof(float)];
            Buffer.BlockCopy(bytes, 0, floats, 0, bytes.Length);
            return new Vector2f(floats[0],floats[1]);
        }

        public static string GetMd5Hash(MD5 md5Hash,string file)
        {
            byte[] data;
            // The caller supplies the MD5 instance. The stream is closed once the hash is
            // computed.
            using (FileStream stream = File.OpenRead(file))
                data = md5Hash.ComputeHash(stream);

            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // Two lowercase hex digits per byte, giving a 32-character string.
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }

        public static bool VerifyMd5Hash(MD5 md5Hash, string file,string hash)
        {
            string hash2 = GetMd5Hash(md5Hash, file);
            // Ignoring case lets an uppercase hex hash match the lowercase output of GetMd5Hash.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            return comparer.Compare(hash2, hash) == 0;
        }
    }
}
