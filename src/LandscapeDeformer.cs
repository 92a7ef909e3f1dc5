/*
 * Carves player edits into terrain density on the GPU and then gets the affected chunks rebuilt.
 * Each time the mesh generator reports a newly generated chunk density buffer, the ops that
 * overlap that chunk are collected: live ones are tested directly and baked ones are looked up
 * through a chunk-keyed index. They are then converted to density space and dispatched in batches.
 * Adding, clearing or replacing edits only records which chunk coordinates need regenerating.
 * LateUpdate drains that set under a per-frame budget, and when collider baking is deferred,
 * rebuilt chunks move into a second queue that is baked a few per frame. Outside play mode every
 * change is flushed synchronously instead.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    [ExecuteAlways]
    [RequireComponent(typeof(MarchingCubesMeshGenerator))]
    [AddComponentMenu("Tidewater Tools/Ultimate Procedural Underwater And Islands/Landscape Deformer")]
    public sealed class LandscapeDeformer : MonoBehaviour
    {
        /// <summary>
        /// Sizes the dispatch: each axis gets ceil(numPointsPerAxis / 8) groups. For example, 33
        /// points per axis gives 5 groups, so 40 threads span the 33 samples.
        /// </summary>
        private const int ThreadGroupSize = 8;
        /// <summary>
        /// Capacity of both _opsBuffer and _gpuBatch. A chunk with more overlapping ops is split
        /// into several dispatches, e.g. 150 ops run as 64, 64 and 22.
        /// </summary>
        private const int MaxGpuOpsPerBatch = 64;

        [Tooltip("Compute shader that carves edits into the terrain. Wired automatically; use Repair References if it is missing.")]
        [SerializeField] private ComputeShader deformShader;

        [Tooltip("How many chunks may rebuild in a single frame while digging.\nHigher = digging catches up faster, but can cause frame hitches.\nLower = smoother frame rate, but holes finish forming a touch slower.")]
        [Min(1)]
        [SerializeField] private int chunkRebuildsPerFrame = 6;

        [Tooltip("Spread the heavy collider rebuild over several frames instead of all at once.\nON: smoother digging (recommended).\nOFF: colliders update instantly, which can stutter when many chunks change together.")]
        [SerializeField] private bool deferColliderBake = true;

        [Tooltip("How many chunk colliders to rebuild per frame when deferred baking is on.\nHigher = physics matches the new shape sooner, with bigger hitches.\nLower = smoother, but collision lags the visual mesh slightly longer.")]
        [Min(1)]
        [SerializeField] private int colliderBakesPerFrame = 3;

        private MarchingCubesMeshGenerator _meshGenerator;
        private ComputeBuffer _opsBuffer;
        /// <summary>
        /// -1 means the kernel has not been looked up yet; EnsureGpuResources resolves it on first
        /// use.
        /// </summary>
        private int _kernel = -1;

        /// <summary>
        /// Live editable ops; OnDensityGenerated tests every one of them against each chunk.
        /// </summary>
        private readonly List<LandscapeDeformOperation> _ops = new List<LandscapeDeformOperation>();
        /// <summary>
        /// Baked ops, which a chunk reaches only through _bakedChunkIndex, never by a linear scan.
        /// </summary>
        private readonly List<LandscapeDeformOperation> _bakedOps = new List<LandscapeDeformOperation>();
        /// <summary>
        /// Reused staging array, so uploading a batch allocates nothing.
        /// </summary>
        private readonly GpuDeformOp[] _gpuBatch = new GpuDeformOp[MaxGpuOpsPerBatch];
        /// <summary>
        /// Ops overlapping the chunk currently being generated; cleared at the start of every
        /// density event.
        /// </summary>
        private readonly List<LandscapeDeformOperation> _chunkScratch = new List<LandscapeDeformOperation>();

        // Baked-op spatial index: chunk coord -> indices into _bakedOps. Lets each
        // per-chunk density pass consider only the handful of nearby operations instead of the
        // whole baked set (which is unbounded for saved/imported worlds).
        private readonly Dictionary<Vector3Int, List<int>> _bakedChunkIndex = new Dictionary<Vector3Int, List<int>>();
        /// <summary>
        /// Set whenever the baked list is replaced, which forces EnsureBakedIndex to rebuild on its
        /// next call.
        /// </summary>
        private bool _bakedIndexDirty = true;
        /// <summary>
        /// These -1 sentinels can never match a real grid or resolution, so the first
        /// EnsureBakedIndex call always builds the index.
        /// </summary>
        private Vector3Int _indexNumChunks = new Vector3Int(-1, -1, -1);
        private float _indexBoundsSize = -1f;
        private int _indexPointsPerAxis = -1;

        // Coordinates that are pending a mesh rebuild, kept as a set so a burst of edits only
        // rebuilds each affected chunk once instead of once per edit.
        private readonly HashSet<Vector3Int> _pendingCoords = new HashSet<Vector3Int>();
        /// <summary>
        /// Holds the coordinates taken in one pass, because a HashSet cannot be modified while it
        /// is being enumerated.
        /// </summary>
        private readonly List<Vector3Int> _pendingScratch = new List<Vector3Int>();

        // Every coordinate ever rebuilt for the current edit set. Used to reopen the holes of any
        // edit that is removed, undone or moved even after its record was discarded or baked away.
        private readonly HashSet<Vector3Int> _everAffected = new HashSet<Vector3Int>();

        // Chunks whose visual mesh is already updated but whose collider still has to be rebaked.
        private readonly HashSet<Chunk> _colliderBakeQueue = new HashSet<Chunk>();
        /// <summary>
        /// Snapshot of the collider queue, so chunks over budget can be put back into the queue
        /// while the snapshot is walked.
        /// </summary>
        private readonly List<Chunk> _colliderBakeScratch = new List<Chunk>();

        /// <summary>
        /// Mirrors whether _pendingCoords is non-empty; every method that changes the set
        /// recomputes it from the count.
        /// </summary>
        private bool _pending;
        /// <summary>
        /// Raised after AddOperation, after SetBakedOperations when it rebuilds, and after
        /// ClearOperations when it had ops to clear.
        /// </summary>
        public event System.Action Changed;

        public IReadOnlyList<LandscapeDeformOperation> Operations => _ops;
        public IReadOnlyList<LandscapeDeformOperation> BakedOperations => _bakedOps;
        public int OperationCount => _ops.Count;
        public bool HasPendingWork => _pending || _colliderBakeQueue.Count > 0;

        // True only while segments still need a mesh rebuild. Visuals are already correct once
        // this goes false; only collision can still be catching up.
        public bool HasPendingMeshRebuilds => _pending;

        /// <summary>
        /// Falls back to GetComponent whenever the cached reference is null, so the property also
        /// works when read before Awake has run.
        /// </summary>
        public MarchingCubesMeshGenerator MeshGenerator
        {
            get
            {
                if (_meshGenerator == null)
                {
                    _meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
                }

                return _meshGenerator;
            }
        }

        public void SetDeformShader(ComputeShader shader)
        {
            deformShader = shader;
        }

        private void Awake()
        {
            _meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
            ApplyWebGlRuntimeDefaults();
        }

        private void ApplyWebGlRuntimeDefaults()
        {
            if (!WebGlLandscapeSupport.IsWebGlPlayer)
            {
                return;
            }

            // Only lowers the budgets on WebGL players: a configured 6 rebuilds per frame becomes
            // 2, while a configured 1 stays 1.
            chunkRebuildsPerFrame = Mathf.Min(chunkRebuildsPerFrame, WebGlLandscapeSupport.ChunkRebuildsPerFrame);
            colliderBakesPerFrame = Mathf.Min(colliderBakesPerFrame, WebGlLandscapeSupport.ColliderBakesPerFrame);
        }

        private void OnEnable()
        {
            // From here on, every chunk density the generator produces is edited in place by
            // OnDensityGenerated.
            if (MeshGenerator != null)
            {
                MeshGenerator.DensityGenerated += OnDensityGenerated;
            }
        }

        private void OnDisable()
        {
            if (_meshGenerator != null)
            {
                // Uses the cached field, so unsubscribing never triggers a component lookup.
                _meshGenerator.DensityGenerated -= OnDensityGenerated;
            }
        }

        private void OnDestroy()
        {
            // The ops buffer is the only GPU buffer held between calls; the warm-up points buffer
            // is released inside WarmDeformKernel.
            ReleaseGpuBuffer();
        }

        public void AddOperation(LandscapeDeformOperation op)
        {
            // Without a shader the op is rejected rather than stored, so it never appears in
            // Operations or in a later save.
            if (deformShader == null)
            {
                Debug.LogError("LandscapeDeformer: no deform compute shader assigned; edits will have no effect.", this);
                return;
            }

            _ops.Add(op);
            // Marks the chunks overlapping the op's density bounds. In play mode they rebuild over
            // the following LateUpdates; in edit mode ScheduleRebuild rebuilds them before
            // returning.
            ScheduleRebuild(DensityBoundsOf(op));
            Changed?.Invoke();
        }

        /// <summary>
        /// Replaces the live (editable) operation set with <paramref name="operations"/> and drops
        /// their tracking WITHOUT scheduling any rebuild.
        /// </summary>
        public void LoadOperations(IEnumerable<LandscapeDeformOperation> operations)
        {
            _ops.Clear();
            _pendingCoords.Clear();
            // With tracking dropped, a later ClearOperations or SetBakedOperations reopens only
            // the coordinates recorded after this call. Callers rebuild the loaded ops themselves,
            // for example through ScheduleLoadedOperationsRebuild.
            _everAffected.Clear();
            _pending = false;

            if (operations != null)
            {
                _ops.AddRange(operations);
            }
        }

        /// <param name="rebuild">
        /// False when the caller will rebuild the whole world itself right afterwards (for example a
        /// from-scratch load): it skips flushing now and reopening stale holes, which is pure waste
        /// there since the caller wipes every chunk and rebuilds from the baked operations.
        /// </param>
        public void SetBakedOperations(IReadOnlyList<LandscapeDeformOperation> operations, bool rebuild = true)
        {
            // Reopen every hole any previous edit carved, so holes whose record is no longer
            // present are restored to their base shape. Tracked coordinates persist across clears.
            if (rebuild)
            {
                foreach (Vector3Int coord in _everAffected)
                {
                    _pendingCoords.Add(coord);
                }
            }

            _bakedOps.Clear();
            if (operations != null)
            {
                _bakedOps.AddRange(operations);
            }

            // Set even when rebuild is false, so the next density pass rebuilds the index from the
            // new list.
            _bakedIndexDirty = true;

            if (!rebuild)
            {
                return;
            }

            // ScheduleRebuild also adds each baked op's chunks to _everAffected, so replacing the
            // baked set again reopens them. In edit mode each call flushes right away.
            for (int index = 0; index < _bakedOps.Count; index++)
            {
                ScheduleRebuild(DensityBoundsOf(_bakedOps[index]));
            }

            // Recomputed here because reopened coordinates were added straight to the set, which
            // ScheduleRebuild never sees when the baked list is empty.
            _pending = _pendingCoords.Count > 0;

            // Outside play mode the rebuild completes synchronously so chunk meshes exist
            // immediately and the editor stays consistent.
            if (!Application.isPlaying)
            {
                FlushRebuild(int.MaxValue);
            }

            Changed?.Invoke();
        }

        /// <summary>
        /// Rebuilds affected chunk bounds from the currently-set operations.
        /// </summary>
        public void ScheduleLoadedOperationsRebuild()
        {
            // Pairs with LoadOperations, which schedules nothing. It re-registers the loaded ops'
            // chunks in _everAffected but does not raise Changed.
            for (int index = 0; index < _ops.Count; index++)
            {
                ScheduleRebuild(DensityBoundsOf(_ops[index]));
            }
        }

        public void ClearOperations()
        {
            // With no live ops, nothing is reopened and Changed is not raised, even if baked ops
            // have carved chunks.
            if (_ops.Count == 0)
            {
                return;
            }

            _ops.Clear();

            // Reopen every hole that any edit carved, so they are filled back in.
            foreach (Vector3Int coord in _everAffected)
            {
                _pendingCoords.Add(coord);
            }

            // Tracking starts over. Baked ops stay in _bakedOps, so their chunks are rebuilt with
            // their carving still applied.
            _everAffected.Clear();
            _pending = _pendingCoords.Count > 0;

            if (!Application.isPlaying)
            {
                FlushRebuild(int.MaxValue);
            }

            Changed?.Invoke();
        }

        /// <summary>
        /// Rebuilds any pending mesh edits and collider bakes immediately, without waiting for
        /// frame budgets.
        /// </summary>
        public void FlushImmediate()
        {
            // Meshes go first so that, in play mode with deferral on, chunks queued during this
            // flush are baked in the same call.
            FlushRebuild(int.MaxValue);
            ProcessColliderBakeQueue(int.MaxValue);
        }

        private void ScheduleRebuild(Bounds densityBounds)
        {
            // Without a generator the edit's chunks are neither queued nor tracked.
            var generator = MeshGenerator;
            if (generator == null)
            {
                return;
            }

            // Cover chunk seams: a point on a shared boundary is shared by both chunks, so the
            // affected region must reach the next chunk's first sample point, not just the current
            // chunk's last one.
            densityBounds.Expand(generator.BoundsSize * 0.1f);

            // Only chunks whose own volume actually overlaps the edit are rebuilt. Every voxel whose
            // corner samples the edit lives in a chunk whose volume overlaps the edit, so no affected
            // chunk is missed. Shared seam corners are sampled by both neighbours.
            Vector3 chunkVolumeSize = Vector3.one * generator.BoundsSize;
            // Bounds.Expand grows the total size, so each side moves out by 0.05 × BoundsSize,
            // e.g. 1.6 units for 32-unit chunks. Candidates are then filtered against each chunk's
            // unpadded BoundsSize cube.
            foreach (Vector3Int coord in generator.EnumerateChunkCoordsInDensityBounds(densityBounds))
            {
                Bounds chunkBounds = new Bounds(generator.GetChunkDensityCentre(coord), chunkVolumeSize);
                if (!chunkBounds.Intersects(densityBounds))
                {
                    continue;
                }

                _pendingCoords.Add(coord);
                _everAffected.Add(coord);
            }

            // Recomputed from the count, so an edit that touches no chunk leaves the flag
            // unchanged.
            _pending = _pendingCoords.Count > 0;

            if (!Application.isPlaying)
            {
                FlushRebuild(int.MaxValue);
            }
        }

        private void LateUpdate()
        {
            // Mesh rebuilds run before collider bakes, so chunks queued this frame can already be
            // baked this frame if the bake budget allows.
            FlushRebuild(chunkRebuildsPerFrame);
            ProcessColliderBakeQueue(colliderBakesPerFrame);
        }

        private void FlushRebuild(int budget)
        {
            if (!_pending)
            {
                return;
            }

            var generator = MeshGenerator;
            // Until the generator reports it is generated, pending coordinates are kept untouched,
            // so edits made before the first generation are applied once it exists.
            if (generator == null || !generator.IsGenerated)
            {
                return;
            }

            // The async path hands over the whole set at once, ignoring this method's budget.
            if (generator.UsesAsyncBuild)
            {
                // Worker threads + ProcessAsyncResults already amortise mesh (and collider) work
                // via ChunkBuildsPerFrame / ColliderBakesPerFrame; don't double-throttle here.
                foreach (Vector3Int coord in _pendingCoords)
                {
                    generator.EnqueueChunkBuild(coord);
                }

                _pendingCoords.Clear();
                _pending = false;
                return;
            }

            _pendingScratch.Clear();
            // Takes up to budget coordinates in the set's enumeration order. For example, 20
            // pending chunks with a budget of 6 take four frames (6, 6, 6, 2).
            foreach (var coord in _pendingCoords)
            {
                _pendingScratch.Add(coord);
                if (_pendingScratch.Count >= budget)
                {
                    break;
                }
            }

            for (int i = 0; i < _pendingScratch.Count; i++)
            {
                _pendingCoords.Remove(_pendingScratch[i]);
            }

            _pending = _pendingCoords.Count > 0;

            // Deferral applies only in play mode; in edit mode collision is rebuilt together with
            // the mesh.
            bool deferCollision = deferColliderBake && Application.isPlaying;

            // Buffers must stay alive while the modified-chunk enumerator reads their mesh data.
            generator.BeginEdit();
            for (int i = 0; i < _pendingScratch.Count; i++)
            {
                Chunk chunk = generator.GetOrCreateChunk(_pendingScratch[i]);
                if (chunk == null)
                {
                    continue;
                }

                // Only chunks whose visual mesh was actually rebuilt, with colliders enabled, are
                // queued. The HashSet keeps a chunk queued at most once.
                bool visualRebuilt = generator.RebuildChunk(chunk, deferCollision);
                if (deferCollision && visualRebuilt && generator.GenerateColliders)
                {
                    _colliderBakeQueue.Add(chunk);
                }
            }

            // BeginEdit and EndEdit bracket every rebuild in this pass. EndEdit receives true
            // exactly when colliders were not deferred.
            generator.EndEdit(!deferCollision);
        }

        private void ProcessColliderBakeQueue(int budget)
        {
            if (_colliderBakeQueue.Count == 0)
            {
                return;
            }

            var generator = MeshGenerator;
            if (generator == null)
            {
                // With no generator there is nothing to bake with, so the queue is discarded.
                _colliderBakeQueue.Clear();
                return;
            }

            _colliderBakeScratch.Clear();
            // Snapshot then clear, so the loop can re-add leftovers. For example, 7 queued with a
            // budget of 3 bakes 3 now and requeues 4, finishing in three frames.
            _colliderBakeScratch.AddRange(_colliderBakeQueue);
            _colliderBakeQueue.Clear();

            int processed = 0;
            for (int i = 0; i < _colliderBakeScratch.Count; i++)
            {
                Chunk chunk = _colliderBakeScratch[i];
                if (chunk == null)
                {
                    // Null entries are dropped rather than requeued.
                    continue;
                }

                if (processed >= budget)
                {
                    _colliderBakeQueue.Add(chunk);
                    continue;
                }

                generator.BakeColliderDeferred(chunk);
                processed++;
            }

            if (processed > 0 && Application.isPlaying)
            {
                // Runs at most once per call and only in play mode after at least one bake,
                // pushing pending transform changes to the physics engine before later queries
                // this frame.
                Physics.SyncTransforms();
            }
        }

        /// <summary>
        /// Runs for every chunk density the generator builds, whether or not an edit caused the
        /// rebuild. It gathers the overlapping ops, converts each with ToGpu, and runs ApplyDeform
        /// over the chunk's points buffer once per batch.
        /// </summary>
        private void OnDensityGenerated(ComputeBuffer pointsBuffer, int numPointsPerAxis, float boundsSize, Vector3 centre, Vector3 offset, float spacing)
        {
            bool hasRuntimeOps = _ops.Count > 0 || _bakedOps.Count> 0;
            if (deformShader == null || !hasRuntimeOps)
            {
                return;
            }

            var generator = MeshGenerator;
            // The floor prevents division by zero in ToGpu. Lengths are divided by this scale,
            // e.g. with DensityToWorldScale 2 a 4-unit half extent becomes 2 density units.
            float scale = Mathf.Max(generator.DensityToWorldScale, 0.0001f);
            // Direction of op rotation in density space: the density sample axes are the object's
            // local axes, so each op's rotation must be expressed relative to this generator's own
            // rotation (it may be rotated away from the world axes).
            Quaternion invRotation = Quaternion.Inverse(generator.transform.rotation);

            // Density sample step of this chunk. Must match the base-terrain shader's step
            // (boundsSize / (numPointsPerAxis - 1)) so the surface Y sampled here agrees with the
            // samples in GenerateDensity.compute.
            float step = boundsSize / Mathf.Max(1, numPointsPerAxis - 1);
            // One step of padding on every side. For example, boundsSize 32 with 33 points per
            // axis gives step 1 and a padded size of 34.
            Bounds chunkDensityBounds = new Bounds(centre, Vector3.one * (boundsSize + step * 2f));

            // Collect only the ops whose affected volume overlaps this chunk, expanded by one sample
            // step on every side. Every density sample this kernel writes lives within [min, max];
            // points further than a step away are never written, so this prune is exact. It also
            // removes many ops per chunk (and skips the GPU dispatch entirely when none affect it).
            _chunkScratch.Clear();

            // Operations covered by the baked-op spatial index (every editable chunk). A saved
            // world can hold thousands of baked edits, so each chunk must only consider the few
            // that are near it, not the whole baked set.
            if (_bakedOps.Count > 0)
            {
                EnsureBakedIndex(numPointsPerAxis, boundsSize);
                // Only baked ops indexed under this chunk's coordinate are added; a missing key
                // means none apply.
                Vector3Int coord = generator.GetChunkCoordFromDensityCentre(centre);
                if (_bakedChunkIndex.TryGetValue(coord, out List<int> indices))
                {
                    for (int i = 0; i < indices.Count; i++)
                    {
                        _chunkScratch.Add(_bakedOps[indices[i]]);
                    }
                }
            }

            for (int i = 0; i < _ops.Count; i++)
            {
                // Live ops are tested one by one against the padded bounds. They follow the baked
                // ones in _chunkScratch, so baked batches are dispatched first.
                if (DensityBoundsOf(_ops[i]).Intersects(chunkDensityBounds))
                {
                    _chunkScratch.Add(_ops[i]);
                }
            }

            // Every rebuild of a chunk that ops carve tracks it again (a full rebuild carves live
            // ops too, e.g. just loaded ones, and a clear starts tracking over), so ClearOperations
            // and SetBakedOperations can reopen it.
            if (_chunkScratch.Count > 0) _everAffected.Add(generator.GetChunkCoordFromDensityCentre(centre));

            if (_chunkScratch.Count == 0)
            {
                return;
            }

            // Kernel and buffer are created only once some chunk actually needs a dispatch.
            EnsureGpuResources();

            // Buffers and chunk parameters are bound once; each batch only changes the buffer
            // contents and deformOpCount.
            deformShader.SetBuffer(_kernel, "points", pointsBuffer);
            deformShader.SetBuffer(_kernel, "deformOps", _opsBuffer);
            deformShader.SetInt("numPointsPerAxis", numPointsPerAxis);
            deformShader.SetFloat("boundsSize", boundsSize);
            deformShader.SetVector("centre", centre);
            deformShader.SetFloat("spacing", spacing);

            // The same group count serves all three axes because the chunk is sampled as a cube.
            int dispatch = Mathf.CeilToInt(numPointsPerAxis / (float)ThreadGroupSize);

            int total = _chunkScratch.Count;
            for (int start = 0; start < total; start += MaxGpuOpsPerBatch)
            {
                int count = Mathf.Min(MaxGpuOpsPerBatch, total - start);
                for (int opIndex = 0; opIndex < count; opIndex++)
                {
                    _gpuBatch[opIndex] = ToGpu(_chunkScratch[start + opIndex], generator, scale, invRotation);
                }

                // Only the first count entries are uploaded, and deformOpCount is set to that same
                // count.
                _opsBuffer.SetData(_gpuBatch, 0, 0, count);
                deformShader.SetInt("deformOpCount", count);
                deformShader.Dispatch(_kernel, dispatch, dispatch, dispatch);
            }
        }

        // Rebuilds the baked spatial index when the baked set, chunk count, or chunk sample
        // resolution changes. Cheap to call per chunk: a no-op while the index is still valid.
        private void EnsureBakedIndex(int numPointsPerAxis, float boundsSize)
        {
            var generator = MeshGenerator;
            if (generator == null)
            {
                return;
            }

            // Mathf.Approximately avoids rebuilding over tiny float differences in boundsSize.
            bool resolutionChanged = _indexNumChunks != generator.NumChunks ||
                                     !Mathf.Approximately(_indexBoundsSize, boundsSize) ||
                                     _indexPointsPerAxis != numPointsPerAxis;

            if (!_bakedIndexDirty && !resolutionChanged)
            {
                return;
            }

            // Lists are emptied but their keys kept, so the lists are reused. Chunks no longer
            // touched keep empty lists, which the lookup finds but which yield nothing.
            foreach (var list in _bakedChunkIndex.Values)
            {
                list.Clear();
            }

            _indexNumChunks = generator.NumChunks;
            _indexBoundsSize = boundsSize;
            _indexPointsPerAxis = numPointsPerAxis;
            _bakedIndexDirty = false;

            Vector3Int numChunks = generator.NumChunks;
            float step = boundsSize / Mathf.Max(1, numPointsPerAxis - 1);
            // Same padded chunk volume as the per-chunk test in OnDensityGenerated, so baked ops
            // match exactly the chunks a direct overlap test would pick.
            Vector3 chunkVolumeSize = Vector3.one * (boundsSize + step * 2f);
            for (int i = 0; i < _bakedOps.Count; i++)
            {
                Bounds opBounds = DensityBoundsOf(_bakedOps[i]);
                generator.GetChunkCoordRange(opBounds, out Vector3Int min, out Vector3Int max);

                // Clamps the candidate range to the grid. For example, an op spanning chunks -1..1
                // on a 4-chunk axis is indexed for chunks 0..1 only.
                int minX = Mathf.Max(0, min.x);
                int maxX = Mathf.Min(numChunks.x - 1, max.x);
                int minY = Mathf.Max(0, min.y);
                int maxY = Mathf.Min(numChunks.y - 1, max.y);
                int minZ = Mathf.Max(0, min.z);
                int maxZ = Mathf.Min(numChunks.z - 1, max.z);

                for (int cx = minX; cx <= maxX; cx++)
                {
                    for (int cy = minY; cy <= maxY; cy++)
                    {
                        for (int cz = minZ; cz <= maxZ; cz++)
                        {
                            Vector3Int coord = new Vector3Int(cx, cy, cz);
                            Bounds chunkBounds = new Bounds(generator.GetChunkDensityCentre(coord), chunkVolumeSize);
                            if (!chunkBounds.Intersects(opBounds))
                            {
                                continue;
                            }

                            if (!_bakedChunkIndex.TryGetValue(coord, out List<int> indices))
                            {
                                indices = new List<int>();
                                _bakedChunkIndex[coord] = indices;
                            }

                            // Ops are visited in list order, so each chunk's indices stay
                            // ascending and its baked ops keep their original order.
                            indices.Add(i);
                        }
                    }
                }
            }
        }

        private GpuDeformOp ToGpu(LandscapeDeformOperation op, MarchingCubesMeshGenerator gen, float scale, Quaternion invRotation)
        {
            // Converts the op to density space: the centre is mapped through WorldToDensity, and
            // every length is divided by scale.
            Vector3 center = gen.WorldToDensity(op.Center);
            Vector3 half = op.HalfExtents / scale;
            // Non-positive strength is treated as 1, e.g. both 0 and -0.5 become 1.
            float strength = op.Strength <= 0f ? 1f : op.Strength;
            // Floors keep blend at least 0.0001 and noise scale at least 0.1 density units,
            // whatever the op holds.
            float blend = Mathf.Max(op.BlendMargin / scale, 0.0001f);
            float noiseAmp = op.NoiseAmplitude / scale;
            float noiseScale = Mathf.Max(op.NoiseScale / scale, 0.1f);

            // Carve maps to 1, Fill to 2 and any other type to 0.
            int typeCode = op.Type == LandscapeDeformType.Carve ? 1 : (op.Type == LandscapeDeformType.Fill ? 2 : 0);
            // The target plane is mapped by converting the point at the op's centre XZ and the
            // plane height, keeping only the resulting density y.
            float targetY = gen.WorldToDensity(new Vector3(op.Center.x, op.TargetPlaneY, op.Center.z)).y;

            // Expresses the op rotation relative to the generator's own rotation.
            Quaternion localRot = invRotation * op.Rotation;

            return new GpuDeformOp
            {
                CenterTargetY = new Vector4(center.x, center.y, center.z, targetY),
                HalfExtentsStrength = new Vector4(half.x, half.y, half.z, strength),
                Rotation = new Vector4(localRot.x, localRot.y, localRot.z, localRot.w),
                BlendNoise = new Vector4(blend, op.Smoothness, noiseAmp, noiseScale),
                ShapeModeKind = new Vector4((float)op.Shape, 1f, typeCode, 0f)
            };
        }

        private Bounds DensityBoundsOf(LandscapeDeformOperation op)
        {
            var gen = MeshGenerator;
            float scale = Mathf.Max(gen.DensityToWorldScale, 0.0001f);
            Bounds world = op.WorldBounds;
            Vector3 centerDensity = gen.WorldToDensity(world.center);
            Vector3 extentsDensity = world.extents / scale;
            return new Bounds(centerDensity, extentsDensity * 2f);
        }

        private void EnsureGpuResources()
        {
            if (_kernel < 0)
            {
                _kernel = deformShader.FindKernel("ApplyDeform");
            }

            if (_opsBuffer == null)
            {
                // The stride is the marshalled size of five Vector4s, 80 bytes per op.
                _opsBuffer = new ComputeBuffer(MaxGpuOpsPerBatch, Marshal.SizeOf<GpuDeformOp>());
            }
        }

        /// <summary>
        /// Pre-compiles and dispatches the deform kernel once during boot so the first live edit
        /// does not hitch on shader/pipeline setup.
        /// </summary>
        public void Prewarm()
        {
            // Warming only happens in play mode and needs a shader.
            if (!Application.isPlaying || deformShader == null)
            {
                return;
            }

            // Resources are created first because WarmDeformKernel binds both _kernel and
            // _opsBuffer.
            EnsureGpuResources();
            WarmDeformKernel();

            var generator = MeshGenerator;
            if (generator != null && _bakedOps.Count > 0)
            {
                // Builds the baked index at the generator's own resolution, so the first density
                // pass reuses it when it reports the same values.
                EnsureBakedIndex(generator.NumPointsPerAxis, generator.BoundsSize);
            }
        }

        private void WarmDeformKernel()
        {
            // Eight 16-byte elements cover numPointsPerAxis 2 (2×2×2 points). With deformOpCount
            // 0, the dispatch exercises the pipeline without applying any op.
            var points = new ComputeBuffer(8, 16, ComputeBufferType.Structured);
            try
            {
                deformShader.SetBuffer(_kernel, "points", points);
                deformShader.SetBuffer(_kernel, "deformOps", _opsBuffer);
                deformShader.SetInt("numPointsPerAxis", 2);
                deformShader.SetFloat("boundsSize", 1f);
                deformShader.SetVector("centre", Vector3.zero);
                deformShader.SetFloat("spacing", 1f);
                deformShader.SetInt("deformOpCount", 0);
                deformShader.Dispatch(_kernel, 1, 1, 1);
            }
            finally
            {
                // The temporary buffer is released even if binding or dispatch throws.
                points.Release();
            }
        }

        private void ReleaseGpuBuffer()
        {
            _opsBuffer?.Release();
            // Nulled so EnsureGpuResources would allocate a fresh buffer if it runs again.
            _opsBuffer = null;
        }

        /// <summary>
        /// SetData copies these fields in declaration order, 80 bytes per op, so field order
        /// defines the layout the kernel receives.
        /// </summary>
        private struct GpuDeformOp
        {
            public Vector4 CenterTargetY;
            public Vector4 HalfExtentsStrength;
            public Vector4 Rotation;
            public Vector4 BlendNoise;
            public Vector4 ShapeModeKind;
        }
    }
}
