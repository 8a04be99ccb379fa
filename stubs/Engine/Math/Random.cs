// Stand-in for the Unity engine: Random, the global random number source.
namespace UnityEngine
{
    /// <summary>
    /// Global random numbers backed by System.Random. InitState reseeds it, so a run can be
    /// repeated.
    /// </summary>
    public static class Random
    {
        private static System.Random _source = new System.Random();

        /// <summary>Replaces the generator with one started from the given seed.</summary>
        public static void InitState(int seed)
        {
            _source = new System.Random(seed);
        }

        /// <summary>
        /// An integer from minInclusive up to but not including maxExclusive. Equal bounds return
        /// minInclusive; reversed bounds give a value in (maxExclusive, minInclusive].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                long span = (long)maxExclusive - minInclusive;
                return (int)(minInclusive + NextLong(span));
            }
            long reversedSpan = (long)minInclusive - maxExclusive;
            return (int)(minInclusive - NextLong(reversedSpan));
        }

        /// <summary>A float between minInclusive and maxInclusive, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            // Next() yields 0 .. int.MaxValue - 1, so this fraction covers [0, 1] inclusive.
            double fraction = _source.Next() / (double)(int.MaxValue - 1);
            float result = (float)(minInclusive + (maxInclusive - minInclusive) * fraction);
            if (minInclusive <= maxInclusive)
            {
                return Mathf.Clamp(result, minInclusive, maxInclusive);
            }
            return Mathf.Clamp(result, maxInclusive, minInclusive);
        }

        private static long NextLong(long span)
        {
            return _source.NextInt64(span);
        }
    }
}
