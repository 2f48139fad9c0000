// Stand-in for UnityEngine.Random: a seedable random number source.
namespace UnityEngine
{
    /// <summary>
    /// A seed given to InitState repeats System.Random's sequence, not the numbers Unity draws for
    /// that seed.
    /// </summary>
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);

        // 0..1, both ends possible.
        public static float value => (float)rng.NextDouble();

        public static float Range(float min, float max) => min + (max - min) * value;

        // min inclusive, max exclusive (min when they are equal).
        public static int Range(int min, int max) => min + (int)(long)(rng.NextDouble() * ((long)max - min));

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, r = (float)System.Math.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f); while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }
}
