// Stand-in for the Unity engine: MeshCollider (the triangles of a mesh as a collider).

namespace UnityEngine
{
    /// <summary>
    /// A collider made of the triangles of <see cref="sharedMesh"/>, hit on their front side only.
    /// The mesh is cooked when it is assigned: later edits to the Mesh do not reach the collider
    /// until <see cref="sharedMesh"/> is assigned again.
    /// </summary>
    public class MeshCollider : Collider
    {
        [SerializeField] Mesh mesh;
        [SerializeField] bool isConvex;
        [SerializeField] bool meshChosen;

        // Host side (not Unity API): the cooked snapshot and the mesh it was cooked from.
        TriangleMeshShape cookedShape;
        Mesh cookedFrom;
        bool cooked;

        /// <summary>The mesh the collider is made of.</summary>
        public Mesh sharedMesh
        {
            get { return mesh; }
            set
            {
                meshChosen = true;
                mesh = value;
                Cook();
            }
        }

        /// <summary>Whether the collider stands for the mesh's convex hull (stored; queries still use the triangles).</summary>
        public bool convex
        {
            get { return isConvex; }
            set { isConvex = value; }
        }

        /// <summary>
        /// Host side (not Unity API): a mesh collider added to an object takes the mesh of the
        /// object's MeshFilter, as the engine does; a copy made by Instantiate cooks the mesh it
        /// carries.
        /// </summary>
        internal override void HostOnAttached()
        {
            base.HostOnAttached();
            if (!meshChosen)
            {
                meshChosen = true;
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                {
                    mesh = filter.sharedMesh;
                }
            }

            Cook();
        }

        internal override TriangleMeshShape GetShape()
        {
            if (!cooked || !ReferenceEquals(cookedFrom, mesh))
            {
                Cook();
            }

            return mesh == null ? null : cookedShape;
        }

        void Cook()
        {
            cookedFrom = mesh;
            cookedShape = mesh == null ? null : TriangleMeshShape.Cook(mesh);
            cooked = true;
        }
    }
}
