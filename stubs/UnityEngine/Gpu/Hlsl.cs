// Stand-in for the Unity engine: HLSL-like vector types and intrinsics for the CPU ports of compute kernels.
using System;
using System.Runtime.InteropServices;

// Host side (not Unity API): the lower-case type names mirror HLSL so that a port reads like its kernel.
#pragma warning disable IDE1006, CS8981

namespace UnityEngine
{
    /// <summary>HLSL float2.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator float2(float s) => new float2(s, s);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator +(float2 a, float s) => new float2(a.x + s, a.y + s);
        public static float2 operator -(float2 a, float s) => new float2(a.x - s, a.y - s);
        public static float2 operator *(float2 a, float s) => new float2(a.x * s, a.y * s);
        public static float2 operator /(float2 a, float s) => new float2(a.x / s, a.y / s);
        public static float2 operator -(float s, float2 a) => new float2(s - a.x, s - a.y);
        public static float2 operator *(float s, float2 a) => new float2(s * a.x, s * a.y);
    }

    /// <summary>HLSL float3 (12 bytes, as in a structured buffer).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(float s) => new float3(s, s, s);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator +(float3 a, float s) => new float3(a.x + s, a.y + s, a.z + s);
        public static float3 operator -(float3 a, float s) => new float3(a.x - s, a.y - s, a.z - s);
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator /(float3 a, float s) => new float3(a.x / s, a.y / s, a.z / s);
        public static float3 operator *(float s, float3 a) => new float3(s * a.x, s * a.y, s * a.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

        // Read-only swizzles.
        public float2 xz => new float2(x, z);
    }

    /// <summary>HLSL float4 (16 bytes, the layout of Unity's Vector4).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float4(float3 xyz, float w)
        {
            x = xyz.x;
            y = xyz.y;
            z = xyz.z;
            this.w = w;
        }

        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);

        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator *(float4 a, float s) => new float4(a.x * s, a.y * s, a.z * s, a.w * s);

        // Read-only swizzles.
        public float3 xyz => new float3(x, y, z);
    }

    /// <summary>
    /// HLSL float4x4. Indexing and the constructor are by row, as in HLSL; the memory holds the
    /// columns one after another, which is Unity's Matrix4x4 layout (and HLSL's default column_major
    /// packing), so a matrix bound from C# gives mul(M, v) == M * v and bytes copy both ways.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct float4x4
    {
        private float4 c0;
        private float4 c1;
        private float4 c2;
        private float4 c3;

        /// <summary>Elements in row order, as HLSL's float4x4(m00, m01, m02, m03, m10, ...).</summary>
        public float4x4(
            float m00, float m01, float m02, float m03,
            float m10, float m11, float m12, float m13,
            float m20, float m21, float m22, float m23,
            float m30, float m31, float m32, float m33)
        {
            c0 = new float4(m00, m10, m20, m30);
            c1 = new float4(m01, m11, m21, m31);
            c2 = new float4(m02, m12, m22, m32);
            c3 = new float4(m03, m13, m23, m33);
        }

        /// <summary>Row <paramref name="row"/>, as HLSL's m[row].</summary>
        public float4 this[int row]
        {
            get
            {
                switch (row)
                {
                    case 0: return new float4(c0.x, c1.x, c2.x, c3.x);
                    case 1: return new float4(c0.y, c1.y, c2.y, c3.y);
                    case 2: return new float4(c0.z, c1.z, c2.z, c3.z);
                    case 3: return new float4(c0.w, c1.w, c2.w, c3.w);
                    default: throw new IndexOutOfRangeException("float4x4 row index must be 0 to 3.");
                }
            }
        }

        public static implicit operator float4x4(Matrix4x4 m) => new float4x4
        {
            c0 = new float4(m.m00, m.m10, m.m20, m.m30),
            c1 = new float4(m.m01, m.m11, m.m21, m.m31),
            c2 = new float4(m.m02, m.m12, m.m22, m.m32),
            c3 = new float4(m.m03, m.m13, m.m23, m.m33)
        };

        /// <summary>Matrix times column vector: HLSL mul(M, v).</summary>
        internal static float4 MultiplyColumn(in float4x4 m, float4 v) =>
            m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;

        /// <summary>Row vector times matrix: HLSL mul(v, M).</summary>
        internal static float4 MultiplyRow(float4 v, in float4x4 m) =>
            new float4(Hlsl.dot(v, m.c0), Hlsl.dot(v, m.c1), Hlsl.dot(v, m.c2), Hlsl.dot(v, m.c3));
    }

    /// <summary>HLSL uint3, the type of SV_DispatchThreadID.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct uint3
    {
        public uint x;
        public uint y;
        public uint z;

        public uint3(uint x, uint y, uint z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(uint3 v) => new float3(v.x, v.y, v.z);
    }

    /// <summary>
    /// HLSL intrinsics with HLSL's float semantics (normalize of a zero vector gives NaN). Ports write
    /// <c>using static UnityEngine.Hlsl;</c>.
    /// </summary>
    internal static class Hlsl
    {
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static float3 cross(float3 a, float3 b) =>
            new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float length(float2 v) => MathF.Sqrt(dot(v, v));
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));

        public static float distance(float2 a, float2 b) => length(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);

        public static float3 normalize(float3 v) => v * rsqrt(dot(v, v));

        public static float4 mul(float4x4 m, float4 v) => float4x4.MultiplyColumn(m, v);
        public static float4 mul(float4 v, float4x4 m) => float4x4.MultiplyRow(v, m);

        public static uint asuint(float v) => BitConverter.SingleToUInt32Bits(v);
        public static uint asuint(int v) => unchecked((uint)v);

        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);

        public static float min(float a, float b) => a < b ? a : b;
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));

        public static float max(float a, float b) => a > b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));

        public static float clamp(float x, float lo, float hi) => min(max(x, lo), hi);

        public static float saturate(float x) => clamp(x, 0f, 1f);

        public static float smoothstep(float a, float b, float x)
        {
            float t = saturate((x - a) / (b - a));
            return t * t * (3f - 2f * t);
        }

        public static float floor(float x) => MathF.Floor(x);
        public static float2 floor(float2 v) => new float2(floor(v.x), floor(v.y));

        public static float abs(float x) => MathF.Abs(x);
        public static float2 abs(float2 v) => new float2(abs(v.x), abs(v.y));
        public static float3 abs(float3 v) => new float3(abs(v.x), abs(v.y), abs(v.z));

        public static float rsqrt(float x) => 1f / MathF.Sqrt(x);

        public static float sin(float x) => MathF.Sin(x);

        public static float cos(float x) => MathF.Cos(x);
    }
}
