/*
 * Closed one-dimensional range [Min, Max] with overlap and gap measurements.
 */
using System;

namespace TALBETRA
{
    internal class Interval
    {
        public float Max;

        public float Min;

        public Interval(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public bool Overlaps(Interval other)
        {
            return !(Min > other.Max) && !(other.Min > Max);
        }

        // returns the overlap between 2 intervals, returns 0 if no overlap
        public float GetOverlap(Interval other)
        {
            // Touching ends count as overlapping; e.g. [0,4] and [3,5] give min(4,5) − max(0,3) =
            // 1.
            if (Overlaps(other))
                return Math.Min(Max, other.Max) - Math.Max(Min, other.Min);
            return 0;
        }

        // returns the distance between 2 intervals
        public float Distance(Interval other)
        {
            // Gap is measured from whichever range starts first; e.g. [0,2] and [3,5] give 1,
            // while overlapping [0,4] and [3,5] give −1.
            if (Min < other.Min)
                return other.Min - Max;
            return Min - other.Max;
        }
    }
}
