// Stand-in for the Unity engine: ContactPoint (one contact of a Collision).

namespace UnityEngine
{
    /// <summary>One point where two colliders touch.</summary>
    public struct ContactPoint
    {
        /// <summary>The contact point in world space.</summary>
        public Vector3 point { get; internal set; }
    }
}
