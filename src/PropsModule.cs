using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands {
    /// <summary>Scatters prefab props (trees, rocks, bushes, ...) across the landscape's top surface.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ProceduralWorldGenerator))]
    [AddComponentMenu("BelnoDor/Ultimate Procedural Underwater And Islands/[VELDATIX] Props Module")]
    public sealed class PropsModule : MonoBehaviour {
        private const string PropsRootName = "Props";

        [Tooltip("The kinds of props to scatter. Add one group per type (trees, rocks, bushes...), each with its own prefabs, count, spacing and size.")]
        public List<PropGroup> groups = new List<PropGroup> { new PropGroup() };

        [Tooltip("The random fingerprint of the prop layout.\nAny non-zero value = the same layout every time (repeatable).\n0 = a fresh layout on every Generate.")]
        public int randomSeed = 187;

        [Tooltip("Keep props this far from the edges of the world, in metres.\nHigher = props stay toward the centre.\nLower = props can reach the borders.")]
        [Min(0f)] public float edgeMargin = 3f;

        [Tooltip("Which physics layers count as the terrain surface. Leave as Nothing to use every layer (automatically filtered to the landscape chunks).")]
        public LayerMask terrainRaycastMask = ~0;

        [Tooltip("How far above the world the downward surface scan starts, in metres. Raise it only if a very tall landscape isn't being detected.")]
        [Min(1f)] public float raycastTopMargin = 50f;

        [Tooltip("Where spawned props are parented. Leave empty to use a \"Props\" child of this object.")]
        public Transform propsRootOverride;

        private readonly RaycastHit[] _raycastScratch = new RaycastHit[16];

        public ProceduralWorldGenerator Landscape { get { return GetComponent<ProceduralWorldGenerator>(); } }

        /// <summary>How many props are currently placed.</summary>
        public int PropCount {
            get {
                Transform root = FindPropsRoot();
                return root != null ? root.childCount : 0;
            }
        }

        private void Reset() {
            if (groups == null || groups.Count == 0) groups = new List<PropGroup> { new PropGroup() };
        }

        /// <summary>Reads the landscape bounds and scatters the configured props on its surface.</summary>
        public void GenerateProps() {
            ProceduralWorldGenerator landscape = Landscape;
            MarchingCubesMeshGenerator generator = landscape != null ? landscape.MeshGenerator : null;
            if (landscape == null || generator == null) {
                Debug.LogError("PropsModule: needs a Procedural World Generator with a mesh generator.", this);
                return;
            }
            if (!generator.IsGenerated) {
                Debug.LogWarning("PropsModule: generate the landscape first (no chunks found).", this);
                return;
            }
            if (groups == null || groups.Count == 0) {
                Debug.LogWarning("PropsModule: no prop groups configured.", this);
                return;
            }
            if (!LandscapeScatter.TryGetMapRect(generator, transform.position, raycastTopMargin, out Vector2 mapMin, out Vector2 mapMax, out float topY, out float maxRayDist)) {
                Debug.LogError("PropsModule: could not read the landscape volume bounds.", this);
                return;
            }

            // Transforms changed this frame must be visible to the downward raycasts below.
            Physics.SyncTransforms();

            Transform root = GetOrCreatePropsRoot();
            ClearPropsUnder(root);
            System.Random rng = MakeRng();
            List<Vector2> placed = new List<Vector2>(256);

            // Keep the placement area away from the very edge so props don't straddle the world border.
            float minX = mapMin.x + edgeMargin;
            float maxX = mapMax.x - edgeMargin;
            float minZ = mapMin.y + edgeMargin;
            float maxZ = mapMax.y - edgeMargin;
            if (minX >= maxX || minZ >= maxZ) { minX = mapMin.x; maxX = mapMax.x; minZ = mapMin.y; maxZ = mapMax.y; }

            for (int i = 0; i < groups.Count; i++) {
                PlaceGroup(groups[i], root, rng, placed, minX, maxX, minZ, maxZ, topY, maxRayDist);
            }
        }

        /// <summary>Removes every spawned prop.</summary>
        public void ClearProps() {
            Transform root = FindPropsRoot();
            if (root != null) ClearPropsUnder(root);
        }

        // Tries up to count*40+200 random spots, rejecting ones outside the placement zone/steep slopes/crowded spots, until count props are placed.
        private void PlaceGroup(PropGroup group, Transform root, System.Random rng, List<Vector2> placed, float minX, float maxX, float minZ, float maxZ, float topY, float maxRayDist) {
            if (group == null || group.prefabs == null || group.prefabs.Count == 0 || group.count <= 0) return;
            float spacing = Mathf.Max(0f, group.minSpacing);
            int placedCount = 0;
            int attempts = group.count * 40 + 200;
            for (int a = 0; placedCount < group.count && a < attempts; a++) {
                float x = (float)(minX + rng.NextDouble() * (maxX - minX));
                float z = (float)(minZ + rng.NextDouble() * (maxZ - minZ));
                Vector2 xz = new Vector2(x, z);
                if (spacing > 0f && !IsFree(xz, placed, spacing)) continue;

                RaycastHit centerHit;
                if (!LandscapeScatter.TryRaycastChunkSurface(x, z, topY, maxRayDist, LandscapeScatter.ResolveMask(terrainRaycastMask), _raycastScratch, out centerHit)) continue;
                if (!PassesWaterZone(group.placementZone, centerHit.point)) continue;

                bool forceUpright = false;
                if (group.flatGroundOnly) {
                    if (!IsSpotFlat(group, x, z, topY, maxRayDist, centerHit)) continue;
                    forceUpright = true;
                } else if (centerHit.normal.y < group.minSurfaceNormalY) {
                    continue;
                }

                GameObject prefab = group.prefabs[rng.Next(group.prefabs.Count)];
                if (prefab == null) continue;
                float scale = SampleScale(rng, group.scaleMin, group.scaleMax);
                Quaternion rotation = BuildRotation(group, centerHit.normal, rng, forceUpright);

                InstantiateProp(prefab, centerHit.point, rotation, scale, root, group);
                placed.Add(xz);
                placedCount++;
            }
        }

        private static bool PassesWaterZone(PropPlacementZone zone, Vector3 point) {
            if (zone == PropPlacementZone.Anywhere) return true;
            float waterY;
            bool hasWater = WaterModule.TryGetSurfaceYAt(point, out waterY);
            if (zone == PropPlacementZone.Underwater) return hasWater && point.y < waterY - WaterlineMargin;
            return !hasWater || point.y > waterY + WaterlineMargin;
        }

        private const float WaterlineMargin = 0.1f;

        private static readonly Vector2[] FlatProbeDirections = {
            new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f),
            new Vector2(0.7071f, 0.7071f), new Vector2(-0.7071f, 0.7071f), new Vector2(0.7071f, -0.7071f), new Vector2(-0.7071f, -0.7071f),
        };

        private static Quaternion BuildRotation(PropGroup group, Vector3 normal, System.Random rng, bool forceUpright) {
            Quaternion yaw = group.randomYRotation ? Quaternion.Euler(0f, (float)(rng.NextDouble() * 360.0), 0f) : Quaternion.identity;
            if (!forceUpright && group.alignToSurfaceNormal) return Quaternion.FromToRotation(Vector3.up, normal.normalized) * yaw;
            return yaw;
        }

        // Probes a few nearby surface points: the spot only counts as flat if every probe hits within the allowed height difference.
        private bool IsSpotFlat(PropGroup group, float x, float z, float topY, float maxRayDist, RaycastHit center) {
            float radius = Mathf.Max(0.05f, group.flatCheckRadius);
            float maxDiff = Mathf.Max(0f, group.flatMaxHeightDiff);
            float lowest = center.point.y;
            float highest = center.point.y;

            for (int i = 0; i < FlatProbeDirections.Length; i++) {
                Vector2 dir = FlatProbeDirections[i];
                RaycastHit sample;
                if (!LandscapeScatter.TryRaycastChunkSurface(x + dir.x * radius, z + dir.y * radius, topY, maxRayDist, LandscapeScatter.ResolveMask(terrainRaycastMask), _raycastScratch, out sample)) return false;
                lowest = Mathf.Min(lowest, sample.point.y);
                highest = Mathf.Max(highest, sample.point.y);
                if (highest - lowest > maxDiff) return false;
            }
            return true;
        }

        private static float SampleScale(System.Random rng, float min, float max) {
            float low = Mathf.Min(min, max);
            float high = Mathf.Max(min, max);
            return (float)(low + rng.NextDouble() * (high - low));
        }

        // Rejection test: reject if the candidate is within minDist of any previously placed prop (squared to avoid a sqrt per check).
        private static bool IsFree(Vector2 xz, List<Vector2> occupied, float minDist) {
            float minDistSq = minDist * minDist;
            for (int i = 0; i < occupied.Count; i++) {
                if ((occupied[i] - xz).sqrMagnitude < minDistSq) return false;
            }
            return true;
        }

        private System.Random MakeRng() {
            return new System.Random(randomSeed != 0 ? randomSeed : UnityEngine.Random.Range(1, int.MaxValue));
        }

        private Transform GetOrCreatePropsRoot() {
            if (propsRootOverride != null) return propsRootOverride;
            Transform existing = transform.Find(PropsRootName);
            if (existing != null) return existing;
            GameObject rootObject = new GameObject(PropsRootName);
            rootObject.transform.SetParent(transform, false);
            return rootObject.transform;
        }

        private Transform FindPropsRoot() {
            if (propsRootOverride != null) return propsRootOverride;
            return transform.Find(PropsRootName);
        }

        private void ClearPropsUnder(Transform root) {
            if (root == null) return;
            // Destroy is refused outside play mode, so editor generation destroys at once.
            for (int i = root.childCount - 1; i >= 0; i--) {
                if (Application.isPlaying) Destroy(root.GetChild(i).gameObject);
                else DestroyImmediate(root.GetChild(i).gameObject);
            }
        }

        private void InstantiateProp(GameObject prefab, Vector3 position, Quaternion rotation, float scale, Transform parent, PropGroup group) {
            GameObject instance = Instantiate(prefab, position, rotation, parent);
            instance.transform.localScale = Vector3.one * scale;
            SnapBaseToGround(instance, position.y, group);
        }

        // Lifts the prop so its visual base (not its pivot) sits on the spawn height, lowered by the group's ground sink, independent of the prefab's pivot placement.
        private static void SnapBaseToGround(GameObject instance, float groundY, PropGroup group) {
            if (group == null || !group.snapBaseToGround) return;
            Bounds bounds;
            if (!TryGetVisualWorldBounds(instance, out bounds)) return;
            float lift = groundY - bounds.min.y - Mathf.Max(0f, group.groundSink);
            instance.transform.position += new Vector3(0f, lift, 0f);
        }

        private static bool TryGetVisualWorldBounds(GameObject instance, out Bounds bounds) {
            bounds = default;
            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
            bool found = false;
            for (int i = 0; i < renderers.Length; i++) {
                Renderer renderer = renderers[i];
                if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer)) continue;
                if (!found) { bounds = renderer.bounds; found = true; }
                else { bounds.Encapsulate(renderer.bounds); }
            }
            return found;
        }
    }

    /// <summary>Default prop groups using the bundled underwater prefabs.</summary>
    public static class PropsSpawnPresets {
        // The demo's bundled prefab folder. Adjust (or replace the assets) to use your own props.
        private const string PropsPrefabFolder = "Assets/BelnoDor/Ultimate Procedural Underwater And Islands/Prefabs/UnderwaterProps";

        /// <summary>
        /// Every listed prefab spawned the same way, with a wide spacing so props don't
        /// crowd together.
        /// </summary>
        public static List<PropGroup> DefaultGroups() {
            return new List<PropGroup> {
                new PropGroup {
                    name = "props",
                    // Allowed both above and below the waterline.
                    placementZone = PropPlacementZone.Anywhere,
                    prefabs = LoadPrefabs(
                        "blue crystal cluster", "blue rock", "coral", "low-poly island 3d model",
                        "low-poly rock", "low-poly rock island", "orange coral", "orange star",
                        "purple coral", "purple coral_alt", "seaweed", "stylized coral",
                        "stylized rock", "stylized rock pillar", "stone pillar", "stone platform", "treasure chest"),
                    count = 150,
                    minSpacing = 3.0f,
                    minSurfaceNormalY = 0.8f,
                    flatGroundOnly = true,
                    flatCheckRadius = 1.0f,
                    flatMaxHeightDiff = 0.4f,
                    scaleMin = 3.0f,
                    scaleMax = 7.0f,
                    alignToSurfaceNormal = true,
                    randomYRotation = true,
                    snapBaseToGround = true,
                    groundSink = 0.0f
                }
            };
        }

        private static List<GameObject> LoadPrefabs(params string[] names) {
#if UNITY_EDITOR
            // Loaded from the project in the editor only; player builds get an empty list.
            List<GameObject> list = new List<GameObject>(names.Length);
            for (int i = 0; i < names.Length; i++) {
                GameObject prefab = UnityEditor.AssetDatabase.LoadAssetAtPath<GameObject>(PropsPrefabFolder + "/" + names[i] + ".prefab");
                if (prefab != null) list.Add(prefab);
            }
            return list;
#else
            return new List<GameObject>(names.Length);
#endif
        }
    }
}
