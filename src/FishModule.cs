/*
 * Scatters creature prefab instances at random points across the landscape's horizontal footprint,
 * each set at a sampled depth between the seabed and the water surface. GenerateFish first checks
 * that the mesh is generated, that a water module exists, that groups are configured and that the
 * footprint can be read. It then syncs physics, clears the previous spawns and runs PlaceGroup for
 * each group in list order. All groups share one random generator and one list of placed XZ
 * points, so each group's spacing check also counts creatures placed by earlier groups. Each
 * candidate point must pass spacing, a water-surface lookup, a seabed/surface probe and a minimum
 * vertical band before it is instantiated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Scatters swimming creatures on the landscape volume (above the seabed, below the water surface).
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ProceduralWorldGenerator))]
    [AddComponentMenu("Deepwater Tools/Ultimate Procedural Underwater And Islands/[DT] Fish Module")]
    public sealed class FishModule : MonoBehaviour
    {
        /// <summary>
        /// FindFishRoot and GetOrCreateFishRoot look up a direct child with this name, so creatures
        /// under a renamed child are no longer found by ClearFish or FishCount.
        /// </summary>
        private const string FishRootName = "Fish";

        [Tooltip("Creature groups to scatter. One entry per kind (reef fish, sharks, jellyfish...).")]
        public List<FishSpawnGroup> groups;

        /// <summary>
        /// The same non-zero seed gives the same sequence of draws, but which candidates survive
        /// still depends on the raycast results.
        /// </summary>
        [Tooltip("Any non-zero value = repeatable layout. 0 = new layout every Generate.")]
        public int randomSeed = 42;

        [Tooltip("Keep spawns away from the landscape volume edges (metres).")]
        [Min(0f)]
        public float edgeMargin = 4f;

        [Tooltip("Minimum clearance below the water surface.")]
        [Min(0.05f)]
        public float surfaceClearance = 0.35f;

        [Tooltip("Minimum clearance above the seabed.")]
        [Min(0.05f)]
        public float floorClearance = 0.45f;

        [Tooltip("Layers for seabed raycasts. Nothing = all layers (filtered to landscape chunks).")]
        public LayerMask terrainRaycastMask;

        [Min(1f)]
        public float raycastTopMargin = 50f;

        [Tooltip("Parent for spawned creatures. Empty = a \"Fish\" child on this object.")]
        public Transform fishRootOverride;

        [Header("Crowd performance")]
        [Tooltip("Disable colliders on spawned creatures (recommended for large schools).")]
        public bool disableCreatureColliders = true;

        [Tooltip("Turn off shadow casting on spawned creatures.")]
        public bool disableCreatureShadows = true;

        public ProceduralWorldGenerator Landscape => GetComponent<ProceduralWorldGenerator>();

        /// <summary>
        /// Counts every direct child of the root, so any non-creature children of an override
        /// transform are included.
        /// </summary>
        public int FishCount
        {
            get
            {
                var root = FindFishRoot();
                return root != null ? root.childCount : 0;
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset, so a fresh component starts with
        /// one default group instead of an empty list.
        /// </summary>
        private void Reset()
        {
            if (groups == null || groups.Count == 0)
            {
                groups = new List<FishSpawnGroup> { new FishSpawnGroup() };
            }
        }

        public void GenerateFish()
        {
            var landscape = Landscape;
            var gen = landscape != null ? landscape.MeshGenerator : null;

            if (landscape == null || gen == null)
            {
                Debug.LogError("FishModule: needs a Procedural World Generator with a mesh generator.", this);
                return;
            }

            if (!gen.IsGenerated)
            {
                Debug.LogWarning("FishModule: generate the landscape first.", this);
                return;
            }

            if (WaterModule.Instances.Count == 0)
            {
                Debug.LogWarning("FishModule: no Water Module in the scene. Generate water first.", this);
                return;
            }

            if (groups == null || groups.Count == 0)
            {
                Debug.LogWarning("FishModule: no fish groups configured.", this);
                return;
            }

            if (!TryGetMapRect(gen, out var minXZ, out var maxXZ))
            {
                Debug.LogError("FishModule: could not read the landscape volume bounds.", this);
                return;
            }

            // Pushes pending transform changes into physics so the seabed raycasts hit the
            // landscape where it currently stands.
            Physics.SyncTransforms();
            var root = GetOrCreateFishRoot();
            // Clearing first makes each Generate replace the previous layout instead of adding to
            // it.
            ClearFishUnder(root);

            var rng = MakeRng();
            var placedXZ = new List<Vector2>(256);

            float minX = minXZ.x + edgeMargin;
            float maxX = maxXZ.x - edgeMargin;
            float minZ = minXZ.y + edgeMargin;
            float maxZ = maxXZ.y - edgeMargin;

            // A margin wider than half the map collapses the range, so both axes fall back to the
            // full rectangle. Example: x from -3 to 3 with margin 4 gives minX 1 and maxX -1.
            if (minX >= maxX || minZ >= maxZ)
            {
                minX = minXZ.x;
                maxX = maxXZ.x;
                minZ = minXZ.y;
                maxZ = maxXZ.y;
            }

            for (var g = 0; g < groups.Count; g++)
            {
                PlaceGroup(groups[g], root, rng, placedXZ, minX, maxX, minZ, maxZ);
            }
        }

        public void ClearFish()
        {
            var root = FindFishRoot();
            if (root != null)
            {
                ClearFishUnder(root);
            }
        }

        private void PlaceGroup(
            FishSpawnGroup group,
            Transform root,
            System.Random rng,
            List<Vector2> placed,
            float minX,
            float maxX,
            float minZ,
            float maxZ)
        {
            // A null group, a group without prefabs or a group with a count of zero or less is
            // skipped without a warning.
            if (group == null || group.prefabs == null || group.prefabs.Count == 0 || group.count <= 0)
            {
                return;
            }

            group.GetDepthFractions(out var minDepth, out var maxDepth);
            var minSpacing = Mathf.Max(0f, group.minSpacing);
            // The cap bounds the loop on crowded or mostly dry maps. Example: a count of 122 gives
            // 122*50+250 = 6350 attempts, and any shortfall is silent.
            var maxAttempts = group.count * 50 + 250;
            var spawned = 0;
            var attempts = 0;

            while (spawned < group.count && attempts < maxAttempts)
            {
                attempts++;

                var x = (float)(minX + rng.NextDouble() * (maxX - minX));
                var z = (float)(minZ + rng.NextDouble() * (maxZ - minZ));
                var xz = new Vector2(x, z);

                // Spacing is tested before the probes because it is cheapest, and a rejected
                // candidate still uses up an attempt.
                if (minSpacing > 0f && !IsFree(xz, placed, minSpacing))
                {
                    continue;
                }

                var probe = new Vector3(x, 0f, z);
                // Only hit or miss matters here; the surface height actually used comes from
                // TryGetSwimBounds.
                if (!WaterModule.TryGetSurfaceYAt(probe, out _))
                {
                    continue;
                }

                if (!CreatureLocomotionUtility.TryGetSwimBounds(
                        probe,
                        terrainRaycastMask,
                        raycastTopMargin,
                        out var surfaceY,
                        out var floorY))
                {
                    continue;
                }

                var minY = floorY + floorClearance;
                var maxY = surfaceY - surfaceClearance;
                // Water less than 0.15 m deep between the two clearances is rejected. Example:
                // floor -2 and surface 0 with the defaults give minY -1.55 and maxY -0.35, a band
                // of 1.2 m.
                if (maxY - minY < 0.15f)
                {
                    continue;
                }

                // depthT 0 puts the creature at the floor clearance and 1 at the surface
                // clearance. Example: 0.5 in the band above gives y = -1.55 + 1.2*0.5 = -0.95.
                var depthT = (float)(minDepth + rng.NextDouble() * (maxDepth - minDepth));
                var y = minY + (maxY - minY) * depthT;

                var variant = group.prefabs[rng.Next(group.prefabs.Count)];
                // A null prefab entry still uses up an attempt and one random draw.
                if (variant == null)
                {
                    continue;
                }

                var spawnPos = new Vector3(x, y, z);
                var yawDegrees = group.randomYRotation ? (float)(rng.NextDouble() * 360.0) : 0f;
                var rotation = Quaternion.Euler(0f, yawDegrees, 0f);
                var scale = SampleScale(rng, group.scaleMin, group.scaleMax);

                InstantiateFish(variant, spawnPos, rotation, scale, root);
                // The point is recorded even when this group's spacing is zero, so later groups
                // with spacing still keep clear of it.
                placed.Add(xz);
                spawned++;
            }
        }

        /// <summary>
        /// Swapping reversed bounds means min 1.5 and max 0.85 still yield a value in [0.85, 1.5).
        /// </summary>
        private static float SampleScale(System.Random rng, float min, float max)
        {
            var lo = Mathf.Min(min, max);
            var hi = Mathf.Max(min, max);
            return (float)(lo + rng.NextDouble() * (hi - lo));
        }

        /// <summary>
        /// Linear scan over all placed points for each candidate. The strict comparison treats a
        /// point exactly minDist away as free.
        /// </summary>
        private static bool IsFree(Vector2 xz, List<Vector2> occupied, float minDist)
        {
            var minSq = minDist * minDist;
            for (var i = 0; i < occupied.Count; i++)
            {
                if ((occupied[i] - xz).sqrMagnitude < minSq)
                {
                    return false;
                }
            }

            return true;
        }

        private System.Random MakeRng()
        {
            // A zero seed draws one from Unity's random generator; that range excludes
            // int.MaxValue and never yields zero.
            return new System.Random(randomSeed != 0 ? randomSeed : Random.Range(1, int.MaxValue));
        }

        /// <summary>
        /// Builds a rectangle centred on this transform, with BoundsSize taken as one chunk's edge.
        /// Example: 4 chunks of 32 m along x at x = 0 give -64 to 64.
        /// </summary>
        private bool TryGetMapRect(MarchingCubesMeshGenerator gen, out Vector2 minXZ, out Vector2 maxXZ)
        {
            minXZ = default;
            maxXZ = default;

            if (gen == null || gen.BoundsSize <= 0f)
            {
                return false;
            }

            var chunks = gen.NumChunks;
            var chunkSize = gen.BoundsSize;
            var basePos = transform.position;
            var halfW = chunks.x * chunkSize * 0.5f;
            var halfD = chunks.z * chunkSize * 0.5f;

            minXZ = new Vector2(basePos.x - halfW, basePos.z - halfD);
            maxXZ = new Vector2(basePos.x + halfW, basePos.z + halfD);
            return true;
        }

        private Transform GetOrCreateFishRoot()
        {
            // The override is used as it is, so ClearFishUnder destroys every child it has, not
            // only spawned creatures.
            if (fishRootOverride != null)
            {
                return fishRootOverride;
            }

            var existing = transform.Find(FishRootName);
            if (existing != null)
            {
                return existing;
            }

            var go = new GameObject(FishRootName);
            go.transform.SetParent(transform, false);
            return go.transform;
        }

        private Transform FindFishRoot()
        {
            if (fishRootOverride != null)
            {
                return fishRootOverride;
            }

            return transform.Find(FishRootName);
        }

        private void ClearFishUnder(Transform root)
        {
            if (root == null)
            {
                return;
            }

            // Walks children from last to first so removing one never shifts the index of a child
            // still to visit. In play mode Object.Destroy is deferred to frame end, so childCount
            // and FishCount still include them until then; edit mode refuses it and destroys at once.
            for (var i = root.childCount - 1; i >= 0; i--)
            {
                if (Application.isPlaying) Object.Destroy(root.GetChild(i).gameObject);
                else Object.DestroyImmediate(root.GetChild(i).gameObject);
            }
        }

        private void InstantiateFish(
            GameObject prefab,
            Vector3 position,
            Quaternion rotation,
            float scale,
            Transform parent)
        {
            // The world position is kept under the parent, but localScale is relative to it, so a
            // scaled root multiplies every creature's scale.
            var instance = Object.Instantiate(prefab, position, rotation, parent);
            instance.transform.localScale = Vector3.one * scale;
            // Applies the two crowd-performance flags to each new instance.
            CreatureLocomotionUtility.OptimizeSpawnedCreature(
                instance,
                disableCreatureColliders,
                disableCreatureShadows);
        }
    }
}
