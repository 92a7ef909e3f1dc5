/*
 * Moves a jellyfish through three phases: it drifts horizontally with a bob, may rise toward the
 * water surface, then hangs just below it with a sway before drifting again. Each frame Update
 * counts down shared timers and lets the current phase write into a local copy of the position. It
 * then clamps that copy between floor and surface and inside a circle around the start point
 * before assigning it. Surface and floor heights come from
 * CreatureLocomotionUtility.TryGetSwimBounds. When that finds no bounds, ascent and hang fall back
 * to drifting and the depth clamp is skipped.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>Slow drifting jellyfish with occasional surface visits that hang below the water.</summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Northwind Studio/Ultimate Procedural Underwater And Islands/Jellyfish Swimmer")]
    public sealed class JellyfishSwimmer : MonoBehaviour
    {
        [Header("Movement")]
        [Min(0.05f)]
        public float driftSpeed = 0.45f;
        [Min(0.05f)]
        public float ascendSpeed = 0.35f;
        [Min(1f)]
        public float turnSpeed = 45f;
        [Min(1f)]
        public float roamRadius = 10f;

        [Header("Vertical motion")]
        [Tooltip("Amplitude of the idle up-down bob (metres).")]
        [Min(0f)]
        public float bobAmplitude = 0.8f;
        [Min(0.1f)]
        public float bobFrequency = 0.35f;
        [Tooltip("Depth below the water surface while hanging.")]
        [Min(0.05f)]
        public float hangDepthBelowSurface = 0.25f;

        [Header("Surface visits")]
        [Range(0f, 1f)]
        public float ascendChancePerRetarget = 0.35f;
        [Min(1f)]
        public float hangDuration = 6f;
        [Min(0.5f)]
        public float retargetInterval = 4f;

        [Header("Hang sway")]
        [Min(0f)]
        public float swayAmplitudeDeg = 8f;
        [Min(0.05f)]
        public float swayFrequency = 0.5f;

        [Header("Detection")]
        public LayerMask terrainMask;
        [Min(1f)]
        public float raycastTopMargin = 40f;
        [Min(0.1f)]
        public float floorClearance = 0.8f;
        [Min(0.1f)]
        public float surfaceClearance = 0.15f;

        [Header("Swim animation")]
        public bool enableSwimMotion = true;

        /// <summary>
        /// Drift is the enum's default value, so a new component starts drifting without any Enter
        /// call.
        /// </summary>
        private enum Phase : byte
        {
            Drift,
            Ascend,
            Hang,
        }

        /// <summary>
        /// The start position; both the roam clamp and the homeward turn measure horizontal
        /// distance from it.
        /// </summary>
        private Vector3 _home;
        private Vector3 _driftDir;
        private Phase _phase;
        private float _phaseTimer;
        private float _retargetTimer;
        private float _bobPhase;
        private float _swayPhase;
        /// <summary>
        /// Re-captured on entering drift and hang; drift eases back toward it and the hang sway is
        /// applied on top of it.
        /// </summary>
        private Quaternion _baseRotation;

        private void Start()
        {
            _home = transform.position;
            _baseRotation = transform.rotation;
            // The first drift lasts a full interval before the first roll for an ascent.
            _phaseTimer = retargetInterval * Random.Range(0.8f, 1.4f);
            PickDriftDirection();
            _bobPhase = Random.Range(0f, Mathf.PI * 2f);
            _swayPhase = Random.Range(0f, Mathf.PI * 2f);
            if (enableSwimMotion)
                CreatureSwimMotion.EnsureOn(gameObject, CreatureSwimMotionPreset.Jellyfish);
        }

        private void Update()
        {
            _retargetTimer -= Time.deltaTime;
            _phaseTimer -= Time.deltaTime;
            // Phases advance in radians, at 2π times the frequency per second, so a bobFrequency
            // of 0.35 gives one bob cycle about every 2.9 s.
            _bobPhase += Time.deltaTime * bobFrequency * Mathf.PI * 2f;
            _swayPhase += Time.deltaTime * swayFrequency * Mathf.PI * 2f;

            // The direction timer runs independently of the phase timer, so the drift direction
            // can change in the middle of a phase.
            if (_retargetTimer <= 0f)
                PickDriftDirection();

            Vector3 pos = transform.position;
            switch (_phase)
            {
                case Phase.Drift:
                    UpdateDrift(ref pos);
                    // Ascent is only tried once the drift phase timer has run out and a surface
                    // and floor can be found below this point; otherwise the drift timer starts
                    // over, so the chance is rolled once per interval.
                    if (_phaseTimer <= 0f && Random.value < ascendChancePerRetarget
                        && CreatureLocomotionUtility.TryGetSwimBounds(
                            pos, terrainMask, raycastTopMargin, out _, out _))
                    {
                        EnterAscend();
                    }
                    else if (_phaseTimer <= 0f)
                    {
                        _phaseTimer = retargetInterval * Random.Range(0.8f, 1.4f);
                    }

                    break;
                case Phase.Ascend:
                    UpdateAscend(ref pos);
                    break;
                case Phase.Hang:
                    UpdateHang(ref pos);
                    if (_phaseTimer <= 0f)
                        EnterDrift();
                    break;
            }

            // The clamps run after every phase, so they have the last word on the position written
            // back below.
            ClampDepth(ref pos);
            ClampHorizontalRoam(ref pos);
            transform.position = pos;
        }

        private void UpdateDrift(ref Vector3 pos)
        {
            // The bob is added as a vertical speed, not an offset: with defaults the height swings
            // about 0.8 × 0.65 / (2π × 0.35) ≈ 0.24 m either way.
            float bob = Mathf.Sin(_bobPhase) * bobAmplitude;
            pos += _driftDir * (driftSpeed * Time.deltaTime);
            pos.y += bob * Time.deltaTime * 0.65f;

            CreatureLocomotionUtility.FaceDirection(transform, _driftDir, turnSpeed, Time.deltaTime);
            // The rotation is then eased toward _baseRotation at half turnSpeed, 22.5° per second
            // with defaults.
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation, _baseRotation, turnSpeed * 0.5f * Time.deltaTime);
        }

        private void UpdateAscend(ref Vector3 pos)
        {
            // Losing the bounds partway through the rise drops back to drifting rather than
            // climbing toward an unknown height.
            if (!CreatureLocomotionUtility.TryGetSwimBounds(
                    pos, terrainMask, raycastTopMargin, out float surfaceY, out _))
            {
                EnterDrift();
                return;
            }

            // The hang height is never above the surface clearance that ClampDepth keeps, so the
            // ascent can always reach it.
            float targetY = surfaceY - Mathf.Max(hangDepthBelowSurface, surfaceClearance);
            // While rising, the jellyfish keeps moving along its drift direction at 35% of drift
            // speed.
            pos += _driftDir * (driftSpeed * 0.35f * Time.deltaTime);
            pos.y = Mathf.MoveTowards(pos.y, targetY, ascendSpeed * Time.deltaTime);

            // The 0.05 m tolerance lets MoveTowards finish the last step; the position then snaps
            // exactly onto the hang height.
            if (Mathf.Abs(pos.y - targetY) < 0.05f)
            {
                pos.y = targetY;
                EnterHang(surfaceY);
                return;
            }

            CreatureLocomotionUtility.FaceDirection(transform, _driftDir, turnSpeed, Time.deltaTime);
        }

        private void UpdateHang(ref Vector3 pos)
        {
            if (!CreatureLocomotionUtility.TryGetSwimBounds(
                    pos, terrainMask, raycastTopMargin, out float surfaceY, out _))
            {
                EnterDrift();
                return;
            }

            float hangY = surfaceY - hangDepthBelowSurface;
            float fineBob = Mathf.Sin(_bobPhase) * bobAmplitude * 0.25f;
            // The hang height follows the current surface each frame. With defaults the ±0.2 m
            // fine bob peaks 0.05 m below the surface, which ClampDepth normally caps at 0.15 m
            // below.
            pos.y = hangY + fineBob;

            float sway = Mathf.Sin(_swayPhase) * swayAmplitudeDeg;
            // Roll runs at 0.85 of the sway phase and 60% of its amplitude (4.8° for 8°), so pitch
            // and roll drift out of step.
            float roll = Mathf.Cos(_swayPhase * 0.85f) * swayAmplitudeDeg * 0.6f;
            // The rotation is set absolutely from _baseRotation, not accumulated, so the sway
            // never builds up.
            transform.rotation = _baseRotation * Quaternion.Euler(sway, 0f, roll);
        }

        private void EnterDrift()
        {
            _phase = Phase.Drift;
            // Drift lasts 0.8 to 1.4 times retargetInterval, which is 3.2 to 5.6 s with the
            // default 4 s.
            _phaseTimer = retargetInterval * Random.Range(0.8f, 1.4f);
            // Whatever tilt the hang sway left at this moment becomes the rest pose that drift
            // eases toward.
            _baseRotation = transform.rotation;
        }

        private void EnterAscend()
        {
            _phase = Phase.Ascend;
            _phaseTimer = 20f;
        }

        private void EnterHang(float surfaceY)
        {
            _phase = Phase.Hang;
            // A hang lasts 75% to 125% of hangDuration, which is 4.5 to 7.5 s with the default 6
            // s.
            _phaseTimer = hangDuration * Random.Range(0.75f, 1.25f);
            _baseRotation = transform.rotation;
            Vector3 pos = transform.position;
            pos.y = surfaceY - hangDepthBelowSurface;
            transform.position = pos;
        }

        private void PickDriftDirection()
        {
            _retargetTimer = retargetInterval * Random.Range(0.7f, 1.3f);
            // While hanging only the timer is reset, so the next drift keeps the direction from
            // before the ascent.
            if (_phase == Phase.Hang)
                return;

            float angle = Random.Range(0f, Mathf.PI * 2f);
            _driftDir = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));

            Vector3 homeOffset = _home - transform.position;
            homeOffset.y = 0f;
            // Beyond roamRadius from home, the random pick is replaced by a horizontal heading
            // straight home.
            if (homeOffset.sqrMagnitude > roamRadius * roamRadius)
                _driftDir = homeOffset.normalized;
        }

        private void ClampDepth(ref Vector3 pos)
        {
            if (!CreatureLocomotionUtility.TryGetSwimBounds(
                    pos, terrainMask, raycastTopMargin, out float surfaceY, out float floorY))
            {
                return;
            }

            float minY = floorY + floorClearance;
            float maxY = surfaceY - surfaceClearance;
            // When the water is thinner than both clearances combined, the height is left
            // unclamped. For example, with the floor 0.5 m below the surface, minY lies above
            // maxY.
            if (maxY > minY)
                pos.y = Mathf.Clamp(pos.y, minY, maxY);
        }

        private void ClampHorizontalRoam(ref Vector3 pos)
        {
            Vector3 offset = pos - _home;
            offset.y = 0f;
            if (offset.magnitude <= roamRadius)
                return;

            // Outside the radius the point is pulled back onto the roamRadius circle around home;
            // the height is untouched.
            Vector3 clamped = _home + offset.normalized * roamRadius;
            pos.x = clamped.x;
            pos.z = clamped.z;
        }
    }
}
