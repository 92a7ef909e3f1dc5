/*
 * Static raycast helpers that place things on the landscape surface. TryGetMapRect turns a
 * generator's chunk grid into an XZ rectangle, a ray start height and a ray length.
 * TryRaycastChunkSurface shoots one ray down and keeps the nearest hit on a Chunk collider.
 * ComputeSpawnPoints draws random XZ points in the rectangle, rejects ones too close to earlier
 * picks and grounds the rest with that raycast.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Shared landscape-surface scattering: a random XZ point, one downward raycast against
    /// the landscape chunk colliders, and the extent of the world volume.
    ///
    /// Static and stateless: callers hand in the reusable RaycastHit buffer so no scatter
    /// allocates per hit.
    /// </summary>
    public static class LandscapeScatter
    {
        public static int ResolveMask(LayerMask mask)
        {
            // 0 (Nothing) becomes ~0, every layer.
            return mask.value != 0 ? mask.value : ~0;
        }
        /// <summary>
        /// World-XZ rectangle of a generator's landscape volume centred on
        /// <paramref name="center"/> (the owning module's transform position), plus a top
        /// height for the downward raycasts and a comfortable max ray distance.
        /// </summary>
        public static bool TryGetMapRect(MarchingCubesMeshGenerator gen, Vector3 center,
            float raycastTopMargin,
            out Vector2 minXZ, out Vector2 maxXZ, out float topY, out float maxRayDist)
        {
            minXZ = Vector2.zero;
            maxXZ = Vector2.zero;
            topY = 0f;
            maxRayDist = 0f;
            // The outputs stay zero when this fails, and a BoundsSize of 0 or less is the only
            // failure.
            if (gen == null || gen.BoundsSize <= 0f)
            {
                return false;
            }

            Vector3Int chunks = gen.NumChunks;
            float boundsSize = gen.BoundsSize;
            float halfX = chunks.x * boundsSize * 0.5f;
            float halfY = chunks.y * boundsSize * 0.5f;
            float halfZ = chunks.z * boundsSize * 0.5f;

            minXZ = new Vector2(center.x - halfX, center.z - halfZ);
            maxXZ = new Vector2(center.x + halfX, center.z + halfZ);
            // Example: chunks (4, 2, 4), BoundsSize 10, the center at the origin and a margin of
            // 50 give minXZ (-20, -20), maxXZ (20, 20), topY 60 and maxRayDist 20 + 100 = 120, so
            // rays end at y -60, well under the volume bottom at -10.
            topY = center.y + halfY + raycastTopMargin;
            maxRayDist = chunks.y * boundsSize + raycastTopMargin * 2f;
            return true;
        }
        /// <summary>
        /// Nearest downward hit over one XZ position among the colliders that belong to a
        /// <see cref="Chunk"/>; other colliders and trigger colliders are skipped. Returns
        /// false when no chunk was hit.
        /// </summary>
        public static bool TryRaycastChunkSurface(float x, float z, float topY, float maxRayDist,
            int mask, RaycastHit[] buffer, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            // Only as many hits as the buffer holds come back, and RaycastNonAlloc does not sort
            // them, so the loop below finds the nearest one.
            int count = Physics.RaycastNonAlloc(new Vector3(x, topY, z), Vector3.down, buffer,
                maxRayDist, mask, QueryTriggerInteraction.Ignore);

            float best = float.PositiveInfinity;
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                Collider col = buffer[i].collider;
                // Colliders of other objects above the landscape are skipped, so they never count
                // as ground.
                if (col == null || col.GetComponentInParent<Chunk>() == null)
                {
                    continue;
                }

                if (buffer[i].distance < best)
                {
                    best = buffer[i].distance;
                    hit = buffer[i];
                    found = true;
                }
            }

            return found;
        }
        /// <summary>
        /// Random start points on the landscape surface: XZ sampled uniformly inside
        /// <paramref name="edgeMargin"/> of the map rect (the whole rect if the margin leaves
        /// nothing), grounded by a downward raycast, and kept apart by a minimum separation.
        /// </summary>
        public static List<Vector3> ComputeSpawnPoints(Vector2 minXZ, Vector2 maxXZ, float topY, float maxRayDist,
            int count, float edgeMargin, float minSeparation, int mask, RaycastHit[] buffer)
        {
            List<Vector3> spawns = new List<Vector3>(count);
            float minX = minXZ.x + edgeMargin;
            float maxX = maxXZ.x - edgeMargin;
            float minZ = minXZ.y + edgeMargin;
            float maxZ = maxXZ.y - edgeMargin;
            // Example: a 40 m wide rect with edgeMargin 25 gives minX 5 and maxX -5, so the margin
            // is dropped and the whole rect is used.
            if (minX >= maxX || minZ >= maxZ)
            {
                minX = minXZ.x;
                maxX = maxXZ.x;
                minZ = minXZ.y;
                maxZ = maxXZ.y;
            }

            float minSepSqr = minSeparation * minSeparation;
            // Example: 16 points allow 16 * 60 + 400 = 1360 attempts; rejected and missed samples
            // use attempts up, so fewer than count points can come back.
            int maxTries = count * 60 + 400;
            int tries = 0;
            while (spawns.Count < count && tries < maxTries)
            {
                tries++;
                // The float overload of Random.Range includes both ends.
                float x = Random.Range(minX, maxX);
                float z = Random.Range(minZ, maxZ);

                bool tooClose = false;
                for (int s = 0; s < spawns.Count; s++)
                {
                    float dx = spawns[s].x - x;
                    float dz = spawns[s].z - z;
                    // Only XZ distance counts, so entrances at different heights can still be
                    // rejected; with minSeparation 0 nothing is ever too close.
                    if (dx * dx + dz * dz < minSepSqr)
                    {
                        tooClose = true;
                        break;
                    }
                }

                if (tooClose)
                {
                    continue;
                }

                RaycastHit hit;
                if (TryRaycastChunkSurface(x, z, topY, maxRayDist, mask, buffer, out hit))
                {
                    // The hit point keeps the sampled x and z, since the ray is vertical, and
                    // supplies the ground height as y.
                    spawns.Add(hit.point);
                }
            }

            return spawns;
        }
    }
}
