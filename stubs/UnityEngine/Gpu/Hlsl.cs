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
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator +(float2 a, float s) => new float2(a.x + s, a.y + s);
        public static float2 operator -(float2 a, float s) => new float2(a.x - s, a.y - s);
        public static float2 operator *(float2 a, float s) => new float2(a.x * s, a.y * s);
        public static float2 operator /(float2 a, float s) => new float2(a.x / s, a.y / s);
        public static float2 operator +(float s, float2 a) => new float2(s + a.x, s + a.y);
        public static float2 operator -(float s, float2 a) => new float2(s - a.x, s - a.y);
        public static float2 operator *(float s, float2 a) => new float2(s * a.x, s * a.y);
        public static float2 operator /(float s, float2 a) => new float2(s / a.x, s / a.y);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);

        // Read-only swizzles.
        public float2 xx => new float2(x, x);
        public float2 xy => new float2(x, y);
        public float2 yx => new float2(y, x);
        public float2 yy => new float2(y, y);
        public float3 xxx => new float3(x, x, x);
        public float3 xxy => new float3(x, x, y);
        public float3 xyx => new float3(x, y, x);
        public float3 xyy => new float3(x, y, y);
        public float3 yxx => new float3(y, x, x);
        public float3 yxy => new float3(y, x, y);
        public float3 yyx => new float3(y, y, x);
        public float3 yyy => new float3(y, y, y);
        public float4 xxxx => new float4(x, x, x, x);
        public float4 yyyy => new float4(y, y, y, y);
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

        public float3(float2 xy, float z)
        {
            x = xy.x;
            y = xy.y;
            this.z = z;
        }

        public float3(float x, float2 yz)
        {
            this.x = x;
            y = yz.x;
            z = yz.y;
        }

        public static implicit operator float3(float s) => new float3(s, s, s);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator +(float3 a, float s) => new float3(a.x + s, a.y + s, a.z + s);
        public static float3 operator -(float3 a, float s) => new float3(a.x - s, a.y - s, a.z - s);
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator /(float3 a, float s) => new float3(a.x / s, a.y / s, a.z / s);
        public static float3 operator +(float s, float3 a) => new float3(s + a.x, s + a.y, s + a.z);
        public static float3 operator -(float s, float3 a) => new float3(s - a.x, s - a.y, s - a.z);
        public static float3 operator *(float s, float3 a) => new float3(s * a.x, s * a.y, s * a.z);
        public static float3 operator /(float s, float3 a) => new float3(s / a.x, s / a.y, s / a.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

        // Read-only swizzles.
        public float2 xx => new float2(x, x);
        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);
        public float2 yx => new float2(y, x);
        public float2 yy => new float2(y, y);
        public float2 yz => new float2(y, z);
        public float2 zx => new float2(z, x);
        public float2 zy => new float2(z, y);
        public float2 zz => new float2(z, z);
        public float3 xxx => new float3(x, x, x);
        public float3 xxy => new float3(x, x, y);
        public float3 xxz => new float3(x, x, z);
        public float3 xyx => new float3(x, y, x);
        public float3 xyy => new float3(x, y, y);
        public float3 xyz => new float3(x, y, z);
        public float3 xzx => new float3(x, z, x);
        public float3 xzy => new float3(x, z, y);
        public float3 xzz => new float3(x, z, z);
        public float3 yxx => new float3(y, x, x);
        public float3 yxy => new float3(y, x, y);
        public float3 yxz => new float3(y, x, z);
        public float3 yyx => new float3(y, y, x);
        public float3 yyy => new float3(y, y, y);
        public float3 yyz => new float3(y, y, z);
        public float3 yzx => new float3(y, z, x);
        public float3 yzy => new float3(y, z, y);
        public float3 yzz => new float3(y, z, z);
        public float3 zxx => new float3(z, x, x);
        public float3 zxy => new float3(z, x, y);
        public float3 zxz => new float3(z, x, z);
        public float3 zyx => new float3(z, y, x);
        public float3 zyy => new float3(z, y, y);
        public float3 zyz => new float3(z, y, z);
        public float3 zzx => new float3(z, z, x);
        public float3 zzy => new float3(z, z, y);
        public float3 zzz => new float3(z, z, z);
        public float4 xxxx => new float4(x, x, x, x);
        public float4 yyyy => new float4(y, y, y, y);
        public float4 zzzz => new float4(z, z, z, z);
        public float4 xyzz => new float4(x, y, z, z);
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

        public float4(float2 xy, float2 zw)
        {
            x = xy.x;
            y = xy.y;
            z = zw.x;
            w = zw.y;
        }

        public float4(float2 xy, float z, float w)
        {
            x = xy.x;
            y = xy.y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator float4(float s) => new float4(s, s, s, s);
        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);

        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
        public static float4 operator /(float4 a, float4 b) => new float4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
        public static float4 operator +(float4 a, float s) => new float4(a.x + s, a.y + s, a.z + s, a.w + s);
        public static float4 operator -(float4 a, float s) => new float4(a.x - s, a.y - s, a.z - s, a.w - s);
        public static float4 operator *(float4 a, float s) => new float4(a.x * s, a.y * s, a.z * s, a.w * s);
        public static float4 operator /(float4 a, float s) => new float4(a.x / s, a.y / s, a.z / s, a.w / s);
        public static float4 operator +(float s, float4 a) => new float4(s + a.x, s + a.y, s + a.z, s + a.w);
        public static float4 operator -(float s, float4 a) => new float4(s - a.x, s - a.y, s - a.z, s - a.w);
        public static float4 operator *(float s, float4 a) => new float4(s * a.x, s * a.y, s * a.z, s * a.w);
        public static float4 operator /(float s, float4 a) => new float4(s / a.x, s / a.y, s / a.z, s / a.w);
        public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);

        // Read-only swizzles.
        public float2 xx => new float2(x, x);
        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);
        public float2 xw => new float2(x, w);
        public float2 yx => new float2(y, x);
        public float2 yy => new float2(y, y);
        public float2 yz => new float2(y, z);
        public float2 yw => new float2(y, w);
        public float2 zx => new float2(z, x);
        public float2 zy => new float2(z, y);
        public float2 zz => new float2(z, z);
        public float2 zw => new float2(z, w);
        public float2 wx => new float2(w, x);
        public float2 wy => new float2(w, y);
        public float2 wz => new float2(w, z);
        public float2 ww => new float2(w, w);
        public float3 xxx => new float3(x, x, x);
        public float3 xxy => new float3(x, x, y);
        public float3 xxz => new float3(x, x, z);
        public float3 xxw => new float3(x, x, w);
        public float3 xyx => new float3(x, y, x);
        public float3 xyy => new float3(x, y, y);
        public float3 xyz => new float3(x, y, z);
        public float3 xyw => new float3(x, y, w);
        public float3 xzx => new float3(x, z, x);
        public float3 xzy => new float3(x, z, y);
        public float3 xzz => new float3(x, z, z);
        public float3 xzw => new float3(x, z, w);
        public float3 xwx => new float3(x, w, x);
        public float3 xwy => new float3(x, w, y);
        public float3 xwz => new float3(x, w, z);
        public float3 xww => new float3(x, w, w);
        public float3 yxx => new float3(y, x, x);
        public float3 yxy => new float3(y, x, y);
        public float3 yxz => new float3(y, x, z);
        public float3 yxw => new float3(y, x, w);
        public float3 yyx => new float3(y, y, x);
        public float3 yyy => new float3(y, y, y);
        public float3 yyz => new float3(y, y, z);
        public float3 yyw => new float3(y, y, w);
        public float3 yzx => new float3(y, z, x);
        public float3 yzy => new float3(y, z, y);
        public float3 yzz => new float3(y, z, z);
        public float3 yzw => new float3(y, z, w);
        public float3 ywx => new float3(y, w, x);
        public float3 ywy => new float3(y, w, y);
        public float3 ywz => new float3(y, w, z);
        public float3 yww => new float3(y, w, w);
        public float3 zxx => new float3(z, x, x);
        public float3 zxy => new float3(z, x, y);
        public float3 zxz => new float3(z, x, z);
        public float3 zxw => new float3(z, x, w);
        public float3 zyx => new float3(z, y, x);
        public float3 zyy => new float3(z, y, y);
        public float3 zyz => new float3(z, y, z);
        public float3 zyw => new float3(z, y, w);
        public float3 zzx => new float3(z, z, x);
        public float3 zzy => new float3(z, z, y);
        public float3 zzz => new float3(z, z, z);
        public float3 zzw => new float3(z, z, w);
        public float3 zwx => new float3(z, w, x);
        public float3 zwy => new float3(z, w, y);
        public float3 zwz => new float3(z, w, z);
        public float3 zww => new float3(z, w, w);
        public float3 wxx => new float3(w, x, x);
        public float3 wxy => new float3(w, x, y);
        public float3 wxz => new float3(w, x, z);
        public float3 wxw => new float3(w, x, w);
        public float3 wyx => new float3(w, y, x);
        public float3 wyy => new float3(w, y, y);
        public float3 wyz => new float3(w, y, z);
        public float3 wyw => new float3(w, y, w);
        public float3 wzx => new float3(w, z, x);
        public float3 wzy => new float3(w, z, y);
        public float3 wzz => new float3(w, z, z);
        public float3 wzw => new float3(w, z, w);
        public float3 wwx => new float3(w, w, x);
        public float3 wwy => new float3(w, w, y);
        public float3 wwz => new float3(w, w, z);
        public float3 www => new float3(w, w, w);
        public float4 xxxx => new float4(x, x, x, x);
        public float4 yyyy => new float4(y, y, y, y);
        public float4 zzzz => new float4(z, z, z, z);
        public float4 wwww => new float4(w, w, w, w);
        public float4 xxyy => new float4(x, x, y, y);
        public float4 zzww => new float4(z, z, w, w);
        public float4 xzyw => new float4(x, z, y, w);
        public float4 yzxw => new float4(y, z, x, w);
        public float4 zxyw => new float4(z, x, y, w);
        public float4 wzyx => new float4(w, z, y, x);
    }

    /// <summary>
    /// HLSL float4x4. Indexing and the constructors are by row, as in HLSL; the memory holds the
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

        /// <summary>From four rows, as HLSL's float4x4(float4, float4, float4, float4).</summary>
        public float4x4(float4 row0, float4 row1, float4 row2, float4 row3)
            : this(row0.x, row0.y, row0.z, row0.w,
                   row1.x, row1.y, row1.z, row1.w,
                   row2.x, row2.y, row2.z, row2.w,
                   row3.x, row3.y, row3.z, row3.w)
        {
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
            set
            {
                switch (row)
                {
                    case 0: c0.x = value.x; c1.x = value.y; c2.x = value.z; c3.x = value.w; break;
                    case 1: c0.y = value.x; c1.y = value.y; c2.y = value.z; c3.y = value.w; break;
                    case 2: c0.z = value.x; c1.z = value.y; c2.z = value.z; c3.z = value.w; break;
                    case 3: c0.w = value.x; c1.w = value.y; c2.w = value.z; c3.w = value.w; break;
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

        public static implicit operator Matrix4x4(float4x4 m) => new Matrix4x4(m.c0, m.c1, m.c2, m.c3);

        /// <summary>Matrix times column vector: HLSL mul(M, v).</summary>
        internal static float4 MultiplyColumn(in float4x4 m, float4 v) =>
            m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;

        /// <summary>Row vector times matrix: HLSL mul(v, M).</summary>
        internal static float4 MultiplyRow(float4 v, in float4x4 m) =>
            new float4(Hlsl.dot(v, m.c0), Hlsl.dot(v, m.c1), Hlsl.dot(v, m.c2), Hlsl.dot(v, m.c3));

        /// <summary>Matrix product: HLSL mul(A, B).</summary>
        internal static float4x4 Multiply(in float4x4 a, in float4x4 b) => new float4x4
        {
            c0 = MultiplyColumn(a, b.c0),
            c1 = MultiplyColumn(a, b.c1),
            c2 = MultiplyColumn(a, b.c2),
            c3 = MultiplyColumn(a, b.c3)
        };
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

        public static implicit operator uint3(uint s) => new uint3(s, s, s);
        public static implicit operator float3(uint3 v) => new float3(v.x, v.y, v.z);
        public static explicit operator uint3(int3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);
        public static explicit operator uint3(float3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);

        public static uint3 operator +(uint3 a, uint3 b) => new uint3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static uint3 operator -(uint3 a, uint3 b) => new uint3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static uint3 operator *(uint3 a, uint3 b) => new uint3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static uint3 operator /(uint3 a, uint3 b) => new uint3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static uint3 operator %(uint3 a, uint3 b) => new uint3(a.x % b.x, a.y % b.y, a.z % b.z);
        public static uint3 operator &(uint3 a, uint3 b) => new uint3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static uint3 operator |(uint3 a, uint3 b) => new uint3(a.x | b.x, a.y | b.y, a.z | b.z);
        public static uint3 operator ^(uint3 a, uint3 b) => new uint3(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z);
        public static uint3 operator <<(uint3 a, int s) => new uint3(a.x << s, a.y << s, a.z << s);
        public static uint3 operator >>(uint3 a, int s) => new uint3(a.x >> s, a.y >> s, a.z >> s);
    }

    /// <summary>HLSL int3.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct int3
    {
        public int x;
        public int y;
        public int z;

        public int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator int3(int s) => new int3(s, s, s);
        public static implicit operator float3(int3 v) => new float3(v.x, v.y, v.z);
        public static explicit operator int3(uint3 v) => new int3((int)v.x, (int)v.y, (int)v.z);
        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);

        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static int3 operator /(int3 a, int3 b) => new int3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static int3 operator %(int3 a, int3 b) => new int3(a.x % b.x, a.y % b.y, a.z % b.z);
        public static int3 operator -(int3 a) => new int3(-a.x, -a.y, -a.z);
    }

    /// <summary>
    /// HLSL intrinsics with HLSL's float semantics (normalize of a zero vector gives NaN, step(edge, x)
    /// is x &gt;= edge, frac(x) = x - floor(x)). Ports write <c>using static UnityEngine.Hlsl;</c>.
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
        public static float length(float4 v) => MathF.Sqrt(dot(v, v));

        public static float distance(float2 a, float2 b) => length(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float distance(float4 a, float4 b) => length(b - a);

        public static float2 normalize(float2 v) => v * rsqrt(dot(v, v));
        public static float3 normalize(float3 v) => v * rsqrt(dot(v, v));
        public static float4 normalize(float4 v) => v * rsqrt(dot(v, v));

        public static float4 mul(float4x4 m, float4 v) => float4x4.MultiplyColumn(m, v);
        public static float4 mul(float4 v, float4x4 m) => float4x4.MultiplyRow(v, m);
        public static float4x4 mul(float4x4 a, float4x4 b) => float4x4.Multiply(a, b);

        public static uint asuint(float v) => BitConverter.SingleToUInt32Bits(v);
        public static uint asuint(int v) => unchecked((uint)v);
        public static float asfloat(uint v) => BitConverter.UInt32BitsToSingle(v);
        public static int asint(float v) => BitConverter.SingleToInt32Bits(v);

        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float2 lerp(float2 a, float2 b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
        public static float4 lerp(float4 a, float4 b, float t) => a + t * (b - a);
        public static float2 lerp(float2 a, float2 b, float2 t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float3 t) => a + t * (b - a);
        public static float4 lerp(float4 a, float4 b, float4 t) => a + t * (b - a);

        public static float min(float a, float b) => a < b ? a : b;
        public static int min(int a, int b) => a < b ? a : b;
        public static uint min(uint a, uint b) => a < b ? a : b;
        public static float2 min(float2 a, float2 b) => new float2(min(a.x, b.x), min(a.y, b.y));
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static float4 min(float4 a, float4 b) => new float4(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z), min(a.w, b.w));

        public static float max(float a, float b) => a > b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static uint max(uint a, uint b) => a > b ? a : b;
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float4 max(float4 a, float4 b) => new float4(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z), max(a.w, b.w));

        public static float clamp(float x, float lo, float hi) => min(max(x, lo), hi);
        public static int clamp(int x, int lo, int hi) => min(max(x, lo), hi);
        public static uint clamp(uint x, uint lo, uint hi) => min(max(x, lo), hi);
        public static float2 clamp(float2 x, float2 lo, float2 hi) => min(max(x, lo), hi);
        public static float3 clamp(float3 x, float3 lo, float3 hi) => min(max(x, lo), hi);
        public static float4 clamp(float4 x, float4 lo, float4 hi) => min(max(x, lo), hi);

        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float2 saturate(float2 x) => clamp(x, 0f, 1f);
        public static float3 saturate(float3 x) => clamp(x, 0f, 1f);
        public static float4 saturate(float4 x) => clamp(x, 0f, 1f);

        public static float step(float edge, float x) => x >= edge ? 1f : 0f;
        public static float2 step(float2 edge, float2 x) => new float2(step(edge.x, x.x), step(edge.y, x.y));
        public static float3 step(float3 edge, float3 x) => new float3(step(edge.x, x.x), step(edge.y, x.y), step(edge.z, x.z));
        public static float4 step(float4 edge, float4 x) => new float4(step(edge.x, x.x), step(edge.y, x.y), step(edge.z, x.z), step(edge.w, x.w));

        public static float smoothstep(float a, float b, float x)
        {
            float t = saturate((x - a) / (b - a));
            return t * t * (3f - 2f * t);
        }

        public static float2 smoothstep(float2 a, float2 b, float2 x) =>
            new float2(smoothstep(a.x, b.x, x.x), smoothstep(a.y, b.y, x.y));
        public static float3 smoothstep(float3 a, float3 b, float3 x) =>
            new float3(smoothstep(a.x, b.x, x.x), smoothstep(a.y, b.y, x.y), smoothstep(a.z, b.z, x.z));
        public static float4 smoothstep(float4 a, float4 b, float4 x) =>
            new float4(smoothstep(a.x, b.x, x.x), smoothstep(a.y, b.y, x.y), smoothstep(a.z, b.z, x.z), smoothstep(a.w, b.w, x.w));

        public static float floor(float x) => MathF.Floor(x);
        public static float2 floor(float2 v) => new float2(floor(v.x), floor(v.y));
        public static float3 floor(float3 v) => new float3(floor(v.x), floor(v.y), floor(v.z));
        public static float4 floor(float4 v) => new float4(floor(v.x), floor(v.y), floor(v.z), floor(v.w));

        public static float ceil(float x) => MathF.Ceiling(x);
        public static float2 ceil(float2 v) => new float2(ceil(v.x), ceil(v.y));
        public static float3 ceil(float3 v) => new float3(ceil(v.x), ceil(v.y), ceil(v.z));
        public static float4 ceil(float4 v) => new float4(ceil(v.x), ceil(v.y), ceil(v.z), ceil(v.w));

        public static float frac(float x) => x - MathF.Floor(x);
        public static float2 frac(float2 v) => v - floor(v);
        public static float3 frac(float3 v) => v - floor(v);
        public static float4 frac(float4 v) => v - floor(v);

        public static float abs(float x) => MathF.Abs(x);
        public static int abs(int x) => x < 0 ? -x : x;
        public static float2 abs(float2 v) => new float2(abs(v.x), abs(v.y));
        public static float3 abs(float3 v) => new float3(abs(v.x), abs(v.y), abs(v.z));
        public static float4 abs(float4 v) => new float4(abs(v.x), abs(v.y), abs(v.z), abs(v.w));

        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float2 sqrt(float2 v) => new float2(sqrt(v.x), sqrt(v.y));
        public static float3 sqrt(float3 v) => new float3(sqrt(v.x), sqrt(v.y), sqrt(v.z));
        public static float4 sqrt(float4 v) => new float4(sqrt(v.x), sqrt(v.y), sqrt(v.z), sqrt(v.w));

        public static float rsqrt(float x) => 1f / MathF.Sqrt(x);
        public static float2 rsqrt(float2 v) => new float2(rsqrt(v.x), rsqrt(v.y));
        public static float3 rsqrt(float3 v) => new float3(rsqrt(v.x), rsqrt(v.y), rsqrt(v.z));
        public static float4 rsqrt(float4 v) => new float4(rsqrt(v.x), rsqrt(v.y), rsqrt(v.z), rsqrt(v.w));

        public static float sin(float x) => MathF.Sin(x);
        public static float2 sin(float2 v) => new float2(sin(v.x), sin(v.y));
        public static float3 sin(float3 v) => new float3(sin(v.x), sin(v.y), sin(v.z));
        public static float4 sin(float4 v) => new float4(sin(v.x), sin(v.y), sin(v.z), sin(v.w));

        public static float cos(float x) => MathF.Cos(x);
        public static float2 cos(float2 v) => new float2(cos(v.x), cos(v.y));
        public static float3 cos(float3 v) => new float3(cos(v.x), cos(v.y), cos(v.z));
        public static float4 cos(float4 v) => new float4(cos(v.x), cos(v.y), cos(v.z), cos(v.w));

        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float2 pow(float2 v, float2 e) => new float2(pow(v.x, e.x), pow(v.y, e.y));
        public static float3 pow(float3 v, float3 e) => new float3(pow(v.x, e.x), pow(v.y, e.y), pow(v.z, e.z));
        public static float4 pow(float4 v, float4 e) => new float4(pow(v.x, e.x), pow(v.y, e.y), pow(v.z, e.z), pow(v.w, e.w));

        public static float exp(float x) => MathF.Exp(x);
        public static float2 exp(float2 v) => new float2(exp(v.x), exp(v.y));
        public static float3 exp(float3 v) => new float3(exp(v.x), exp(v.y), exp(v.z));
        public static float4 exp(float4 v) => new float4(exp(v.x), exp(v.y), exp(v.z), exp(v.w));
    }
}
