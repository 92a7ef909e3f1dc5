// Stand-in for the Unity engine: the affine transform that carries a collider between its local space and world space.

using FastVector3 = System.Numerics.Vector3;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): the upper 3x4 part of a collider's local-to-world (or
    /// world-to-local) matrix, in plain floats so that the query loops stay cheap.
    /// </summary>
    internal struct PhysicsAffine
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;

        /// <summary>The upper 3x4 part of a Matrix4x4.</summary>
        public static PhysicsAffine FromMatrix(Matrix4x4 m)
        {
            PhysicsAffine a;
            a.m00 = m.m00; a.m01 = m.m01; a.m02 = m.m02; a.m03 = m.m03;
            a.m10 = m.m10; a.m11 = m.m11; a.m12 = m.m12; a.m13 = m.m13;
            a.m20 = m.m20; a.m21 = m.m21; a.m22 = m.m22; a.m23 = m.m23;
            return a;
        }

        /// <summary>The inverse transform; false when the linear part is singular (a zero scale).</summary>
        public bool TryInverse(out PhysicsAffine inverse)
        {
            double c00 = (double)m11 * m22 - (double)m12 * m21;
            double c01 = (double)m02 * m21 - (double)m01 * m22;
            double c02 = (double)m01 * m12 - (double)m02 * m11;
            double c10 = (double)m12 * m20 - (double)m10 * m22;
            double c11 = (double)m00 * m22 - (double)m02 * m20;
            double c12 = (double)m02 * m10 - (double)m00 * m12;
            double c20 = (double)m10 * m21 - (double)m11 * m20;
            double c21 = (double)m01 * m20 - (double)m00 * m21;
            double c22 = (double)m00 * m11 - (double)m01 * m10;
            double determinant = m00 * c00 + m01 * c10 + m02 * c20;
            inverse = default(PhysicsAffine);
            if (determinant == 0.0 || double.IsNaN(determinant) || double.IsInfinity(determinant))
            {
                return false;
            }

            double s = 1.0 / determinant;
            inverse.m00 = (float)(c00 * s); inverse.m01 = (float)(c01 * s); inverse.m02 = (float)(c02 * s);
            inverse.m10 = (float)(c10 * s); inverse.m11 = (float)(c11 * s); inverse.m12 = (float)(c12 * s);
            inverse.m20 = (float)(c20 * s); inverse.m21 = (float)(c21 * s); inverse.m22 = (float)(c22 * s);
            inverse.m03 = (float)(-(c00 * m03 + c01 * m13 + c02 * m23) * s);
            inverse.m13 = (float)(-(c10 * m03 + c11 * m13 + c12 * m23) * s);
            inverse.m23 = (float)(-(c20 * m03 + c21 * m13 + c22 * m23) * s);
            return true;
        }

        /// <summary>Transforms a point.</summary>
        public FastVector3 Point(FastVector3 p)
        {
            return new FastVector3(
                m00 * p.X + m01 * p.Y + m02 * p.Z + m03,
                m10 * p.X + m11 * p.Y + m12 * p.Z + m13,
                m20 * p.X + m21 * p.Y + m22 * p.Z + m23);
        }

        /// <summary>Transforms a direction (no translation).</summary>
        public FastVector3 Vector(FastVector3 v)
        {
            return new FastVector3(
                m00 * v.X + m01 * v.Y + m02 * v.Z,
                m10 * v.X + m11 * v.Y + m12 * v.Z,
                m20 * v.X + m21 * v.Y + m22 * v.Z);
        }

        /// <summary>
        /// Multiplies by the transposed linear part. Called on the world-to-local transform, it
        /// carries a local normal to world space (the inverse transpose of local-to-world).
        /// </summary>
        public FastVector3 TransposedVector(FastVector3 v)
        {
            return new FastVector3(
                m00 * v.X + m10 * v.Y + m20 * v.Z,
                m01 * v.X + m11 * v.Y + m21 * v.Z,
                m02 * v.X + m12 * v.Y + m22 * v.Z);
        }

        /// <summary>The length of one row of the linear part (how far a unit world step reaches along that local axis).</summary>
        public float RowLength(int row)
        {
            switch (row)
            {
                case 0: return (float)System.Math.Sqrt((double)m00 * m00 + (double)m01 * m01 + (double)m02 * m02);
                case 1: return (float)System.Math.Sqrt((double)m10 * m10 + (double)m11 * m11 + (double)m12 * m12);
                default: return (float)System.Math.Sqrt((double)m20 * m20 + (double)m21 * m21 + (double)m22 * m22);
            }
        }
    }
}
