using System;

namespace lanvaria.Objects
{
    /// <summary>
    /// One Random shared by all callers. System.Random is not thread-safe, so every call takes a
    /// lock on it.
    /// </summary>
    public class CVarInt
    {
        static Random strnd = new Random();

        public static int Next(int max)
        {
            lock (strnd) return strnd.Next(max);
        }

        public static void NextBytes(byte[] buf)
        {
            lock (strnd) strnd.NextBytes(buf);
        }
        public static double NextDouble()
        {
            lock (strnd) return strnd.NextDouble();
        }

        public static double NextDouble(double max)
        {
            // Result is in the range from 0 up to but not including max.
            lock (strnd) return strnd.NextDouble() * max;
        }
    }
}
