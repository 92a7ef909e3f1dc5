// Stand-in for the Unity engine: Mesh (one submesh of triangles) and MeshTopology.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Primitive type of a submesh's indices.</summary>
    public enum MeshTopology
    {
        Triangles = 0
    }

    /// <summary>
    /// Mesh data kept in memory: vertices, one submesh of triangle indices, normals, uvs, tangents
    /// and bounds. Array getters return copies, as Unity's do.
    /// </summary>
    public sealed class Mesh : Object
    {
        private const int MaxUInt16Index = 65535;
        private const int UVChannelCount = 8;

        private Vector3[] _vertices = new Vector3[0];
        private int[] _indices = new int[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private readonly Vector2[][] _uvs = new Vector2[UVChannelCount][];

        /// <summary>Creates an empty mesh.</summary>
        public Mesh()
        {
            for (int channel = 0; channel < UVChannelCount; channel++)
            {
                _uvs[channel] = new Vector2[0];
            }
        }

        /// <summary>Index buffer format; UInt16 (the default) can address vertices 0..65535 only.</summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        /// <summary>The bounding box of the vertices, in the mesh's local space.</summary>
        public Bounds bounds { get; set; }

        /// <summary>Number of vertices.</summary>
        public int vertexCount => _vertices.Length;

        /// <summary>Vertex positions (the getter returns a copy).</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { AssignVertices(value ?? new Vector3[0], 0, value == null ? 0 : value.Length); }
        }

        /// <summary>Triangle indices of the submesh (the getter returns a copy).</summary>
        public int[] triangles
        {
            get { return (int[])_indices.Clone(); }
            set { SetTriangles(value, 0); }
        }

        /// <summary>The first uv channel (the getter returns a copy).</summary>
        public Vector2[] uv
        {
            get { return (Vector2[])_uvs[0].Clone(); }
            set { SetUVs(0, value); }
        }

        /// <summary>Removes all vertex data and indices; the index format is kept.</summary>
        public void Clear()
        {
            _vertices = new Vector3[0];
            _indices = new int[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            for (int channel = 0; channel < UVChannelCount; channel++)
            {
                _uvs[channel] = new Vector2[0];
            }
            bounds = default;
        }

        /// <summary>Sets the vertex positions.</summary>
        public void SetVertices(Vector3[] inVertices)
        {
            SetVertices(inVertices, 0, inVertices == null ? 0 : inVertices.Length);
        }

        /// <summary>Sets the vertex positions.</summary>
        public void SetVertices(List<Vector3> inVertices)
        {
            SetVertices(inVertices, 0, inVertices == null ? 0 : inVertices.Count);
        }

        /// <summary>Sets the vertex positions from a range of the array.</summary>
        public void SetVertices(Vector3[] inVertices, int start, int length)
        {
            if (inVertices == null)
            {
                throw new ArgumentNullException(nameof(inVertices));
            }
            CheckRange(inVertices.Length, start, length, nameof(SetVertices));
            AssignVertices(inVertices, start, length);
        }

        /// <summary>Sets the vertex positions from a range of the list.</summary>
        public void SetVertices(List<Vector3> inVertices, int start, int length)
        {
            if (inVertices == null)
            {
                throw new ArgumentNullException(nameof(inVertices));
            }
            CheckRange(inVertices.Count, start, length, nameof(SetVertices));
            AssignVertices(inVertices.GetRange(start, length).ToArray(), 0, length);
        }

        /// <summary>Fills the list with the vertex positions.</summary>
        public void GetVertices(List<Vector3> vertices)
        {
            if (vertices == null)
            {
                throw new ArgumentNullException(nameof(vertices));
            }
            vertices.Clear();
            vertices.AddRange(_vertices);
        }

        /// <summary>Sets the triangle indices of a submesh.</summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (triangles == null)
            {
                throw new ArgumentNullException(nameof(triangles));
            }
            SetIndices(triangles, 0, triangles.Length, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        /// <summary>Sets the indices of a submesh from a range of the array.</summary>
        public void SetIndices(int[] indices, int indicesStart, int indicesLength, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (indices == null)
            {
                throw new ArgumentNullException(nameof(indices));
            }
            CheckSubmesh(submesh);
            CheckRange(indices.Length, indicesStart, indicesLength, nameof(SetIndices));
            if (indicesLength % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }

            var stored = new int[indicesLength];
            for (int i = 0; i < indicesLength; i++)
            {
                int index = indices[indicesStart + i];
                if (indexFormat == IndexFormat.UInt16 && index > MaxUInt16Index)
                {
                    Debug.LogError("Failed setting triangles. The index buffer format is 16 bit (IndexFormat.UInt16), which cannot "
                        + "address vertex " + index + "; set Mesh.indexFormat to IndexFormat.UInt32 first.");
                    return;
                }

                int vertex = index + baseVertex;
                if (vertex < 0 || vertex >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: "
                        + indicesLength + ", VertexCount: " + _vertices.Length);
                    return;
                }
                stored[i] = vertex;
            }

            _indices = stored;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        /// <summary>Fills the list with the triangle indices of a submesh.</summary>
        public void GetTriangles(List<int> triangles, int submesh)
        {
            if (triangles == null)
            {
                throw new ArgumentNullException(nameof(triangles));
            }
            CheckSubmesh(submesh);
            triangles.Clear();
            triangles.AddRange(_indices);
        }

        /// <summary>Number of indices in a submesh.</summary>
        public uint GetIndexCount(int submesh)
        {
            CheckSubmesh(submesh);
            return (uint)_indices.Length;
        }

        /// <summary>Sets the vertex normals (one per vertex).</summary>
        public void SetNormals(Vector3[] inNormals)
        {
            if (CheckAttributeLength(inNormals, "normals"))
            {
                _normals = (Vector3[])inNormals.Clone();
            }
        }

        /// <summary>Sets the vertex tangents (one per vertex).</summary>
        public void SetTangents(Vector4[] inTangents)
        {
            if (CheckAttributeLength(inTangents, "tangents"))
            {
                _tangents = (Vector4[])inTangents.Clone();
            }
        }

        /// <summary>Sets a uv channel (one per vertex).</summary>
        public void SetUVs(int channel, Vector2[] uvs)
        {
            if (channel < 0 || channel >= UVChannelCount)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), "The uv channel must be 0..7.");
            }
            if (CheckAttributeLength(uvs, "uv"))
            {
                _uvs[channel] = (Vector2[])uvs.Clone();
            }
        }

        /// <summary>
        /// Each vertex gets the normalised sum of the face normals, Cross(b - a, c - a), of the
        /// triangles that use it; a vertex used by one triangle gets that triangle's face normal.
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _indices.Length; i += 3)
            {
                int ia = _indices[i];
                int ib = _indices[i + 1];
                int ic = _indices[i + 2];
                Vector3 a = _vertices[ia];
                Vector3 face = Vector3.Cross(_vertices[ib] - a, _vertices[ic] - a);
                sums[ia] += face;
                sums[ib] += face;
                sums[ic] += face;
            }

            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            _normals = sums;
        }

        /// <summary>Sets bounds to the box around all vertices (empty at the origin without vertices).</summary>
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }

            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            for (int i = 1; i < _vertices.Length; i++)
            {
                min = Vector3.Min(min, _vertices[i]);
                max = Vector3.Max(max, _vertices[i]);
            }
            var result = new Bounds();
            result.SetMinMax(min, max);
            bounds = result;
        }

        private void AssignVertices(Vector3[] source, int start, int length)
        {
            int highestIndex = -1;
            for (int i = 0; i < _indices.Length; i++)
            {
                highestIndex = Math.Max(highestIndex, _indices[i]);
            }
            if (length <= highestIndex)
            {
                Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                return;
            }

            var copy = new Vector3[length];
            Array.Copy(source, start, copy, 0, length);
            _vertices = copy;

            // Other vertex attributes that are present follow the new vertex count.
            if (_normals.Length > 0 && _normals.Length != length)
            {
                Array.Resize(ref _normals, length);
            }
            if (_tangents.Length > 0 && _tangents.Length != length)
            {
                Array.Resize(ref _tangents, length);
            }
            for (int channel = 0; channel < UVChannelCount; channel++)
            {
                if (_uvs[channel].Length > 0 && _uvs[channel].Length != length)
                {
                    Array.Resize(ref _uvs[channel], length);
                }
            }
        }

        private bool CheckAttributeLength(Array values, string attribute)
        {
            if (values == null)
            {
                throw new ArgumentNullException(attribute);
            }
            if (values.Length != 0 && values.Length != _vertices.Length)
            {
                Debug.LogError("Mesh." + attribute + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return false;
            }
            return true;
        }

        private static void CheckRange(int available, int start, int length, string method)
        {
            if (start < 0 || length < 0 || start + length > available)
            {
                throw new ArgumentOutOfRangeException(nameof(start), "Mesh." + method + ": the range (start " + start + ", length " + length + ") is outside the " + available + " supplied elements.");
            }
        }

        private static void CheckSubmesh(int submesh)
        {
            if (submesh != 0)
            {
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Only submesh 0 is kept by this stand-in.");
            }
        }
    }
}
