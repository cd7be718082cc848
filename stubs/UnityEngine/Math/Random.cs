// Stand-in for Unity's math types (Unity can't be had here): Random, backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random();

        // Restarts the sequence (the host calls it for repeatable runs).
        public static void InitState(int seed) => _rng = new System.Random(seed);

        // In [0, 1], both ends included as in Unity.
        public static float value => (float)(_rng.Next() / (double)(int.MaxValue - 1));

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive)
            {
                return _rng.Next(minInclusive, maxExclusive);
            }
            return maxExclusive < minInclusive ? _rng.Next(maxExclusive + 1, minInclusive + 1) : minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
    }
}
