// Stand-in for the Unity engine: Physics (scene queries against the colliders, computed for real).

namespace UnityEngine
{
    /// <summary>Global physics settings and queries against the colliders of the scene.</summary>
    public static class Physics
    {
        /// <summary>Every layer except Ignore Raycast (layer 2).</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Every layer.</summary>
        public const int AllLayers = ~0;

        /// <summary>The acceleration of gravity applied to rigidbodies.</summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>Whether queries with <see cref="QueryTriggerInteraction.UseGlobal"/> hit trigger colliders.</summary>
        public static bool queriesHitTriggers { get; } = true;

        /// <summary>Casts a ray; answers the nearest collider hit within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Casts a ray from origin along direction; answers the nearest collider hit within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// Casts a ray and stores the hits in results (one per collider, not sorted); answers how
        /// many were stored. When more colliders are hit than results holds, the nearest are kept.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.RaycastNonAlloc(origin, direction, results, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// Sweeps a sphere along a ray; answers the first collider it touches, with the contact
        /// point and normal and the distance the centre travelled. Colliders the sphere overlaps
        /// at the start are not reported.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Applies transform changes to the physics scene; the stand-in's queries always read the current transforms.</summary>
        public static void SyncTransforms()
        {
        }
    }
}
