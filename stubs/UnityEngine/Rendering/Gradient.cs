// Stand-in for the Unity engine: Gradient, GradientColorKey and GradientAlphaKey (Blend mode).
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A colour key of a gradient: a colour at a time in 0..1.</summary>
    [Serializable]
    public struct GradientColorKey
    {
        /// <summary>Colour of the key.</summary>
        public Color color;

        /// <summary>Time of the key, 0..1.</summary>
        public float time;

        /// <summary>Creates a colour key.</summary>
        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    /// <summary>An alpha key of a gradient: an alpha value at a time in 0..1.</summary>
    [Serializable]
    public struct GradientAlphaKey
    {
        /// <summary>Alpha of the key.</summary>
        public float alpha;

        /// <summary>Time of the key, 0..1.</summary>
        public float time;

        /// <summary>Creates an alpha key.</summary>
        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>
    /// A colour gradient: colour keys and alpha keys, blended linearly between neighbouring keys
    /// and held at the first and last key outside them. A new gradient is white at 0 and 1.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField]
        private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(new Color(1f, 1f, 1f, 1f), 0f),
            new GradientColorKey(new Color(1f, 1f, 1f, 1f), 1f)
        };

        [SerializeField]
        private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        /// <summary>The colour keys, ordered by time (a copy).</summary>
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
        }

        /// <summary>Replaces all colour and alpha keys.</summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortedColorKeys(colorKeys);
            m_AlphaKeys = SortedAlphaKeys(alphaKeys);
        }

        /// <summary>The colour at a time: linear between the keys around it, clamped at the ends.</summary>
        public Color Evaluate(float time)
        {
            Color rgb = EvaluateColor(time);
            rgb.a = EvaluateAlpha(time);
            return rgb;
        }

        private Color EvaluateColor(float time)
        {
            GradientColorKey[] keys = m_ColorKeys;
            if (keys.Length == 0)
            {
                return new Color(1f, 1f, 1f, 1f);
            }
            if (time <= keys[0].time)
            {
                return keys[0].color;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    Color a = keys[i - 1].color;
                    Color b = keys[i].color;
                    return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, 1f);
                }
            }
            return keys[keys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            GradientAlphaKey[] keys = m_AlphaKeys;
            if (keys.Length == 0)
            {
                return 1f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].alpha;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return keys[i - 1].alpha + (keys[i].alpha - keys[i - 1].alpha) * t;
                }
            }
            return keys[keys.Length - 1].alpha;
        }

        private static GradientColorKey[] SortedColorKeys(GradientColorKey[] keys)
        {
            // OrderBy is stable, so keys that share a time keep the order given.
            return keys == null ? new GradientColorKey[0] : keys.OrderBy(key => key.time).ToArray();
        }

        private static GradientAlphaKey[] SortedAlphaKeys(GradientAlphaKey[] keys)
        {
            return keys == null ? new GradientAlphaKey[0] : keys.OrderBy(key => key.time).ToArray();
        }
    }
}
