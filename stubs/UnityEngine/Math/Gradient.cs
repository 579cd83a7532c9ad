// Stand-in for Unity's Gradient with GradientColorKey and GradientAlphaKey (engine stand-in): colour and alpha keys blended linearly over 0..1.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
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

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys;
        GradientAlphaKey[] m_AlphaKeys;

        // A new gradient is opaque white from end to end, as Unity's is.
        public Gradient()
        {
            m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        // Copies of the keys in time order; setting them sorts a copy.
        public GradientColorKey[] colorKeys
        {
            get { return m_ColorKeys != null ? (GradientColorKey[])m_ColorKeys.Clone() : new GradientColorKey[0]; }
            set
            {
                GradientColorKey[] k = value != null ? (GradientColorKey[])value.Clone() : new GradientColorKey[0];
                Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
                m_ColorKeys = k;
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return m_AlphaKeys != null ? (GradientAlphaKey[])m_AlphaKeys.Clone() : new GradientAlphaKey[0]; }
            set
            {
                GradientAlphaKey[] k = value != null ? (GradientAlphaKey[])value.Clone() : new GradientAlphaKey[0];
                Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
                m_AlphaKeys = k;
            }
        }

        // The colour at time (clamped to 0..1): each of colour and alpha blends between the keys either side.
        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys;
            if (ck != null && ck.Length > 0)
            {
                if (time <= ck[0].time)
                {
                    c = ck[0].color;
                }
                else if (time >= ck[ck.Length - 1].time)
                {
                    c = ck[ck.Length - 1].color;
                }
                else
                {
                    int i = 0;
                    while (time > ck[i + 1].time)
                    {
                        i++;
                    }
                    float span = ck[i + 1].time - ck[i].time;
                    float t = span > 0f ? (time - ck[i].time) / span : 1f;
                    // Colours always blend linearly here, as in Unity's default Blend mode.
                    // Unity's Gradient steps from key to key instead when its mode is set to
                    // Fixed.
                    c = Color.LerpUnclamped(ck[i].color, ck[i + 1].color, t);
                }
            }
            float alpha = 1f;
            GradientAlphaKey[] ak = m_AlphaKeys;
            if (ak != null && ak.Length > 0)
            {
                if (time <= ak[0].time)
                {
                    alpha = ak[0].alpha;
                }
                else if (time >= ak[ak.Length - 1].time)
                {
                    alpha = ak[ak.Length - 1].alpha;
                }
                else
                {
                    int i = 0;
                    while (time > ak[i + 1].time)
                    {
                        i++;
                    }
                    float span = ak[i + 1].time - ak[i].time;
                    float t = span > 0f ? (time - ak[i].time) / span : 1f;
                    alpha = Mathf.LerpUnclamped(ak[i].alpha, ak[i + 1].alpha, t);
                }
            }
            c.a = alpha;
            return c;
        }
    }
}
