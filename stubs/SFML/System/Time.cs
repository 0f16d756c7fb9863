// Stand-in for SFML.Net's SFML.System.Time and Clock, written from the game's callers. Time has the
// layout of CSFML's sfTime (one 64-bit microsecond count); Clock is measured on the managed side.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SFML.System
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Time
    {
        private long microseconds;

        public static readonly Time Zero = FromMicroseconds(0);

        public static Time FromSeconds(float seconds) { return FromMicroseconds((long)(seconds * 1000000)); }
        public static Time FromMilliseconds(int milliseconds) { return FromMicroseconds((long)milliseconds * 1000); }
        public static Time FromMicroseconds(long microseconds) { Time t; t.microseconds = microseconds; return t; }

        public float AsSeconds() { return microseconds / 1000000f; }
        public int AsMilliseconds() { return (int)(microseconds / 1000); }
        public long AsMicroseconds() { return microseconds; }

        public override string ToString() { return "[Time] " + AsSeconds() + "s"; }
    }

    public class Clock
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public Time ElapsedTime
        {
            get { return Time.FromMicroseconds(watch.ElapsedTicks * 1000000 / Stopwatch.Frequency); }
        }

        /// <summary>Returns the time elapsed so far and starts counting from zero again.</summary>
        public Time Restart()
        {
            Time elapsed = ElapsedTime;
            watch.Restart();
            return elapsed;
        }
    }
}
