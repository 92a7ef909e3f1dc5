// Stand-in for the Unity engine: BoxCollider (an oriented box through the object's transform).

using System.Collections.Generic;
using FastVector3 = System.Numerics.Vector3;

namespace UnityEngine
{
    /// <summary>A box given by its centre and size in the object's local space.</summary>
    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 boxCenter = Vector3.zero;
        [SerializeField] Vector3 boxSize = new Vector3(1f, 1f, 1f);
        [SerializeField] bool boxFitted;

        // Host side (not Unity API): the box's twelve outward triangles, rebuilt when centre or size change.
        TriangleMeshShape boxShape;
        Vector3 shapeCenter;
        Vector3 shapeSize;

        /// <summary>The centre of the box in the object's local space.</summary>
        public Vector3 center
        {
            get { return boxCenter; }
            set { boxCenter = value; }
        }

        /// <summary>The size of the box in the object's local space.</summary>
        public Vector3 size
        {
            get { return boxSize; }
            set { boxSize = value; }
        }

        /// <summary>
        /// Host side (not Unity API): a box collider added to an object with a mesh fits the
        /// mesh's bounds, as the engine does (a copy made by Instantiate keeps its box).
        /// </summary>
        internal override void HostOnAttached()
        {
            base.HostOnAttached();
            if (boxFitted)
            {
                return;
            }

            boxFitted = true;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                Bounds meshBounds = filter.sharedMesh.bounds;
                boxCenter = meshBounds.center;
                boxSize = meshBounds.size;
            }
        }

        internal override TriangleMeshShape GetShape()
        {
            if (boxShape == null || !SameVector(shapeCenter, boxCenter) || !SameVector(shapeSize, boxSize))
            {
                shapeCenter = boxCenter;
                shapeSize = boxSize;
                boxShape = BuildBox(boxCenter, boxSize);
            }

            return boxShape;
        }

        static bool SameVector(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        /// <summary>Twelve triangles facing out of the box, so it is hit from outside only.</summary>
        static TriangleMeshShape BuildBox(Vector3 center, Vector3 size)
        {
            FastVector3 c = new FastVector3(center.x, center.y, center.z);
            FastVector3 h = new FastVector3(System.Math.Abs(size.x), System.Math.Abs(size.y), System.Math.Abs(size.z)) * 0.5f;
            var corners = new List<FastVector3>(8);
            for (int i = 0; i < 8; i++)
            {
                corners.Add(c + new FastVector3((i & 1) != 0 ? h.X : -h.X, (i & 2) != 0 ? h.Y : -h.Y, (i & 4) != 0 ? h.Z : -h.Z));
            }

            // Corner i has x from bit 0, y from bit 1, z from bit 2. Each face is two triangles
            // wound so that Cross(b - a, c - a) points out of the box.
            var indices = new List<int>
            {
                0, 4, 6, 0, 6, 2, // -x
                1, 3, 7, 1, 7, 5, // +x
                0, 1, 5, 0, 5, 4, // -y
                2, 6, 7, 2, 7, 3, // +y
                0, 2, 3, 0, 3, 1, // -z
                4, 5, 7, 4, 7, 6  // +z
            };
            TriangleMeshShape shape = TriangleMeshShape.Create(corners, indices);
            if (shape != null)
            {
                shape.Solid = true;
            }

            return shape;
        }
    }
}
