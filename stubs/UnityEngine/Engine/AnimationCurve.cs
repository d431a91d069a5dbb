// Stand-in for the Unity engine (UnityEngine.AnimationCurve, Keyframe, Gradient): evaluated for real from their keys.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Keyframe also carries tangent weights and a weighted mode. This stub has none of
    /// these, so its curves are always plain unweighted Hermite.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Cubic Hermite between keys using their tangents (an infinite tangent holds the left value);
    /// clamped to the first and last key outside them.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Curve == null ? new Keyframe[0] : (Keyframe[])m_Curve.Clone(); }
            set
            {
                m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Curve;
            if (k == null || k.Length == 0)
            {
                return 0f;
            }
            if (time <= k[0].time)
            {
                return k[0].value;
            }
            if (time >= k[k.Length - 1].time)
            {
                return k[k.Length - 1].value;
            }
            int i = 1;
            while (k[i].time < time)
            {
                i++;
            }
            Keyframe a = k[i - 1];
            Keyframe b = k[i];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float dt = b.time - a.time;
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>Blends colour and alpha keys linearly (keys in time order); white by default.</summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(new Color(1f, 1f, 1f), 0f), new GradientColorKey(new Color(1f, 1f, 1f), 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Keys are always blended here. Unity's Gradient also has a fixed mode that steps from key
        /// to key, and this stub lacks it.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = new Color(1f, 1f, 1f, 1f);
            int n = colorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && colorKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0 || i == n)
                {
                    c = colorKeys[i == 0 ? 0 : n - 1].color;
                }
                else
                {
                    GradientColorKey a = colorKeys[i - 1];
                    GradientColorKey b = colorKeys[i];
                    c = Color.Lerp(a.color, b.color, (time - a.time) / (b.time - a.time));
                }
            }
            n = alphaKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && alphaKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0 || i == n)
                {
                    c.a = alphaKeys[i == 0 ? 0 : n - 1].alpha;
                }
                else
                {
                    GradientAlphaKey a = alphaKeys[i - 1];
                    GradientAlphaKey b = alphaKeys[i];
                    c.a = Mathf.Lerp(a.alpha, b.alpha, (time - a.time) / (b.time - a.time));
                }
            }
            return c;
        }
    }
}
