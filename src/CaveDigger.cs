using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>Frozen surface sample from a terrain chunk for <see cref="CaveDigger"/>.</summary>
    public sealed class SurfaceHeightField
    {
        public readonly float MinX;
        public readonly float MinZ;
        public readonly float Cell;
        public readonly int Nx;
        public readonly int Nz;
        private readonly float[] _heights;

        public SurfaceHeightField(float minX, float minZ, float cell, int nx, int nz, float[] heights)
        {
            MinX = minX;
            MinZ = minZ;
            // Cell and counts are floored at 0.01 and 1 so sampling never divides by zero.
            Cell = Mathf.Max(cell, 0.01f);
            Nx = Mathf.Max(nx, 1);
            Nz = Mathf.Max(nz, 1);
            _heights = heights;
        }

        /// <summary>
        /// Returns NaN outside the grid, which callers use as the missing-sample marker.
        /// </summary>
        private float Raw(int ix, int iz)
        {
            if (ix < 0 || iz < 0 || ix >= Nx || iz >= Nz)
            {
                return float.NaN;
            }

            // Row-major with x fastest: cell (3, 2) on a 10-wide grid is index 23.
            return _heights[(iz * Nx) + ix];
        }

        public bool TrySample(float x, float z, out float y)
        {
            y = 0f;
            float gx = (x - MinX) / Cell;
            float gz = (z - MinZ) / Cell;
            int ix = Mathf.FloorToInt(gx);
            int iz = Mathf.FloorToInt(gz);
            float tx = gx - ix;
            float tz = gz - iz;

            float h00 = Raw(ix, iz);
            float h10 = Raw(ix + 1, iz);
            float h01 = Raw(ix, iz + 1);
            float h11 = Raw(ix + 1, iz + 1);
            // Bilinear blend only when all four corners are inside the grid.
            if (!float.IsNaN(h00) && !float.IsNaN(h10) && !float.IsNaN(h01) && !float.IsNaN(h11))
            {
                y = Mathf.Lerp(Mathf.Lerp(h00, h10, tx), Mathf.Lerp(h01, h11, tx), tz);
                return true;
            }

            // At the grid edge it falls back to the nearest valid corner rather than failing; it
            // fails only when all four are missing.
            float best = float.NaN;
            float bestD = float.PositiveInfinity;
            NearestValid(ref best, ref bestD, h00, 0f, 0f, tx, tz);
            NearestValid(ref best, ref bestD, h10, 1f, 0f, tx, tz);
            NearestValid(ref best, ref bestD, h01, 0f, 1f, tx, tz);
            NearestValid(ref best, ref bestD, h11, 1f, 1f, tx, tz);
            if (float.IsNaN(best))
            {
                return false;
            }

            y = best;
            return true;
        }

        private static void NearestValid(ref float best, ref float bestD, float h, float cx, float cz, float tx, float tz)
        {
            if (float.IsNaN(h))
            {
                return;
            }

            // Squared distance in cell units is enough for comparison.
            float d = ((cx - tx) * (cx - tx)) + ((cz - tz) * (cz - tz));
            if (d < bestD)
            {
                bestD = d;
                best = h;
            }
        }
    }

    /// <summary>
    /// Extra surface rules for <see cref="CaveDigger"/>: terrain Y lookup + optional world Y band.
    /// </summary>
    public sealed class CaveDigConstraints
    {
        /// <summary>Reject emits below this world Y.</summary>
        public float minEmitY = float.NegativeInfinity;

        /// <summary>Reject emits above this world Y.</summary>
        public float maxEmitY = float.PositiveInfinity;

        public SurfaceHeightField surfaceField;
        public LayerMask terrainMask;

        /// <summary>Used only when <see cref="surfaceField"/> is unavailable or misses.</summary>
        public float surfaceRayTopY = 1000f;

        /// <summary>Ray length from <see cref="surfaceRayTopY"/> when using the physics fallback.</summary>
        public float surfaceRayMaxDist = 2000f;

        /// <summary>
        /// The band limits are exclusive: a point exactly on minEmitY or maxEmitY passes.
        /// </summary>
        public bool BlocksAt(Vector3 pos)
        {
            return pos.y < minEmitY || pos.y > maxEmitY;
        }
    }

    /// <summary>
    /// Procedural digger/builder: flies a route described by <see cref="CaveDigConfig"/> through the
    /// world and emits <see cref="LandscapeDeformOperation"/>s along it - carving cavities, or in
    /// <see cref="CaveDigMode.Build"/> mode adding material - producing rocky tunnels, galleries and
    /// overhanging arches. Operations are handed to a callback; the surface height is read from a
    /// <see cref="SurfaceHeightField"/> or, as a fallback, by a downward ray against terrain chunks.
    ///
    /// Controls (all in <see cref="CaveDigConfig"/>):
    /// - phases - the route (fly a length, turn, jitter);
    /// - scaleRange + scaleChangeInterval - radius variation;
    /// - digNoise* - wall noise for a rocky tunnel;
    /// - createHalls + hall* - halls (tunnel widenings);
    /// - useSurfaceContainment + surface* - keep operations in the right zone relative to the surface.
    /// </summary>
    public sealed class CaveDigger
    {
        /// <summary>
        /// Reset at the start of every Dig call, so it counts only the last run.
        /// </summary>
        public int EmittedOpCount { get; private set; }
        /// <summary>
        /// Holds the start point and then each emitted position, so it records where operations
        /// went, not every simulated step.
        /// </summary>
        public IReadOnlyList<Vector3> Path { get { return _path; } }
        private readonly List<Vector3> _path = new List<Vector3>();

        private Vector3 _pos;
        private Vector3 _heading = Vector3.forward;
        private bool _stop;

        private CaveDigConstraints _constraints;
        private bool _emitGateOpen = true;
        private bool _enteredSurfaceZone;
        private bool _leftSurfaceZone;
        /// <summary>
        /// Reused for every fallback ray; a ray with more than 16 hits only considers the first 16.
        /// </summary>
        private readonly RaycastHit[] _surfaceHits = new RaycastHit[16];

        /// <summary>
        /// Runs the dig/build.
        /// </summary>
        /// <param name="cfg">Parameters and route (phases).</param>
        /// <param name="emit">Callback for each finished op.</param>
        /// <param name="startPos">Start point.</param>
        /// <param name="startYawDeg">Initial yaw (degrees): 0 = +Z, 90 = +X.</param>
        /// <param name="constraints">Optional surface lookup and forbidden Y band for emit filtering.</param>
        /// <param name="fixedDeltaTime">Time step, seconds.</param>
        public void Dig(
            CaveDigConfig cfg,
            Action<LandscapeDeformOperation> emit,
            Vector3 startPos,
            float startYawDeg,
            CaveDigConstraints constraints,
            float fixedDeltaTime = 1f / 60f)
        {
            // State is reset before the argument check, so an early return still leaves no results
            // from a previous run.
            _constraints = constraints;
            EmittedOpCount = 0;
            _path.Clear();
            _emitGateOpen = true;
            _enteredSurfaceZone = false;
            _leftSurfaceZone = false;
            _stop = false;
            if (cfg == null || emit == null || cfg.phases == null || cfg.phases.Count == 0)
            {
                return;
            }

            // A step of at least 1 ms keeps the loop finite when a zero or negative step is
            // passed.
            float dt = Mathf.Max(fixedDeltaTime, 0.001f);

            _pos = startPos;
            _heading = HeadingFromYawPitch(startYawDeg, cfg.entryPitchDeg);
            _path.Add(_pos);

            float scale = UnityEngine.Random.Range(cfg.scaleRange.x, cfg.scaleRange.y);
            float sinceEmit = 0f;
            float sinceHall = 0f;
            float totalTime = 0f;
            float scaleTimer = 0f;

            float spacing = Mathf.Max(cfg.digSpacingMeters, 0.05f);

            // Start point
            UpdateSurfaceGate(cfg);
            Emit(cfg, emit, _pos, scale, 1f);

            for (int p = 0; p < cfg.phases.Count && !_stop; p++)
            {
                CaveDigPhase phase = cfg.phases[p];
                if (phase == null || phase.length <= 0f)
                {
                    continue;
                }

                // Yaw and pitch are taken from the actual heading, so each phase continues from
                // where the last one's jitter left it.
                ExtractYawPitch(_heading, out float curYaw, out float curPitch);
                float targetYaw = phase.randomizeYawAtStart ? UnityEngine.Random.Range(-180f, 180f) : curYaw;
                // Target pitch is held within plus or minus 85 degrees, leaving room for jitter
                // below the 89-degree hard clamp.
                float targetPitch = Mathf.Clamp(curPitch + phase.pitchDeltaDeg, -85f, 85f);

                float startYaw = curYaw;
                float startPitch = curPitch;
                float turnDur = Mathf.Max(phase.turnDuration, 0f);
                float turnElapsed = 0f;
                float phaseDist = 0f;

                while (phaseDist < phase.length && !_stop)
                {
                    totalTime += dt;
                    if (totalTime > cfg.maxRunSeconds)
                    {
                        _stop = true;
                        break;
                    }

                    // eased turn at the start of the phase
                    if (turnDur > 0f && turnElapsed < turnDur)
                    {
                        turnElapsed += dt;
                        float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(turnElapsed / turnDur));
                        // LerpAngle takes the short way round, so turning from 170 to -170 degrees
                        // moves 20 degrees, not 340.
                        curYaw = Mathf.LerpAngle(startYaw, targetYaw, t);
                        curPitch = Mathf.Lerp(startPitch, targetPitch, t);
                    }
                    else
                    {
                        curYaw = targetYaw;
                        curPitch = targetPitch;
                    }

                    // smooth wander (jitter)
                    if (phase.yawJitterDegPerSec > 0f)
                    {
                        curYaw += UnityEngine.Random.Range(-phase.yawJitterDegPerSec, phase.yawJitterDegPerSec) * dt;
                        // the target drifts too, so after the turn the wander keeps accumulating
                        targetYaw += UnityEngine.Random.Range(-phase.yawJitterDegPerSec, phase.yawJitterDegPerSec) * dt * 0.5f;
                    }

                    if (phase.pitchJitterDegPerSec > 0f)
                    {
                        curPitch += UnityEngine.Random.Range(-phase.pitchJitterDegPerSec, phase.pitchJitterDegPerSec) * dt;
                        targetPitch = Mathf.Clamp(
                            targetPitch + (UnityEngine.Random.Range(-phase.pitchJitterDegPerSec, phase.pitchJitterDegPerSec) * dt * 0.5f),
                            -85f,
                            85f);
                    }

                    curPitch = Mathf.Clamp(curPitch, -89f, 89f);
                    _heading = HeadingFromYawPitch(curYaw, curPitch);

                    // The last step can overshoot the phase length by at most one step, and that
                    // extra distance is not carried into the next phase.
                    float step = cfg.speed * dt;
                    _pos += _heading * step;
                    phaseDist += step;
                    sinceEmit += step;
                    sinceHall += step;

                    // change scale from time to time
                    scaleTimer += dt;
                    // The timer resets to zero rather than subtracting the interval, so with 1/60
                    // s steps a 1 s interval lands on exactly 60 ticks.
                    if (scaleTimer >= cfg.scaleChangeInterval)
                    {
                        scaleTimer = 0f;
                        scale = UnityEngine.Random.Range(cfg.scaleRange.x, cfg.scaleRange.y);
                    }

                    // The gate is updated after moving and before emitting, so the spheres from
                    // this step use the new position's zone.
                    UpdateSurfaceGate(cfg);
                    if (cfg.useSurfaceContainment && cfg.endRunWhenLeavesSurface && _leftSurfaceZone)
                    {
                        _stop = true;
                        break;
                    }

                    // one sphere every `spacing` metres of travelled path, placed back along the heading
                    while (sinceEmit >= spacing)
                    {
                        sinceEmit -= spacing;
                        // Spheres are placed back along the current heading; at speed 6 each step
                        // is 0.1 m, so with a 0.6 m spacing about 0.4 m of distance carries over.
                        Vector3 subPos = _pos - (_heading * sinceEmit);
                        Emit(cfg, emit, subPos, scale, 1f);
                    }

                    // halls: from time to time a much bigger sphere (room in the tunnel)
                    if (cfg.createHalls && sinceHall >= cfg.hallIntervalMeters)
                    {
                        // Subtracting keeps the remainder, so halls stay evenly spaced along the
                        // route.
                        sinceHall -= cfg.hallIntervalMeters;
                        EmitHall(cfg, emit, _pos, scale);
                    }
                }
            }

            // Skipped after a timeout or after leaving the zone, so the end sphere never lands
            // outside the working area.
            if (!_stop)
            {
                Emit(cfg, emit, _pos, scale, 1f);
            }
        }

        /// <summary>Emits one operation unless the surface gate is closed or the position lies in a forbidden Y band.</summary>
        private void Emit(CaveDigConfig cfg, Action<LandscapeDeformOperation> emit, Vector3 pos, float scale, float radiusMul)
        {
            if (cfg.useSurfaceContainment && !_emitGateOpen)
            {
                return;
            }

            // Checked against the sphere's centre only; its radius can still reach into the
            // forbidden band.
            if (_constraints != null && _constraints.BlocksAt(pos))
            {
                return;
            }

            // Radius is never below 0.05 m, even with zero scale or multiplier.
            float radius = Mathf.Max(cfg.baseRadius * Mathf.Max(scale, 0.01f) * Mathf.Max(radiusMul, 0.01f), 0.05f);
            LandscapeDeformOperation op = cfg.mode == CaveDigMode.Build
                ? LandscapeDeformOperation.Fill(pos, radius, cfg.strength, cfg.blendMargin, cfg.digNoiseAmplitude, cfg.digNoiseScale)
                : LandscapeDeformOperation.Carve(pos, radius, cfg.strength, cfg.blendMargin, cfg.digNoiseAmplitude, cfg.digNoiseScale);
            emit(op);
            EmittedOpCount++;
            // Only emitted positions are added, so positions rejected by the gate or band are
            // missing from the path.
            _path.Add(pos);
        }

        /// <summary>A hall: a sphere much bigger than the tunnel plus <see cref="CaveDigConfig.hallExtraSpheres"/> smaller ones around it for uneven walls.</summary>
        private void EmitHall(CaveDigConfig cfg, Action<LandscapeDeformOperation> emit, Vector3 center, float scale)
        {
            float mul = Mathf.Max(cfg.hallRadiusMultiplier, 1f);
            Emit(cfg, emit, center, scale, mul);

            // Computed without the 0.05 m floor that Emit applies.
            float baseR = cfg.baseRadius * Mathf.Max(scale, 0.01f) * mul;
            for (int i = 0; i < cfg.hallExtraSpheres; i++)
            {
                // Each extra sphere goes through Emit and the same gate, so parts of a hall above
                // ground are dropped in Carve mode.
                Vector3 off = UnityEngine.Random.insideUnitSphere * (baseR * 0.55f);
                Emit(cfg, emit, center + off, scale, UnityEngine.Random.Range(0.55f, 0.85f) * mul);
            }
        }

        /// <summary>Surface Y from the height field, or else from the nearest terrain chunk hit by a vertical ray.</summary>
        private bool TryGetSurfaceY(float x, float z, out float surfaceY)
        {
            surfaceY = 0f;
            if (_constraints == null)
            {
                return false;
            }

            if (_constraints.surfaceField != null && _constraints.surfaceField.TrySample(x, z, out surfaceY))
            {
                return true;
            }

            // An empty mask means all layers; hits are still kept only if they belong to a Chunk.
            int mask = _constraints.terrainMask.value != 0 ? _constraints.terrainMask.value : ~0;
            float maxDist = _constraints.surfaceRayMaxDist > 0f ? _constraints.surfaceRayMaxDist : 1200f;
            // The ray starts at least 4 m above the digger, so it can find ground even above
            // surfaceRayTopY.
            float topY = Mathf.Max(_constraints.surfaceRayTopY, _pos.y + 4f);

            int n = Physics.RaycastNonAlloc(
                new Vector3(x, topY, z),
                Vector3.down,
                _surfaceHits,
                maxDist,
                mask,
                QueryTriggerInteraction.Ignore);
            if (n <= 0)
            {
                return false;
            }

            float bestDist = float.PositiveInfinity;
            bool found = false;
            for (int i = 0; i < n; i++)
            {
                Collider collider = _surfaceHits[i].collider;
                if (collider == null)
                {
                    continue;
                }

                // Hits are not sorted, so the nearest Chunk hit is found by comparing distances.
                if (_surfaceHits[i].distance >= bestDist)
                {
                    continue;
                }

                if (collider.GetComponentInParent<Chunk>() == null)
                {
                    continue;
                }

                bestDist = _surfaceHits[i].distance;
                surfaceY = _surfaceHits[i].point.y;
                found = true;
            }

            return found;
        }

        private void UpdateSurfaceGate(CaveDigConfig cfg)
        {
            if (cfg == null || !cfg.useSurfaceContainment || _constraints == null)
            {
                _emitGateOpen = true;
                return;
            }

            float margin = Mathf.Max(cfg.surfaceStartMargin, 0f);
            if (!TryGetSurfaceY(_pos.x, _pos.z, out float surfaceY))
            {
                // With no surface found, Build keeps emitting, while Carve emits only after it has
                // already gone underground.
                _emitGateOpen = cfg.mode == CaveDigMode.Build || _enteredSurfaceZone;
                return;
            }

            if (cfg.mode == CaveDigMode.Build)
            {
                float airborne = _pos.y - surfaceY;
                // For Build the gate opens once the digger is within the margin below ground: at
                // 2.5 m margin, 2 m below emits and 3 m below does not.
                _emitGateOpen = airborne > -margin;
                if (airborne > 0f)
                {
                    _enteredSurfaceZone = true;
                }

                // Leaving is only recorded once the digger has been in its zone, so the starting
                // descent or climb never ends the run.
                if (_enteredSurfaceZone && airborne < -margin)
                {
                    _leftSurfaceZone = true;
                }
            }
            else
            {
                float burial = surfaceY - _pos.y;
                // Mirrors Build: Carve emits from margin metres above ground down through all
                // depths.
                _emitGateOpen = burial > -margin;
                if (burial > 0f)
                {
                    _enteredSurfaceZone = true;
                }

                if (_enteredSurfaceZone && burial < -margin)
                {
                    _leftSurfaceZone = true;
                }
            }
        }

        /// <summary>Unit heading given yaw (horizontal, degrees: 0 = +Z, 90 = +X) and pitch (tilt to horizon, degrees: + = up).</summary>
        public static Vector3 HeadingFromYawPitch(float yawDeg, float pitchDeg)
        {
            float yaw = yawDeg * Mathf.Deg2Rad;
            float pitch = pitchDeg * Mathf.Deg2Rad;
            float cosP = Mathf.Cos(pitch);
            // Yaw 0 gives +Z and 90 gives +X; pitch 30 gives y = 0.5.
            return new Vector3(Mathf.Sin(yaw) * cosP, Mathf.Sin(pitch), Mathf.Cos(yaw) * cosP).normalized;
        }

        /// <summary>Reverse: direction to yaw/pitch (degrees).</summary>
        public static void ExtractYawPitch(Vector3 dir, out float yawDeg, out float pitchDeg)
        {
            // A near-zero vector is treated as +Z to avoid NaN.
            dir = dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.forward;
            pitchDeg = Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
            yawDeg = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        }
    }
}
