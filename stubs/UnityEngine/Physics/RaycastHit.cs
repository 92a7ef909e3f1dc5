// Stand-in for the Unity engine: RaycastHit (what a raycast or sweep found).

namespace UnityEngine
{
    /// <summary>Information about the collider a ray or sweep hit.</summary>
    public struct RaycastHit
    {
        internal Vector3 hitPoint;
        internal Vector3 hitNormal;
        internal float hitDistance;
        internal Collider hitCollider;

        /// <summary>The impact point in world space.</summary>
        public Vector3 point
        {
            get { return hitPoint; }
        }

        /// <summary>The normal of the surface that was hit, in world space.</summary>
        public Vector3 normal
        {
            get { return hitNormal; }
        }

        /// <summary>The distance from the ray's origin to the impact point (for sweeps, how far the shape travelled).</summary>
        public float distance
        {
            get { return hitDistance; }
        }

        /// <summary>The collider that was hit, or null.</summary>
        public Collider collider => hitCollider;
    }
}
