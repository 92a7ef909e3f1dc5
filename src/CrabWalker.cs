/*
 * Walks a crab across the ground around the point where it started. Start records that point as
 * home, picks a first target, snaps to the ground and can add the Crab preset of the swim wobble.
 * Each Update counts down a retarget timer and steps horizontally toward the target. It then turns
 * to face that step and resets the height from a downward landscape raycast. A new target is
 * chosen when the timer runs out or the crab comes within about 0.28 m of the target.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Simple crab wanderer: picks small random targets across the ground, walks toward them, turns to face travel direction, and sticks its feet to the landscape with raycasts.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Example Studio/Ultimate Procedural Underwater And Islands/Crab Walker")]
    public sealed class CrabWalker : MonoBehaviour
    {
        [Header("Movement")]
        [Tooltip("Crawl speed in metres per second.")]
        [Min(0.05f)]
        public float moveSpeed = 0.65f;

        [Tooltip("How fast the crab turns toward its movement direction.")]
        [Min(1f)]
        public float turnSpeed = 120f;

        [Tooltip("Height above the landscape surface to keep the body.")]
        [Min(0f)]
        public float groundOffset = 0.04f;

        [Tooltip("How far the crab may wander from its start point.")]
        [Min(1f)]
        public float roamRadius = 8f;

        [Tooltip("Seconds before picking a new wander target.")]
        [Min(0.5f)]
        public float retargetInterval = 3.5f;

        [Header("Ground detection")]
        [Tooltip("Layers used for landscape raycasts. Nothing = all layers (filtered to landscape chunks).")]
        public LayerMask terrainMask;

        [Tooltip("Ray origin lift above the crab before casting down.")]
        [Min(0.1f)]
        public float raycastLift = 2f;

        [Tooltip("Maximum downward ray distance.")]
        [Min(1f)]
        public float raycastDistance = 30f;

        [Header("Swim animation")]
        public bool enableSwimMotion = true;

        Vector3 _home;
        Vector3 _target;
        float _retargetTimer;

        void Start()
        {
            // Home is taken from the spawn position, so every later target is drawn around where
            // the crab first appeared.
            _home = transform.position;
            PickTarget();
            StickToGround();
            if (enableSwimMotion)
                CreatureSwimMotion.EnsureOn(gameObject, CreatureSwimMotionPreset.Crab);
        }

        void Update()
        {
            // The countdown forces a new target even while the crab is still walking, so it never
            // settles into straight lines.
            _retargetTimer -= Time.deltaTime;
            if (_retargetTimer <= 0f)
                PickTarget();

            Vector3 p = transform.position;
            Vector3 toTarget = _target - p;
            // Only the horizontal gap counts for arrival and stepping, because height is owned by
            // StickToGround.
            toTarget.y = 0f;

            // A squared distance of 0.08 is a radius of about 0.28 m, which is well above one
            // frame's step.
            if (toTarget.sqrMagnitude < 0.08f)
            {
                PickTarget();
            }
            else
            {
                // For example, 0.65 m/s over a 0.02 s frame moves the crab 0.013 m.
                float step = moveSpeed * Time.deltaTime;
                Vector3 delta = toTarget.normalized * step;
                p += delta;
                transform.position = p;
                CreatureLocomotionUtility.FaceDirection(transform, delta, turnSpeed, Time.deltaTime);
            }

            StickToGround();
        }

        void PickTarget()
        {
            // The interval is spread by ±30%, so the default 3.5 s becomes 2.45 to 4.55 s and
            // crabs do not retarget in step.
            _retargetTimer = retargetInterval * UnityEngine.Random.Range(0.7f, 1.3f);
            // Targets fall inside a disk of roamRadius around home, not around the current
            // position, so the crab stays within that disk.
            Vector2 ring = UnityEngine.Random.insideUnitCircle * roamRadius;
            _target = _home + new Vector3(ring.x, 0f, ring.y);
        }

        void StickToGround()
        {
            // The ray starts raycastLift above the crab so that ground slightly higher than the
            // body, such as on an uphill step, is still found. On a miss the height is left
            // unchanged.
            if (!CreatureLocomotionUtility.TryRaycastLandscape(
                    transform.position + Vector3.up * raycastLift,
                    raycastDistance,
                    terrainMask,
                    out RaycastHit hit))
                return;

            Vector3 p = transform.position;
            p.y = hit.point.y + groundOffset;
            transform.position = p;
        }
    }
}
