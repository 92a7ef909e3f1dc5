/*
 * Digs cave tunnels into the landscape on the same object, and can also clear them or push the
 * stored ones back. GenerateCaves first checks its inputs and filters the digger recipes. It then
 * rebuilds the world without baked edits and raycasts the fresh chunk colliders twice: over a grid
 * for a surface height map, and at random points for cave entrances. One digger walks from each
 * entrance and appends what it emits to a single list, which replaces bakedCaves.
 * LandscapeBakedEdits then hands those caves, with any island edits, to the deformer, and the
 * world is rebuilt a second time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Adds cave tunnels to the landscape.
    ///
    /// A module you attach next to a <see cref="ProceduralWorldGenerator"/>. Generate Caves
    /// picks start points on the terrain surface, lets a digger walk from each one, and keeps
    /// the spheres it carves as baked deform operations that are pushed into the generator's
    /// deformer. Clear Caves removes them again; Reapply Caves pushes the stored ones back.
    ///
    /// The landscape has no editable mesh: geometry is extracted into <see cref="Chunk"/>s,
    /// so start points and the surface height map are found with raycasts against those
    /// chunks' colliders.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ProceduralWorldGenerator))]
    [AddComponentMenu("BelnoDor/Ultimate Procedural Underwater And Islands/[FPS] Caves Module")]
    public sealed class CavesModule : MonoBehaviour
    {
        /// <summary>
        /// Zero skips UnityEngine.Random.InitState, so the picks continue from whatever state
        /// Unity's shared generator is in; any other value reseeds that shared generator, which the
        /// spawn scatter, recipe picks and headings all draw from.
        /// </summary>
        [Tooltip("The random fingerprint of the cave layout.\nAny non-zero value = the same caves every time (repeatable).\n0 = fresh, different caves on every Generate.")]
        public int randomSeed;
        [Tooltip("Allow recipes that ADD material (arches/bridges) as well as carving.\nON: enables Build-mode recipes like the Arch Builder.\nOFF (default): only carving — Build can leave odd pipes or floating bits on a bad path.")]
        public bool includeBuildConfigs;
        /// <summary>
        /// A value of 0 (Nothing) becomes every layer through LandscapeScatter.ResolveMask, and
        /// hits are still kept only when the collider sits under a Chunk.
        /// </summary>
        [Tooltip("Which physics layers count as the terrain surface. Leave as Nothing to use every layer (automatically filtered to the landscape chunks).")]
        public LayerMask terrainRaycastMask;
        [Tooltip("Print progress and per-cave results to the Console. Handy when tuning; leave off normally.")]
        public bool verboseLogs;

        public int CaveCount
        {
            get
            {
                // A null list counts as zero caves.
                return bakedCaves == null ? 0 : bakedCaves.Count;
            }
        }
        public IReadOnlyList<LandscapeDeformOperation> BakedCaves
        {
            get
            {
                // Exposes the stored list itself rather than a copy, so readers such as
                // LandscapeBakedEdits.Collect see every later change.
                return bakedCaves;
            }
        }

        public ProceduralWorldGenerator Landscape
        {
            get
            {
                return GetComponent<ProceduralWorldGenerator>();
            }
        }
        void Reset()
        {
            // Only an empty or missing list is refilled, so a reset never overwrites recipes that
            // are already there.
            if (caveConfigs == null || caveConfigs.Count == 0)
            {
                caveConfigs = CaveDigConfig.DefaultPresetList();
            }
        }

        void Awake()
        {
            // Play mode only; the push is done without a rebuild, since the rebuild flag of
            // ApplyToDeformer defaults to false.
            if (!Application.isPlaying)
            {
                return;
            }

            // Baked caves are part of the deformer's world the moment the landscape exists.
            LandscapeBakedEdits.ApplyToDeformer(Landscape);
        }
        public void GenerateCaves()
        {
            ProceduralWorldGenerator landscape = Landscape;
            MarchingCubesMeshGenerator generator = landscape != null ? landscape.MeshGenerator : null;
            if (landscape == null || generator == null)
            {
                Debug.LogError("CavesModule: needs a Procedural World Generator with a mesh generator.", this);
                return;
            }

            if (caveConfigs == null || caveConfigs.Count == 0)
            {
                Debug.LogError("CavesModule: the digger config list is empty.", this);
                return;
            }

            // Zero caves is handled as a clear: the stored caves are dropped and the world is
            // rebuilt without them.
            if (totalCaves <= 0)
            {
                ClearCaves();
                return;
            }

            // The caves must be dug INTO the terrain as it is WITHOUT our own earlier caves —
            // otherwise a re-dig would hunt for start points on the already-hollowed surface.
            BuildSelectableConfigs();
            // Checked before the world is touched, so a list that filters down to nothing leaves
            // the landscape and the stored caves as they were.
            if (_selectableConfigs.Count == 0)
            {
                Debug.LogWarning("CavesModule: no usable configs after filtering (all Build, but Include Build Configs is off?). Nothing generated.", this);
                return;
            }

            if (randomSeed != 0)
            {
                UnityEngine.Random.InitState(randomSeed);
            }

            // From here until bakedCaves is replaced below, any early return leaves bakedCaves
            // holding the previous caves, and ReapplyCaves can push that list back into the
            // deformer.
            landscape.Deformer.SetBakedOperations(null);
            landscape.GenerateLandscape();

            // Physics reads the LAST step's transforms; the chunk objects created just now
            // only get their transforms applied at the START of the next physics step, so a
            // raycast immediately after generation would miss the landscape it was told to
            // find. Sync now so the digger raycasts see the real post-generation colliders.
            Physics.SyncTransforms();

            Vector2 minXZ, maxXZ;
            float topY, maxRayDist;
            // Fails only when the generator's BoundsSize is 0 or less.
            if (!LandscapeScatter.TryGetMapRect(generator, transform.position, raycastTopMargin, out minXZ, out maxXZ, out topY, out maxRayDist))
            {
                Debug.LogError("CavesModule: could not read the landscape volume bounds.", this);
                return;
            }

            // Null when surfaceFieldSpacing is 0; the constraints still carry the ray top and ray
            // length for that case.
            SurfaceHeightField surfaceField = BuildSurfaceField(minXZ, maxXZ, topY, maxRayDist);
            CaveDigConstraints constraints = BuildConstraints(generator, surfaceField, topY, maxRayDist);
            // The height map and the spawn scan reuse the same _surfaceFieldHits buffer one after
            // the other; each returned point is the nearest chunk-surface hit, so its y is the
            // ground height at that XZ.
            List<Vector3> spawns = LandscapeScatter.ComputeSpawnPoints(minXZ, maxXZ, topY, maxRayDist,
                totalCaves, edgeMargin, minSeparation, LandscapeScatter.ResolveMask(terrainRaycastMask), _surfaceFieldHits);
            _lastSpawnPoints.Clear();
            _lastSpawnPoints.AddRange(spawns);

            if (spawns.Count == 0)
            {
                Debug.LogWarning("CavesModule: found no start points (no landscape colliders, separation too large, or volume too small). " +
                                 "Make sure the landscape is generated first.", this);
                return;
            }

            List<LandscapeDeformOperation> baked = new List<LandscapeDeformOperation>(spawns.Count * 64);
            // One digger is reused for every cave, and each Dig call appends straight into baked
            // through the Add method group, so operations stay in dig order.
            CaveDigger digger = new CaveDigger();
            for (int i = 0; i < spawns.Count; i++)
            {
                // The int overload of Random.Range excludes its maximum, so the index runs from 0
                // to Count - 1 and every recipe is equally likely.
                CaveDigConfig config = _selectableConfigs[UnityEngine.Random.Range(0, _selectableConfigs.Count)];
                if (config == null)
                {
                    continue;
                }

                // The preset says where the start sits relative to the surface hit: below it
                // or above it by its start offset.
                Vector3 entrance = spawns[i];
                // Example: an entrance at y 10 and a startOffset of 4 give a start at y 6 for
                // BelowSurface and at y 14 for any other placement.
                Vector3 start = config.startPlacement == CaveStartPlacement.BelowSurface
                    ? entrance - Vector3.up * config.startOffset
                    : entrance + Vector3.up * config.startOffset;
                float heading = UnityEngine.Random.Range(-180f, 180f);
                digger.Dig(config, baked.Add, start, heading, constraints);
                if (verboseLogs)
                {
                    Debug.Log(string.Format("CavesModule: digger {0}/{1} '{2}' emitted {3} ops.", i + 1, spawns.Count, config.label, digger.EmittedOpCount), this);
                }
            }

            // The stored list is replaced only after every cave has been dug, so this method never
            // leaves old and new caves mixed.
            bakedCaves.Clear();
            bakedCaves.AddRange(baked);
            // Collects these caves plus any island edits, then rebuilds once more so the tunnels
            // appear.
            LandscapeBakedEdits.ApplyToDeformer(landscape);
            landscape.GenerateLandscape();

            if (verboseLogs)
            {
                Debug.Log(string.Format("CavesModule: generated {0} operations across {1} caves.", bakedCaves.Count, spawns.Count), this);
            }
        }
        public void ClearCaves()
        {
            bakedCaves.Clear();
            ProceduralWorldGenerator landscape = Landscape;
            if (landscape == null)
            {
                return;
            }

            // Island edits are still collected, so only the caves disappear from the rebuilt
            // world.
            LandscapeBakedEdits.ApplyToDeformer(landscape);
            landscape.GenerateLandscape();
        }
        public void ReapplyCaves()
        {
            ProceduralWorldGenerator landscape = Landscape;
            if (landscape == null)
            {
                return;
            }

            // Pushes the stored list again without digging, so the same caves return after the
            // deformer's operations were replaced, for example by an early return in
            // GenerateCaves.
            LandscapeBakedEdits.ApplyToDeformer(landscape);
            landscape.GenerateLandscape();
        }

        void BuildSelectableConfigs()
        {
            // Rebuilt from scratch on every Generate, so edits to caveConfigs or
            // includeBuildConfigs take effect on the next run.
            _selectableConfigs.Clear();
            if (caveConfigs == null)
            {
                return;
            }

            for (int i = 0; i < caveConfigs.Count; i++)
            {
                CaveDigConfig candidate = caveConfigs[i];
                if (candidate == null || candidate.excludeFromGeneration)
                {
                    continue;
                }

                // Build-mode recipes are kept only when includeBuildConfigs is on; every other
                // mode always passes this check.
                if (!includeBuildConfigs && candidate.mode == CaveDigMode.Build)
                {
                    continue;
                }

                _selectableConfigs.Add(candidate);
            }
        }
        CaveDigConstraints BuildConstraints(MarchingCubesMeshGenerator gen, SurfaceHeightField surfaceField, float topY, float maxRayDist)
        {
            CaveDigConstraints constraints = new CaveDigConstraints
            {
                surfaceField = surfaceField,
                terrainMask = terrainRaycastMask,
                surfaceRayTopY = topY,
                surfaceRayMaxDist = maxRayDist
            };

            // Vertical band of the volume, inset by a bit so tunnels do not carve right on
            // top of the bottom collider's edge.
            Vector3 center = transform.position;
            float halfHeight = gen.NumChunks.y * gen.BoundsSize * 0.5f;
            // Example: NumChunks.y 4, BoundsSize 10 and the object at y 0 give halfHeight 20, an
            // inset of min(10, 10) = 10 and a band from -10 to 10; with one chunk layer the inset
            // shrinks to a quarter of the height, 2.5, giving -2.5 to 2.5.
            float inset = Mathf.Min(gen.BoundsSize, halfHeight * 0.5f);
            constraints.minEmitY = center.y - halfHeight + inset;
            constraints.maxEmitY = center.y + halfHeight - inset;

            return constraints;
        }
        /// <summary>
        /// Surface height of the world over an XZ grid, sampled after the baked caves were
        /// cleared from the world. The grid extent is <c>minXZ</c>..<c>minXZ + spacing *
        /// (samplesX - 1)</c>; cells without a surface hit hold NaN. Returns null when the
        /// spacing is 0.
        /// </summary>
        SurfaceHeightField BuildSurfaceField(Vector2 minXZ, Vector2 maxXZ, float topY, float maxRayDist)
        {
            if (surfaceFieldSpacing <= 0f)
            {
                return null;
            }

            // Spacings below 0.25 are raised to 0.25 to cap the number of rays.
            float spacing = Mathf.Max(surfaceFieldSpacing, 0.25f);
            // Example: a 100 m wide rect with spacing 3 gives CeilToInt(33.3) + 1 = 35 samples,
            // the last at 102 m, so the grid always reaches or slightly passes maxXZ; each axis
            // gets at least 2 samples.
            int samplesX = Mathf.Max(2, Mathf.CeilToInt((maxXZ.x - minXZ.x) / spacing) + 1);
            int samplesZ = Mathf.Max(2, Mathf.CeilToInt((maxXZ.y - minXZ.y) / spacing) + 1);
            float[] heights = new float[samplesX * samplesZ];

            int mask = terrainRaycastMask.value == 0 ? Physics.AllLayers : terrainRaycastMask.value;
            for (int z = 0; z < samplesZ; z++)
            {
                float worldZ = minXZ.y + z * spacing;
                for (int x = 0; x < samplesX; x++)
                {
                    float worldX = minXZ.x + x * spacing;
                    heights[z * samplesX + x] = RaycastSurfaceY(worldX, worldZ, topY, maxRayDist, mask);
                }
            }

            return new SurfaceHeightField(minXZ.x, minXZ.y, spacing, samplesX, samplesZ, heights);
        }
        /// <summary>
        /// Returns the y of the nearest chunk hit below topY, or NaN when the ray finds no chunk
        /// collider.
        /// </summary>
        float RaycastSurfaceY(float x, float z, float topY, float maxRayDist, int mask)
        {
            RaycastHit hit;
            if (!LandscapeScatter.TryRaycastChunkSurface(x, z, topY, maxRayDist, mask, _surfaceFieldHits, out hit))
            {
                return float.NaN;
            }

            return hit.point.y;
        }

        /// <summary>
        /// Zero makes GenerateCaves clear instead of dig; fewer caves are made when the scatter
        /// runs out of attempts.
        /// </summary>
        [Tooltip("How many caves to dig each time you press Generate Caves.\nHigher = more tunnels riddling the terrain.\n0 = no caves.")]
        [Min(0)]
        public int totalCaves = 16;
        /// <summary>
        /// Compared in XZ only and as a squared distance; 0 turns the check off.
        /// </summary>
        [Tooltip("Minimum gap between where caves start, in metres.\nHigher = caves spread out across the map.\nLower = caves can cluster together (and may merge).")]
        [Min(0f)]
        public float minSeparation = 12f;
        /// <summary>
        /// When twice the margin leaves no room on an axis, the scatter ignores the margin and uses
        /// the whole rect.
        /// </summary>
        [Tooltip("Keep cave entrances this far from the edges of the world, in metres.\nHigher = caves stay toward the centre.\nLower = caves can start near the borders.")]
        [Min(0f)]
        public float edgeMargin = 6f;
        [Tooltip("The set of cave 'recipes' to choose from — each cave picks one at random. " +
                 "Defaults: standard, wide and hall tunnels. Add your own for more variety.")]
        public List<CaveDigConfig> caveConfigs = CaveDigConfig.DefaultPresetList();
        /// <summary>
        /// Added once to the ray start above the volume top and twice to the ray length, so the ray
        /// still reaches below the bottom.
        /// </summary>
        [Tooltip("How far above the world the downward surface scan starts, in metres. " +
                 "Raise it only if a very tall landscape isn't being detected.")]
        [Min(1f)]
        public float raycastTopMargin = 50f;
        [Tooltip("Spacing of the surface height map that keeps caves tucked under the ground, in metres.\n" +
                 "Lower = follows slopes more accurately, but slower to build.\n" +
                 "Higher = faster but rougher.\n" +
                 "0 = skip the map and scan live (least accurate).")]
        [Min(0f)]
        public float surfaceFieldSpacing = 3f;
        /// <summary>
        /// Serialized but hidden, so the dug operations are saved with the scene; only
        /// GenerateCaves and ClearCaves change it.
        /// </summary>
        [SerializeField, HideInInspector]
        List<LandscapeDeformOperation> bakedCaves = new List<LandscapeDeformOperation>();

        readonly List<Vector3> _lastSpawnPoints = new List<Vector3>();

        readonly List<CaveDigConfig> _selectableConfigs = new List<CaveDigConfig>();
        /// <summary>
        /// Holds 16 entries; any further hits on one ray are not returned by RaycastNonAlloc.
        /// </summary>
        readonly RaycastHit[] _surfaceFieldHits = new RaycastHit[16];

        [Tooltip("Draw the last cave start points in the Scene view while this object is selected.")]
        public bool drawDebugGizmos = true;
    }
}
