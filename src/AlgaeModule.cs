/*
 * Scatters seaweed tufts over marching-cubes terrain chunks on the GPU and draws them every frame
 * with procedural instancing. For each chunk, a rebuild uploads the chunk mesh into pooled vertex
 * and index buffers and runs the Scatter compute kernel into a per-chunk matrix buffer. The result
 * is staged as a ChunkDraw in _building before it replaces the live _draws list. Full rebuilds
 * follow the mesh generator's MeshReady event. After a dig, carve spheres are collected from the
 * landscape deformer, and the CullDigSpheres kernel runs only over chunks inside the accumulated
 * dig bounds. LateUpdate draws each live chunk with one shared crossed-ribbon blade mesh, trimming
 * instance counts by camera distance and skipping chunks outside the frustum.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// GPU-scattered seaweed tufts covering the terrain chunks. Tuft height/width vary per instance, placement can be
    /// gathered into patches and clumps, blades are cleared out of digs and caves, optional height masking for peaks,
    /// and distance/frustum LOD keeps drawing cheap.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ProceduralWorldGenerator))]
    [AddComponentMenu("BelnoDor/Ultimate Procedural Underwater And Islands/[FPS] Algae Module")]
    public sealed class AlgaeModule : MonoBehaviour
    {
        /// <summary>
        /// Thread-group width used to size every dispatch. Group counts are ceil(instances / 64),
        /// so the default 520 instances give 9 groups (576 threads). OnValidate keeps
        /// instancesPerChunk at no fewer than 64.
        /// </summary>
        private const int ScatterGroupSize = 64;

        /// <summary>
        /// Property IDs are hashed once. The strings must match the property names in the compute
        /// shader and in the seaweed material for the values to reach them.
        /// </summary>
        private static readonly int VerticesId = Shader.PropertyToID("_Vertices");
        private static readonly int TriangleIndicesId = Shader.PropertyToID("_TriangleIndices");
        private static readonly int TriangleCountId = Shader.PropertyToID("_TriangleCount");
        private static readonly int InstanceCountId = Shader.PropertyToID("_InstanceCount");
        private static readonly int ScatterSeedId = Shader.PropertyToID("_ScatterSeed");
        private static readonly int MinNormalYId = Shader.PropertyToID("_MinNormalY");
        private static readonly int MaxSlopeAttemptsId = Shader.PropertyToID("_MaxSlopeAttempts");
        private static readonly int WidthJitterId = Shader.PropertyToID("_WidthJitter");
        private static readonly int HeightJitterId = Shader.PropertyToID("_HeightJitter");
        private static readonly int HeightMinMultId = Shader.PropertyToID("_HeightMinMult");
        private static readonly int HeightMaxMultId = Shader.PropertyToID("_HeightMaxMult");
        private static readonly int WidthMinMultId = Shader.PropertyToID("_WidthMinMult");
        private static readonly int WidthMaxMultId = Shader.PropertyToID("_WidthMaxMult");
        private static readonly int BendVariationId = Shader.PropertyToID("_BendVariation");
        private static readonly int BaseWidthId = Shader.PropertyToID("_BaseWidth");
        private static readonly int BaseHeightId = Shader.PropertyToID("_BaseHeight");
        private static readonly int SurfaceBiasId = Shader.PropertyToID("_SurfaceBias");
        private static readonly int EmbedAlongNormalId = Shader.PropertyToID("_EmbedAlongNormal");
        private static readonly int EmbedJitterId = Shader.PropertyToID("_EmbedJitter");
        private static readonly int SinkWorldYId = Shader.PropertyToID("_SinkWorldY");
        private static readonly int SinkWorldYJitterId = Shader.PropertyToID("_SinkWorldYJitter");
        private static readonly int ForceSinkAlongNormalId = Shader.PropertyToID("_ForceSinkAlongNormal");
        private static readonly int LocalToWorldId = Shader.PropertyToID("_LocalToWorld");
        private static readonly int WorldToLocalId = Shader.PropertyToID("_WorldToLocal");
        private static readonly int UsePatchMaskId = Shader.PropertyToID("_UsePatchMask");
        private static readonly int PatchWorldScaleId = Shader.PropertyToID("_PatchWorldScale");
        private static readonly int PatchCutoffId = Shader.PropertyToID("_PatchCutoff");
        private static readonly int PatchSoftnessId = Shader.PropertyToID("_PatchSoftness");
        private static readonly int PatchSeedOffXId = Shader.PropertyToID("_PatchSeedOffX");
        private static readonly int PatchSeedOffZId = Shader.PropertyToID("_PatchSeedOffZ");
        private static readonly int UseClumpsId = Shader.PropertyToID("_UseClumps");
        private static readonly int ClumpScaleId = Shader.PropertyToID("_ClumpScale");
        private static readonly int ClumpRadiusId = Shader.PropertyToID("_ClumpRadius");
        private static readonly int ClumpStrengthId = Shader.PropertyToID("_ClumpStrength");
        private static readonly int ClumpJitterId = Shader.PropertyToID("_ClumpJitter");
        private static readonly int UseHeightMaskId = Shader.PropertyToID("_UseHeightMask");
        private static readonly int TerrainMinYId = Shader.PropertyToID("_TerrainMinY");
        private static readonly int TerrainYRangeId = Shader.PropertyToID("_TerrainYRange");
        private static readonly int GrassHeightEnd01Id = Shader.PropertyToID("_GrassHeightEnd01");
        private static readonly int GrassHeightFade01Id = Shader.PropertyToID("_GrassHeightFade01");
        /// <summary>
        /// _Matrices is bound on both kernels: Scatter is dispatched with it when a chunk is built,
        /// and CullDigSpheres is later dispatched over the same buffer. _InstanceMatrices is the
        /// name under which each per-chunk material receives that buffer for drawing.
        /// </summary>
        private static readonly int MatricesId = Shader.PropertyToID("_Matrices");
        private static readonly int InstanceMatricesId = Shader.PropertyToID("_InstanceMatrices");
        /// <summary>
        /// Each dig sphere is one float4 (centre xyz, radius w), matching the 16-byte stride of the
        /// buffers built in BindDigSpheresForChunk.
        /// </summary>
        private static readonly int DigSpheresId = Shader.PropertyToID("_DigSpheres");
        private static readonly int DigSphereCountId = Shader.PropertyToID("_DigSphereCount");

        /// <summary>
        /// OnValidate raises this to at least ScatterGroupSize, and BuildChunkGrass caps it at
        /// 4194240 per chunk. Every instance costs one 64-byte matrix on the GPU.
        /// </summary>
        [Tooltip("How many seaweed strands per terrain chunk.\nHigher = denser underwater beds (heavier on the GPU).\nLower = sparser coverage, better performance.")]
        [SerializeField] private int instancesPerChunk = 520;
        [Tooltip("The terrain whose surface gets seaweed. Filled in automatically from this object.")]
        [SerializeField] private MarchingCubesMeshGenerator meshGenerator;
        [Tooltip("Optional: only grow seaweed on chunks under this transform. Leave empty to cover the whole landscape.")]
        [SerializeField] private Transform restrictGrassToSubtree;
        [Tooltip("The GPU compute shader that scatters seaweed. Wired automatically; use Repair References if it is missing.")]
        [SerializeField] private ComputeShader scatterCompute;
        [Tooltip("Shader used to build a seaweed material when no Seaweed Material is assigned below.")]
        [SerializeField] private Shader grassShader;
        [Tooltip("Optional ready-made seaweed material. Leave empty to auto-create one from the Seaweed Shader.")]
        [SerializeField] private Material grassMaterial;

        [Tooltip("Bush width at the base, in metres.\nHigher = wider scrub patches.\nLower = tighter tufts.")]
        [SerializeField] private float baseWidth = 0.24f;
        [Tooltip("Typical bush height, in metres.\nMost instances are short carpet algae; a few grow taller scrub.")]
        [SerializeField] private float baseHeight = 0.42f;
        /// <summary>
        /// OnValidate clamps the min and max multipliers against each other, so min never exceeds
        /// max for height or width. For example, a height min of 1.2 with a max of 1.0 becomes a
        /// min of 1.0.
        /// </summary>
        [Tooltip("Minimum height multiplier (× Base Height). Short carpet algae on the sand.")]
        [SerializeField, Range(0.15f, 1.5f)] private float heightMinMult = 0.28f;
        [Tooltip("Maximum height multiplier (× Base Height). Occasional taller scrub bushes.")]
        [SerializeField, Range(0.5f, 3.5f)] private float heightMaxMult = 1.65f;
        [Tooltip("Minimum width multiplier (× Base Width).")]
        [SerializeField, Range(0.2f, 1.5f)] private float widthMinMult = 0.55f;
        [Tooltip("Maximum width multiplier (× Base Width).")]
        [SerializeField, Range(0.5f, 2.5f)] private float widthMaxMult = 1.45f;
        [Tooltip("How much each bush leans/spreads away from straight up.\nLower = upright scrub; higher = flatter spreading mats.")]
        [SerializeField, Range(0f, 1.5f)] private float bendVariation = 0.55f;
        [Tooltip("Lift each blade slightly along the surface normal before grounding it, in metres. Usually 0.")]
        [SerializeField] private float surfaceBias = 0f;
        [Tooltip("Steepest ground seaweed will grow on (0-1).\nLower = seaweed on steeper underwater slopes and walls.\nHigher = mostly flat seabed.")]
        [SerializeField] private float minNormalY = 0.48f;
        [Tooltip("Extra random width variation on top of min/max multipliers (0-1).")]
        [SerializeField, Range(0f, 1f)] private float widthJitter = 0.42f;
        [Tooltip("Extra random height variation on top of min/max multipliers (0-1).")]
        [SerializeField, Range(0f, 1f)] private float heightJitter = 0.38f;
        /// <summary>
        /// Besides seeding each chunk's scatter (XORed with the chunk coordinate hash), the seed
        /// also sets the patch-noise offsets in BuildChunkGrass, so changing it moves the patches
        /// too.
        /// </summary>
        [Tooltip("The random fingerprint of the seaweed layout. Change it to reshuffle placement.")]
        [SerializeField] private uint scatterSeed = 4242u;
        [Tooltip("How hard the scatter retries to find a spot flat enough (per blade).\nHigher = fills slopes more completely, slightly slower.\nLower = faster, may leave gaps on rough ground.")]
        [SerializeField] private uint maxSlopeAttempts = 12u;
        [Tooltip("Push the blade root into the surface along the normal, in metres. The main cure for grass that looks like it floats over the faceted mesh.\nHigher = blades sit deeper (no floating).\nLower = blades sit higher (may float on seams).")]
        [SerializeField] private float embedAlongNormal = 0.068f;
        [Tooltip("Random per-blade variation of the embed depth, in metres. Adds subtle natural unevenness.")]
        [SerializeField] private float embedJitter = 0.018f;
        [Tooltip("Extra lowering of the blade base straight down (world Y), in metres. Another small anti-float nudge.")]
        [SerializeField] private float sinkWorldY = 0.038f;
        [Tooltip("Random per-blade variation of the downward sink, in metres.")]
        [SerializeField] private float sinkWorldYJitter = 0.012f;
        [Tooltip("Extra push of the blade root into the surface along the inverse normal, in metres. Raise only if grass still floats after Embed Along Normal.")]
        [SerializeField] private float forceSinkAlongNormal = 0f;
        /// <summary>
        /// Sets the blade mesh resolution. EnsureResources rebuilds the shared mesh whenever rows ×
        /// 2 × 3 no longer equals its vertex count.
        /// </summary>
        [Tooltip("Number of horizontal rows in each ribbon mesh; more rows = smoother underwater bend.\nHigher = nicer curved strands (a bit heavier).\nLower = cheaper, blockier ribbons.")]
        [SerializeField, Range(3, 12)] private int bladeRows = 6;

        [Tooltip("Gather seaweed into beds with bare sand between them.\nON: natural patchy underwater vegetation.\nOFF: even coverage everywhere.")]
        [SerializeField] private bool usePatchMask = true;
        [Tooltip("Size of the grassy/bare zones.\nLower = big, sweeping patches.\nHigher = small, frequent patches.")]
        [SerializeField] private float patchWorldScale = 0.028f;
        [Tooltip("How much bare sand there is between patches (0-1).\nHigher = more open sand like shallow reef flats.\nLower = almost continuous algae.")]
        [SerializeField, Range(0f, 0.95f)] private float patchCutoff = 0.38f;
        /// <summary>
        /// Sent unchanged to the scatter kernel as _PatchSoftness. The range attribute and
        /// OnValidate keep it between 0.02 and 0.35.
        /// </summary>
        [SerializeField, Range(0.02f, 0.35f)] private float patchSoftness = 0.22f;
        [Tooltip("Gather seaweed into tufts/beds with bare ground between them.\nON: clumpy kelp beds.\nOFF: evenly scattered strands.")]
        [SerializeField] private bool useClumps = true;
        [Tooltip("Spacing between seaweed beds, in metres.")]
        [SerializeField] private float clumpScale = 1.55f;
        /// <summary>
        /// OnValidate clamps this to between 0 and clumpScale, so the radius never exceeds the
        /// spacing value.
        /// </summary>
        [Tooltip("Size of each bush cluster, in metres.")]
        [SerializeField] private float clumpRadius = 0.48f;
        [Tooltip("How tightly blades pull into the tuft centre (0-1).\n1 = tight, distinct tufts.\n0 = effectively an even scatter.")]
        [SerializeField, Range(0f, 1f)] private float clumpStrength = 1f;
        [Tooltip("How randomly the tuft centres are offset from a grid (0-1).\n1 = naturally scattered tufts.\n0 = tufts on a perfect grid.")]
        [SerializeField, Range(0f, 1f)] private float clumpJitter = 0.72f;

        [Tooltip("Fade grass out toward the top of the world (bare peaks).\nON: snowy/rocky summits with no grass.\nOFF (recommended): grass everywhere it fits.\nCaution: with caves or a sealed volume the height range includes the bottom, so the surface can read as 'high' and lose its grass — leave this OFF in that case.")]
        [SerializeField] private bool useHeightMask;
        [Tooltip("Height at which grass starts disappearing, from 0 (valley floor) to 1 (peaks).\nHigher = grass climbs closer to the summits.\nLower = the bald zone starts lower down. Only used when Use Height Mask is on.")]
        [SerializeField, Range(0.15f, 1f)] private float grassMaxNormalizedHeight = 0.88f;
        [Tooltip("How gradually grass thins out below the height limit.\nHigher = a long, soft fade.\nLower = an abrupt grass line. Only used when Use Height Mask is on.")]
        [SerializeField, Range(0.02f, 0.45f)] private float grassHeightFadeNormalized = 0.18f;

        [Tooltip("Let grass cast shadows.\nON: richer look.\nOFF (default): much cheaper, recommended for dense grass.")]
        [SerializeField] private bool castShadows;
        [Tooltip("Let grass receive shadows from the world.\nON: grass darkens under shadows.\nOFF: grass is always lit.")]
        [SerializeField] private bool receiveShadows;

        [Tooltip("Clear grass out of holes the player digs (the shovel). Only blades inside the carved zone are removed; grass elsewhere stays put.\nON (recommended): no grass left hanging inside craters.\nOFF: grass stays where you dig.")]
        [SerializeField] private bool removeGrassInDigs = true;
        [Tooltip("Also clear grass out of generated caves, not just runtime digs.\nON: cave mouths and tunnels stay bare.\nOFF: only player digs clear grass.")]
        [SerializeField] private bool removeGrassInCaves = true;
        /// <summary>
        /// Used in two places. It is added to every carve sphere radius in AddCarves, and it is
        /// doubled before Bounds.Expand in BoundsOfNewDynamicOps so the dig bounds grow by this
        /// much on each side. Negative values count as 0.
        /// </summary>
        [Tooltip("Extra bare margin around each hole, in metres, so grass doesn't cling to the rim.\nHigher = a wider cleared ring.\nLower = grass grows right up to the edge.")]
        [SerializeField] private float digClearMargin = 0.35f;
        /// <summary>
        /// Spheres beyond this count are dropped per chunk in collection order, with runtime
        /// operations before baked caves. The effective cap is never below 8.
        /// </summary>
        [Tooltip("Safety cap on how many nearby holes affect one chunk's grass. Raise only if grass refuses to clear where there are a huge number of digs close together; lower keeps the scatter fast.")]
        [SerializeField, Range(8, 1024)] private int maxDigSpheresPerChunk = 256;

        [Tooltip("Rebuild grass automatically every time the terrain rebuilds.\nON (recommended): grass always matches the current terrain.\nOFF: you must press Rebuild Grass yourself.")]
        [SerializeField] private bool rebuildAfterMeshGenerator = true;
        [Tooltip("Rebuild the grass automatically whenever this component is enabled (e.g. on scene load).\nUsually not needed — the grass already rebuilds after the terrain does.")]
        [SerializeField] private bool rebuildOnEnable;
        [Tooltip("Spread the grass rebuild over several frames instead of all at once.\nON (recommended): no hitch when grass rebuilds.\nOFF: builds in a single frame (can stutter).")]
        [SerializeField] private bool incrementalRebuild = true;
        [Tooltip("How many grass chunks to build per frame during a spread-out rebuild.\nHigher = the field fills in faster, with bigger hitches.\nLower = smoother, but grass appears more gradually.")]
        [SerializeField, Range(1, 16)] private int rebuildChunksPerFrame = 2;
        [Tooltip("Which camera distance is measured from. Leave empty to use the main camera (or the Scene view while editing).")]
        [SerializeField] private Camera lodCamera;
        [Tooltip("While editing, measure distance from the Scene view camera you're actually looking through instead of the game camera.\nON (strongly recommended): only on-screen grass is drawn, so the editor stays fast.\nOFF: uses the game camera even in edit mode.")]
        [SerializeField] private bool useSceneViewCameraInEditor = true;
        [Tooltip("Thin out and stop drawing grass far from the camera.\nON (recommended): big performance win in large scenes.\nOFF: full-density grass at any distance.")]
        [SerializeField] private bool enableDistanceLod = true;
        /// <summary>
        /// OnValidate lifts a positive value below lodHalfDistance up to it, so 60 with a half
        /// distance of 75 becomes 75. In DrawAll, 0 maps to float.MaxValue.
        /// </summary>
        [Tooltip("Past this distance, a chunk's grass isn't drawn at all (metres).\nHigher = grass visible farther away (heavier).\n0 = never cull by distance.")]
        [SerializeField] private float maxDrawDistance = 140f;
        [Tooltip("Within this distance grass is drawn at full density (metres).\nHigher = full grass reaches farther.\nLower = thinning starts sooner.")]
        [SerializeField] private float lodFullDistance = 35f;
        /// <summary>
        /// OnValidate raises this to lodFullDistance when smaller. DrawAll draws all instances up
        /// to the full distance, half of them up to this distance, and lodFarDensity beyond it.
        /// </summary>
        [Tooltip("Within this distance grass drops to half density (metres). Must be ≥ Lod Full Distance.")]
        [SerializeField] private float lodHalfDistance = 75f;
        [Tooltip("Grass density in the far band, between Lod Half Distance and Max Draw Distance (0.05-1).\nHigher = denser distant grass.\nLower = sparser distant grass (faster).")]
        [SerializeField, Range(0.05f, 1f)] private float lodFarDensity = 0.4f;
        [Tooltip("Skip drawing grass on chunks that are off-screen.\nON (recommended): only visible grass costs anything.\nOFF: all grass is drawn even behind you.")]
        [SerializeField] private bool cullByFrustum = true;
        [Tooltip("Density to draw before any camera is found yet (0-1). A low value avoids a heavy first frame.")]
        [SerializeField, Range(0f, 1f)] private float fallbackDensityWhenNoCamera = 0.35f;

        /// <summary>
        /// _draws holds what DrawAll renders, and _building is the staging list a rebuild fills.
        /// Entries move to _draws through SwapInBuilt, or one at a time while the first build
        /// streams. Each list owns the buffers and materials of its entries.
        /// </summary>
        private readonly List<ChunkDraw> _draws = new List<ChunkDraw>();
        private readonly List<ChunkDraw> _building = new List<ChunkDraw>();
        /// <summary>
        /// Reused each frame by CalculateFrustumPlanes, so frustum culling allocates nothing.
        /// </summary>
        private readonly Plane[] _frustumPlanes = new Plane[6];
        /// <summary>
        /// Carve spheres as (centre x, y, z, padded radius w), gathered once for all chunks by
        /// CollectCarveSpheres. _chunkDigScratch is the per-chunk subset that
        /// BindDigSpheresForChunk refills.
        /// </summary>
        private readonly List<Vector4> _carveSpheres = new List<Vector4>();
        private readonly List<Vector4> _chunkDigScratch = new List<Vector4>();

        /// <summary>
        /// _mat is the template material cloned per chunk. _ownsMaterial is true only when _mat was
        /// created here from grassShader, and only then is it destroyed here.
        /// </summary>
        private Material _mat;
        private bool _ownsMaterial;
        private Mesh _bladeMesh;
        /// <summary>
        /// Kernel indices are looked up again on every EnsureResources call.
        /// </summary>
        private int _scatterKernel;
        private int _cullKernel;
        /// <summary>
        /// _subscribedGen is the generator whose MeshReady currently calls OnTerrainMeshReady.
        /// _rebuildRoutine is non-null only while an incremental rebuild coroutine runs, and dig
        /// updates wait while it is set.
        /// </summary>
        private MarchingCubesMeshGenerator _subscribedGen;
        private Coroutine _rebuildRoutine;
        private LandscapeDeformer _deformer;
        /// <summary>
        /// One-element buffer bound to _DigSpheres when a chunk has no nearby carves. It is created
        /// lazily and released only in OnDestroy.
        /// </summary>
        private ComputeBuffer _digDummy;
        /// <summary>
        /// _lastDynamicOpCount is the index in deformer.Operations of the first operation not yet
        /// turned into dig bounds. _pendingDigBounds is meaningful only while _pendingDigActive is
        /// true, and _nextWebGlDigGrassUpdate is an unscaled-time deadline for the WebGL throttle.
        /// </summary>
        private int _lastDynamicOpCount;
        private bool _pendingDigActive;
        private float _nextWebGlDigGrassUpdate;
        private Bounds _pendingDigBounds;
        /// <summary>
        /// True once a full rebuild ends with at least one live draw. It is reset on disable, so
        /// the next MeshReady triggers a full build.
        /// </summary>
        private bool _initialBuilt;

        /// <summary>
        /// Pooled upload buffers shared by every chunk's scatter. They only grow (see
        /// EnsureScatterBuffers), and the capacity fields hold their current lengths. _vertScratch
        /// pads mesh vertices to float4, and the two lists receive mesh data without allocating
        /// arrays.
        /// </summary>
        private ComputeBuffer _vertsBuffer;
        private ComputeBuffer _indexBuffer;
        private int _vertsCapacity;
        private int _indexCapacity;
        private Vector4[] _vertScratch;
        private readonly List<Vector3> _meshVertList = new List<Vector3>();
        private readonly List<int> _meshTriList = new List<int>();

        /// <summary>
        /// The blade mesh is three ribbons rotated 0°, 60° and 120° about the vertical axis, all
        /// crossing at the centre.
        /// </summary>
        private const int BushCrossQuads = 3;
        private const float BushCrossAngleDeg = 60f;

        /// <summary>
        /// SubscribeToMeshGenerator returns early for an already-subscribed generator, and
        /// OnDisable unsubscribes, so enable/disable cycles never attach the handler twice.
        /// </summary>
        private void OnEnable()
        {
            if (rebuildAfterMeshGenerator)
                SubscribeToMeshGenerator();
            if (rebuildOnEnable)
                RebuildGrass();
        }

        /// <summary>
        /// The coroutine is stopped before its staged entries are released, so it cannot append to
        /// _building afterwards. Clearing _initialBuilt and the pending dig makes the next
        /// MeshReady after re-enabling start a full build. The dummy buffer, template material and
        /// blade mesh are kept until OnDestroy.
        /// </summary>
        private void OnDisable()
        {
            UnsubscribeFromMeshGenerator();
            if (_rebuildRoutine != null) { StopCoroutine(_rebuildRoutine); _rebuildRoutine = null; }
            ClearBuilding();
            ReleaseDraws();
            ReleaseScatterPool();
            _initialBuilt = false;
            _pendingDigActive = false;
        }

        /// <summary>
        /// Repeats the releases from OnDisable, which do nothing on empty lists and null buffers.
        /// It then frees the objects kept alive across disable: the dummy dig buffer, the template
        /// material (only if owned) and the blade mesh.
        /// </summary>
        private void OnDestroy()
        {
            ClearBuilding();
            ReleaseDraws();
            ReleaseScatterPool();
            _digDummy?.Release(); _digDummy = null;
            if (_ownsMaterial && _mat != null) SafeDestroy(_mat);
            _mat = null;
            if (_bladeMesh != null) { SafeDestroy(_bladeMesh); _bladeMesh = null; }
        }

        private void LateUpdate()
        {
            // A WebGL dig update that the throttle deferred is applied once the throttle allows
            // it, since no further MeshReady may come to retry it.
            if (_pendingDigActive && _rebuildRoutine == null && WebGlLandscapeSupport.IsWebGlPlayer
                && !ShouldDeferWebGlDigGrassUpdate())
                ApplyPendingDigBounds();

            // Graphics.DrawMeshInstancedProcedural submits for one frame only, so every live chunk
            // is resubmitted each frame.
            DrawAll();
        }

        /// <summary>
        /// Order matters where one value bounds another. lodFullDistance is clamped first, then
        /// floors lodHalfDistance, which in turn floors a positive maxDrawDistance. clumpScale is
        /// clamped before it bounds clumpRadius.
        /// </summary>
        private void OnValidate()
        {
            instancesPerChunk = Mathf.Max(ScatterGroupSize, instancesPerChunk);
            bladeRows = Mathf.Clamp(bladeRows, 3, 12);
            fallbackDensityWhenNoCamera = Mathf.Clamp01(fallbackDensityWhenNoCamera);
            heightMinMult = Mathf.Clamp(heightMinMult, 0.15f, heightMaxMult);
            heightMaxMult = Mathf.Clamp(heightMaxMult, heightMinMult, 3.5f);
            widthMinMult = Mathf.Clamp(widthMinMult, 0.2f, widthMaxMult);
            widthMaxMult = Mathf.Clamp(widthMaxMult, widthMinMult, 2.5f);
            bendVariation = Mathf.Clamp(bendVariation, 0f, 1.5f);
            minNormalY = Mathf.Clamp01(minNormalY);
            grassMaxNormalizedHeight = Mathf.Clamp(grassMaxNormalizedHeight, 0.15f, 1f);
            grassHeightFadeNormalized = Mathf.Clamp(grassHeightFadeNormalized, 0.02f, 0.45f);
            patchCutoff = Mathf.Clamp(patchCutoff, 0f, 0.95f);
            patchSoftness = Mathf.Clamp(patchSoftness, 0.02f, 0.35f);
            clumpScale = Mathf.Max(0.01f, clumpScale);
            // Uses the already-clamped clumpScale (minimum 0.01) as the upper bound.
            clumpRadius = Mathf.Clamp(clumpRadius, 0f, clumpScale);
            clumpStrength = Mathf.Clamp01(clumpStrength);
            clumpJitter = Mathf.Clamp01(clumpJitter);
            embedJitter = Mathf.Max(0f, embedJitter);
            sinkWorldYJitter = Mathf.Max(0f, sinkWorldYJitter);
            forceSinkAlongNormal = Mathf.Clamp(forceSinkAlongNormal, 0f, 0.6f);
            maxDrawDistance = Mathf.Max(0f, maxDrawDistance);
            lodFullDistance = Mathf.Max(0f, lodFullDistance);
            lodHalfDistance = Mathf.Max(lodFullDistance, lodHalfDistance);
            // A maxDrawDistance of 0 means no distance cull and is left alone. Any positive value
            // is lifted to lodHalfDistance so the half-density band stays reachable.
            if (maxDrawDistance > 0f && maxDrawDistance < lodHalfDistance)
                maxDrawDistance = lodHalfDistance;
        }

        /// <summary>
        /// Fills the serialized field on first use. It tries a generator on this object first, then
        /// any in the scene, and the result may still be null.
        /// </summary>
        private MarchingCubesMeshGenerator ResolveMeshGenerator()
        {
            if (meshGenerator == null)
                meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
            if (meshGenerator == null)
                meshGenerator = FindAnyObjectByType<MarchingCubesMeshGenerator>();
            return meshGenerator;
        }

        private void SubscribeToMeshGenerator()
        {
            var gen = ResolveMeshGenerator();
            // Returning early for an unchanged generator prevents a second += of the same handler,
            // which would make each MeshReady run OnTerrainMeshReady twice.
            if (gen == _subscribedGen) return;
            UnsubscribeFromMeshGenerator();
            if (gen != null) { gen.MeshReady += OnTerrainMeshReady; _subscribedGen = gen; }
        }

        /// <summary>
        /// Does nothing when no generator is subscribed.
        /// </summary>
        private void UnsubscribeFromMeshGenerator()
        {
            if (_subscribedGen != null) { _subscribedGen.MeshReady -= OnTerrainMeshReady; _subscribedGen = null; }
        }

        /// <summary>
        /// Each MeshReady leads to one of three outcomes: a full rebuild, a first build when
        /// nothing is drawn yet, or a dig-only cull over accumulated bounds. New dig bounds are
        /// accumulated before the running-coroutine check, so digs that arrive during a rebuild are
        /// still applied when the coroutine ends.
        /// </summary>
        private void OnTerrainMeshReady()
        {
            var deformer = ResolveDeformer();

            // With no subscribed generator or after a full regeneration, every chunk mesh is new.
            // The dig baseline is reset to the current operation count and pending bounds are
            // dropped before the full rebuild.
            if (_subscribedGen == null || _subscribedGen.LastMeshReadyWasFullRegen)
            {
                // Full terrain rebuild: every chunk's mesh is new — rebuild all grass.
                _lastDynamicOpCount = deformer != null ? deformer.OperationCount : 0;
                _pendingDigActive = false;
                RebuildGrass();
                return;
            }

            // Partial rebuild after a dig: accumulate the bounds of the newly carved areas.
            if (deformer != null && deformer.OperationCount > _lastDynamicOpCount)
            {
                // Only operations added since the baseline are measured. Moving the baseline right
                // after means each dig contributes its bounds once. Several digs between updates
                // merge into one box through Encapsulate.
                var newBounds = BoundsOfNewDynamicOps(deformer, _lastDynamicOpCount);
                _lastDynamicOpCount = deformer.OperationCount;
                if (newBounds.HasValue)
                {
                    if (_pendingDigActive) _pendingDigBounds.Encapsulate(newBounds.Value);
                    else _pendingDigBounds = newBounds.Value;
                    _pendingDigActive = true;
                }
            }

            // An incremental rebuild is in flight. It calls ApplyPendingDigBounds itself when it
            // finishes.
            if (_rebuildRoutine != null)
                return;

            // Nothing has been built yet, so even a partial terrain update needs the whole field
            // scattered.
            if (!_initialBuilt && _draws.Count == 0)
            {
                _lastDynamicOpCount = deformer != null ? deformer.OperationCount : 0;
                _pendingDigActive = false;
                RebuildGrass();
                return;
            }

            // Dig-only update: clear blades inside the carves for chunks within the pending
            // dig bounds, and keep the bounds pending while chunk meshes are still rebuilding.
            if (_pendingDigActive)
            {
                // On WebGL a throttled call returns with the bounds still pending, and LateUpdate
                // applies them once the interval has passed.
                if (ShouldDeferWebGlDigGrassUpdate())
                    return;
                ApplyPendingDigBounds();
            }
        }

        /// <summary>
        /// The bounds stay pending while the deformer still has chunk meshes to rebuild, so the
        /// next MeshReady or WebGL retry culls the same area again after those meshes are done. The
        /// area is dropped only when no rebuilds remain.
        /// </summary>
        private void ApplyPendingDigBounds()
        {
            RebuildGrassInBounds(_pendingDigBounds);
            var deformer = ResolveDeformer();
            if (deformer == null || !deformer.HasPendingMeshRebuilds)
                _pendingDigActive = false;
        }

        /// <summary>
        /// On WebGL, throttles dig-driven grass updates to at most one every 0.45 seconds.
        /// </summary>
        private bool ShouldDeferWebGlDigGrassUpdate()
        {
            if (!WebGlLandscapeSupport.IsWebGlPlayer)
                return false;

            // A false result also sets the next allowed time, so the slot is used up and the
            // caller applies the update whenever this returns false. With a 0.45 s interval, a
            // call at 10.0 s returns false and later calls return true until 10.45 s.
            if (Time.unscaledTime >= _nextWebGlDigGrassUpdate)
            {
                _nextWebGlDigGrassUpdate = Time.unscaledTime + WebGlLandscapeSupport.GrassDigUpdateInterval;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the union of the world bounds of carve operations from fromIndex on, or null
        /// when none of them is a carve. Other operation types are skipped.
        /// </summary>
        private Bounds? BoundsOfNewDynamicOps(LandscapeDeformer deformer, int fromIndex)
        {
            var ops = deformer.Operations;
            // Bounds.Expand adds the amount to the total size, so doubling gives digClearMargin on
            // each face. A margin of 0.35 becomes 0.7, widening a 4 m box to 4.7 m.
            float margin = Mathf.Max(0f, digClearMargin) * 2f;
            Bounds? result = null;
            for (int i = Mathf.Max(0, fromIndex); i < ops.Count; i++)
            {
                if (ops[i].Type != LandscapeDeformType.Carve) continue;
                var b = ops[i].WorldBounds;
                b.Expand(margin);
                if (result == null) result = b;
                else { var r = result.Value; r.Encapsulate(b); result = r; }
            }
            return result;
        }

        /// <summary>
        /// Clears blades inside the carve spheres, only for chunks whose bounds intersect a world-space volume
        /// (the bounds of a just-applied dig), instead of rescattering every chunk. Chunks outside the bounds are
        /// untouched, so editing a small area is cheap. Called when the terrain rebuilds after a dig.
        /// </summary>
        public void RebuildGrassInBounds(Bounds worldBounds)
        {
            // Needs removeGrassInDigs and working resources. The cull kernel index comes from
            // EnsureResources.
            if (!removeGrassInDigs || !EnsureResources()) return;

            // All carve spheres are re-collected, not only the new ones: runtime digs plus, if
            // enabled, baked caves. Each chunk in the bounds is therefore tested against every
            // carve that can reach it.
            CollectCarveSpheres();
            if (_carveSpheres.Count == 0) return;

            // Only live draws are touched, not staged entries in _building, which is why dig
            // updates wait for a running rebuild.
            for (int i = 0; i < _draws.Count; i++)
            {
                var draw = _draws[i];
                // Chunks whose padded draw bounds miss the dig box keep their matrices unchanged.
                if (draw.matrixBuffer == null || !draw.matrixBuffer.IsValid()
                    || draw.chunk == null || !draw.worldBounds.Intersects(worldBounds))
                    continue;

                // Null means no carve sphere reaches this chunk and the dummy is bound instead, so
                // nothing is dispatched for it.
                var digSpheresBuf = BindDigSpheresForChunk(draw.worldBounds, _cullKernel);
                if (digSpheresBuf == null) continue;

                scatterCompute.SetBuffer(_cullKernel, MatricesId, draw.matrixBuffer);
                scatterCompute.SetInt(InstanceCountId, draw.instanceCount);
                // One thread per instance, rounded up to whole groups: 520 instances give 9
                // groups.
                int groups = Mathf.CeilToInt(draw.instanceCount / (float)ScatterGroupSize);
                scatterCompute.Dispatch(_cullKernel, groups, 1, 1);

                // Only the per-chunk sphere buffer is released. The dummy is never returned from
                // BindDigSpheresForChunk, so it survives.
                digSpheresBuf.Release();
            }
        }

        /// <summary>Scatter + place seaweed across chunks (GPU).</summary>
        public void RebuildSeaweed()
        {
            // Both public entry points lead to the same internal rebuild.
            RebuildGrassInternal();
        }

        /// <summary>Scatter + place seaweed across chunks (GPU).</summary>
        public void RebuildGrass()
        {
            RebuildSeaweed();
        }

        private void RebuildGrassInternal()
        {
            // Spread the rebuild across frames in play mode; outside play mode or when
            // incremental rebuild is off, build synchronously.
            if (!Application.isPlaying || !incrementalRebuild)
            {
                RebuildGrassSync();
                return;
            }

            // Restarting abandons the old coroutine's staged entries. The new run's
            // PrepareRebuildCommon releases them through ClearBuilding.
            if (_rebuildRoutine != null)
                StopCoroutine(_rebuildRoutine);
            _rebuildRoutine = StartCoroutine(RebuildGrassIncremental());
        }

        /// <summary>Synchronous full rebuild (builds into staging, then swaps in).</summary>
        private void RebuildGrassSync()
        {
            // A failure here leaves the live draws untouched, so a missing shader or material
            // keeps the current field on screen.
            if (!PrepareRebuildCommon(out var chunkList, out float terrainMinY, out float terrainYRange, out bool heightOk))
                return;

            foreach (var chunk in chunkList)
                BuildChunkGrass(chunk, terrainMinY, terrainYRange, heightOk);

            SwapInBuilt();
            // The field counts as built only when at least one chunk produced a draw. An empty
            // result lets a later partial MeshReady try a full build again.
            _initialBuilt = _draws.Count > 0;
        }

        /// <summary>
        /// Frame-spread full rebuild. Builds into a staging list and swaps the live draws in
        /// only when complete, so the field never empties mid-rebuild (no leftover regions).
        /// </summary>
        private System.Collections.IEnumerator RebuildGrassIncremental()
        {
            // _rebuildRoutine is cleared on every exit. While it stays set, OnTerrainMeshReady
            // keeps deferring dig updates.
            if (!PrepareRebuildCommon(out var chunkList, out float terrainMinY, out float terrainYRange, out bool heightOk))
            {
                _rebuildRoutine = null;
                yield break;
            }

            // First build streams straight onto the screen (no blank period); later
            // rebuilds stage into _building and swap in atomically.
            bool stream = _draws.Count == 0;
            // At least one chunk is built per frame. With 2 per frame and 9 chunks, the loop
            // yields after chunks 2, 4, 6 and 8 and finishes on the fifth frame. Skipped chunks do
            // not count toward the budget.
            int perFrame = Mathf.Max(1, rebuildChunksPerFrame);
            int since = 0;
            for (int i = 0; i < chunkList.Count; i++)
            {
                var chunk = chunkList[i];
                // Chunks can be destroyed or lose their mesh while the coroutine waits between
                // frames, so each one is rechecked here.
                if (chunk == null || chunk.Mesh == null) continue;

                BuildChunkGrass(chunk, terrainMinY, terrainYRange, heightOk);

                // Streaming: move the just-built chunk into view immediately.
                if (stream && _building.Count > 0)
                {
                    // _building starts empty (ClearBuilding in PrepareRebuildCommon) and only this
                    // loop appends, so its last entry is the chunk just built. BuildChunkGrass
                    // adds nothing for a mesh without triangles, hence the count check.
                    _draws.Add(_building[_building.Count - 1]);
                    _building.RemoveAt(_building.Count - 1);
                }

                if (++since >= perFrame && i + 1 < chunkList.Count)
                {
                    since = 0;
                    yield return null;
                }
            }

            // In streaming mode every entry has already moved to _draws. Otherwise the old draws
            // are released and replaced in one step.
            if (stream)
                _building.Clear();
            else
                SwapInBuilt();
            _initialBuilt = _draws.Count > 0;
            _rebuildRoutine = null;

            // Digs that arrived while the coroutine ran were only accumulated. Applying them now
            // culls blades in the freshly built draws, without the WebGL throttle.
            if (_pendingDigActive)
                ApplyPendingDigBounds();
        }

        /// <summary>Replaces the live grass draws with the freshly built set.</summary>
        private void SwapInBuilt()
        {
            // Old buffers and materials are released before the new entries move over. The
            // ChunkDraw objects themselves are moved, not copied.
            ReleaseDraws();
            _draws.AddRange(_building);
            _building.Clear();
        }

        /// <summary>Release resources held by an abandoned (unswapped) incremental build.</summary>
        private void ClearBuilding()
        {
            // Each field is nulled after release, so an entry still referenced elsewhere is not
            // released twice.
            for (int i = 0; i < _building.Count; i++)
            {
                _building[i].matrixBuffer?.Release();
                _building[i].matrixBuffer = null;
                if (_building[i].material != null) SafeDestroy(_building[i].material);
                _building[i].material = null;
            }
            _building.Clear();
        }

        /// <summary>
        /// Shared setup for both rebuild paths. It returns false with a null chunkList when
        /// resources are missing.
        /// </summary>
        private bool PrepareRebuildCommon(out List<Chunk> chunkList, out float terrainMinY, out float terrainYRange, out bool heightOk)
        {
            chunkList = null;
            // Defaults used when the height mask is off or no chunk has a MeshRenderer.
            terrainMinY = 0f; terrainYRange = 1f; heightOk = false;

            ClearBuilding();
            if (!EnsureResources()) return false;
            ResolveMeshGenerator();

            chunkList = GatherGrassChunks();

            // Terrain's actual world height range (from the mesh renderers).
            heightOk = useHeightMask && TryComputeTerrainWorldYRange(chunkList, out terrainMinY, out terrainYRange);

            // Carve spheres are gathered once per rebuild and filtered per chunk later. Setting
            // the dig baseline to the current count keeps digs already covered by this scatter
            // from being reported again as new.
            CollectCarveSpheres();
            _lastDynamicOpCount = ResolveDeformer() != null ? _deformer.OperationCount : 0;
            return true;
        }

        private List<Chunk> GatherGrassChunks()
        {
            // 64 is only the starting list capacity.
            var chunkList = new List<Chunk>(ScatterGroupSize);
            foreach (var chunk in FindObjectsByType<Chunk>(FindObjectsInactive.Include))
            {
                if (chunk == null || chunk.Mesh == null) continue;
                // Transform.IsChildOf also returns true for the subtree root itself.
                if (restrictGrassToSubtree != null && !chunk.transform.IsChildOf(restrictGrassToSubtree)) continue;
                // Meshes with fewer than 3 vertices or 3 indices in submesh 0 cannot hold a
                // triangle to scatter on.
                if (chunk.Mesh.vertexCount < 3 || chunk.Mesh.GetIndexCount(0) < 3) continue;
                chunkList.Add(chunk);
            }
            return chunkList;
        }

        /// <summary>
        /// The search order is the generator's object, then this object, then any deformer in the
        /// scene. A null result is not cached, so later calls search again.
        /// </summary>
        private LandscapeDeformer ResolveDeformer()
        {
            if (_deformer != null) return _deformer;

            var gen = ResolveMeshGenerator();
            if (gen != null) _deformer = gen.GetComponent<LandscapeDeformer>();
            if (_deformer == null) _deformer = GetComponent<LandscapeDeformer>();
            if (_deformer == null) _deformer = FindAnyObjectByType<LandscapeDeformer>();
            return _deformer;
        }

        private void CollectCarveSpheres()
        {
            _carveSpheres.Clear();
            // With dig removal off, the list stays empty, so both the scatter and the cull paths
            // see no spheres.
            if (!removeGrassInDigs) return;

            var deformer = ResolveDeformer();
            if (deformer == null) return;

            float margin = Mathf.Max(0f, digClearMargin);
            AddCarves(deformer.Operations, margin);
            // Runtime operations always count. Baked operations are added only when cave clearing
            // is on.
            if (removeGrassInCaves)
                AddCarves(deformer.BakedOperations, margin);
        }

        private void AddCarves(IReadOnlyList<LandscapeDeformOperation> ops, float margin)
        {
            if (ops == null) return;
            for (int i = 0; i < ops.Count; i++)
            {
                var op = ops[i];
                if (op.Type != LandscapeDeformType.Carve) continue;
                // The padded radius covers the blend band, 1.75 × the noise amplitude and the
                // clear margin. For example, radius 2, blend 0.5, noise 0.2 and margin 0.35 give 2
                // + 0.5 + 0.35 + 0.35 = 3.2. A negative blend margin counts as 0.
                float r = op.Radius + Mathf.Max(op.BlendMargin, 0f) + op.NoiseAmplitude * 1.75f + margin;
                _carveSpheres.Add(new Vector4(op.Center.x, op.Center.y, op.Center.z, r));
            }
        }

        /// <summary>
        /// Packs the carve spheres that could touch this chunk's AABB into the scatter
        /// compute's DigSpheres buffer. A per-chunk list keeps long grass-only edits cheap:
        /// each chunk evaluates only digs that can actually affect it.
        /// Always rebinds the dig buffer; with no spheres a dummy buffer and a count of 0 are bound.
        /// </summary>
        private ComputeBuffer BindDigSpheresForChunk(Bounds chunkWorldBounds, int kernel)
        {
            // The scratch list is shared across chunks and both kernels, so it is cleared first.
            _chunkDigScratch.Clear();
            if (_carveSpheres.Count > 0)
            {
                // The first cap spheres in collection order are kept, and later ones are not bound
                // for this chunk.
                int cap = Mathf.Max(8, maxDigSpheresPerChunk);
                for (int i = 0; i < _carveSpheres.Count && _chunkDigScratch.Count < cap; i++)
                {
                    var s = _carveSpheres[i];
                    var center = new Vector3(s.x, s.y, s.z);
                    // Squared distance from the sphere centre to the nearest point of the chunk
                    // box, which is 0 when the centre is inside. A sphere at x = 10 with radius 3
                    // reaches a box ending at x = 8, since 2² = 4 ≤ 9.
                    float dist = (chunkWorldBounds.ClosestPoint(center) - center).sqrMagnitude;
                    if (dist <= s.w * s.w)
                        _chunkDigScratch.Add(s);
                }
            }

            int count = _chunkDigScratch.Count;
            // With no spheres, the one-element dummy keeps the slot bound and the count is set to
            // 0. Null is returned because the dummy belongs to the module, not the caller.
            if (count == 0)
            {
                if (_digDummy == null)
                    _digDummy = new ComputeBuffer(1, 16, ComputeBufferType.Structured) { name = "GrassDigDummy" };
                scatterCompute.SetBuffer(kernel, DigSpheresId, _digDummy);
                scatterCompute.SetInt(DigSphereCountId, 0);
                return null;
            }

            // Stride 16 holds four floats per Vector4. The caller owns this buffer and releases it
            // after dispatch.
            var buf = new ComputeBuffer(count, 16, ComputeBufferType.Structured) { name = "GrassDigSpheres" };
            buf.SetData(_chunkDigScratch, 0, 0, count);
            scatterCompute.SetBuffer(kernel, DigSpheresId, buf);
            scatterCompute.SetInt(DigSphereCountId, count);
            return buf;
        }

        /// <summary>
        /// Uses renderer bounds, which are already in world space, across every chunk in the list.
        /// </summary>
        private static bool TryComputeTerrainWorldYRange(List<Chunk> chunkList, out float minY, out float yRange)
        {
            minY = 0f; yRange = 1f;
            float maxY = float.MinValue;
            float minYLocal = float.MaxValue;
            bool any = false;
            foreach (var chunk in chunkList)
            {
                if (!chunk.TryGetComponent(out MeshRenderer r)) continue;
                minYLocal = Mathf.Min(minYLocal, r.bounds.min.y);
                maxY = Mathf.Max(maxY, r.bounds.max.y);
                any = true;
            }
            if (!any) return false;
            minY = minYLocal;
            // The range is floored at 1 m. Bounds from y = -12 to 30 give min -12 and range 42,
            // while a 0.4 m spread becomes 1.
            yRange = Mathf.Max(maxY - minY, 1f);
            return true;
        }

        /// <summary>
        /// Grows the shared pools to fit the next chunk and never shrinks them. Capacity is the
        /// next power of two of the count with a floor of 256: 1000 vertices allocate 1024, 200
        /// allocate 256. A reallocated buffer replaces the old one, so bindings are redone per
        /// chunk in BuildChunkGrass.
        /// </summary>
        private void EnsureScatterBuffers(int vertCount, int indexCount)
        {
            if (_vertsBuffer == null || _vertsCapacity < vertCount)
            {
                _vertsBuffer?.Release();
                _vertsCapacity = Mathf.NextPowerOfTwo(Mathf.Max(vertCount, 256));
                _vertsBuffer = new ComputeBuffer(_vertsCapacity, 16, ComputeBufferType.Structured)
                {
                    name = "GrassVertsPool"
                };
            }
            // The CPU scratch array follows the vertex capacity, so it is reallocated only when
            // the GPU pool outgrows it.
            if (_vertScratch == null || _vertScratch.Length < _vertsCapacity)
                _vertScratch = new Vector4[_vertsCapacity];

            if (_indexBuffer == null || _indexCapacity < indexCount)
            {
                _indexBuffer?.Release();
                _indexCapacity = Mathf.NextPowerOfTwo(Mathf.Max(indexCount, 256));
                _indexBuffer = new ComputeBuffer(_indexCapacity, sizeof(int), ComputeBufferType.Structured)
                {
                    name = "GrassIndexPool"
                };
            }
        }

        /// <summary>
        /// Zeroing the capacities forces a fresh allocation on the next EnsureScatterBuffers.
        /// </summary>
        private void ReleaseScatterPool()
        {
            _vertsBuffer?.Release(); _vertsBuffer = null;
            _indexBuffer?.Release(); _indexBuffer = null;
            _vertsCapacity = 0; _indexCapacity = 0;
            _vertScratch = null;
        }

        /// <summary>
        /// Builds one chunk's staged draw: it uploads the mesh, dispatches Scatter into a new
        /// matrix buffer, and records a material copy bound to that buffer. Nothing is added to
        /// _building when the chunk has no mesh, vertices or triangles.
        /// </summary>
        private void BuildChunkGrass(Chunk chunk, float terrainMinY, float terrainYRange, bool heightMaskActive)
        {
            var sharedMesh = chunk.Mesh;
            if (sharedMesh == null) return;
            // GetVertices/GetTriangles fill a caller-owned List<T>; the List<T> overload avoids
            // the per-call T[] allocation that the array-returning API forces.
            sharedMesh.GetVertices(_meshVertList);
            sharedMesh.GetTriangles(_meshTriList, 0);
            int vertCount = _meshVertList.Count;
            int indexCount = _meshTriList.Count;
            // Trailing indices that don't complete a triangle are dropped by the integer division.
            int trianglesCount = indexCount / 3;
            if (trianglesCount <= 0 || vertCount <= 0) return;

            EnsureScatterBuffers(vertCount, indexCount);
            // Positions stay in chunk-local space with w = 0, and the kernel receives both chunk
            // matrices below.
            for (int i = 0; i < vertCount; i++)
            {
                var v = _meshVertList[i];
                _vertScratch[i] = new Vector4(v.x, v.y, v.z, 0f);
            }
            // Only the first vertCount and indexCount elements are uploaded. Pool elements past
            // them still hold earlier chunks' data, and _TriangleCount carries this chunk's real
            // count.
            _vertsBuffer.SetData(_vertScratch, 0, 0, vertCount);
            _indexBuffer.SetData(_meshTriList, 0, 0, indexCount);

            // 4194240 is 65535 × 64, so this chunk's dispatch needs at most 65535 thread groups
            // along x.
            int instanceCount = Mathf.Min(instancesPerChunk, 4194240);
            // Each instance stores one 4x4 float matrix, 64 bytes.
            var matrixBuffer = new ComputeBuffer(instanceCount, sizeof(float) * 16)
            {
                name = $"GrassMatrices chunk {chunk.Coord}"
            };

            // Every value is set before each dispatch, because the compute shader is shared by all
            // chunks and both kernels. Its int and float values persist, and RebuildGrassInBounds
            // overwrites _InstanceCount.
            scatterCompute.SetBuffer(_scatterKernel, VerticesId, _vertsBuffer);
            scatterCompute.SetBuffer(_scatterKernel, TriangleIndicesId, _indexBuffer);
            scatterCompute.SetBuffer(_scatterKernel, MatricesId, matrixBuffer);
            scatterCompute.SetInt(TriangleCountId, trianglesCount);
            scatterCompute.SetInt(InstanceCountId, instanceCount);
            // The per-chunk seed is the layout seed XORed with the chunk coordinate's hash, so
            // neighbouring chunks differ. The unchecked cast keeps seeds above int.MaxValue from
            // throwing.
            scatterCompute.SetInt(ScatterSeedId, unchecked((int)scatterSeed ^ chunk.Coord.GetHashCode()));
            scatterCompute.SetFloat(MinNormalYId, minNormalY);
            scatterCompute.SetInt(MaxSlopeAttemptsId, (int)maxSlopeAttempts);
            scatterCompute.SetFloat(WidthJitterId, widthJitter);
            scatterCompute.SetFloat(HeightJitterId, heightJitter);
            scatterCompute.SetFloat(HeightMinMultId, heightMinMult);
            scatterCompute.SetFloat(HeightMaxMultId, heightMaxMult);
            scatterCompute.SetFloat(WidthMinMultId, widthMinMult);
            scatterCompute.SetFloat(WidthMaxMultId, widthMaxMult);
            scatterCompute.SetFloat(BendVariationId, bendVariation);
            scatterCompute.SetFloat(BaseWidthId, baseWidth);
            scatterCompute.SetFloat(BaseHeightId, baseHeight);
            scatterCompute.SetFloat(SurfaceBiasId, surfaceBias);
            scatterCompute.SetFloat(EmbedAlongNormalId, embedAlongNormal);
            scatterCompute.SetFloat(EmbedJitterId, embedJitter);
            scatterCompute.SetFloat(SinkWorldYId, sinkWorldY);
            scatterCompute.SetFloat(SinkWorldYJitterId, sinkWorldYJitter);
            scatterCompute.SetFloat(ForceSinkAlongNormalId, forceSinkAlongNormal);
            scatterCompute.SetMatrix(LocalToWorldId, chunk.transform.localToWorldMatrix);
            scatterCompute.SetMatrix(WorldToLocalId, chunk.transform.worldToLocalMatrix);
            scatterCompute.SetFloat(UsePatchMaskId, usePatchMask ? 1f : 0f);
            scatterCompute.SetFloat(PatchWorldScaleId, patchWorldScale);
            scatterCompute.SetFloat(PatchCutoffId, patchCutoff);
            scatterCompute.SetFloat(PatchSoftnessId, patchSoftness);
            // Both offsets come from the seed. With 4242, 4242 % 919 = 566 gives 566 × 0.01917 ≈
            // 10.85 for X, and 4242 / 919 = 4 gives 4 × 0.02351 ≈ 0.094 for Z.
            scatterCompute.SetFloat(PatchSeedOffXId, (scatterSeed % 919u) * 0.01917f);
            scatterCompute.SetFloat(PatchSeedOffZId, ((scatterSeed / 919u) % 731u) * 0.02351f);
            scatterCompute.SetFloat(UseClumpsId, useClumps ? 1f : 0f);
            // The clump values are clamped again here, so the limits hold even when fields change
            // without OnValidate.
            scatterCompute.SetFloat(ClumpScaleId, Mathf.Max(0.01f, clumpScale));
            scatterCompute.SetFloat(ClumpRadiusId, Mathf.Max(0f, clumpRadius));
            scatterCompute.SetFloat(ClumpStrengthId, Mathf.Clamp01(clumpStrength));
            scatterCompute.SetFloat(ClumpJitterId, Mathf.Clamp01(clumpJitter));
            // The height mask is sent as on only when it was requested and a height range could be
            // measured.
            scatterCompute.SetFloat(UseHeightMaskId, heightMaskActive ? 1f : 0f);
            scatterCompute.SetFloat(TerrainMinYId, terrainMinY);
            scatterCompute.SetFloat(TerrainYRangeId, terrainYRange);
            scatterCompute.SetFloat(GrassHeightEnd01Id, grassMaxNormalizedHeight);
            scatterCompute.SetFloat(GrassHeightFade01Id, grassHeightFadeNormalized);

            // Without a MeshRenderer, the bounds fall back to a 1 m box at the chunk's position.
            var mr = chunk.GetComponent<MeshRenderer>();
            var worldBounds = mr != null ? mr.bounds : new Bounds(chunk.transform.position, Vector3.one);
            // Padding by twice the larger blade size widens the bounds used for culling, dig tests
            // and drawing. With defaults, max(0.24, 0.42) × 2 = 0.84 is added to the size, 0.42
            // per side.
            float bladeExtent = Mathf.Max(baseWidth, baseHeight) * 2f;
            worldBounds.Expand(new Vector3(bladeExtent, bladeExtent, bladeExtent));

            // Bind this chunk's OWN carve spheres (filtered to those that reach its AABB).
            // The dig buffer lives only for this dispatch.
            var digSpheresBuf = BindDigSpheresForChunk(worldBounds, _scatterKernel);

            // Same rounding as the cull dispatch: 520 instances give 9 groups of 64.
            int scatterGroups = Mathf.CeilToInt(instanceCount / (float)ScatterGroupSize);
            scatterCompute.Dispatch(_scatterKernel, scatterGroups, 1, 1);

            // Null when the dummy was bound, and the dummy is not released here.
            digSpheresBuf?.Release();

            // Each chunk gets its own material copy because the matrix buffer is bound per
            // material. With one shared material, every chunk would use the last buffer bound to
            // it.
            var drawMat = new Material(_mat)
            {
                name = $"Landscape Seaweed {chunk.Coord}",
                enableInstancing = true
            };
            drawMat.SetBuffer(InstanceMatricesId, matrixBuffer);

            // The entry goes to staging, and the caller decides whether it streams into _draws or
            // waits for SwapInBuilt.
            _building.Add(new ChunkDraw
            {
                chunk = chunk,
                matrixBuffer = matrixBuffer,
                material = drawMat,
                worldBounds = worldBounds,
                instanceCount = instanceCount
            });
        }

        /// <summary>
        /// Computes the LOD state once per frame, then submits each valid live chunk with an
        /// instance count chosen by distance band.
        /// </summary>
        private void DrawAll()
        {
            if (_draws.Count == 0 || _bladeMesh == null)
                return;

            var shadowCasting = castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;

            var lodCam = ResolveLodCamera();
            // LOD applies only with distance LOD on and a camera found. Distances are compared
            // squared to avoid square roots.
            bool hasLodCam = enableDistanceLod && lodCam != null;
            Vector3 camPos = default;
            bool useFrustum = false;
            float maxD2 = 0f, fullD2 = 0f, halfD2 = 0f;
            if (hasLodCam)
            {
                camPos = lodCam.transform.position;
                if (cullByFrustum) { GeometryUtility.CalculateFrustumPlanes(lodCam, _frustumPlanes); useFrustum = true; }
                // A maxDrawDistance of 0 becomes float.MaxValue, so the hard cull never triggers.
                maxD2 = maxDrawDistance > 0f ? maxDrawDistance * maxDrawDistance : float.MaxValue;
                fullD2 = lodFullDistance * lodFullDistance;
                halfD2 = lodHalfDistance * lodHalfDistance;
            }
            // The fallback density applies only when distance LOD is on but no camera exists. With
            // LOD off, every chunk draws at full count.
            float noCamDensity = (enableDistanceLod && lodCam == null) ? Mathf.Clamp01(fallbackDensityWhenNoCamera) : 1f;

            for (int i = 0; i < _draws.Count; i++)
            {
                var draw = _draws[i];
                if (draw.matrixBuffer == null || !draw.matrixBuffer.IsValid()
                    || draw.chunk == null || draw.material == null)
                    continue;

                int count = draw.instanceCount;
                if (hasLodCam)
                {
                    // Squared distance from the camera to the nearest point of the padded bounds,
                    // which is 0 when the camera is inside. This cheaper test runs before the
                    // frustum test.
                    float d2 = draw.worldBounds.SqrDistance(camPos);
                    if (d2 > maxD2) continue;                                          // hard cull
                    if (useFrustum && !GeometryUtility.TestPlanesAABB(_frustumPlanes, draw.worldBounds)) continue;

                    // With 520 instances and lodFarDensity 0.4, beyond lodHalfDistance draws
                    // round(208) = 208, between the full and half distances draws 260, and inside
                    // the full distance draws all 520. At least one instance is drawn in every
                    // band. Fewer instances means the first ones in the buffer, so thinning keeps
                    // a fixed subset.
                    if (d2 > halfD2) count = Mathf.Max(1, Mathf.RoundToInt(draw.instanceCount * lodFarDensity));
                    else if (d2 > fullD2) count = Mathf.Max(1, draw.instanceCount / 2);
                }
                else if (noCamDensity < 1f)
                {
                    // With the default 0.35 and 520 instances, round(182) = 182 are drawn.
                    count = Mathf.Max(1, Mathf.RoundToInt(draw.instanceCount * noCamDensity));
                }

                // Draws submesh 0 of the shared blade mesh with no property block. The per-chunk
                // material carries the matrix buffer, and the padded world bounds are what Unity
                // culls against.
                Graphics.DrawMeshInstancedProcedural(
                    _bladeMesh,
                    0,
                    draw.material,
                    draw.worldBounds,
                    count,
                    null,
                    shadowCasting,
                    receiveShadows,
                    gameObject.layer
                );
            }
        }

        private Camera ResolveLodCamera()
        {
            // The assigned LOD camera, otherwise the main camera.
            if (lodCamera != null) return lodCamera;
            // Camera.main is null when no camera carries the MainCamera tag, and DrawAll then
            // falls back to the no-camera density.
            return Camera.main;
        }

        /// <summary>
        /// Logs and returns false when the compute shader or both material sources are missing, and
        /// callers then skip the rebuild or dig update. On success, _mat, both kernel indices and
        /// _bladeMesh are ready.
        /// </summary>
        private bool EnsureResources()
        {
            if (scatterCompute == null)
            {
                Debug.LogWarning("AlgaeModule: assign the GrassScatter compute shader.", this);
                return false;
            }

            // Both kernel indices are looked up on every call, so a shader swapped in the
            // inspector takes effect on the next rebuild or dig update.
            _scatterKernel = scatterCompute.FindKernel("Scatter");
            _cullKernel = scatterCompute.FindKernel("CullDigSpheres");

            // An assigned material takes priority over the shader. A runtime material made earlier
            // is destroyed here, because _mat will point at an asset this module does not destroy.
            if (grassMaterial != null)
            {
                // A runtime material made earlier from the shader is this module's to destroy.
                if (_ownsMaterial && _mat != null) SafeDestroy(_mat);
                _mat = grassMaterial;
                _ownsMaterial = false;
            }
            else if (grassShader != null)
            {
                // The runtime material is recreated only when missing or built from a different
                // shader, so repeated calls reuse it.
                if (_mat == null || _mat.shader != grassShader)
                {
                    if (_ownsMaterial && _mat != null) SafeDestroy(_mat);
                    _mat = new Material(grassShader) { name = "Landscape Seaweed (runtime)", enableInstancing = true };
                    _ownsMaterial = true;
                }
            }
            else
            {
                Debug.LogWarning("AlgaeModule: assign a Seaweed Material or Seaweed Shader.", this);
                return false;
            }

            _mat.enableInstancing = true;

            int rows = Mathf.Clamp(bladeRows, 3, 12);
            // The vertex count encodes the mesh resolution: 6 rows give 36 vertices, so changing
            // bladeRows to 7 (42 vertices) rebuilds the mesh.
            int expectedVerts = rows * 2 * BushCrossQuads;
            if (_bladeMesh == null || _bladeMesh.vertexCount != expectedVerts)
            {
                if (_bladeMesh != null) SafeDestroy(_bladeMesh);
                _bladeMesh = BuildSeaweedBladeMesh(rows);
            }

            return true;
        }

        /// <summary>
        /// Entries are released in place and then the list is cleared. Because ChunkDraw is a
        /// class, nulling the fields also affects any other reference to the same entry.
        /// </summary>
        private void ReleaseDraws()
        {
            for (int i = 0; i < _draws.Count; i++)
            {
                _draws[i].matrixBuffer?.Release();
                _draws[i].matrixBuffer = null;
                if (_draws[i].material != null) SafeDestroy(_draws[i].material);
                _draws[i].material = null;
            }
            _draws.Clear();
        }

        /// <summary>
        /// Destroy is deferred and is only allowed in play mode, so edit-mode cleanup under
        /// ExecuteAlways uses DestroyImmediate.
        /// </summary>
        private static void SafeDestroy(Object obj)
        {
            if (obj == null) return;
            if (Application.isPlaying) Destroy(obj);
            else DestroyImmediate(obj);
        }

        /// <summary>
        /// Builds the shared blade mesh in model units: y runs from 0 at the root to 1 at the tip,
        /// and x stays within ±0.61 (1 × 1.22 × 1 × 0.5). Rows are clamped to 3–12.
        /// </summary>
        private static Mesh BuildSeaweedBladeMesh(int rows)
        {
            rows = Mathf.Clamp(rows, 3, 12);

            // Two vertices per row per ribbon. Example: 6 rows gives 6 * 2 * 3 = 36.
            int vertexCount = rows * 2 * BushCrossQuads;

            var vertices = new Vector3[vertexCount];
            var uvs = new Vector2[vertexCount];
            int v = 0;

            // Three crossed ribbons, each rotated 60 degrees from the previous one.
            // Narrow ribbons keep the silhouette line-like.
            for (int g = 0; g < BushCrossQuads; g++)
            {
                // Ribbon g's horizontal axis is (cos, 0, sin) at g × 60°, giving 0°, 60° and 120°.
                float ang = g * BushCrossAngleDeg * Mathf.Deg2Rad;
                float cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
                for (int r = 0; r < rows; r++)
                {
                    // Row heights are evenly spaced and include both ends, so 6 rows give y = 0,
                    // 0.2, 0.4, 0.6, 0.8 and 1. Keeping rows at 3 or more keeps rows - 1 above
                    // zero.
                    float y = (float)r / (rows - 1);
                    float taper = Mathf.Pow(1f - y, 0.55f);                // narrows toward the tip
                    // The width factor runs from 1 at the root (taper 1) to 0.22 at the tip (taper
                    // 0).
                    float halfWidth = Mathf.Lerp(0.22f, 1.0f, taper);
                    // A width wobble of ±22%. The sine covers 1.6, 1.95 or 2.3 half-waves over the
                    // height depending on the ribbon, so each ribbon's wobble sits at a different
                    // phase.
                    float lean = 1f + 0.22f * Mathf.Sin(y * Mathf.PI * (1.6f + g * 0.35f));
                    // Reaches 0.18 at the tip, where SmoothStep returns its upper value 1,
                    // pinching the tip further.
                    float peak = Mathf.Lerp(1f, 0.18f, Mathf.SmoothStep(0.55f, 1f, y));
                    // The product of the three factors, halved to give a half-width.
                    float halfWidthScaled = halfWidth * lean * peak * 0.5f;
                    float x0 = -halfWidthScaled, x1 = halfWidthScaled;

                    // A row's left and right vertices lie on the ribbon's axis at
                    // ±halfWidthScaled. U is 0 on the left edge and 1 on the right, and v equals
                    // the height.
                    vertices[v] = new Vector3(x0 * cos, y, x0 * sin); uvs[v++] = new Vector2(0f, y);
                    vertices[v] = new Vector3(x1 * cos, y, x1 * sin); uvs[v++] = new Vector2(1f, y);
                }
            }

            // Each ribbon has rows - 1 quads of two triangles: 6 rows give 5 × 6 × 3 = 90 indices,
            // or 30 triangles.
            var indices = new int[(rows - 1) * 6 * BushCrossQuads];
            int ti = 0;
            for (int g = 0; g < BushCrossQuads; g++)
            {
                // Each ribbon's vertices start at g × rows × 2, matching the order in which they
                // were written above.
                int baseV = g * rows * 2;
                for (int r = 0; r < rows - 1; r++)
                {
                    int i0 = baseV + r * 2;
                    // i0 and i0+1 are row r's left and right vertices, and i0+2 and i0+3 are row
                    // r+1's. The two triangles share the edge from i0+1 to i0+2 and have the same
                    // winding.
                    indices[ti++] = i0; indices[ti++] = i0 + 1; indices[ti++] = i0 + 2;
                    indices[ti++] = i0 + 2; indices[ti++] = i0 + 1; indices[ti++] = i0 + 3;
                }
            }

            var mesh = new Mesh
            {
                name = "GpuSeaweed Bush",
                vertices = vertices,
                triangles = indices,
                uv = uvs
            };
            // Normals follow the triangle winding, and bounds come from the vertices.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// One chunk's drawable seaweed: the matrix buffer written by Scatter, its material copy,
        /// the padded world bounds used for culling, dig tests and drawing, and the full instance
        /// count. It is a class, so an entry stays the same object as it moves from _building to
        /// _draws or is released in place.
        /// </summary>
        private sealed class ChunkDraw
        {
            public Chunk chunk;
            public ComputeBuffer matrixBuffer;
            public Material material;
            public Bounds worldBounds;
            /// <summary>
            /// The full count written at build time. DrawAll may draw fewer by distance band or
            /// fallback density.
            /// </summary>
            public int instanceCount;
        }
    }
}
