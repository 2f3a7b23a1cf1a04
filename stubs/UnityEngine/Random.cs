// Stand-in for Unity's UnityEngine.Random (not Unity): deterministic pseudo-random numbers (System.Random, fixed default seed).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random(0);

        public static void InitState(int seed) => s_Rng = new System.Random(seed);

        // A float in [0, 1], both ends included.
        public static float value => s_Rng.Next(0, 16777217) / 16777216f;

        // Float range: min and max both included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Int range: min included, max excluded; min when they are equal; (max, min] when max < min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return minInclusive + (int)(s_Rng.NextDouble() * ((long)maxExclusive - minInclusive));
            return minInclusive - (int)(s_Rng.NextDouble() * ((long)minInclusive - maxExclusive));
        }
    }
}
