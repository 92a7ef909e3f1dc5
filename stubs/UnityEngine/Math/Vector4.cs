// Stand-in for the Unity engine: Vector4 (Unity's maths).
namespace UnityEngine
{
    /// <summary>A 4D vector of floats; its only fields are x, y, z, w, so it is blittable.</summary>
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>w becomes 0.</summary>
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);
    }
}
