// Stand-in for the Unity engine: Collider (the base of every collider shape).

using FastVector3 = System.Numerics.Vector3;

namespace UnityEngine
{
    /// <summary>The base class of all colliders.</summary>
    public class Collider : Component
    {
        [SerializeField] internal bool colliderEnabled = true;
        [SerializeField] internal bool colliderIsTrigger;

        // Host side (not Unity API): the pose the cached world data was computed for.
        internal readonly int serial;
        internal PhysicsAffine localToWorld;
        internal PhysicsAffine worldToLocal;
        internal FastVector3 worldMin;
        internal FastVector3 worldMax;
        TriangleMeshShape posedShape;
        bool poseValid;

        // Host side (not Unity API): the transforms from this object up to the root and their local
        // position, rotation and scale (ten floats a level) when the pose was computed; comparing
        // them is much cheaper than composing the matrix again.
        Transform[] poseChain = new Transform[0];
        float[] poseChainValues = new float[0];

        public Collider()
        {
            serial = PhysicsWorld.Register(this);
        }

        /// <summary>Enabled colliders take part in queries and trigger contacts; disabled ones do not.</summary>
        public bool enabled
        {
            get { return colliderEnabled; }
            set { colliderEnabled = value; }
        }

        /// <summary>A trigger collider reports overlaps (OnTriggerEnter) instead of blocking.</summary>
        public bool isTrigger
        {
            get { return colliderIsTrigger; }
            set { colliderIsTrigger = value; }
        }

        /// <summary>The Rigidbody on this object or its nearest parent that has one, or null.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// The world-space bounding box of the collider; an empty box at the origin when the
        /// collider is disabled, its object inactive, or it has no shape.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                if (!IsLive() || !PreparePose())
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }

                FastVector3 center = (worldMin + worldMax) * 0.5f;
                FastVector3 size = worldMax - worldMin;
                return new Bounds(new Vector3(center.X, center.Y, center.Z), new Vector3(size.X, size.Y, size.Z));
            }
        }

        /// <summary>Host side (not Unity API): the cooked shape in local space, or null when there is none.</summary>
        internal virtual TriangleMeshShape GetShape()
        {
            return null;
        }

        /// <summary>Host side (not Unity API): not destroyed, on an object, enabled and active in the hierarchy.</summary>
        internal bool IsLive()
        {
            if (this == null || !colliderEnabled)
            {
                return false;
            }

            GameObject owner = gameObject;
            return owner != null && owner.activeInHierarchy;
        }

        /// <summary>
        /// Host side (not Unity API): brings the cached transforms and world bounds up to date with
        /// the transform and the shape; false when there is no shape or the scale is zero.
        /// </summary>
        internal bool PreparePose()
        {
            TriangleMeshShape shape = GetShape();
            if (shape == null)
            {
                return false;
            }

            if (poseValid && ReferenceEquals(shape, posedShape) && PoseChainUnchanged())
            {
                return true;
            }

            poseValid = false;
            RecordPoseChain();
            localToWorld = PhysicsAffine.FromMatrix(transform.localToWorldMatrix);
            if (!localToWorld.TryInverse(out worldToLocal))
            {
                return false;
            }

            // The local bounds carried to world space: centre moved, half-size through |M|.
            FastVector3 localCenter = (shape.BoundsMin + shape.BoundsMax) * 0.5f;
            FastVector3 localHalf = (shape.BoundsMax - shape.BoundsMin) * 0.5f;
            FastVector3 center = localToWorld.Point(localCenter);
            PhysicsAffine m = localToWorld;
            FastVector3 half = new FastVector3(
                System.Math.Abs(m.m00) * localHalf.X + System.Math.Abs(m.m01) * localHalf.Y + System.Math.Abs(m.m02) * localHalf.Z,
                System.Math.Abs(m.m10) * localHalf.X + System.Math.Abs(m.m11) * localHalf.Y + System.Math.Abs(m.m12) * localHalf.Z,
                System.Math.Abs(m.m20) * localHalf.X + System.Math.Abs(m.m21) * localHalf.Y + System.Math.Abs(m.m22) * localHalf.Z);
            worldMin = center - half;
            worldMax = center + half;
            posedShape = shape;
            poseValid = true;
            return true;
        }

        bool PoseChainUnchanged()
        {
            Transform level = transform;
            int depth = 0;
            while (!ReferenceEquals(level, null))
            {
                if (depth >= poseChain.Length || !ReferenceEquals(poseChain[depth], level))
                {
                    return false;
                }

                Vector3 position = level.localPosition;
                Quaternion rotation = level.localRotation;
                Vector3 scale = level.localScale;
                float[] values = poseChainValues;
                int k = depth * 10;
                if (values[k] != position.x || values[k + 1] != position.y || values[k + 2] != position.z
                    || values[k + 3] != rotation.x || values[k + 4] != rotation.y || values[k + 5] != rotation.z
                    || values[k + 6] != rotation.w || values[k + 7] != scale.x || values[k + 8] != scale.y
                    || values[k + 9] != scale.z)
                {
                    return false;
                }

                level = level.parent;
                depth++;
            }

            return depth == poseChain.Length;
        }

        void RecordPoseChain()
        {
            int depth = 0;
            for (Transform level = transform; !ReferenceEquals(level, null); level = level.parent)
            {
                depth++;
            }

            if (poseChain.Length != depth)
            {
                poseChain = new Transform[depth];
                poseChainValues = new float[depth * 10];
            }

            int index = 0;
            for (Transform level = transform; !ReferenceEquals(level, null); level = level.parent)
            {
                Vector3 position = level.localPosition;
                Quaternion rotation = level.localRotation;
                Vector3 scale = level.localScale;
                int k = index * 10;
                poseChain[index] = level;
                poseChainValues[k] = position.x;
                poseChainValues[k + 1] = position.y;
                poseChainValues[k + 2] = position.z;
                poseChainValues[k + 3] = rotation.x;
                poseChainValues[k + 4] = rotation.y;
                poseChainValues[k + 5] = rotation.z;
                poseChainValues[k + 6] = rotation.w;
                poseChainValues[k + 7] = scale.x;
                poseChainValues[k + 8] = scale.y;
                poseChainValues[k + 9] = scale.z;
                index++;
            }
        }
    }
}
