// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe: a curve of keys, evaluated with Hermite tangents.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        public Keyframe[] keys = new Keyframe[0];

        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];

        // Clamped outside the keys; an infinite tangent holds the left key's value (a step).
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            int i = 1;
            while (i < keys.Length && keys[i].time < time) i++;
            if (i == keys.Length) return keys[i - 1].value;
            Keyframe k0 = keys[i - 1], k1 = keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }

        public bool Equals(AnimationCurve other) => ReferenceEquals(this, other);
    }
}
