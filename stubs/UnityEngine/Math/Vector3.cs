// Stand-in for the Unity engine: Vector3 (Unity's maths, left-handed: +X right, +Y up, +Z forward).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 3D vector of floats; its only fields are x, y, z, so it is blittable.</summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        /// <summary>This vector with length 1, or zero when it is too short to normalise.</summary>
        public Vector3 normalized
        {
            get
            {
                Vector3 v = this;
                v.Normalize();
                return v;
            }
        }

        /// <summary>Scales this vector to length 1; a vector of length 1e-5 or less becomes zero.</summary>
        public void Normalize()
        {
            float length = magnitude;
            if (length > 1E-05f)
            {
                x /= length;
                y /= length;
                z /= length;
            }
            else
            {
                x = 0f;
                y = 0f;
                z = 0f;
            }
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>Component-wise product.</summary>
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 Min(Vector3 a, Vector3 b) =>
            new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));

        public static Vector3 Max(Vector3 a, Vector3 b) =>
            new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));

        /// <summary>Linear interpolation; t is clamped to [0, 1].</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        /// <summary>
        /// Spherical interpolation: the direction turns from a towards b through the angle between
        /// them while the length goes linearly from |a| to |b|; t is clamped to [0, 1].
        /// </summary>
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float lengthA = a.magnitude;
            float lengthB = b.magnitude;
            if (lengthA < 1E-05f || lengthB < 1E-05f)
            {
                return Lerp(a, b, t);
            }

            Vector3 directionA = a / lengthA;
            Vector3 directionB = b / lengthB;
            float length = lengthA + (lengthB - lengthA) * t;
            float cosine = Mathf.Clamp(Dot(directionA, directionB), -1f, 1f);
            if (cosine > 0.9999f)
            {
                return Lerp(directionA, directionB, t).normalized * length;
            }

            float angle = MathF.Acos(cosine);
            Vector3 axis = Cross(directionA, directionB);
            if (axis.sqrMagnitude < 1E-10f)
            {
                // Opposite directions: turn about any axis perpendicular to a.
                axis = Cross(directionA, MathF.Abs(directionA.x) < 0.9f ? right : up);
            }

            Vector3 turned = Quaternion.AngleAxis(angle * t * Mathf.Rad2Deg, axis) * directionA;
            return turned * length;
        }

        /// <summary>vector shortened to maxLength when it is longer.</summary>
        public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
        {
            float lengthSquared = vector.sqrMagnitude;
            if (lengthSquared > maxLength * maxLength)
            {
                return vector / MathF.Sqrt(lengthSquared) * maxLength;
            }

            return vector;
        }

        /// <summary>The part of vector perpendicular to planeNormal (planeNormal need not be unit length).</summary>
        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            float normalSquared = Dot(planeNormal, planeNormal);
            if (normalSquared < Mathf.Epsilon)
            {
                return vector;
            }

            return vector - planeNormal * (Dot(vector, planeNormal) / normalSquared);
        }

        /// <summary>
        /// Critically damped spring towards target, as Mathf.SmoothDamp but on the vector: the step
        /// is limited to maxSpeed * smoothTime in length, and the result never overshoots target.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity,
            float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = MathF.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float k = omega * deltaTime;
            float decay = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);

            Vector3 change = current - target;
            Vector3 originalTarget = target;
            float maxChange = maxSpeed * smoothTime;
            float changeSquared = change.sqrMagnitude;
            if (changeSquared > maxChange * maxChange)
            {
                change = change / MathF.Sqrt(changeSquared) * maxChange;
            }

            target = current - change;
            Vector3 temp = (currentVelocity + omega * change) * deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            Vector3 output = target + (change + temp) * decay;

            if (Dot(originalTarget - current, output - originalTarget) > 0f)
            {
                output = originalTarget;
                currentVelocity = (output - originalTarget) / deltaTime;
            }

            return output;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>Equal when the squared distance is below 1e-10, as Unity compares.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        /// <summary>Exact component equality (what dictionaries and hash sets use).</summary>
        public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);

        public override bool Equals(object other) => other is Vector3 v && Equals(v);

        /// <summary>Combines the components' float hash codes; the same in every run.</summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = x.GetHashCode();
                hash = hash * 397 ^ y.GetHashCode();
                hash = hash * 397 ^ z.GetHashCode();
                return hash;
            }
        }

        /// <summary>"(x, y, z)" with two decimals, as Unity prints vectors.</summary>
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }
}
