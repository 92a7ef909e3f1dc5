/*
 * One cell of the terrain grid. MarchingCubesMeshGenerator creates or binds one Chunk per grid
 * coordinate under its "Chunks" holder; the chunk owns the mesh that the March kernel's triangles
 * are written into, the renderer that draws it and, when colliders are on, the MeshCollider that
 * raycasts, props and creatures hit.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// A terrain chunk: its grid coordinate, its mesh and the components that draw and collide it.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Chunk : MonoBehaviour
    {
        /// <summary>
        /// Serialized so baked chunks keep their place in the grid when the scene is loaded or the
        /// landscape is instantiated.
        /// </summary>
        [SerializeField, HideInInspector] Vector3Int coord;

        Mesh _mesh;

        public Vector3Int Coord
        {
            get => coord;
            set => coord = value;
        }

        /// <summary>The mesh on this chunk's MeshFilter; chunks use 32-bit indices.</summary>
        public Mesh Mesh
        {
            get
            {
                if (_mesh == null && TryGetComponent(out MeshFilter filter)) _mesh = filter.sharedMesh;
                return _mesh;
            }
        }

        /// <summary>
        /// Makes sure the chunk has its MeshFilter, MeshRenderer (drawing with the material) and,
        /// when colliders are on, its MeshCollider, and that it is active. With keepMesh the mesh it
        /// holds is kept as it is; without it (binding baked chunks) the chunk takes its own copy of
        /// that mesh, so later rebuilds never write into a mesh another landscape shares.
        /// </summary>
        public void Setup(Material material, bool generateColliders, bool keepMesh)
        {
            MeshFilter filter = GetOrAddComponent<MeshFilter>();
            MeshRenderer meshRenderer = GetOrAddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;

            Mesh held = filter.sharedMesh;
            if (held == null) held = new Mesh();
            else if (!keepMesh) held = Instantiate(held);
            held.name = gameObject.name;
            held.indexFormat = IndexFormat.UInt32;
            filter.sharedMesh = held;
            _mesh = held;

            MeshCollider meshCollider = GetComponent<MeshCollider>();
            if (generateColliders)
            {
                if (meshCollider == null) meshCollider = gameObject.AddComponent<MeshCollider>();
                // An empty mesh leaves the collider without a shape until the chunk is built.
                meshCollider.sharedMesh = held.vertexCount > 0 ? held : null;
            }
            else if (meshCollider != null)
            {
                if (Application.isPlaying) Destroy(meshCollider);
                else DestroyImmediate(meshCollider);
            }

            if (!gameObject.activeSelf) gameObject.SetActive(true);
        }

        /// <summary>
        /// Removes the chunk: destroyed in Play mode, at once in edit mode. A chunk that is still
        /// there afterwards (Play-mode destruction waits for the end of the frame, and the editor
        /// refuses to destroy children of prefab instances) is disabled so it no longer shows.
        /// </summary>
        public void DestroyOrDisable()
        {
            if (Application.isPlaying)
            {
                // Leaving the holder at once keeps a rebuild later in the same frame from taking
                // up a chunk that the end of the frame destroys.
                transform.SetParent(null, false);
                Destroy(gameObject);
            }
            else
            {
                DestroyImmediate(gameObject);
            }

            if (this != null) gameObject.SetActive(false);
        }

        T GetOrAddComponent<T>() where T : Component
        {
            return TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();
        }
    }
}
