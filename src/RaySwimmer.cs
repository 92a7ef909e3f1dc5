/*
 * Specialises FishSwimmer for a ray. Start swaps in bottom-swimming tuning before the base setup
 * runs, and the depth band is capped to a thin layer above the seabed. Each new wander direction
 * is followed by a fresh target depth near the floor.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>Bottom-hugging ray that glides low over the seabed.</summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Northwind Studio/Ultimate Procedural Underwater And Islands/Ray Swimmer")]
    public sealed class RaySwimmer : FishSwimmer
    {
        [Header("Bottom swimming")]
        [Tooltip("Typical height above the seabed while cruising.")]
        [Min(0.05f)]
        public float floorHoverHeight = 0.28f;
        [Tooltip("Maximum height above the seabed the ray may reach.")]
        [Min(0.2f)]
        public float maxHeightAboveFloor = 1.6f;

        protected override CreatureSwimMotionPreset MotionPreset =>
            CreatureSwimMotionPreset.Ray;

        protected override void Start()
        {
            // These assignments overwrite inspector values and must come before base.Start so the
            // base setup sees them.
            fleeFromPlayer = false;
            swimSpeed = 1.55f;
            turnSpeed = 85f;
            roamRadius = 16f;
            wanderInterval = 3.6f;
            floorClearance = 0.12f;
            depthWanderRange = 0.45f;
            bodyRadius = 0.4f;
            avoidDistance = 1.1f;
            base.Start();
        }

        protected override void ConfigureDepthRange(
            float floorY,
            float surfaceY,
            out float minY,
            out float maxY)
        {
            minY = floorY + floorClearance;
            // With the floor at -10, the surface at 0 and the floorClearance of 0.12 set in Start,
            // the band is -9.88 to -8.4.
            maxY = Mathf.Min(
                surfaceY - surfaceClearance,
                floorY + maxHeightAboveFloor);
            // If the two caps cross, the band collapses to minY instead of inverting.
            if (maxY < minY)
                maxY = minY;
        }

        protected override void PickWanderDirection()
        {
            base.PickWanderDirection();
            SnapDepthToFloor();
        }

        private void SnapDepthToFloor()
        {
            if (!TryGetDepthLimits(transform.position, out _, out float floorY))
                return;

            // Defaults give 0.28 ± 0.45 m above the floor, about -0.17 to 0.73 m, before the clamp
            // lifts low picks to floorClearance.
            _targetDepth = floorY + floorHoverHeight
                + Random.Range(-depthWanderRange, depthWanderRange);

            if (TryGetDepthLimits(transform.position, out float surfaceY, out floorY))
            {
                ConfigureDepthRange(floorY, surfaceY, out float minY, out float maxY);
                _targetDepth = Mathf.Clamp(_targetDepth, minY, maxY);
            }
        }
    }
}
