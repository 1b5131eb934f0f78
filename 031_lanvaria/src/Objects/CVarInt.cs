using System;

namespace lanvaria.Objects
{
    /// <summary>
    /// One Random shared by all callers. System.Random is not thread-safe, so concurrent calls can
    /// corrupt its state.
    /// </summary>
    public class CVarInt
    {
        static Random strnd = new Random();

        public static int Next(int max)
        {
            return strnd.Next(max);
        }

        public static void NextBytes(byte[] buf)
        {
            strnd.NextBytes(buf);
        }
        public static double NextDouble()
        {
            return strnd.NextDouble();
        }

        public static double NextDouble(double max)
        {
            // Result is in the range from 0 up to but not including max.
            return strnd.NextDouble() * max;
        }
    }
}
