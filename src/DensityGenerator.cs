/*
 * Base of the terrain density sources. MarchingCubesMeshGenerator asks its density generator to
 * fill the shared points buffer for one chunk before the March kernel reads it: every point gets
 * float4(density-space position, density), and density above the iso level is solid ground.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Fills a chunk's points buffer with density samples by dispatching its compute shader.
    /// Derive from it to drive the landscape from another density source.
    /// </summary>
    public abstract class DensityGenerator : MonoBehaviour
    {
        /// <summary>Threads per axis of one group of the density kernel.</summary>
        const int ThreadGroupSize = 8;

        [Tooltip("Compute shader that writes the density samples. Wired automatically; use Repair References if it is missing.")]
        public ComputeShader densityShader;

        /// <summary>
        /// Writes numPointsPerAxis³ samples into points: the point at grid index id lies at
        /// centre + id * spacing - boundsSize / 2 in density space and is sampled through offset.
        /// worldBounds is the size of the whole chunk grid, so the shape can follow the world rather
        /// than the chunk.
        /// </summary>
        public virtual void Generate(ComputeBuffer points, int numPointsPerAxis, float boundsSize, Vector3 worldBounds,
            Vector3 centre, Vector3 offset, float spacing)
        {
            int kernel = densityShader.FindKernel("Density");
            // One thread per point, so 30 points per axis need ceil(30 / 8) = 4 groups per axis.
            int numThreadsPerAxis = Mathf.CeilToInt(numPointsPerAxis / (float)ThreadGroupSize);

            densityShader.SetBuffer(kernel, "points", points);
            densityShader.SetInt("numPointsPerAxis", numPointsPerAxis);
            densityShader.SetFloat("boundsSize", boundsSize);
            densityShader.SetVector("worldSize", worldBounds);
            densityShader.SetVector("centre", centre);
            densityShader.SetVector("offset", offset);
            densityShader.SetFloat("spacing", spacing);

            densityShader.Dispatch(kernel, numThreadsPerAxis, numThreadsPerAxis, numThreadsPerAxis);
        }
    }
}
