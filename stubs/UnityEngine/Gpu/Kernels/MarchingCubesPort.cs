// Stand-in for the Unity engine: CPU port of src/Resources/MarchingCubes.compute, kernel March.
using System;

// Host side (not Unity API): mirrors the HLSL line for line; the uniforms are fields read in Bind.
namespace UnityEngine
{
    /// <summary>Marching Cubes over one chunk's density points; appends 36-byte triangles.</summary>
    [ComputeKernelPort("MarchingCubes", "March")]
    internal sealed class MarchingCubesPort : ComputeKernelPort
    {
        private struct Triangle
        {
            public float3 vertexA;
            public float3 vertexB;
            public float3 vertexC;
        }

        // One float4 per point: xyz the density-space position, w the density.
        private StructuredBuffer<float4> points;
        private AppendStructuredBuffer<Triangle> triangles;
        // 256 cases of 16 edge indices, read as [cubeIndex * 16 + i]; each case's triangles end with -1.
        private StructuredBuffer<int> _triangulationBuffer;

        private int numPointsPerAxis;
        private float isoLevel;

        // Corners: 0 (x, y, z), 1 (x+1, y, z), 2 (x+1, y, z+1), 3 (x, y, z+1), and 4-7 the same one point
        // higher. Edge e joins corner cornerIndexAFromEdge[e] to corner cornerIndexBFromEdge[e].
        private static readonly int[] cornerIndexAFromEdge = { 0, 1, 2, 3, 4, 5, 6, 7, 0, 1, 2, 3 };
        private static readonly int[] cornerIndexBFromEdge = { 1, 2, 3, 0, 5, 6, 7, 4, 4, 5, 6, 7 };

        public override void Bind(ComputeShader shader, int kernelIndex)
        {
            points = new StructuredBuffer<float4>(shader.GetBuffer(kernelIndex, "points"));
            triangles = new AppendStructuredBuffer<Triangle>(shader.GetBuffer(kernelIndex, "triangles"));
            _triangulationBuffer = new StructuredBuffer<int>(shader.GetBuffer(kernelIndex, "_triangulationBuffer"));

            numPointsPerAxis = shader.GetInt("numPointsPerAxis");
            isoLevel = shader.GetFloat("isoLevel");
        }

        // The point on the edge from v1 to v2 where the density equals isoLevel.
        private float3 interpolateVerts(float4 v1, float4 v2)
        {
            float t = (isoLevel - v1.w) / (v2.w - v1.w);
            return v1.xyz + t * (v2.xyz - v1.xyz);
        }

        private int indexFromCoord(int x, int y, int z)
        {
            return z * numPointsPerAxis * numPointsPerAxis + y * numPointsPerAxis + x;
        }

        public override void Execute(uint3 id)
        {
            // N points per axis make N - 1 cubes per axis.
            if ((int)id.x >= numPointsPerAxis - 1 || (int)id.y >= numPointsPerAxis - 1 || (int)id.z >= numPointsPerAxis - 1)
                return;

            int x = (int)id.x;
            int y = (int)id.y;
            int z = (int)id.z;

            Span<float4> cubeCorners = stackalloc float4[8];
            cubeCorners[0] = points[indexFromCoord(x, y, z)];
            cubeCorners[1] = points[indexFromCoord(x + 1, y, z)];
            cubeCorners[2] = points[indexFromCoord(x + 1, y, z + 1)];
            cubeCorners[3] = points[indexFromCoord(x, y, z + 1)];
            cubeCorners[4] = points[indexFromCoord(x, y + 1, z)];
            cubeCorners[5] = points[indexFromCoord(x + 1, y + 1, z)];
            cubeCorners[6] = points[indexFromCoord(x + 1, y + 1, z + 1)];
            cubeCorners[7] = points[indexFromCoord(x, y + 1, z + 1)];

            // Bit i is set when corner i is solid. The table's triangles, taken as (A, B, C), face away
            // from the set corners, so the normals point out of the ground.
            int cubeIndex = 0;
            for (int corner = 0; corner < 8; corner++)
            {
                if (cubeCorners[corner].w > isoLevel)
                    cubeIndex |= 1 << corner;
            }

            // Cases 0 (all open) and 255 (all solid) have no triangles: their lists start with -1.
            int caseStart = cubeIndex * 16;
            for (int i = 0; i < 16; i += 3)
            {
                int edge0 = _triangulationBuffer[caseStart + i];
                if (edge0 == -1)
                    break;
                int edge1 = _triangulationBuffer[caseStart + i + 1];
                int edge2 = _triangulationBuffer[caseStart + i + 2];

                Triangle tri;
                tri.vertexA = interpolateVerts(cubeCorners[cornerIndexAFromEdge[edge0]], cubeCorners[cornerIndexBFromEdge[edge0]]);
                tri.vertexB = interpolateVerts(cubeCorners[cornerIndexAFromEdge[edge1]], cubeCorners[cornerIndexBFromEdge[edge1]]);
                tri.vertexC = interpolateVerts(cubeCorners[cornerIndexAFromEdge[edge2]], cubeCorners[cornerIndexBFromEdge[edge2]]);
                triangles.Append(tri);
            }
        }
    }
}
