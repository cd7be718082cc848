// Stand-in for Unity's math types (Unity can't be had here): AnimationCurve (Hermite segments) and Keyframe.
using System;

namespace UnityEngine
{
    // Public fields (properties in Unity) so the data loader can fill them.
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        /// <summary>
        /// Unity's Keyframe also has tangent weights; this stub has none, so Evaluate never weights
        /// tangents.
        /// </summary>
        public Keyframe(float time, float value, float inTangent, float outTangent) =>
            (this.time, this.value, this.inTangent, this.outTangent) = (time, value, inTangent, outTangent);
    }

    // Outside the keys the curve holds the end values (Unity's default clamp).
    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// Unlike Unity's keys property, which returns a copy, this field is the curve's own array,
        /// so writing into it changes the curve directly.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            Keyframe last = keys[keys.Length - 1];
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int j = 1;
            while (keys[j].time < time)
            {
                j++;
            }
            Keyframe k0 = keys[j - 1];
            Keyframe k1 = keys[j];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
