// Stand-in for Unity's math types (Unity can't be had here): Gradient and its keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) => (color, this.time) = (col, time);
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) => (this.alpha, this.time) = (alpha, time);
    }

    // Keys are public fields (properties in Unity) so the data loader and Instantiate copy them.
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }

        /// <summary>
        /// This always blends linearly between neighbouring keys. Unity's Gradient also has a
        /// GradientMode.Fixed setting that takes a key's value without blending, which this stub
        /// cannot do.
        /// </summary>
        public Color Evaluate(float time)
        {
            GradientColorKey[] ck = (GradientColorKey[])(colorKeys ?? new GradientColorKey[0]).Clone();
            GradientAlphaKey[] ak = (GradientAlphaKey[])(alphaKeys ?? new GradientAlphaKey[0]).Clone();
            Array.Sort(ck, (p, q) => p.time.CompareTo(q.time));
            Array.Sort(ak, (p, q) => p.time.CompareTo(q.time));
            Color c = Color.white;
            if (ck.Length > 0)
            {
                float f = Segment(ck.Length, i => ck[i].time, time, out int j);
                c = Color.Lerp(ck[Math.Max(j - 1, 0)].color, ck[j].color, f);
            }
            c.a = 1f;
            if (ak.Length > 0)
            {
                float f = Segment(ak.Length, i => ak[i].time, time, out int j);
                c.a = Mathf.Lerp(ak[Math.Max(j - 1, 0)].alpha, ak[j].alpha, f);
            }
            return c;
        }

        // Finds key j (first at or after t) and the blend factor from key j-1 towards it.
        private float Segment(int count, Func<int, float> timeOf, float t, out int j)
        {
            j = 0;
            while (j < count && timeOf(j) < t)
            {
                j++;
            }
            if (j == 0)
            {
                j = Math.Min(j, count - 1);
                return 1f;
            }
            if (j == count)
            {
                j = count - 1;
                return 1f;
            }
            return Mathf.InverseLerp(timeOf(j - 1), timeOf(j), t);
        }
    }
}
