// Stand-in for the Unity engine: Vector3Int (Unity's maths).
using System;

namespace UnityEngine
{
    /// <summary>A 3D vector of ints.</summary>
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        public int x;
        public int y;
        public int z;

        public Vector3Int(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3Int one => new Vector3Int(1, 1, 1);

        /// <summary>Component-wise maximum.</summary>
        public static Vector3Int Max(Vector3Int a, Vector3Int b) =>
            new Vector3Int(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        public static bool operator ==(Vector3Int a, Vector3Int b) => a.x == b.x && a.y == b.y && a.z == b.z;

        public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);

        public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);

        public bool Equals(Vector3Int other) => this == other;

        public override bool Equals(object other) => other is Vector3Int v && this == v;

        /// <summary>"(x, y, z)", as Unity prints it (chunk and buffer names use it).</summary>
        public override string ToString() => $"({x}, {y}, {z})";

        /// <summary>Combines the components; the same in every run.</summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = x;
                hash = hash * 397 ^ y;
                hash = hash * 397 ^ z;
                return hash;
            }
        }
    }
}
