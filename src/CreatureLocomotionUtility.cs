using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Shared helpers for simple creature locomotion (ground detection, facing, collider cleanup on spawn).
    /// </summary>
    public static class CreatureLocomotionUtility
    {
        static readonly RaycastHit[] Hits = new RaycastHit[16];
        static readonly Dictionary<long, SwimBoundsCell> SwimBoundsCache = new Dictionary<long, SwimBoundsCell>(256);
        const int SwimBoundsCellMeters = 8;
        const int SwimBoundsCacheFrames = 45;

        struct SwimBoundsCell
        {
            public float SurfaceY;
            public float FloorY;
            public int Frame;
        }

        static Transform _cachedPlayer;
        static int _playerCacheFrame = -1;
        static int _slotCounter;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            SwimBoundsCache.Clear();
            _cachedPlayer = null;
            _playerCacheFrame = -1;
            _slotCounter = 0;
        }

        /// <summary>Round-robin phase slot so LateUpdate does not all fire on the same frame.</summary>
        public static int NextUpdateSlot() => _slotCounter++ & 1023;

        public static Transform ResolvePlayer(Transform assigned)
        {
            if (assigned != null)
                return assigned;
            if (_playerCacheFrame == Time.frameCount)
                return _cachedPlayer;
            _playerCacheFrame = Time.frameCount;
            var controller = Object.FindFirstObjectByType<SimpleFirstPersonController>();
            _cachedPlayer = controller != null ? controller.transform : null;
            return _cachedPlayer;
        }

        /// <summary>
        /// Casts a ray downward and returns the closest hit on a landscape chunk.
        /// </summary>
        public static bool TryRaycastLandscape(Vector3 origin, float maxDistance, LayerMask mask, out RaycastHit bestHit)
        {
            bestHit = default;
            int layerMask = mask.value == 0 ? Physics.AllLayers : mask.value;
            int hitCount = Physics.RaycastNonAlloc(origin, Vector3.down, Hits, maxDistance, layerMask, QueryTriggerInteraction.Ignore);
            float best = float.PositiveInfinity;
            bool found = false;
            for (int i = 0; i < hitCount; i++)
            {
                Collider col = Hits[i].collider;
                if (col == null)
                    continue;
                if (col.GetComponentInParent<Chunk>() == null)
                    continue;
                if (Hits[i].distance >= best)
                    continue;
                best = Hits[i].distance;
                bestHit = Hits[i];
                found = true;
            }

            return found;
        }

        /// <summary>Fast water + landscape bounds for swimmers (cached per coarse grid and propagated chunk data).</summary>
        public static bool TryGetSwimBounds(Vector3 worldPos, LayerMask terrainMask, float rayTopMargin,
            out float surfaceY, out float floorY)
        {
            long key = SwimBoundsKey(worldPos.x, worldPos.z);
            if (SwimBoundsCache.TryGetValue(key, out SwimBoundsCell cell) &&
                Time.frameCount - cell.Frame <= SwimBoundsCacheFrames)
            {
                surfaceY = cell.SurfaceY;
                floorY = cell.FloorY;
                return true;
            }

            surfaceY = 0f;
            floorY = worldPos.y - 20f;
            if (!WaterModule.TryGetSurfaceYAt(worldPos, out surfaceY))
                return false;

            if (TryRaycastLandscape(
                new Vector3(worldPos.x, surfaceY + rayTopMargin, worldPos.z),
                rayTopMargin + 250f,
                terrainMask,
                out RaycastHit floorHit))
                floorY = floorHit.point.y;
            else
                floorY = surfaceY - 20f;

            if (SwimBoundsCache.Count > 2048)
                SwimBoundsCache.Clear();
            SwimBoundsCache[key] = new SwimBoundsCell
            {
                SurfaceY = surfaceY,
                FloorY = floorY,
                Frame = Time.frameCount
            };
            return true;
        }

        static long SwimBoundsKey(float x, float z)
        {
            int gx = Mathf.FloorToInt(x / SwimBoundsCellMeters);
            int gz = Mathf.FloorToInt(z / SwimBoundsCellMeters);
            return ((long)gx << 32) ^ (uint)gz;
        }

        /// <summary>Smoothly turns a transform so its forward axis aims along <paramref name="direction"/>.</summary>
        public static void FaceDirection(Transform t, Vector3 direction, float turnSpeedDeg, float deltaTime)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude < 1e-6f)
                return;
            Quaternion target = Quaternion.LookRotation(direction.normalized, Vector3.up);
            t.rotation = Quaternion.RotateTowards(t.rotation, target, turnSpeedDeg * deltaTime);
        }

        /// <summary>
        /// Sweeps ahead for landscape collisions using landscape-only layer mask so surface-seeking fish do not treat the water plane as a wall.
        /// </summary>
        public static bool TryGetObstacleSteer(Transform self, Vector3 position, Vector3 moveDirection,
            float bodyRadius, float lookAhead, float avoidDistance, LayerMask mask,
            out Vector3 steerDirection, out float blendWeight)
        {
            steerDirection = moveDirection;
            blendWeight = 0f;
            if (moveDirection.sqrMagnitude < 1e-6f || lookAhead <= 0f || avoidDistance <= 0f)
                return false;

            int layerMask = mask.value == 0 ? Physics.AllLayers : mask.value;
            Vector3 forward = moveDirection.normalized;
            float bestDist = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;
            bool found = false;

            ProbeLandscapeObstacle(self, position, forward, bodyRadius, lookAhead, layerMask, ref bestDist, ref bestNormal, ref found);
            ProbeLandscapeObstacle(self, position, Quaternion.AngleAxis(28f, Vector3.up) * forward, bodyRadius, lookAhead, layerMask, ref bestDist, ref bestNormal, ref found);
            ProbeLandscapeObstacle(self, position, Quaternion.AngleAxis(-28f, Vector3.up) * forward, bodyRadius, lookAhead, layerMask, ref bestDist, ref bestNormal, ref found);

            if (!found || bestDist > avoidDistance)
                return false;

            if (bestNormal.y > 0.55f)
            {
                steerDirection = Vector3.Slerp(forward, Vector3.up, 0.65f).normalized;
            }
            else
            {
                Vector3 flatNormal = Vector3.ProjectOnPlane(bestNormal, Vector3.up);
                if (flatNormal.sqrMagnitude < 1e-6f)
                {
                    flatNormal = Vector3.Cross(Vector3.up, forward);
                    if (flatNormal.sqrMagnitude < 1e-6f)
                        flatNormal = Vector3.right;
                }

                steerDirection = flatNormal.normalized;
            }

            blendWeight = Mathf.Clamp01(1f - bestDist / avoidDistance);
            return true;
        }

        static void ProbeLandscapeObstacle(Transform self, Vector3 position, Vector3 direction,
            float radius, float distance, int layerMask,
            ref float bestDist, ref Vector3 bestNormal, ref bool found)
        {
            if (direction.sqrMagnitude < 1e-6f)
                return;
            direction.Normalize();
            if (!Physics.SphereCast(position + Vector3.up * 0.08f, radius, direction, out RaycastHit hit,
                    distance, layerMask, QueryTriggerInteraction.Ignore))
                return;
            if (IsSelfCollider(self, hit.collider))
                return;
            if (hit.collider.GetComponentInParent<Chunk>() == null)
                return;
            if (hit.distance >= bestDist)
                return;
            bestDist = hit.distance;
            bestNormal = hit.normal;
            found = true;
        }

        static bool IsSelfCollider(Transform self, Collider col)
        {
            if (self == null || col == null)
                return false;
            return col.transform == self || col.transform.IsChildOf(self);
        }

        /// <summary>Disables spawned creature colliders when requested (ambient critters should not push the player).</summary>
        public static void OptimizeSpawnedCreature(GameObject instance, bool disableColliders, bool disableShadows)
        {
            if (instance == null)
                return;
            if (disableColliders)
            {
                Collider[] cols = instance.GetComponentsInChildren<Collider>(true);
                for (int i = 0; i < cols.Length; i++)
                    cols[i].enabled = false;
            }
            if (!disableShadows)
                return;
            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
                renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
}
