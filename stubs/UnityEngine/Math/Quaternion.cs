// Stand-in for the Unity engine: Quaternion (Unity's maths, left-handed; Euler applies Z, then X, then Y).
using System;

namespace UnityEngine
{
    /// <summary>A rotation as a unit quaternion; its only fields are x, y, z, w, so it is blittable.</summary>
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>The rotation as Euler angles in degrees, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = Normalized(this);
                // Rows 1 and columns 2 of the rotation matrix R = Ry * Rx * Rz.
                float m10 = 2f * (q.x * q.y + q.w * q.z);
                float m11 = 1f - 2f * (q.x * q.x + q.z * q.z);
                float m12 = 2f * (q.y * q.z - q.w * q.x);
                float m02 = 2f * (q.x * q.z + q.w * q.y);
                float m22 = 1f - 2f * (q.x * q.x + q.y * q.y);

                float sinPitch = Mathf.Clamp(-m12, -1f, 1f);
                float pitch = MathF.Asin(sinPitch);
                float yaw;
                float roll;
                if (MathF.Abs(sinPitch) < 0.9999f)
                {
                    yaw = MathF.Atan2(m02, m22);
                    roll = MathF.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock: yaw and roll turn about the same axis, so all of it goes to yaw.
                    float m00 = 1f - 2f * (q.y * q.y + q.z * q.z);
                    float m20 = 2f * (q.x * q.z - q.w * q.y);
                    yaw = MathF.Atan2(-m20, m00);
                    roll = 0f;
                }

