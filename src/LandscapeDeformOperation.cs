/*
 * Holds one sculpting edit as a value. The factory methods clamp raw inputs into usable ranges:
 * Fill is built through Carve, so both share the same sphere setup, while Flatten stores an
 * oriented box and a target height. WorldBounds turns either shape, plus its blend and noise
 * reach, into an axis-aligned world box. Equality compares the vector, rotation and enum fields
 * exactly, and compares the float settings with Mathf.Approximately tolerance.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    [System.Serializable]
    public struct LandscapeDeformOperation
        : System.IEquatable<LandscapeDeformOperation>
    {
        public LandscapeDeformType Type;
        public Vector3 Center;
        public Vector3 HalfExtents;
        public Quaternion Rotation;
        public float TargetPlaneY;
        public float Strength;
        public float BlendMargin;
        public float NoiseAmplitude;
        public float NoiseScale;
        public LandscapeFlattenShape Shape;
        public float Smoothness;

        /// <summary>
        /// Only HalfExtents.x is read, because Carve and Fill set all three components to the same
        /// radius. The 0.01 floor keeps the value positive even for a default-initialised struct.
        /// </summary>
        public float Radius => Mathf.Max(HalfExtents.x, 0.01f);

        public static LandscapeDeformOperation Carve(
            Vector3 worldCenter,
            float radius,
            float strength = 1f,
            float blendMargin = 0.6f,
            float noiseAmplitude = 0f,
            float noiseScale = 1f)
        {
            // A zero or negative radius becomes 0.01, so the region never collapses to a point.
            radius = Mathf.Max(radius, 0.01f);
            // A strength of zero or less means full strength: 0 becomes 1, 2.5 clamps to 1 and 0.3
            // stays 0.3. The blend margin has a floor of 0.01 and the noise scale a floor of 0.1.
            return new LandscapeDeformOperation
            {
                Type = LandscapeDeformType.Carve,
                Center = worldCenter,
                HalfExtents = new Vector3(radius, radius, radius),
                Rotation = Quaternion.identity,
                Strength = Mathf.Clamp01(strength <= 0f ? 1f : strength),
                BlendMargin = Mathf.Max(blendMargin, 0.01f),
                NoiseAmplitude = Mathf.Max(noiseAmplitude, 0f),
                NoiseScale = Mathf.Max(noiseScale, 0.1f),
                Shape = LandscapeFlattenShape.Box,
                Smoothness = 1f
            };
        }

        public static LandscapeDeformOperation Fill(
            Vector3 worldCenter,
            float radius,
            float strength = 1f,
            float blendMargin = 0.6f,
            float noiseAmplitude = 0f,
            float noiseScale = 1f)
        {
            // Reusing Carve keeps every clamp identical for both operations; only Type differs
            // afterwards.
            LandscapeDeformOperation op = Carve(
                worldCenter, radius, strength, blendMargin,
                noiseAmplitude, noiseScale);
            op.Type = LandscapeDeformType.Fill;
            return op;
        }

        public static LandscapeDeformOperation Flatten(
            Vector3 worldCenter,
            Vector3 halfExtents,
            Quaternion rotation,
            float targetWorldY,
            float strength = 1f,
            float blendMargin = 0.6f,
            LandscapeFlattenShape shape = LandscapeFlattenShape.Box,
            float smoothness = 1f)
        {
            // Half extents, rotation and target height are stored unclamped. Noise is forced off,
            // and smoothness is clamped to the range 0 to 3.
            return new LandscapeDeformOperation
            {
                Type = LandscapeDeformType.Flatten,
                Center = worldCenter,
                HalfExtents = halfExtents,
                Rotation = rotation,
                TargetPlaneY = targetWorldY,
                Strength = Mathf.Clamp01(
                    strength <= 0f ? 1f : strength),
                BlendMargin = Mathf.Max(blendMargin, 0.01f),
                NoiseAmplitude = 0f,
                NoiseScale = 1f,
                Shape = shape,
                Smoothness = Mathf.Clamp(smoothness, 0f, 3f)
            };
        }

        public Bounds WorldBounds
        {
            get
            {
                // Carve and Fill ignore rotation and give a cube around Center. For radius 2,
                // noise 0.4 and blend 0.6, the outer radius is 2 + 0.7 + 0.6 = 3.3, so the size is
                // 6.6 on each axis.
                if (Type != LandscapeDeformType.Flatten)
                {
                    float outerRadius =
                        Radius +
                        NoiseAmplitude * 1.75f +
                        Mathf.Max(BlendMargin, 0f);

                    return new Bounds(
                        Center,
                        Vector3.one * (outerRadius * 2f));
                }

                // The rotation and translation come from a unit-scale TRS matrix, so the half
                // extents act as world-space lengths.
                Matrix4x4 matrix = Matrix4x4.TRS(
                    Center,
                    Rotation,
                    Vector3.one);

                // Starting min and max at opposite infinities lets the first corner set both of
                // them.
                Vector3 min = new Vector3(
                    float.PositiveInfinity,
                    float.PositiveInfinity,
                    float.PositiveInfinity);

                Vector3 max = new Vector3(
                    float.NegativeInfinity,
                    float.NegativeInfinity,
                    float.NegativeInfinity);

                // Each loop visits only -1 and 1, so the nested loops reach all eight corners of
                // the rotated box.
                for (int xi = -1; xi <= 1; xi += 2)
                {
                    for (int yi = -1; yi <= 1; yi += 2)
                    {
                        for (int zi = -1; zi <= 1; zi += 2)
                        {
                            Vector3 localCorner = new Vector3(
                                HalfExtents.x * xi,
                                HalfExtents.y * yi,
                                HalfExtents.z * zi);

                            Vector3 worldCorner =
                                matrix.MultiplyPoint3x4(localCorner);

                            min = Vector3.Min(min, worldCorner);
                            max = Vector3.Max(max, worldCorner);
                        }
                    }
                }

                Bounds bounds = new Bounds(
                    (min + max) * 0.5f,
                    max - min);

                // Bounds.Expand adds its amount to the total size, so doubling BlendMargin pushes
                // each face out by exactly BlendMargin.
                bounds.Expand(BlendMargin * 2f);
                return bounds;
            }
        }

        public bool Equals(LandscapeDeformOperation other)
        {
            return
                Type == other.Type &&
                Center.Equals(other.Center) &&
                HalfExtents.Equals(other.HalfExtents) &&
                Rotation.Equals(other.Rotation) &&
                Mathf.Approximately(
                    TargetPlaneY,
                    other.TargetPlaneY) &&
                Mathf.Approximately(
                    Strength,
                    other.Strength) &&
                Mathf.Approximately(
                    BlendMargin,
                    other.BlendMargin) &&
                Mathf.Approximately(
                    NoiseAmplitude,
                    other.NoiseAmplitude) &&
                Mathf.Approximately(
                    NoiseScale,
                    other.NoiseScale) &&
                Mathf.Approximately(
                    Smoothness,
                    other.Smoothness) &&
                Shape == other.Shape;
        }

        public override bool Equals(object obj)
        {
            // A null or differently typed object fails the pattern and returns false.
            return obj is LandscapeDeformOperation other &&
                   Equals(other);
        }

        public override int GetHashCode()
        {
            // The hash uses only the exactly compared fields, so values that Mathf.Approximately
            // treats as equal cannot split the hash. Unchecked lets the multiply-by-397 mixing
            // wrap on overflow.
            unchecked
            {
                int hash = (int)Type;
                hash = hash * 397 ^ Center.GetHashCode();
                hash = hash * 397 ^ HalfExtents.GetHashCode();
                hash = hash * 397 ^ Rotation.GetHashCode();
                return hash;
            }
        }
    }
}
