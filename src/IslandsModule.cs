using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Stamps several small landmasses onto the shared terrain deformer. Add this to the
    /// same GameObject that already has ProceduralWorldGenerator and MarchingCubesMeshGenerator.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ProceduralWorldGenerator))]
    [AddComponentMenu("Example Studio/Ultimate Procedural Underwater And Islands/[ES] Islands Module")]
    public sealed class IslandsModule : MonoBehaviour
    {
        /// <summary>The random fingerprint of the island layout.
        /// Any non-zero value = the same islands every time.
        /// 0 = fresh layout on every Generate.</summary>
        [Tooltip("The random fingerprint of the island layout.\nAny non-zero value = the same islands every time.\n0 = fresh layout on every Generate.")]
        public int randomSeed;

        /// <summary>
        /// Island operations survive serialization here; they are pushed into the deformer through
        /// LandscapeBakedEdits.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<LandscapeDeformOperation> bakedIslands = new List<LandscapeDeformOperation>();

        /// <summary>How many islands to build each time you press Generate Islands.
        /// Higher = more landmass scattered across the map.
        /// 0 = no islands.</summary>
        [Tooltip("How many islands to build each time you press Generate Islands.\nHigher = more landmass scattered across the map.\n0 = no islands.")]
        [Min(0)] public int totalIslands = 5;

        /// <summary>Minimum gap between island centres, in metres.
        /// Higher = islands spread out.
        /// Lower = islands can cluster or merge.</summary>
        [Tooltip("Minimum gap between island centres, in metres.\nHigher = islands spread out.\nLower = islands can cluster or merge.")]
        [Min(0f)] public float minSeparation = 30f;

        /// <summary>Keep islands this far from the edges of the world, in metres.</summary>
        [Tooltip("Keep islands this far from the edges of the world, in metres.")]
        [Min(0f)] public float edgeMargin = 10f;

        /// <summary>Island recipes to choose from — each island picks one at random.
        /// Defaults include round, archipelago, harbor, atoll, plateau and peninsula shapes.</summary>
        [Tooltip("Island recipes to choose from — each island picks one at random. Defaults include round, archipelago, harbor, atoll, plateau and peninsula shapes.")]
        public List<IslandBuildConfig> islandConfigs = IslandBuildConfig.DefaultPresetList();

        /// <summary>Which physics layers count as the terrain surface. Leave as Nothing to use every layer (automatically filtered to the landscape chunks).</summary>
        [Tooltip("Which physics layers count as the terrain surface. Leave as Nothing to use every layer (automatically filtered to the landscape chunks).")]
        public LayerMask terrainRaycastMask;

        /// <summary>How far above the world the downward surface scan starts, in metres.</summary>
        [Tooltip("How far above the world the downward surface scan starts, in metres.")]
        [Min(1f)] public float raycastTopMargin = 50f;

        /// <summary>Print progress and per-island results to the Console.</summary>
        [Tooltip("Print progress and per-island results to the Console.")]
        public bool verboseLogs;

        /// <summary>Draw the last island spawn points in the Scene view while this object is selected.</summary>
        [Tooltip("Draw the last island spawn points in the Scene view while this object is selected.")]
        public bool drawDebugGizmos = true;

        /// <summary>
        /// Returns 0 instead of throwing when the serialized list is null.
        /// </summary>
        public int IslandOpCount => bakedIslands == null ? 0 : bakedIslands.Count;
        public IReadOnlyList<LandscapeDeformOperation> BakedIslands => bakedIslands;

        /// <summary>
        /// Kept only for the Scene-view gizmos; these points are not serialized.
        /// </summary>
        private readonly List<Vector3> _lastSpawnPoints = new List<Vector3>();
        private readonly List<IslandBuildConfig> _selectableConfigs = new List<IslandBuildConfig>();
        /// <summary>
        /// A reused hit buffer, so surface scans do not allocate on every Generate.
        /// </summary>
        private readonly RaycastHit[] _surfaceHits = new RaycastHit[16];

        /// <summary>
        /// Calls GetComponent on every access; callers cache it in a local.
        /// </summary>
        public ProceduralWorldGenerator Landscape => GetComponent<ProceduralWorldGenerator>();

        private void Reset()
        {
            if (islandConfigs == null || islandConfigs.Count == 0)
                islandConfigs = IslandBuildConfig.DefaultPresetList();
        }

        private void Awake()
        {
            // Edit-mode generation applies its own edits, so this runs only in play mode.
            if (!Application.isPlaying)
                return;

            LandscapeBakedEdits.ApplyToDeformer(Landscape, false);
        }

        /// <summary>
        /// Places several small landmasses and rebuilds the surface. Previous islands are replaced,
        /// so you can press Generate repeatedly for new layouts. Needs an existing landscape surface to sit on.
        /// </summary>
        public void GenerateIslands()
        {
            var landscape = Landscape;
            MarchingCubesMeshGenerator generator = landscape != null ? landscape.MeshGenerator : null;
            if (landscape == null || generator == null)
            {
                Debug.LogError("IslandsModule: needs a Procedural World Generator with a mesh generator.", this);
                return;
            }

            if (islandConfigs == null || islandConfigs.Count == 0)
            {
                Debug.LogError("IslandsModule: the island config list is empty.", this);
                return;
            }

            if (totalIslands <= 0)
            {
                ClearIslands();
                return;
            }

            BuildSelectableConfigs();
            if (_selectableConfigs.Count == 0)
            {
                Debug.LogWarning("IslandsModule: no usable configs after filtering. Nothing generated.", this);
                return;
            }

            // A seed of 0 leaves the global random state alone, giving a new layout each time.
            // This also reseeds UnityEngine.Random for other code.
            if (randomSeed != 0)
                UnityEngine.Random.InitState(randomSeed);
            // Clears the baked operations and regenerates so spawn raycasts hit the bare seabed,
            // not the previous islands.
            landscape.Deformer.SetBakedOperations(null, false);
            landscape.GenerateLandscape();
            // Makes the freshly rebuilt chunk colliders visible to the raycasts below within the
            // same frame.
            Physics.SyncTransforms();

            if (!LandscapeScatter.TryGetMapRect(
                    generator,
                    transform.position,
                    raycastTopMargin,
                    out Vector2 mapMin,
                    out Vector2 mapMax,
                    out float topY,
                    out float maxRayDist))
            {
                Debug.LogError("IslandsModule: could not read the landscape volume bounds.", this);
                return;
            }

            List<Vector3> centers = LandscapeScatter.ComputeSpawnPoints(
                mapMin,
                mapMax,
                topY,
                maxRayDist,
                totalIslands,
                edgeMargin,
                minSeparation,
                LandscapeScatter.ResolveMask(terrainRaycastMask),
                _surfaceHits);

            // Updated before the empty check, so gizmos show even an empty result.
            _lastSpawnPoints.Clear();
            _lastSpawnPoints.AddRange(centers);

            // Returns before touching bakedIslands, so a failed placement keeps the previous
            // islands stored but not applied.
            if (centers.Count == 0)
            {
                Debug.LogWarning("IslandsModule: found no spawn points. Generate the landscape first or reduce min separation / edge margin.", this);
                return;
            }

            // Pre-sized for about 128 operations per island to limit list growth.
            var merged = new List<LandscapeDeformOperation>(centers.Count * 128);
            var builder = new IslandBuilder();

            for (int i = 0; i < centers.Count; i++)
            {
                IslandBuildConfig cfg = _selectableConfigs[UnityEngine.Random.Range(0, _selectableConfigs.Count)];
                // The list was already filtered for nulls, so this check is only defensive.
                if (cfg == null)
                    continue;

                float yaw = UnityEngine.Random.Range(-180f, 180f);
                builder.Build(cfg, centers[i], yaw, merged.Add);

                if (verboseLogs)
                    Debug.Log($"IslandsModule: island {i + 1}/{centers.Count} '{cfg.label}' emitted {builder.EmittedOpCount} ops.", this);
            }

            // Replaced only after every island is built, so the stored list never holds half a
            // layout.
            bakedIslands.Clear();
            bakedIslands.AddRange(merged);

            // Pushes the new operations into the deformer before rebuilding the mesh; swapping the
            // order would mesh stale data.
            LandscapeBakedEdits.ApplyToDeformer(landscape, false);
            landscape.GenerateLandscape();

            if (verboseLogs)
                Debug.Log($"IslandsModule: generated {bakedIslands.Count} operations across {centers.Count} islands.", this);
        }

        /// <summary>
        /// Empties the stored operations even when no landscape exists; the terrain is rebuilt only
        /// when one is present.
        /// </summary>
        public void ClearIslands()
        {
            bakedIslands.Clear();
            var landscape = Landscape;
            if (landscape == null)
                return;

            LandscapeBakedEdits.ApplyToDeformer(landscape, false);
            landscape.GenerateLandscape();
        }

        /// <summary>
        /// Only non-null configs not excluded from generation can be picked.
        /// </summary>
        private void BuildSelectableConfigs()
        {
            _selectableConfigs.Clear();
            if (islandConfigs == null)
                return;

            for (int i = 0; i < islandConfigs.Count; i++)
            {
                IslandBuildConfig cfg = islandConfigs[i];
                if (cfg != null && !cfg.excludeFromGeneration)
                    _selectableConfigs.Add(cfg);
            }
        }
    }
}
