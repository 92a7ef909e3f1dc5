using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Prefab groups for <see cref="FishModule"/>.
    /// </summary>
    public static class FishSpawnPresets
    {
        public static List<FishSpawnGroup> DefaultGroups()
        {
            return new List<FishSpawnGroup>
            {
                new FishSpawnGroup
                {
                    name = "Reef Fish",
                    prefabs = LoadPrefabs(
                        "clownfish",
                        "fish 3",
                        "fish 4",
                        "low poly fish",
                        "low poly fish 2"),
                    count = 122,
                    minSpacing = 2.2f,
                    depthZone = FishSpawnDepthZone.MidWater,
                    scaleMin = 0.85f,
                    scaleMax = 1.5f
                },
                new FishSpawnGroup
                {
                    name = "Sharks",
                    prefabs = LoadPrefabs("shark"),
                    count = 5,
                    minSpacing = 12f,
                    depthZone = FishSpawnDepthZone.MidWater,
                    scaleMin = 0.95f,
                    scaleMax = 1.05f
                },
                new FishSpawnGroup
                {
                    name = "Bottom Creatures",
                    prefabs = LoadPrefabs("manta ray", "orange crab"),
                    count = 45,
                    minSpacing = 5f,
                    depthZone = FishSpawnDepthZone.NearBottom,
                    scaleMin = 0.9f,
                    scaleMax = 1.3f
                },
                new FishSpawnGroup
                {
                    name = "Jellyfish",
                    prefabs = LoadPrefabs("jellyfish"),
                    count = 50,
                    minSpacing = 4f,
                    depthZone = FishSpawnDepthZone.NearSurface,
                    scaleMin = 0.85f,
                    scaleMax = 1.2f
                },
                new FishSpawnGroup
                {
                    name = "Large Slow",
                    prefabs = LoadPrefabs("low-poly turtle", "pink octopus"),
                    count = 25,
                    minSpacing = 7f,
                    depthZone = FishSpawnDepthZone.MidWater,
                    scaleMin = 0.9f,
                    scaleMax = 1.1f
                }
            };
        }

        private const string FishPrefabFolder =
            "Assets/Features Per Second/Ultimate Procedural Underwater And Islands/Prefabs/Fishes";

        private static List<GameObject> LoadPrefabs(params string[] names)
        {
            var list = new List<GameObject>(names.Length);
#if UNITY_EDITOR
            foreach (var n in names)
            {
                var path = $"{FishPrefabFolder}/{n}.prefab";
                var prefab = UnityEditor.AssetDatabase.LoadAssetAtPath<GameObject>(path);
                if (prefab != null)
                {
                    list.Add(prefab);
                }
            }
#endif
            return list;
        }
    }

    /// <summary>
    /// Swims forward, bends at obstacles (no wall stall), keeps depth between seabed and water surface,
    /// and flees softly from the player. Add to any creature prefab or use <see cref="FishModule"/>.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Deepwater Tools/Ultimate Procedural Underwater And Islands/Fish Swimmer")]
    public class FishSwimmer : MonoBehaviour
    {
        [Header("Movement")]
        [Tooltip("Normal swim speed in metres per second.")]
        [Min(0.1f)]
        public float swimSpeed = 2.2f;

        [Tooltip("Speed multiplier while fleeing from the player.")]
        [Min(1f)]
        public float fleeSpeedMultiplier = 2.4f;

        [Tooltip("How fast the fish turns.")]
        [Min(1f)]
        public float turnSpeed = 140f;

        [Tooltip("Seconds between random direction / depth changes.")]
        [Min(0.5f)]
        public float wanderInterval = 2.8f;

        [Tooltip("Horizontal wander radius from the start position.")]
        [Min(1f)]
        public float roamRadius = 12f;

        [Header("Depth")]
        [Tooltip("Minimum clearance below the water surface.")]
        [Min(0.1f)]
        public float surfaceClearance = 0.45f;

        [Tooltip("Minimum clearance above the seabed.")]
        [Min(0.1f)]
        public float floorClearance = 0.6f;

        [Tooltip("How far target depth may shift when wandering.")]
        [Min(0.1f)]
        public float depthWanderRange = 3f;

        [Header("Player reaction")]
        [Tooltip("When on, the fish swims away from the player inside flee radius.")]
        public bool fleeFromPlayer = true;

        [Tooltip("Start fleeing when the player is this close (metres).")]
        [Min(0.1f)]
        public float fleeRadius = 1f;

        [Tooltip("Player transform. Empty = auto-find the demo FPS controller.")]
        public Transform player;

        [Header("Detection")]
        public LayerMask terrainMask;

        [Min(1f)]
        public float raycastTopMargin = 40f;

        [Header("Swim animation")]
        [Tooltip("Adds subtle procedural wobble on the visual mesh child.")]
        public bool enableSwimMotion = true;

        [Header("Obstacle avoidance")]
        [Tooltip("Start steering away when terrain is this close (metres).")]
        [Min(0.1f)]
        public float avoidDistance = 1f;

        [Tooltip("How far ahead to scan for terrain.")]
        [Min(0.2f)]
        public float avoidLookAhead = 1.4f;

        [Tooltip("Sphere radius for obstacle probes.")]
        [Min(0.05f)]
        public float bodyRadius = 0.28f;

        [Tooltip("Layers for terrain obstacle probes. Nothing = all layers (chunk filtered).")]
        public LayerMask obstacleMask;

        [Tooltip("Seconds to keep an avoidance heading before picking a new wander direction.")]
        [Min(0.1f)]
        public float avoidLockDuration = 1.8f;

        [Header("Smoothing")]
        [Min(0.1f)]
        public float velocitySmoothing = 1.35f;

        [Min(0.1f)]
        public float directionSmoothing = 1.1f;

        [Header("Performance")]
        [Tooltip("Run full AI (depth/avoidance probes) every N frames per fish (staggered).")]
        [Min(1)]
        public int updateEveryNFrames = 3;

        [Tooltip("Seconds between seabed/surface height lookups.")]
        [Min(0.1f)]
        public float swimBoundsRefreshInterval = 0.75f;

        [Tooltip("Seconds between obstacle scans.")]
        [Min(0.05f)]
        public float avoidanceRefreshInterval = 0.25f;

        [Tooltip("Beyond this distance from the player, fish use a cheaper update rate.")]
        [Min(5f)]
        public float farDistance = 35f;

        [Tooltip("Update stride multiplier when far from the player.")]
        [Min(1)]
        public int farUpdateStrideMultiplier = 3;

        protected Vector3 _home;
        protected Vector3 _velocity;
        protected Vector3 _wanderDirection = Vector3.forward;
        protected Vector3 _targetWanderDirection = Vector3.forward;
        protected float _targetDepth;
        protected float _wanderTimer;
        protected float _avoidLockTimer;
        protected Transform _player;
        protected int _updateSlot;
        protected Vector3 _cachedDesired = Vector3.forward;
        protected bool _hasBounds;
        protected float _cachedSurfaceY;
        protected float _cachedFloorY;
        protected float _boundsTimer;
        protected float _avoidTimer;
        protected CreatureSwimMotion _swimMotion;
        private bool _fleeing;

        protected virtual CreatureSwimMotionPreset MotionPreset => CreatureSwimMotionPreset.Fish;

        protected virtual void Start()
        {
            _updateSlot = CreatureLocomotionUtility.NextUpdateSlot();
            _home = transform.position;
            _player = CreatureLocomotionUtility.ResolvePlayer(player);

            RefreshSwimBounds(transform.position, force: true);

            if (_hasBounds)
            {
                _targetDepth = Random.Range(_cachedFloorY + floorClearance, _cachedSurfaceY - surfaceClearance);
            }
            else
            {
                _targetDepth = transform.position.y;
            }

            PickWanderDirection();
            _wanderDirection = _targetWanderDirection;
            _cachedDesired = _wanderDirection;

            if (enableSwimMotion)
            {
                _swimMotion = CreatureSwimMotion.EnsureOn(gameObject, MotionPreset);
            }
        }

        protected virtual void Update()
        {
            var dt = Time.deltaTime;
            if (dt <= 0f)
            {
                return;
            }

            var stride = updateEveryNFrames;
            if (_player == null)
            {
                _player = CreatureLocomotionUtility.ResolvePlayer(player);
            }
            else if (IsFarFromPlayer())
            {
                stride *= farUpdateStrideMultiplier;
            }

            _swimMotion?.SetLodStride(stride);

            if ((Time.frameCount + _updateSlot) % stride == 0)
            {
                TickBrain(dt, dt * stride);
            }
            else
            {
                IntegrateMotion(dt);
            }
        }

        // The brain ticks every stride frames, so its timers and direction smoothing advance by
        // brainDt, the time since its last tick; the motion still integrates one frame's dt.
        private void TickBrain(float dt, float brainDt)
        {
            _avoidLockTimer -= brainDt;
            _wanderTimer -= brainDt;

            if (_wanderTimer <= 0f && _avoidLockTimer <= 0f)
            {
                PickWanderDirection();
            }

            _wanderDirection = Vector3.Slerp(
                _wanderDirection,
                _targetWanderDirection,
                1f - Mathf.Exp(-directionSmoothing * brainDt));

            var pos = transform.position;
            var fleeDir = Vector3.zero;
            var wantsToFlee = fleeFromPlayer && TryGetFleeDirection(pos, out fleeDir);
            var desired = wantsToFlee ? fleeDir : _wanderDirection;

            RefreshSwimBounds(pos, force: false);

            if (!wantsToFlee && _hasBounds)
            {
                ConfigureDepthRange(_cachedFloorY, _cachedSurfaceY, out var minY, out var maxY);
                if (maxY > minY)
                {
                    _targetDepth = Mathf.Clamp(_targetDepth, minY, maxY);
                    var preferredY = GetPreferredDepth(_cachedFloorY, _cachedSurfaceY, minY, maxY);
                    var heightError = preferredY - pos.y;
                    desired.y = Mathf.Clamp(heightError * 0.35f, -0.45f, 0.45f);
                }
            }

            _avoidTimer -= brainDt;
            if (_avoidTimer <= 0f || wantsToFlee)
            {
                _avoidTimer = avoidanceRefreshInterval;
                _cachedDesired = wantsToFlee ? desired : ApplyObstacleAvoidance(pos, desired);
            }
            else if (!wantsToFlee)
            {
                desired = _cachedDesired;
            }

            if (desired.sqrMagnitude < 1e-6f)
            {
                desired = transform.forward;
            }

            desired.Normalize();

            _fleeing = wantsToFlee;
            var targetSpeed = wantsToFlee ? swimSpeed * fleeSpeedMultiplier : swimSpeed;
            var desiredVelocity = desired * targetSpeed;
            _velocity = Vector3.Lerp(_velocity, desiredVelocity, 1f - Mathf.Exp(-velocitySmoothing * dt));

            IntegratePosition(dt);
        }

        private void IntegrateMotion(float dt)
        {
            // Frames between brain ticks keep the flee speed of the last tick.
            var desiredVelocity = _cachedDesired.normalized * (_fleeing ? swimSpeed * fleeSpeedMultiplier : swimSpeed);
            _velocity = Vector3.Lerp(_velocity, desiredVelocity, 1f - Mathf.Exp(-velocitySmoothing * 0.5f * dt));
            IntegratePosition(dt);
        }

        private void IntegratePosition(float dt)
        {
            var pos = transform.position;
            pos += _velocity * dt;

            if (_hasBounds)
            {
                ConfigureDepthRange(_cachedFloorY, _cachedSurfaceY, out var minY, out var maxY);
                if (maxY > minY)
                {
                    pos.y = Mathf.Clamp(pos.y, minY, maxY);
                }
            }

            ClampHorizontalRoam(ref pos);

            transform.position = pos;
            CreatureLocomotionUtility.FaceDirection(transform, _velocity, turnSpeed, dt);
        }

        private bool IsFarFromPlayer()
        {
            if (_player == null)
            {
                return true;
            }

            var toPlayer = transform.position - _player.position;
            toPlayer.y = 0f;
            return toPlayer.sqrMagnitude > farDistance * farDistance;
        }

        private void RefreshSwimBounds(Vector3 pos, bool force)
        {
            _boundsTimer -= Time.deltaTime;
            if (!force && _boundsTimer > 0f)
            {
                return;
            }

            _boundsTimer = swimBoundsRefreshInterval;
            _hasBounds = CreatureLocomotionUtility.TryGetSwimBounds(
                pos,
                terrainMask,
                raycastTopMargin,
                out _cachedSurfaceY,
                out _cachedFloorY);
        }

        protected virtual void PickWanderDirection()
        {
            _wanderTimer = wanderInterval * Random.Range(0.65f, 1.35f);

            var pos = transform.position;
            var toHome = _home - pos;
            toHome.y = 0f;

            if (toHome.sqrMagnitude > roamRadius * roamRadius)
            {
                _targetWanderDirection = toHome.normalized;
            }
            else
            {
                var angle = Random.Range(0f, Mathf.PI * 2f);
                _targetWanderDirection = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
            }

            if (_hasBounds || RefreshBoundsNow(pos))
            {
                ConfigureDepthRange(_cachedFloorY, _cachedSurfaceY, out var minY, out var maxY);
                if (maxY > minY)
                {
                    _targetDepth = Mathf.Clamp(
                        _targetDepth + Random.Range(-depthWanderRange, depthWanderRange),
                        minY,
                        maxY);
                }
            }
        }

        private bool RefreshBoundsNow(Vector3 pos)
        {
            RefreshSwimBounds(pos, force: true);
            return _hasBounds;
        }

        protected virtual void ConfigureDepthRange(float floorY, float surfaceY, out float minY, out float maxY)
        {
            minY = floorY + floorClearance;
            maxY = surfaceY - surfaceClearance;
        }

        protected virtual float GetPreferredDepth(float floorY, float surfaceY, float minY, float maxY)
        {
            return Mathf.Clamp(_targetDepth, minY, maxY);
        }

        protected virtual Vector3 ApplyObstacleAvoidance(Vector3 pos, Vector3 desired)
        {
            var layerMask = obstacleMask.value != 0 ? obstacleMask : terrainMask;
            if (!CreatureLocomotionUtility.TryGetObstacleSteer(
                    transform,
                    pos,
                    desired,
                    bodyRadius,
                    avoidLookAhead,
                    avoidDistance,
                    layerMask,
                    out var steerDir,
                    out var steerWeight))
            {
                return desired;
            }

            steerDir.y = desired.y;
            if (steerDir.sqrMagnitude < 1e-6f)
            {
                return desired;
            }

            steerDir.Normalize();

            var blended = Vector3.Slerp(desired, steerDir, steerWeight).normalized;
            if (steerWeight > 0.35f)
            {
                _targetWanderDirection = steerDir;
                _avoidLockTimer = avoidLockDuration;
                _wanderTimer = Mathf.Max(_wanderTimer, avoidLockDuration * 0.5f);
            }

            return blended;
        }

        protected bool TryGetFleeDirection(Vector3 pos, out Vector3 direction)
        {
            direction = Vector3.zero;
            if (_player == null)
            {
                return false;
            }

            var awayFromPlayer = pos - _player.position;
            awayFromPlayer.y = 0f;
            var distSq = awayFromPlayer.sqrMagnitude;

            if (distSq > fleeRadius * fleeRadius)
            {
                return false;
            }

            direction = distSq > 0.0001f
                ? awayFromPlayer / Mathf.Sqrt(distSq)
                : Random.onUnitSphere;
            direction.y = 0f;

            return direction.sqrMagnitude > 1e-6f;
        }

        protected bool TryGetDepthLimits(Vector3 pos, out float surfaceY, out float floorY)
        {
            if (_hasBounds)
            {
                surfaceY = _cachedSurfaceY;
                floorY = _cachedFloorY;
                return true;
            }

            return CreatureLocomotionUtility.TryGetSwimBounds(
                pos,
                terrainMask,
                raycastTopMargin,
                out surfaceY,
                out floorY);
        }

        private void ClampHorizontalRoam(ref Vector3 pos)
        {
            var toHome = pos - _home;
            toHome.y = 0f;
            var horizontal = toHome.sqrMagnitude;

            if (horizontal <= roamRadius * roamRadius)
            {
                return;
            }

            var clamped = _home + toHome.normalized * roamRadius;
            pos.x = clamped.x;
            pos.z = clamped.z;
        }
    }
}
