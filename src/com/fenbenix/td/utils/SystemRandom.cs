/*
 * Shared System.Random wrapper. The int Range excludes to, as Random.Next does; the float Range
 * scales NextDouble, which is below 1, across the span from from toward to.
 */
using System;

namespace com.fenbenix.td.utils
{
    public static class SystemRandom
    {
        public static readonly Random Instance = new Random();

        public static int Range(int from, int to)
        {
            return Instance.Next(from, to);
        }

        public static float Range(float from, float to)
        {
            return (float)(Instance.NextDouble() * (to - from) + from);
        }
    }
}
