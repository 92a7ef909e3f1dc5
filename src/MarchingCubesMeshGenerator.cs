/*
 * Turns a density field into a grid of chunk meshes. For each chunk coordinate, the density
 * generator fills a shared points buffer, the March kernel appends triangles to a shared triangle
 * buffer, and those triangles are read back into the chunk's Mesh and, if enabled, its
 * MeshCollider. A full build either runs in one synchronous pass or, when ShouldSpreadGeneration
 * is true, queues every chunk for a coroutine that reads each chunk back across frames. Edits call
 * BeginEdit, rebuild single chunks or every chunk overlapping a density-space box, then call
 * EndEdit, which raises MeshReady. Chunks that yield no triangles are dropped from the registry,
 * and outside Play mode the GPU buffers are freed after each batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Builds a grid of terrain chunk meshes from a density field using a Marching Cubes
    /// compute shader.
    ///
    /// Design:
    ///  - A "Chunks" child sits at local position (0,0,0) under the generator and holds
    ///    one child object per chunk.
    ///  - Density space is the generator's local space; the chunk grid is centred on it.
    /// </summary>
    [AddComponentMenu("BelnoDor/Ultimate Procedural Underwater And Islands/Marching Cubes Mesh Generator")]
    public sealed class MarchingCubesMeshGenerator : MonoBehaviour
    {
        // Name reused by both regular gen and baked-volume binding; keep it stable
        // so prefab instances and existing scene refs still resolve.
        const string ChunkHolderName = "Chunks";

        // ------------------------------------------------------------ fields

        [Tooltip("Where the terrain shape comes from (usually a Noise Density Generator). Swap it to drive the landscape from your own density source.")]
        [SerializeField] DensityGenerator densityGenerator;
        [Tooltip("The Marching Cubes compute shader that turns the density field into meshes. Wired automatically; use Repair References if it is missing.")]
        [SerializeField] ComputeShader marchingCubesShader;
        [Tooltip("Material every terrain chunk is drawn with. Usually managed from the Coloring section.")]
        [SerializeField] Material material;

        /// <summary>
        /// With the defaults of 8 chunks per axis at 32 units each, the grid spans 256 density
        /// units per axis, from -128 to 128 around the generator.
        /// </summary>
        [Tooltip("How many chunks the world is split into along each axis. Total world size = Num Chunks × Bounds Size.\nHigher = a larger world (and more to generate).\nLower = a smaller, cheaper world.")]
        [SerializeField] Vector3Int numChunks = new Vector3Int(8, 8, 8);

        [Tooltip("World size of a single chunk, in metres. Scales the whole landscape.\nHigher = each chunk (and the overall terrain) is bigger.\nLower = a smaller, more compact terrain.")]
        [SerializeField] float boundsSize = 32;

        /// <summary>
        /// N points give N-1 marching cubes per axis. At the defaults of 30 points and 32 units,
        /// the spacing is 32/29 ≈ 1.10 units.
        /// </summary>
        [Tooltip("Mesh detail: how many sample points fit across one chunk.\nHigher = finer, smoother terrain — but slower to build and heavier on memory.\nLower = chunkier, faster terrain.")]
        [Range(2, 100)]
        [SerializeField] int numPointsPerAxis = 30;

        [Tooltip("Shifts where the terrain is sampled from the noise. Move it to slide the landscape to a different part of the pattern without changing the seed.")]
        [SerializeField] Vector3 offset = Vector3.zero;

        /// <summary>
        /// Passed unchanged to the March kernel as isoLevel on every dispatch.
        /// </summary>
        [Tooltip("The cut-off that decides solid ground from empty air.\nHigher = thins the terrain away (more open space, smaller hills).\nLower = fills more in (more solid rock). 0 is a good default.")]
        [SerializeField] float isoLevel = 0;

        [Tooltip("Build mesh colliders so the terrain is solid for physics and raycasts.\nON: required for walking on it and for digging tools (keep this on).\nOFF: purely visual terrain with no collision.")]
        [SerializeField] bool generateColliders = true;

        [Tooltip("Draw a wireframe box around every chunk in the Scene view (a debugging aid).\nON: shows the chunk grid.\nOFF: no gizmo (normal).")]
        [SerializeField] bool showBoundsGizmo = false;

        [Tooltip("Colour of the chunk wireframe gizmo (only used when Show Bounds Gizmo is on).")]
        [SerializeField] Color boundsGizmoColor = new Color(1, 1, 1, 0.25f);

        // ------------------------------------------------------------ runtime state

        GameObject _chunkHolder;

        // Registry of live chunks.
        readonly List<Chunk> _chunks = new List<Chunk>();
        /// <summary>
        /// Lookup by grid coordinate, kept in step with _chunks. RegisterChunk and
        /// ReleaseEmptyChunk always update both together.
        /// </summary>
        readonly Dictionary<Vector3Int, Chunk> _chunksByCoord = new Dictionary<Vector3Int, Chunk>();

        /// <summary>
        /// Chosen when hide flags are computed: true leaves chunk objects savable, false marks them
        /// DontSaveInEditor and DontSaveInBuild.
        /// </summary>
        public bool SaveChunksInScene { get; set; } = true;

        /// <summary>
        /// Set for the whole of a full build, synchronous or async, and cleared by FinishGeneration
        /// or Clear. While it is set, IsGenerated reports false.
        /// </summary>
        bool _generationInProgress;
        /// <summary>
        /// The running AsyncBuildLoop coroutine, or null. It is non-null exactly while the loop is
        /// draining the queue.
        /// </summary>
        Coroutine _asyncBuildRoutine;
        /// <summary>
        /// Marks the current async run as a full generate, so that the end of the loop calls
        /// FinishGeneration instead of the lighter edit notification.
        /// </summary>
        bool _asyncFullRegen;

        /// <summary>
        /// FIFO order of chunk coordinates waiting for async rebuild. The companion set below keeps
        /// each coordinate in here at most once.
        /// </summary>
        readonly List<Vector3Int> _asyncBuildQueue = new List<Vector3Int>();
        /// <summary>
        /// Mirrors _asyncBuildQueue for O(1) duplicate checks. A coordinate is removed as it is
        /// dequeued, so it can be queued again while it is still building.
        /// </summary>
        readonly HashSet<Vector3Int> _asyncBuildQueued = new HashSet<Vector3Int>();

        /// <summary>
        /// Raised after density is written for a chunk and before marching. The arguments are the
        /// points buffer, points per axis, chunk size, chunk centre, offset and point spacing.
        /// </summary>
        public event Action<ComputeBuffer, int, float, Vector3, Vector3, float> DensityGenerated;
        /// <summary>
        /// Raised after a full build or an edit batch. LastMeshReadyWasFullRegen tells the two
        /// cases apart.
        /// </summary>
        public event Action MeshReady;

        /// <summary>True when the last MeshReady was a full regen (e.g. a full Generate).</summary>
        public bool LastMeshReadyWasFullRegen { get; private set; }

        /// <summary>
        /// Append buffer that receives the March kernel's triangles. Every chunk rebuild reuses it,
        /// so only one chunk can be processed at a time.
        /// </summary>
        ComputeBuffer _triangleBuffer;
        /// <summary>
        /// Scratch density samples for the chunk being built: one float4 per point, filled by the
        /// density generator.
        /// </summary>
        ComputeBuffer _pointsBuffer;
        /// <summary>
        /// One-int buffer that receives the triangle buffer's append counter through CopyCount, so
        /// the triangle total can be read on the CPU.
        /// </summary>
        ComputeBuffer _triCountBuffer;

        /// <summary>Marching Cubes triangulation lookup table on the GPU.</summary>
        ComputeBuffer _triangulationBuffer;

        /// <summary>
        /// Cached March kernel index. -1 means not looked up yet, or no shader assigned.
        /// </summary>
        int _marchKernel = -1;
        /// <summary>
        /// The shader the cached kernel index belongs to. If the assigned shader changes, the index
        /// is looked up again.
        /// </summary>
        ComputeShader _marchKernelShader;

        /// <summary>
        /// Cubes handled per axis by one thread group in the dispatch arithmetic below.
        /// </summary>
        readonly static int ThreadGroupSize = 8;

        // Vector3 (12) + 2 * Vector3 (24) = 36 bytes.
        const int TriangleStrideBytes = 36;

        // Reused CPU-side buffers to avoid per-chunk allocations during rebuilds.
        struct Triangle
        {
            /// <summary>
            /// Field order and size must match the 36-byte stride used for the GPU buffer and for
            /// reinterpreting readback data.
            /// </summary>
            public Vector3 A, B, C;
            /// <summary>
            /// Index 0 gives A, 1 gives B, and any other value gives C.
            /// </summary>
            public Vector3 this[int i] => i == 0 ? A : i == 1 ? B : C;
        }
        /// <summary>
        /// Grows to the next power of two of the largest triangle count seen. For example, 300
        /// triangles allocate 512 entries, which are reused until a chunk needs more.
        /// </summary>
        Triangle[] _triReadback;
        /// <summary>
        /// Holds three unshared vertices per triangle, grown in step with _indexScratch.
        /// </summary>
        Vector3[] _vertScratch;
        /// <summary>
        /// Filled once with 0,1,2,… up to its length. Because vertices are never shared, this
        /// identity list is a valid index buffer for any vertex count that fits.
        /// </summary>
        int[] _indexScratch;

        public float BoundsSize => boundsSize;
        public int NumPointsPerAxis => numPointsPerAxis;
        public Vector3Int NumChunks => numChunks;
        public float IsoLevel => isoLevel;
        public bool GenerateColliders => generateColliders;
        public Material Material => material;
        public DensityGenerator Density => densityGenerator;

        /// <summary>True when chunk meshes exist (including editor full generate). Not async-only.</summary>
        public bool IsGenerated => _chunkHolder != null && !_generationInProgress;

        /// <summary>
        /// Fixed for the run by ShouldSpreadGeneration. Callers use it to choose EnqueueChunkBuild
        /// over RebuildChunk.
        /// </summary>
        public bool UsesAsyncBuild => UseAsyncReadback;

        static bool UseAsyncReadback => WebGlLandscapeSupport.ShouldSpreadGeneration;

        /// <summary>Chunks currently in <see cref="_chunks"/> (read-only for async queue checks).</summary>
        public IReadOnlyList<Chunk> ActiveChunks => _chunks;

        /// <summary>
        /// Applied to the holder and to each chunk, both when created and when reused in
        /// InitChunks, so toggling SaveChunksInScene takes effect on the next build.
        /// </summary>
        HideFlags ChunkHideFlags => SaveChunksInScene ? HideFlags.None : HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

        int MarchKernel
        {
            get
            {
                // Looks the kernel up again after Configure swaps the shader, so a stale index is
                // never used with a different shader.
                if (_marchKernel < 0 || _marchKernelShader != marchingCubesShader)
                {
                    _marchKernelShader = marchingCubesShader;
                    _marchKernel = marchingCubesShader != null ? marchingCubesShader.FindKernel("March") : -1;
                }
                return _marchKernel;
            }
        }

        /// <summary>
        /// These clamps only run when Inspector values change. They keep the chunk count at least 1
        /// per axis and the chunk size positive, so the divisions by boundsSize in the coordinate
        /// maths stay finite.
        /// </summary>
        void OnValidate()
        {
            numChunks = Vector3Int.Max(numChunks, Vector3Int.one);
            boundsSize = Mathf.Max(0.01f, boundsSize);
        }

        /// <summary>
        /// Frees the triangulation table as well as the scratch buffers.
        /// </summary>
        void OnDestroy() => ReleaseBuffers();

        /// <summary>
        /// Only swaps references. Nothing is rebuilt until Generate is called, and the kernel index
        /// refreshes itself through MarchKernel.
        /// </summary>
        public void Configure(DensityGenerator density, ComputeShader marchingCubes, Material chunkMaterial)
        {
            densityGenerator = density;
            marchingCubesShader = marchingCubes;
            material = chunkMaterial;
        }

        public void SetDensityGenerator(DensityGenerator density) => densityGenerator = density;

        // ------------- generation API (density space) --------
        //
        // These methods operate in the generator's local (density) frame.

        public void Generate()
        {
            // On a missing reference this logs an error and leaves any existing chunks untouched.
            if (!ValidateReferences()) return;

            // Async mode returns at once; the chunks fill in over later frames and MeshReady fires
            // when the queue is empty.
            if (UseAsyncReadback)
            {
                StartAsyncGenerate();
                return;
            }

            GenerateImmediate();
        }

        /// <summary>
        /// When <see cref="CompressedProceduralVolume"/> has already instantiated child chunk objects,
        /// binds them instead of regenerating mesh data. Returns false if regeneration is required.
        /// </summary>
        public bool BindBakedVolume()
        {
            // Returns true without rebinding if meshes already exist and no build is running.
            if (IsGenerated) return true;
            if (!ValidateReferences()) return false;

            // The true argument includes inactive objects, so chunks that were disabled are still
            // found and rebound.
            var existingChunks = GetComponentsInChildren<Chunk>(true);
            if (existingChunks.Length == 0) return false;

            // Prefers the named holder. Otherwise it falls back to the parent of the first chunk
            // found; a chunk with no parent makes binding fail.
            var container = transform.Find(ChunkHolderName);
            if (container == null)
                container = existingChunks[0].transform.parent;
            if (container == null) return false;

            _chunkHolder = container.gameObject;
            // Allocates buffers so later edits can rebuild these chunks without a fresh generate.
            EnsureBuffers();
            _chunks.Clear();
            _chunksByCoord.Clear();

            // RegisterChunk skips duplicate coordinates, so if two children share a coordinate,
            // the first one in child order is kept.
            for (int i = 0; i < existingChunks.Length; i++)
            {
                var chunk = existingChunks[i];
                if (chunk == null) continue;

                // The third argument is false here, whereas InitChunks and CreateChunk pass
                // keepMesh true.
                chunk.Setup(material, generateColliders, false);
                RegisterChunk(chunk);
            }

            // False when every child entry was null, in which case the caller is expected to
            // regenerate.
            return _chunks.Count > 0;
        }

        void GenerateImmediate()
        {
            if (!ValidateReferences()) return;

            // Keeps IsGenerated false until FinishGeneration, so rebuild calls made during the
            // pass return early.
            _generationInProgress = true;
            EnsureBuffers();
            CreateChunkHolder();
            InitChunks();

            // Iterates backwards because ReleaseEmptyChunk removes entries from _chunks during the
            // loop.
            for (int i = _chunks.Count - 1; i >= 0; i--)
            {
                if (!UpdateChunkMesh(_chunks[i]))
                    ReleaseEmptyChunk(_chunks[i]);
            }

            // Runs once after every chunk is built, so listeners see one MeshReady for the whole
            // grid.
            FinishGeneration();
        }

        void FinishGeneration()
        {
            // MeshCollider.sharedMesh assignment marks the PhysX scene dirty but does NOT
            // flush the BVH on its own — a raycast issued later in the SAME frame still
            // hits the stale scene. Flush explicitly so digging / radius apply at once.
            if (Application.isPlaying && generateColliders)
                Physics.SyncTransforms();

            // Cleared before MeshReady fires, so handlers already see IsGenerated as true.
            _generationInProgress = false;
            LastMeshReadyWasFullRegen = true;
            MeshReady?.Invoke();
            MaybeReleaseEditorBuffers();
        }

        public void Clear()
        {
            // Stops any async build first, so the coroutine cannot touch chunks or buffers after
            // they are destroyed below.
            if (_asyncBuildRoutine != null)
            {
                StopCoroutine(_asyncBuildRoutine);
                _asyncBuildRoutine = null;
            }
            _asyncBuildQueue.Clear();
            _asyncBuildQueued.Clear();
            _asyncFullRegen = false;
            _generationInProgress = false;

            // Each chunk is told to destroy or disable itself before its holder is destroyed along
            // with any remaining children.
            for (int i = _chunks.Count - 1; i >= 0; i--)
            {
                if (_chunks[i] != null) _chunks[i].DestroyOrDisable();
            }
            _chunks.Clear();
            _chunksByCoord.Clear();

            if (_chunkHolder != null)
            {
                // Destroy is deferred to the end of the frame and is only allowed in Play mode, so
                // edit mode needs DestroyImmediate.
                if (Application.isPlaying) Destroy(_chunkHolder);
                else DestroyImmediate(_chunkHolder);
                _chunkHolder = null;
            }

            // Also releases the triangulation table; the next EnsureBuffers uploads it again.
            ReleaseBuffers();
        }

        // ------------- world-space <-> density-space ----------------------

        public Vector3 WorldToDensity(Vector3 worldPoint) =>
            transform.InverseTransformPoint(worldPoint);

        /// <summary>
        /// Both conversions use the full host transform, including rotation and scale, because
        /// chunks are parented at the host's local origin.
        /// </summary>
        public Vector3 DensityToWorld(Vector3 densityPoint) =>
            transform.TransformPoint(densityPoint);

        /// <summary>World metres per density unit (includes host lossy scale).</summary>
        public float DensityToWorldScale => transform.lossyScale.x;

        /// <summary>Density-space centre of the chunk at the given coordinate.</summary>
        public Vector3 GetChunkDensityCentre(Vector3Int coord) =>
            CentreFromCoord(coord);

        /// <summary>Inverse of <see cref="GetChunkDensityCentre"/> using the nearest grid coord.</summary>
        public Vector3Int GetChunkCoordFromDensityCentre(Vector3 centre)
        {
            // Rounds to the nearest coordinate. With 8 chunks of 32 units the origin is -112, so
            // centre 112 gives (112 + 112) / 32 = 7.
            var origin = ChunkGridOrigin();
            // The result can fall outside 0..numChunks-1 because no clamping is done.
            var p = (centre - origin) / boundsSize;
            return new Vector3Int(
                Mathf.RoundToInt(p.x),
                Mathf.RoundToInt(p.y),
                Mathf.RoundToInt(p.z));
        }

        /// <summary>
        /// Bounding box in chunk-coord space that covers the density-space bounds. Includes a
        /// one-chunk margin so rounding doesn't clip edge cases.
        /// </summary>
        public void GetChunkCoordRange(Bounds densityBounds, out Vector3Int min, out Vector3Int max)
        {
            // The origin is chunk (0,0,0)'s centre rather than its corner, so chunk c covers
            // fractional positions c-0.5 to c+0.5. This is why one extra chunk is added on each
            // side.
            var origin = ChunkGridOrigin();
            var minP = (densityBounds.min - origin) / boundsSize;
            var maxP = (densityBounds.max - origin) / boundsSize;
            // Example with origin -112 and size 32: a box from -100 to -90 gives minP 0.375 and
            // maxP 0.6875, so the range is -1..2 before grid clipping.
            min = new Vector3Int(
                Mathf.FloorToInt(minP.x) - 1,
                Mathf.FloorToInt(minP.y) - 1,
                Mathf.FloorToInt(minP.z) - 1);
            // The result can exceed the grid. EnumerateChunkCoordsInDensityBounds drops
            // out-of-range coordinates.
            max = new Vector3Int(
                Mathf.CeilToInt(maxP.x) + 1,
                Mathf.CeilToInt(maxP.y) + 1,
                Mathf.CeilToInt(maxP.z) + 1);
        }

        /// <summary>
        /// Density-space centre of chunk (0,0,0); the chunk grid is centred on the generator.
        /// </summary>
        Vector3 ChunkGridOrigin() =>
            (-(Vector3)numChunks * boundsSize) * 0.5f
            + Vector3.one * boundsSize * 0.5f;

        // ------------- incremental edits (Dig / Build) --------------------
        // Call BeginEdit() before a batch of brush strokes and EndEdit() after, so GPU buffers
        // stay allocated across the whole drag.

        public void BeginEdit()
        {
            // Allocation is skipped when the buffers already match numPointsPerAxis, so calling
            // this per stroke is cheap.
            EnsureBuffers();
        }

        public void EndEdit(bool syncColliders)
        {
            // A deferred stroke passes false here. Its colliders are reassigned later through
            // BakeColliderDeferred, which does no physics flush.
            if (syncColliders && Application.isPlaying && generateColliders)
                Physics.SyncTransforms();

            // Marks this MeshReady as incremental, so listeners can skip work reserved for full
            // rebuilds.
            LastMeshReadyWasFullRegen = false;
            MeshReady?.Invoke();
            // Outside Play mode, GPU buffers are freed after every batch. The next BeginEdit
            // allocates them again.
            MaybeReleaseEditorBuffers();
        }

        public Chunk GetOrCreateChunk(Vector3Int coord)
        {
            // Out-of-grid coordinates return null. Callers skip null rather than growing the grid.
            if (coord.x < 0 || coord.y < 0 || coord.z < 0
                || coord.x >= numChunks.x || coord.y >= numChunks.y || coord.z >= numChunks.z)
                return null;

            // A registered entry whose object was destroyed compares equal to null; it is dropped,
            // so the new chunk created for that coordinate is registered in its place.
            if (_chunksByCoord.TryGetValue(coord, out var existing))
            {
                if (existing != null) return existing;
                _chunksByCoord.Remove(coord);
                _chunks.Remove(existing);
            }

            // Makes sure the holder exists before parenting, since a chunk may be created by an
            // edit before any full build.
            CreateChunkHolder();
            return CreateChunk(coord);
        }

        public bool RebuildChunk(Chunk chunk, bool deferColliderBake = false)
        {
            if (chunk == null) return false;

            // A chunk that ends up empty after an edit is unregistered and destroyed or disabled.
            // A later edit in the same place creates it again through GetOrCreateChunk.
            bool hasMesh = UpdateChunkMesh(chunk, deferColliderBake);
            if (!hasMesh) ReleaseEmptyChunk(chunk);
            return hasMesh;
        }

        /// <summary>
        /// Rebuild only chunks whose AABB overlaps the given density-space (host-local) bounds.
        /// </summary>
        public void RebuildChunksIntersecting(Bounds densityBounds, bool deferColliderBake = false)
        {
            // Does nothing while a full build is running or before any build exists.
            if (!IsGenerated) return;

            BeginEdit();
            foreach (var coord in EnumerateChunkCoordsInDensityBounds(densityBounds))
            {
                // The coordinate range is padded by one chunk, so each candidate is checked
                // against its real box before any GPU work is done.
                var chunkBounds = new Bounds(CentreFromCoord(coord), Vector3.one * boundsSize);
                if (!chunkBounds.Intersects(densityBounds)) continue;

                // Can create chunks that were removed as empty, so digging or building into empty
                // space produces new geometry.
                var chunk = GetOrCreateChunk(coord);
                if (chunk != null) RebuildChunk(chunk, deferColliderBake);
            }
            // A deferred bake skips the physics flush, matching the colliders that were left
            // unassigned during the stroke.
            EndEdit(syncColliders: !deferColliderBake);
        }

        public IEnumerable<Vector3Int> EnumerateChunkCoordsInDensityBounds(Bounds densityBounds)
        {
            // Results are lazy; each call re-reads numChunks and boundsSize when enumeration
            // starts.
            GetChunkCoordRange(densityBounds, out var minC, out var maxC);
            for (int x = minC.x; x <= maxC.x; x++)
            {
                // Each axis is clipped separately, so a box partly outside the grid still yields
                // its in-range chunks.
                if (x < 0 || x >= numChunks.x) continue;
                for (int y = minC.y; y <= maxC.y; y++)
                {
                    if (y < 0 || y >= numChunks.y) continue;
                    for (int z = minC.z; z <= maxC.z; z++)
                    {
                        if (z < 0 || z >= numChunks.z) continue;
                        yield return new Vector3Int(x, y, z);
                    }
                }
            }
        }

        /// <summary>Reassign a chunk's collider at end of an edit stroke (no physics flush).</summary>
        public void BakeColliderDeferred(Chunk chunk)
        {
            // Chunks without a MeshCollider, or a generator with colliders turned off, are left
            // alone.
            if (chunk == null || !generateColliders) return;
            if (!chunk.TryGetComponent<MeshCollider>(out var collider)) return;

            var mesh = chunk.Mesh;
            // Clearing before reassigning makes the collider take the new shape even when the same
            // Mesh object is assigned again.
            collider.sharedMesh = null;
            collider.convex = false;
            // An empty mesh leaves the collider with no shape rather than an empty one.
            if (mesh != null && mesh.vertexCount > 0)
                collider.sharedMesh = mesh;
        }

        // ------------- internal -------------

        bool ValidateReferences()
        {
            // Checks are ordered so that the first missing piece is the one logged, and the method
            // returns at that point.
            if (densityGenerator == null)
            {
                Debug.LogError("MarchingCubesMeshGenerator: no Density Generator assigned.", this);
                return false;
            }
            if (densityGenerator.densityShader == null)
            {
                Debug.LogError("MarchingCubesMeshGenerator: the Density Generator has no compute shader assigned.", this);
                return false;
            }
            if (marchingCubesShader == null)
            {
                Debug.LogError("MarchingCubesMeshGenerator: no Marching Cubes compute shader assigned.", this);
                return false;
            }
            return true;
        }

        void InitChunks()
        {
            // The registry is rebuilt from scratch. Only child objects that survive the loop below
            // end up registered.
            _chunks.Clear();
            _chunksByCoord.Clear();

            // Reuse any existing Chunk children whose grid coord still lies within the grid.
            // This preserves mesh / material / collider components.
            var existing = new List<Chunk>(GetComponentsInChildren<Chunk>(true));

            // Visits every grid coordinate in x, y, z order, which sets the order of _chunks.
            for (int x = 0; x < numChunks.x; x++)
            {
                for (int y = 0; y < numChunks.y; y++)
                {
                    for (int z = 0; z < numChunks.z; z++)
                    {
                        var coord = new Vector3Int(x, y, z);
                        Chunk chunk = null;
                        // Linear search over the remaining children; a match is removed so no
                        // child is claimed by two coordinates.
                        for (int i = 0; i < existing.Count; i++)
                        {
                            if (existing[i] != null && existing[i].Coord == coord)
                            {
                                chunk = existing[i];
                                existing.RemoveAt(i);
                                break;
                            }
                        }

                        // Reused children are registered here. New ones register themselves inside
                        // CreateChunk.
                        if (chunk == null) chunk = CreateChunk(coord);
                        else RegisterChunk(chunk);

                        // Runs Setup again on both reused and new chunks, so material and collider
                        // settings follow the current Inspector values.
                        chunk.Setup(material, generateColliders, keepMesh: true);
                        chunk.gameObject.hideFlags = ChunkHideFlags;
                    }
                }
            }

            // Any leftover Chunks are out-of-range; drop them.
            for (int i = 0; i < existing.Count; i++)
            {
                // Leftovers include children whose coordinate lies outside a shrunken grid, and
                // duplicates of a coordinate already claimed.
                if (existing[i] != null) existing[i].DestroyOrDisable();
            }
        }

        /// <summary>
        /// Requires _chunkHolder to exist; every caller runs CreateChunkHolder first.
        /// </summary>
        Chunk CreateChunk(Vector3Int coord)
        {
            // Chunks sit at the holder's origin; only the coord is stored on the chunk.
            var go = new GameObject(
                $"Chunk ({coord.x}, {coord.y}, {coord.z})")
            {
                hideFlags = ChunkHideFlags
            };

            // Vertices are produced in density space, so the chunk uses an identity local
            // transform under the holder, which itself sits at the host origin.
            go.transform.SetParent(_chunkHolder.transform, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            var chunk = go.AddComponent<Chunk>();
            // Coord is set before registering, because RegisterChunk keys the dictionary on it.
            chunk.Coord = coord;
            chunk.Setup(material, generateColliders, keepMesh: true);

            RegisterChunk(chunk);
            return chunk;
        }

        void RegisterChunk(Chunk chunk)
        {
            // Keeps the list and dictionary in step. A second chunk with the same coordinate is
            // ignored and not registered.
            if (!_chunksByCoord.ContainsKey(chunk.Coord))
            {
                _chunksByCoord.Add(chunk.Coord, chunk);
                _chunks.Add(chunk);
            }
        }

        void ReleaseEmptyChunk(Chunk chunk)
        {
            if (chunk == null) return;
            // Removal happens before DestroyOrDisable, so later lookups cannot return this chunk.
            _chunksByCoord.Remove(chunk.Coord);
            _chunks.Remove(chunk);
            chunk.DestroyOrDisable();
        }

        /// <summary>
        /// Recompute the mesh for a single chunk. Uses the shared
        /// _triangleBuffer / _pointsBuffer scratch so no extra GPU memory is allocated per chunk.
        /// </summary>
        bool UpdateChunkMesh(Chunk chunk, bool deferColliderBake = false)
        {
            // Steps here must run in order: collider detach, density and march dispatch, then
            // count copy before reading triangles.
            EnsureBuffers();

            // Either detaches the collider now, or leaves it attached when the bake is deferred.
            // In both cases the collider is passed on so ApplyChunkMesh can reassign it.
            MeshCollider collider = PrepareColliderForRebuild(chunk, deferColliderBake);
            DispatchChunkCompute(chunk);

            // Copies the append counter written by the March kernel; reading the triangle buffer
            // alone would not give the count.
            ComputeBuffer.CopyCount(_triangleBuffer, _triCountBuffer, 0);
            int[] countData = new int[1];
            // GetData blocks until the GPU work queued above has finished, which makes this path
            // synchronous.
            _triCountBuffer.GetData(countData);
            int numTris = countData[0];

            // With zero triangles the mesh is cleared and false is returned, so the caller
            // releases the chunk.
            if (numTris <= 0)
                return ApplyChunkMesh(chunk, null, 0, collider, deferColliderBake);

            // Grows only when needed, so most rebuilds reuse the same array.
            if (_triReadback == null || _triReadback.Length < numTris)
                _triReadback = new Triangle[Mathf.NextPowerOfTwo(numTris)];

            // Only the first numTris entries are copied; anything beyond them in the array is
            // stale and ignored.
            _triangleBuffer.GetData(_triReadback, 0, 0, numTris);
            return ApplyChunkMesh(chunk, _triReadback, numTris, collider, deferColliderBake);
        }

        /// <summary>
        /// With deferral, the collider keeps its current assignment until BakeColliderDeferred runs
        /// at the end of the stroke.
        /// </summary>
        MeshCollider PrepareColliderForRebuild(Chunk chunk, bool deferColliderBake)
        {
            MeshCollider collider = null;
            // The returned collider is null when colliders are off or the chunk has no
            // MeshCollider, and ApplyChunkMesh then skips all collider work.
            if (generateColliders && chunk.TryGetComponent<MeshCollider>(out collider) && !deferColliderBake)
            {
                collider.sharedMesh = null;
            }
            return collider;
        }

        void DispatchChunkCompute(Chunk chunk)
        {
            // -1 because a row of N density points spans N-1 cubes.
            int numThreadsPerAxis = Mathf.CeilToInt((numPointsPerAxis - 1) / (float)ThreadGroupSize);
            // Spans exactly one chunk. With 32 units and 30 points, the spacing is 32 / 29 ≈
            // 1.103.
            float pointSpacing = boundsSize / (numPointsPerAxis - 1);

            Vector3 chunkLocalCentre = CentreFromCoord(chunk.Coord);
            // The full grid size is passed so the density generator can shape terrain relative to
            // the whole world, not just this chunk.
            Vector3 gridWorldExtent = (Vector3)numChunks * boundsSize;

            // Overwrites _pointsBuffer with this chunk's density; the march below reads it
            // straight away.
            densityGenerator.Generate(
                _pointsBuffer,
                numPointsPerAxis,
                boundsSize,
                gridWorldExtent,
                chunkLocalCentre,
                offset,
                pointSpacing
            );
            // Listeners get the live points buffer, which the next chunk overwrites, so they must
            // use it before this call returns.
            DensityGenerated?.Invoke(_pointsBuffer, numPointsPerAxis, boundsSize, chunkLocalCentre, offset, pointSpacing);

            // Fetched once so every SetBuffer and the Dispatch use the same kernel index.
            int marchKernel = MarchKernel;
            // Resets the append counter, so triangles from the previous chunk are not counted
            // again.
            _triangleBuffer.SetCounterValue(0);
            marchingCubesShader.SetBuffer(marchKernel, "points", _pointsBuffer);
            marchingCubesShader.SetBuffer(marchKernel, "triangles", _triangleBuffer);
            marchingCubesShader.SetBuffer(marchKernel, "_triangulationBuffer", _triangulationBuffer);
            marchingCubesShader.SetInt("numPointsPerAxis", numPointsPerAxis);
            marchingCubesShader.SetFloat("isoLevel", isoLevel);

            // At the default of 30 points, ceil(29/8) = 4 groups per axis, or 64 groups in total.
            marchingCubesShader.Dispatch(marchKernel, numThreadsPerAxis, numThreadsPerAxis, numThreadsPerAxis);
        }

        /// <summary>
        /// Returns whether the chunk kept any geometry. The same method handles the empty case, so
        /// callers can release the chunk on false.
        /// </summary>
        bool ApplyChunkMesh(Chunk chunk, Triangle[] tris, int numTris, MeshCollider collider, bool deferColliderBake)
        {
            var mesh = chunk.Mesh;
            // The mesh is cleared even on the empty path, so a released chunk holds no old
            // geometry.
            mesh.Clear();

            // An empty result also strips the collider's shape, whether or not the bake was
            // deferred.
            if (numTris <= 0 || tris == null)
            {
                if (collider != null)
                {
                    collider.sharedMesh = null;
                    collider.convex = false;
                }
                return false;
            }

            // Every triangle gets three vertices of its own; none are welded. For example, 1,000
            // triangles give 3,000 vertices.
            int vertexCount = numTris * 3;

            // Both arrays grow together to the same power-of-two size, and the index array is
            // filled only when it is reallocated.
            if (_vertScratch == null || _vertScratch.Length < vertexCount)
            {
                int size = Mathf.NextPowerOfTwo(vertexCount);
                _vertScratch = new Vector3[size];
                _indexScratch = new int[size];
                for (int i = 0; i < size; i++) _indexScratch[i] = i;
            }

            // Unpacks the triangle readback into one flat vertex list, in A, B, C order for each
            // triangle.
            for (int i = 0; i < numTris; i++)
            {
                _vertScratch[i * 3 + 0] = tris[i].A;
                _vertScratch[i * 3 + 1] = tris[i].B;
                _vertScratch[i * 3 + 2] = tris[i].C;
            }

            // Uses the count overload, so only vertexCount entries of the larger scratch arrays
            // reach the mesh.
            mesh.SetVertices(_vertScratch, 0, vertexCount);
            // Bounds are skipped here and computed once below, after normals.
            mesh.SetIndices(_indexScratch, 0, vertexCount, MeshTopology.Triangles, 0, calculateBounds: false);
            // Because no vertices are shared, every triangle gets its own face normal, so the
            // surface shows flat facets.
            mesh.RecalculateNormals();
            // Needed so culling and the later collider use the new extent, since SetIndices was
            // told not to compute bounds.
            mesh.RecalculateBounds();

            if (collider != null && !deferColliderBake)
            {
                // Re-assign sharedMesh pointer so PhysX registers the new shape.
                // Must run every time; mesh vertex/triangle counts often stay equal.
                collider.sharedMesh = null;
                collider.convex = false;
                collider.sharedMesh = mesh;
            }
            return true;
        }

        // ------------- async chunk readback (WebGL) -------------

        void StartAsyncGenerate()
        {
            // A restart drops the old run's coroutine. The queue is then rebuilt from scratch, so
            // no half-finished chunk is processed twice.
            if (_asyncBuildRoutine != null)
            {
                StopCoroutine(_asyncBuildRoutine);
                _asyncBuildRoutine = null;
            }

            // IsGenerated stays false until the last chunk is read back, which blocks
            // RebuildChunksIntersecting meanwhile.
            _generationInProgress = true;
            EnsureBuffers();
            CreateChunkHolder();
            // Chunk objects and registration exist straight away; their meshes fill in as the
            // queue drains.
            InitChunks();

            _asyncBuildQueue.Clear();
            _asyncBuildQueued.Clear();
            // Queues every registered chunk in grid order, so terrain appears chunk by chunk
            // across frames.
            for (int i = 0; i < _chunks.Count; i++)
            {
                var coord = _chunks[i].Coord;
                if (_asyncBuildQueued.Add(coord))
                    _asyncBuildQueue.Add(coord);
            }

            // Edits enqueued during this run join the same queue, and the run still ends as a full
            // regen.
            _asyncFullRegen = true;
            _asyncBuildRoutine = StartCoroutine(AsyncBuildLoop());
        }

        /// <summary>Queue one chunk coord for async rebuild (dig/build path on WebGL).</summary>
        public void EnqueueChunkBuild(Vector3Int coord)
        {
            // Out-of-grid coordinates are ignored, matching GetOrCreateChunk.
            if (coord.x < 0 || coord.y < 0 || coord.z < 0
                || coord.x >= numChunks.x || coord.y >= numChunks.y || coord.z >= numChunks.z)
                return;

            // A coordinate already waiting is not queued twice, so repeated strokes on one chunk
            // cost one rebuild.
            if (_asyncBuildQueued.Add(coord))
                _asyncBuildQueue.Add(coord);

            // Outside Play mode the coordinate is only queued; nothing is built until a coroutine
            // is started.
            if (Application.isPlaying && _asyncBuildRoutine == null)
                _asyncBuildRoutine = StartCoroutine(AsyncBuildLoop());
        }

        /// <summary>
        /// Builds one chunk at a time. The shared GPU buffers are reused for every chunk, so the
        /// next dispatch waits until the previous readback has finished.
        /// </summary>
        IEnumerator AsyncBuildLoop()
        {
            while (_asyncBuildQueue.Count > 0)
            {
                // FIFO order: the oldest request is built first.
                var coord = _asyncBuildQueue[0];
                _asyncBuildQueue.RemoveAt(0);
                // Removing the coordinate from the set before building lets an edit during this
                // build queue it again, so the newer density is picked up.
                _asyncBuildQueued.Remove(coord);

                var chunk = GetOrCreateChunk(coord);
                // Skips a coordinate with no valid chunk without waiting a frame.
                if (chunk == null) continue;

                // Waits for the nested routine, which spreads the readbacks over as many frames as
                // the GPU needs.
                yield return BuildChunkAsync(chunk);
            }

            // Cleared before notifying, so a MeshReady handler that enqueues work starts a fresh
            // loop.
            _asyncBuildRoutine = null;

            // The flag is read at the end, so a full run that absorbed edits reports once as a
            // full regen.
            if (_asyncFullRegen)
            {
                _asyncFullRegen = false;
                // FinishGeneration flushes PhysX for collider settle and releases editor buffers.
                FinishGeneration();
            }
            else
            {
                // Live edits: flush colliders and notify listeners.
                if (Application.isPlaying && generateColliders)
                    Physics.SyncTransforms();
                LastMeshReadyWasFullRegen = false;
                MeshReady?.Invoke();
            }
        }

        IEnumerator BuildChunkAsync(Chunk chunk)
        {
            // Buffers may have been released or resized since the loop started, so they are
            // checked again for each chunk.
            EnsureBuffers();
            MeshCollider collider = PrepareColliderForRebuild(chunk, deferColliderBake: false);
            DispatchChunkCompute(chunk);
            // The count must be copied before the readback request, since the request reads
            // _triCountBuffer.
            ComputeBuffer.CopyCount(_triangleBuffer, _triCountBuffer, 0);

            // Non-blocking: the request completes over later frames while the coroutine yields.
            var countRequest = AsyncGPUReadback.Request(_triCountBuffer);
            while (!countRequest.done)
                yield return null;

            // A failed readback is treated like an empty chunk: the mesh is cleared and the chunk
            // released.
            if (countRequest.hasError)
            {
                ApplyChunkMesh(chunk, null, 0, collider, deferColliderBake: false);
                ReleaseEmptyChunk(chunk);
                yield break;
            }

            // Example: a count of 500 triangles asks for 500 × 36 = 18,000 bytes below.
            int numTris = countRequest.GetData<int>()[0];
            if (numTris <= 0)
            {
                ApplyChunkMesh(chunk, null, 0, collider, deferColliderBake: false);
                ReleaseEmptyChunk(chunk);
                yield break;
            }

            // The byte size read back must match the Triangle layout, or GetData<Triangle> would
            // misread the data. Reads only the filled front of the triangle buffer, starting at
            // offset 0.
            var triRequest = AsyncGPUReadback.Request(
                _triangleBuffer,
                numTris * TriangleStrideBytes,
                0);
            while (!triRequest.done)
                yield return null;

            if (triRequest.hasError)
            {
                ApplyChunkMesh(chunk, null, 0, collider, deferColliderBake: false);
                ReleaseEmptyChunk(chunk);
                yield break;
            }

            // Copies the readback into a managed array before the request's native data becomes
            // invalid.
            var tris = triRequest.GetData<Triangle>().ToArray();

            // Handles the case where ApplyChunkMesh still finds no geometry.
            if (!ApplyChunkMesh(chunk, tris, numTris, collider, deferColliderBake: false))
                ReleaseEmptyChunk(chunk);
        }

        /// <summary>Density-space centre of the chunk at the given coordinate.</summary>
        Vector3 CentreFromCoord(Vector3Int coord) =>
            ChunkGridOrigin() + (Vector3)coord * boundsSize;

        void CreateChunkHolder()
        {
            // The holder is created at most once per lifetime until Clear resets it.
            if (_chunkHolder != null) return;

            // An existing holder found by name is adopted, so repeated builds and reloaded scenes
            // do not stack extra holders.
            var existing = transform.Find(ChunkHolderName);
            if (existing != null)
            {
                _chunkHolder = existing.gameObject;
            }
            else
            {
                _chunkHolder = new GameObject(ChunkHolderName);

                // parent local, so that if the host later moves / rotates, chunks follow exactly.
                _chunkHolder.transform.SetParent(transform, false);
            }

            // An adopted holder gets an identity transform again, because chunk vertices assume
            // the holder sits exactly at the host origin.
            _chunkHolder.transform.localPosition = Vector3.zero;
            _chunkHolder.transform.localRotation = Quaternion.identity;
            _chunkHolder.transform.localScale = Vector3.one;

            // Hide flags are refreshed on every call that sets up the holder, so they follow
            // SaveChunksInScene.
            _chunkHolder.hideFlags = ChunkHideFlags;
        }

        /// <summary>
        /// True when GPU buffers exist for density sampling without rebuilding meshes.
        /// </summary>
        public bool BuffersReady =>
            _pointsBuffer != null && _pointsBuffer.IsValid();

        /// <summary>
        /// Allocate the shared GPU scratch buffers used for every chunk rebuild. Safe to call
        /// repeatedly; only re-allocates when the numPointsPerAxis changes.
        /// </summary>
        void EnsureBuffers()
        {
            // At 30 points per axis: 27,000 points, 24,389 cubes and a maximum of 121,945
            // triangles.
            int numPoints = numPointsPerAxis * numPointsPerAxis * numPointsPerAxis;
            int numVoxels = (numPointsPerAxis - 1) * (numPointsPerAxis - 1) * (numPointsPerAxis - 1);
            // Five triangles per cube is the Marching Cubes maximum, so the append buffer can
            // never overflow.
            int maxTriangleCount = numVoxels * 5;

            // Reallocation is tied to the point count, and the triangle buffer size follows from
            // the same setting.
            if (_pointsBuffer == null || numPoints != _pointsBuffer.count)
            {
                // Frees the old buffers before replacing them so GPU memory is not leaked.
                ReleaseMeshBuffers();
                _triangleBuffer = new ComputeBuffer(maxTriangleCount, TriangleStrideBytes, ComputeBufferType.Append);
                // Each sample is a float4, 16 bytes per point.
                _pointsBuffer = new ComputeBuffer(numPoints, sizeof(float) * 4, ComputeBufferType.Structured);
                // IndirectArguments is the buffer type CopyCount needs as its destination.
                _triCountBuffer = new ComputeBuffer(1, sizeof(int), ComputeBufferType.IndirectArguments);
            }

            // The lookup table does not depend on any setting, so it is uploaded once and kept
            // until ReleaseBuffers.
            if (_triangulationBuffer == null)
            {
                var table = MarchTables.Triangulation;
                _triangulationBuffer = new ComputeBuffer(table.Length, sizeof(int), ComputeBufferType.Structured);
                _triangulationBuffer.SetData(table);
            }
        }

        void MaybeReleaseEditorBuffers()
        {
            // In edit mode the buffers are not kept between builds; every edit batch reallocates
            // them.
            if (!Application.isPlaying) ReleaseBuffers();
        }

        /// <summary>
        /// Nulling the fields after Release lets EnsureBuffers detect that it must allocate.
        /// </summary>
        void ReleaseMeshBuffers()
        {
            _triangleBuffer?.Release();
            _pointsBuffer?.Release();
            _triCountBuffer?.Release();

            _triangleBuffer = null;
            _pointsBuffer = null;
            _triCountBuffer = null;
        }

        /// <summary>
        /// A full release, used on destroy, on Clear and after editor batches.
        /// </summary>
        void ReleaseBuffers()
        {
            ReleaseMeshBuffers();
            _triangulationBuffer?.Release();
            _triangulationBuffer = null;
        }

        /// <summary>
        /// Draws the same grid that CentreFromCoord defines, whether or not chunks exist.
        /// </summary>
        void OnDrawGizmos()
        {
            if (!showBoundsGizmo) return;

            Gizmos.color = boundsGizmoColor;
            // Only the box centre goes through the host transform; the box itself is drawn at size
            // boundsSize along world axes.
            var size = Vector3.one * boundsSize;

            for (int x = 0; x < numChunks.x; x++)
            {
                for (int y = 0; y < numChunks.y; y++)
                {
                    for (int z = 0; z < numChunks.z; z++)
                    {
                        var coord = new Vector3Int(x, y, z);
                        Gizmos.DrawWireCube(transform.TransformPoint(CentreFromCoord(coord)), size);
                    }
                }
            }
        }
    }
}
