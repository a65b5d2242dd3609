// Stand-in for UnityEngine.Random (Unity engine): process-wide random numbers (int Range max-exclusive, float Range inclusive).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        // Reseeds the sequence: the same seed gives the same numbers.
        public static void InitState(int seed) => rng = new System.Random(seed);

        // Uniform in [0, 1], both ends included.
        public static float value => rng.Next(0, 0x1000001) / (float)0x1000000;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive > maxExclusive) return (int)rng.NextInt64((long)maxExclusive + 1, (long)minInclusive + 1);
            return (int)rng.NextInt64(minInclusive, maxExclusive);
        }
    }
}
