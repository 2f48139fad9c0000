// Stand-in for UnityEngine.Gradient (+GradientColorKey, GradientAlphaKey): colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        // No keys: opaque white.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = colorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && colorKeys[i].time < time) i++;
                if (i == 0) c = colorKeys[0].color;
                else if (i == n) c = colorKeys[n - 1].color;
                else c = Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, Blend(colorKeys[i - 1].time, colorKeys[i].time, time));
            }
            n = alphaKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && alphaKeys[i].time < time) i++;
                if (i == 0) c.a = alphaKeys[0].alpha;
                else if (i == n) c.a = alphaKeys[n - 1].alpha;
                else c.a = Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, Blend(alphaKeys[i - 1].time, alphaKeys[i].time, time));
            }
            return c;
        }

        static float Blend(float t0, float t1, float t) => t1 > t0 ? (t - t0) / (t1 - t0) : 1f;

        /// <summary>
        /// Only the same instance counts as equal here, while Unity compares the keys and mode of
        /// two gradients.
        /// </summary>
        public bool Equals(Gradient other) => ReferenceEquals(this, other);
    }
}