                return new Vector3(
                    WrapDegrees(pitch * Mathf.Rad2Deg),
                    WrapDegrees(yaw * Mathf.Rad2Deg),
                    WrapDegrees(roll * Mathf.Rad2Deg));
            }
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        /// <summary>
        /// Rotation by z degrees about Z, then x degrees about X, then y degrees about Y
        /// (q = qY * qX * qZ).
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = AngleAxisUnit(x, 1f, 0f, 0f);
            Quaternion qy = AngleAxisUnit(y, 0f, 1f, 0f);
            Quaternion qz = AngleAxisUnit(z, 0f, 0f, 1f);
            return qy * qx * qz;
        }

        /// <summary>Rotation of angle degrees about axis; identity for a zero axis.</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float length = axis.magnitude;
            if (length < 1E-06f)
            {
                return identity;
            }

            return AngleAxisUnit(angle, axis.x / length, axis.y / length, axis.z / length);
        }

        /// <summary>
        /// Rotation whose forward (+Z) points along forward and whose up (+Y) is as close to upwards
        /// as possible; identity for a zero forward.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 zAxis = forward.normalized;
            if (zAxis.sqrMagnitude < 0.5f)
            {
                return identity;
            }

            Vector3 xAxis = Vector3.Cross(upwards, zAxis);
            if (xAxis.sqrMagnitude < 1E-12f)
            {
                // forward is parallel to upwards: the shortest turn from +Z.
                return FromToRotation(Vector3.forward, zAxis);
            }

            xAxis.Normalize();
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return FromBasis(xAxis, yAxis, zAxis);
        }

        /// <summary>The shortest rotation that turns fromDirection onto toDirection.</summary>
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 from = fromDirection.normalized;
            Vector3 to = toDirection.normalized;
            if (from.sqrMagnitude < 0.5f || to.sqrMagnitude < 0.5f)
            {
                return identity;
            }

            float cosine = Vector3.Dot(from, to);
            if (cosine >= 1f - 1E-06f)
            {
                return identity;
            }

            if (cosine <= -1f + 1E-06f)
            {
                // Opposite: half a turn about any axis perpendicular to from.
                Vector3 axis = Vector3.Cross(from, MathF.Abs(from.x) < 0.9f ? Vector3.right : Vector3.up).normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0f);
            }

            Vector3 cross = Vector3.Cross(from, to);
            return Normalized(new Quaternion(cross.x, cross.y, cross.z, 1f + cosine));
        }

        /// <summary>The inverse rotation (the conjugate, scaled for non-unit input).</summary>
        public static Quaternion Inverse(Quaternion rotation)
        {
            float lengthSquared = Dot(rotation, rotation);
            if (lengthSquared < 1E-20f)
            {
                return rotation;
            }

            float inverse = 1f / lengthSquared;
            return new Quaternion(-rotation.x * inverse, -rotation.y * inverse, -rotation.z * inverse, rotation.w * inverse);
        }

        /// <summary>The angle in degrees between two rotations.</summary>
        private static float Angle(Quaternion a, Quaternion b)
        {
            float cosine = MathF.Min(MathF.Abs(Dot(a, b)), 1f);
            return cosine > 0.999999f ? 0f : MathF.Acos(cosine) * 2f * Mathf.Rad2Deg;
        }

        /// <summary>Turns from towards to by at most maxDegreesDelta degrees.</summary>
        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0f)
            {
                return to;
            }

            return SlerpUnclamped(from, to, MathF.Min(1f, maxDegreesDelta / angle));
        }

        private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float cosine = Dot(a, b);
            if (cosine < 0f)
            {
                cosine = -cosine;
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }

            float weightA;
            float weightB;
            if (cosine > 0.9995f)
            {
                weightA = 1f - t;
                weightB = t;
            }
            else
            {
                float angle = MathF.Acos(cosine);
                float sine = MathF.Sin(angle);
                weightA = MathF.Sin((1f - t) * angle) / sine;
                weightB = MathF.Sin(t * angle) / sine;
            }

            return Normalized(new Quaternion(
                a.x * weightA + b.x * weightB,
                a.y * weightA + b.y * weightB,
                a.z * weightA + b.z * weightB,
                a.w * weightA + b.w * weightB));
        }

        /// <summary>Applies rhs first, then lhs.</summary>
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        /// <summary>Rotates point.</summary>
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // v' = v + 2w (q x v) + 2 q x (q x v), with q the vector part.
            float tx = 2f * (rotation.y * point.z - rotation.z * point.y);
            float ty = 2f * (rotation.z * point.x - rotation.x * point.z);
            float tz = 2f * (rotation.x * point.y - rotation.y * point.x);
            return new Vector3(
                point.x + rotation.w * tx + (rotation.y * tz - rotation.z * ty),
                point.y + rotation.w * ty + (rotation.z * tx - rotation.x * tz),
                point.z + rotation.w * tz + (rotation.x * ty - rotation.y * tx));
        }

        /// <summary>Equal when the dot product exceeds 0.999999, as Unity compares.</summary>
        public static bool operator ==(Quaternion lhs, Quaternion rhs) => Dot(lhs, rhs) > 0.999999f;

        public static bool operator !=(Quaternion lhs, Quaternion rhs) => !(lhs == rhs);

        public bool Equals(Quaternion other) =>
            x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);

        public override bool Equals(object other) => other is Quaternion q && Equals(q);

        /// <summary>Combines the components' float hash codes; the same in every run.</summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = x.GetHashCode();
                hash = hash * 397 ^ y.GetHashCode();
                hash = hash * 397 ^ z.GetHashCode();
                hash = hash * 397 ^ w.GetHashCode();
                return hash;
            }
        }

        /// <summary>The rotation whose matrix has the given orthonormal columns.</summary>
        internal static Quaternion FromBasis(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
        {
            float m00 = xAxis.x, m01 = yAxis.x, m02 = zAxis.x;
            float m10 = xAxis.y, m11 = yAxis.y, m12 = zAxis.y;
            float m20 = xAxis.z, m21 = yAxis.z, m22 = zAxis.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }

            return Normalized(q);
        }

        private static Quaternion AngleAxisUnit(float degrees, float axisX, float axisY, float axisZ)
        {
            float half = degrees * Mathf.Deg2Rad * 0.5f;
            float sine = MathF.Sin(half);
            return new Quaternion(axisX * sine, axisY * sine, axisZ * sine, MathF.Cos(half));
        }

        private static Quaternion Normalized(Quaternion q)
        {
            float length = MathF.Sqrt(Dot(q, q));
            if (length < 1E-20f)
            {
                return identity;
            }

            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        private static float WrapDegrees(float degrees)
        {
            float wrapped = degrees % 360f;
            if (wrapped < 0f)
            {
                wrapped += 360f;
            }

            return wrapped >= 360f ? 0f : wrapped;
        }
    }
}
