// Stand-in for the Unity engine: the physics scene (every collider and rigidbody, the queries over them, the per-frame step).

using System;
using System.Collections.Generic;
using FastVector3 = System.Numerics.Vector3;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): the colliders and rigidbodies that exist, the queries that
    /// <see cref="Physics"/> answers, and the Play-mode physics step hooked to
    /// <see cref="EngineHost.PhysicsStep"/>. Queries always see the current transforms (each
    /// collider keeps its world data and recomputes it only when its transform or shape changed).
    /// </summary>
    internal static class PhysicsWorld
    {
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<RaycastHit> hitScratch = new List<RaycastHit>();
        static readonly List<Collider> stepColliders = new List<Collider>();
        static readonly List<Rigidbody> stepBodies = new List<Rigidbody>();
        static readonly List<Rigidbody> stepAttached = new List<Rigidbody>();
        static readonly List<Collider> enterFirst = new List<Collider>();
        static readonly List<Collider> enterSecond = new List<Collider>();
        static HashSet<long> touchingPairs = new HashSet<long>();
        static HashSet<long> nextTouchingPairs = new HashSet<long>();
        static int lastSerial;
        static bool hooked;

        /// <summary>Adds a new collider; answers its serial number (used to name trigger pairs).</summary>
        public static int Register(Collider collider)
        {
            Hook();
            colliders.Add(collider);
            return ++lastSerial;
        }

        /// <summary>Adds a new rigidbody.</summary>
        public static void Register(Rigidbody body)
        {
            Hook();
            bodies.Add(body);
        }

        static void Hook()
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.PhysicsStep += Step;
            }
        }

        static bool HitsTriggers(QueryTriggerInteraction interaction)
        {
            return interaction == QueryTriggerInteraction.Collide
                || (interaction == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
        }

        /// <summary>
        /// Whether a collider takes part in a query: alive, enabled, active, on a layer in the mask,
        /// not a trigger unless triggers are hit, and with a shape. Brings its world data up to date.
        /// </summary>
        static bool Usable(Collider collider, int layerMask, bool hitTriggers, ref bool destroyedSeen)
        {
            if (collider == null)
            {
                destroyedSeen = true;
                return false;
            }

            if (!collider.colliderEnabled || (collider.colliderIsTrigger && !hitTriggers))
            {
                return false;
            }

            GameObject owner = collider.gameObject;
            if (owner == null || (layerMask & (1 << owner.layer)) == 0 || !owner.activeInHierarchy)
            {
                return false;
            }

            return collider.PreparePose();
        }

        static void RemoveDestroyed()
        {
            colliders.RemoveAll(collider => collider == null);
        }

        static bool PrepareRay(Vector3 origin, Vector3 direction, float maxDistance, out FastVector3 rayOrigin, out FastVector3 rayDirection)
        {
            rayOrigin = new FastVector3(origin.x, origin.y, origin.z);
            rayDirection = new FastVector3(direction.x, direction.y, direction.z);
            float length = rayDirection.Length();
            if (!(length > 0f) || float.IsInfinity(length) || !(maxDistance >= 0f))
            {
                return false;
            }

            rayDirection /= length;
            return true;
        }

        /// <summary>The nearest hit of a ray on one collider within maxDistance.</summary>
        static bool RaycastCollider(Collider collider, FastVector3 origin, FastVector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            FastVector3 localOrigin = collider.worldToLocal.Point(origin);
            FastVector3 localDirection = collider.worldToLocal.Vector(direction);
            TriangleMeshShape shape = collider.GetShape();
            if (!shape.Raycast(localOrigin, localDirection, maxDistance, out float distance, out int triangle, out FastVector3 localNormal))
            {
                return false;
            }

            FastVector3 point = origin + direction * distance;
            FastVector3 normal = FastVector3.Normalize(collider.worldToLocal.TransposedVector(localNormal));
            hit.hitPoint = new Vector3(point.X, point.Y, point.Z);
            hit.hitNormal = new Vector3(normal.X, normal.Y, normal.Z);
            hit.hitDistance = distance;
            hit.hitCollider = collider;
            return true;
        }

        /// <summary>The nearest hit of a ray over every usable collider.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask,
            QueryTriggerInteraction interaction)
        {
            hit = default(RaycastHit);
            if (!PrepareRay(origin, direction, maxDistance, out FastVector3 rayOrigin, out FastVector3 rayDirection))
            {
                return false;
            }

            bool hitTriggers = HitsTriggers(interaction);
            FastVector3 inverse = TriangleMeshShape.Inverse(rayDirection);
            bool destroyedSeen = false;
            bool found = false;
            float best = maxDistance;
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider collider = colliders[i];
                if (!Usable(collider, layerMask, hitTriggers, ref destroyedSeen)
                    || !TriangleMeshShape.SlabTest(collider.worldMin, collider.worldMax, rayOrigin, inverse, best, out _))
                {
                    continue;
                }

                if (RaycastCollider(collider, rayOrigin, rayDirection, best, out RaycastHit candidate))
                {
                    hit = candidate;
                    best = candidate.hitDistance;
                    found = true;
                }
            }

            if (destroyedSeen)
            {
                RemoveDestroyed();
            }

            return found;
        }

        /// <summary>One hit per collider (its nearest), at most results.Length of them (the nearest when more were found).</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction interaction)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            if (results.Length == 0 || !PrepareRay(origin, direction, maxDistance, out FastVector3 rayOrigin, out FastVector3 rayDirection))
            {
                return 0;
            }

            bool hitTriggers = HitsTriggers(interaction);
            FastVector3 inverse = TriangleMeshShape.Inverse(rayDirection);
            bool destroyedSeen = false;
            hitScratch.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider collider = colliders[i];
                if (!Usable(collider, layerMask, hitTriggers, ref destroyedSeen)
                    || !TriangleMeshShape.SlabTest(collider.worldMin, collider.worldMax, rayOrigin, inverse, maxDistance, out _))
                {
                    continue;
                }

                if (RaycastCollider(collider, rayOrigin, rayDirection, maxDistance, out RaycastHit candidate))
                {
                    hitScratch.Add(candidate);
                }
            }

            if (destroyedSeen)
            {
                RemoveDestroyed();
            }

            if (hitScratch.Count > results.Length)
            {
                hitScratch.Sort((a, b) => a.hitDistance.CompareTo(b.hitDistance));
            }

            int count = Math.Min(hitScratch.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = hitScratch[i];
            }

            hitScratch.Clear();
            return count;
        }

        /// <summary>The first collider a sphere moving along a ray touches (colliders it overlaps at the start are not reported).</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance,
            int layerMask, QueryTriggerInteraction interaction)
        {
            hit = default(RaycastHit);
            if (!(radius >= 0f) || float.IsInfinity(radius)
                || !PrepareRay(origin, direction, maxDistance, out FastVector3 rayOrigin, out FastVector3 rayDirection))
            {
                return false;
            }

            bool hitTriggers = HitsTriggers(interaction);
            FastVector3 inverse = TriangleMeshShape.Inverse(rayDirection);
            FastVector3 reach = new FastVector3(radius);
            bool destroyedSeen = false;
            bool found = false;
            float best = maxDistance;
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider collider = colliders[i];
                if (!Usable(collider, layerMask, hitTriggers, ref destroyedSeen)
                    || !TriangleMeshShape.SlabTest(collider.worldMin - reach, collider.worldMax + reach, rayOrigin, inverse, best, out _))
                {
                    continue;
                }

                PhysicsAffine toLocal = collider.worldToLocal;
                FastVector3 localOrigin = toLocal.Point(rayOrigin);
                FastVector3 localDirection = toLocal.Vector(rayDirection);
                FastVector3 localReach = new FastVector3(radius * toLocal.RowLength(0), radius * toLocal.RowLength(1), radius * toLocal.RowLength(2));
                TriangleMeshShape shape = collider.GetShape();
                if (shape.SweepSphere(localOrigin, localDirection, localReach, collider.localToWorld, toLocal, rayOrigin, rayDirection,
                        radius, best, out float distance, out FastVector3 point, out FastVector3 normal, out int triangle))
                {
                    hit.hitPoint = new Vector3(point.X, point.Y, point.Z);
                    hit.hitNormal = new Vector3(normal.X, normal.Y, normal.Z);
                    hit.hitDistance = distance;
                    hit.hitCollider = collider;
                    best = distance;
                    found = true;
                }
            }

            if (destroyedSeen)
            {
                RemoveDestroyed();
            }

            return found;
        }

        /// <summary>
        /// The Play-mode step (once per frame, before Update): moves the rigidbodies, then
        /// sends OnTriggerEnter to both objects of every pair that started to overlap this frame.
        /// </summary>
        static void Step()
        {
            // Unity steps physics in FixedUpdate at Time.fixedDeltaTime, possibly several times in
            // one frame; this stub steps once per frame with Time.deltaTime, so bodies move and
            // triggers are checked at a rate that follows the frame rate.
            float deltaTime = Time.deltaTime;
            MoveBodies(deltaTime);
            // Only OnTriggerEnter comes from this step; unlike Unity, no OnTriggerStay,
            // OnTriggerExit or OnCollisionEnter message is ever sent, even though touchingPairs
            // records which pairs are still touching.
            FindTriggerEnters();

            // Messages last: a receiver may add, move or destroy objects.
            for (int i = 0; i < enterFirst.Count; i++)
            {
                Collider first = enterFirst[i];
                Collider second = enterSecond[i];
                if (first != null && second != null && first.gameObject != null)
                {
                    first.gameObject.SendMessage("OnTriggerEnter", second, SendMessageOptions.DontRequireReceiver);
                }

                if (first != null && second != null && second.gameObject != null)
                {
                    second.gameObject.SendMessage("OnTriggerEnter", first, SendMessageOptions.DontRequireReceiver);
                }
            }

            enterFirst.Clear();
            enterSecond.Clear();
        }

        static void MoveBodies(float deltaTime)
        {
            bodies.RemoveAll(body => body == null);
            stepBodies.Clear();
            stepBodies.AddRange(bodies);
            Vector3 gravity = Physics.gravity;
            for (int i = 0; i < stepBodies.Count; i++)
            {
                Rigidbody body = stepBodies[i];
                if (body == null || body.gameObject == null || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // Every active body gains gravity here; unlike Unity, there is no useGravity,
                // isKinematic, mass or drag to exempt or slow it, and the position is written
                // straight to the transform.
                Vector3 velocity = body.linearVelocity;
                velocity = new Vector3(velocity.x + gravity.x * deltaTime, velocity.y + gravity.y * deltaTime,
                    velocity.z + gravity.z * deltaTime);
                body.linearVelocity = velocity;

                if (velocity.x != 0f || velocity.y != 0f || velocity.z != 0f)
                {
                    Transform bodyTransform = body.transform;
                    Vector3 position = bodyTransform.position;
                    bodyTransform.position = new Vector3(position.x + velocity.x * deltaTime, position.y + velocity.y * deltaTime,
                        position.z + velocity.z * deltaTime);
                }
            }

            stepBodies.Clear();
        }

        /// <summary>
        /// Pairs where at least one collider is a trigger and at least one has a Rigidbody (not
        /// the same one), whose world bounds overlap now and did not in the previous step.
        /// </summary>
        static void FindTriggerEnters()
        {
            RemoveDestroyed();
            stepColliders.Clear();
            stepAttached.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider collider = colliders[i];
                if (collider.IsLive() && collider.PreparePose())
                {
                    stepColliders.Add(collider);
                    stepAttached.Add(collider.attachedRigidbody);
                }
            }

            nextTouchingPairs.Clear();
            for (int i = 0; i < stepColliders.Count; i++)
            {
                Rigidbody moverBody = stepAttached[i];
                if (moverBody == null)
                {
                    continue;
                }

                Collider mover = stepColliders[i];
                for (int j = 0; j < stepColliders.Count; j++)
                {
                    Collider other = stepColliders[j];
                    if (j == i || (!mover.colliderIsTrigger && !other.colliderIsTrigger) || ReferenceEquals(stepAttached[j], moverBody))
                    {
                        continue;
                    }

                    if (!Overlaps(mover, other))
                    {
                        continue;
                    }

                    int low = Math.Min(mover.serial, other.serial);
                    int high = Math.Max(mover.serial, other.serial);
                    long key = ((long)low << 32) | (uint)high;
                    if (nextTouchingPairs.Add(key) && !touchingPairs.Contains(key))
                    {
                        enterFirst.Add(mover);
                        enterSecond.Add(other);
                    }
                }
            }

            HashSet<long> swap = touchingPairs;
            touchingPairs = nextTouchingPairs;
            nextTouchingPairs = swap;
            stepColliders.Clear();
            stepAttached.Clear();
        }

        /// <summary>
        /// Trigger contacts are decided by axis-aligned world bounds alone, so two colliders whose
        /// boxes overlap count as touching even where Unity, which tests the actual collider
        /// shapes, would report no contact.
        /// </summary>
        static bool Overlaps(Collider a, Collider b)
        {
            return a.worldMin.X <= b.worldMax.X && a.worldMax.X >= b.worldMin.X
                && a.worldMin.Y <= b.worldMax.Y && a.worldMax.Y >= b.worldMin.Y
                && a.worldMin.Z <= b.worldMax.Z && a.worldMax.Z >= b.worldMin.Z;
        }
    }
}
