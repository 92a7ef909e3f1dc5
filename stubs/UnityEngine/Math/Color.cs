// Stand-in for the Unity engine: Color (Unity's maths, linear RGBA floats).
using System;

namespace UnityEngine
{
    /// <summary>An RGBA colour of floats; its only fields are r, g, b, a, so it is blittable.</summary>
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>An opaque colour (alpha 1).</summary>
        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        /// <summary>Equal when the squared RGBA distance is below 1e-10, as Unity compares.</summary>
        public static bool operator ==(Color lhs, Color rhs)
        {
            float dr = lhs.r - rhs.r;
            float dg = lhs.g - rhs.g;
            float db = lhs.b - rhs.b;
            float da = lhs.a - rhs.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }

        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

        public bool Equals(Color other) =>
            r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);

        public override bool Equals(object other) => other is Color c && Equals(c);

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = r.GetHashCode();
                hash = hash * 397 ^ g.GetHashCode();
                hash = hash * 397 ^ b.GetHashCode();
                hash = hash * 397 ^ a.GetHashCode();
                return hash;
            }
        }
    }
}
