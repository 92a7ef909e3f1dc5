/*
 * The default density source: a seabed whose height is shaped by layered 3D noise, solid below and
 * open water above, with a solid floor at the bottom of the volume. With the defaults the seabed
 * lies a few metres below the water module's default water level (20) for a landscape at the
 * origin, so that islands built on it break the surface.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Seabed density from fractal noise; the settings are handed to the density kernel before each
    /// chunk is sampled.
    /// </summary>
    public sealed class NoiseDensityGenerator : DensityGenerator
    {
        [Tooltip("The random fingerprint of the terrain shape. Change it for a different seabed.")]
        [SerializeField] int seed = 1;

        [Tooltip("Height of the seabed's middle, in density-space metres (the generator's local Y).\nHigher = shallower water.\nLower = deeper water.")]
        [SerializeField] float seabedHeight = 12f;

        [Tooltip("How far hills rise above and valleys sink below the seabed's middle, in metres.")]
        [SerializeField, Min(0f)] float hillHeight = 6f;

        [Tooltip("Size of the hills: the noise frequency per metre.\nHigher = many small hills.\nLower = broad, gentle hills.")]
        [SerializeField, Min(0.0001f)] float noiseScale = 0.02f;

        [Tooltip("How many noise layers add detail on top of each other.")]
        [SerializeField, Range(1, 8)] int numOctaves = 4;

        [Tooltip("Frequency gain from one noise layer to the next.")]
        [SerializeField, Min(1f)] float lacunarity = 2f;

        [Tooltip("Amplitude kept from one noise layer to the next (0-1).\nHigher = rougher ground.\nLower = smoother ground.")]
        [SerializeField, Range(0f, 1f)] float persistence = 0.5f;

        [Tooltip("Thickness of the solid floor at the bottom of the volume, in metres, so digging never opens the world's underside.")]
        [SerializeField, Min(0f)] float hardFloorHeight = 2f;

        [Tooltip("How strongly the bottom floor is held solid.")]
        [SerializeField, Min(0f)] float hardFloorWeight = 50f;

        public override void Generate(ComputeBuffer points, int numPointsPerAxis, float boundsSize, Vector3 worldBounds,
            Vector3 centre, Vector3 offset, float spacing)
        {
            // The seed moves the sample position far into the noise field, so every seed gives an
            // unrelated but repeatable seabed.
            var prng = new System.Random(seed);
            Vector3 seedOffset = new Vector3(prng.Next(-10000, 10000), prng.Next(-10000, 10000), prng.Next(-10000, 10000));

            densityShader.SetVector("seedOffset", seedOffset);
            densityShader.SetFloat("seabedHeight", seabedHeight);
            densityShader.SetFloat("hillHeight", hillHeight);
            densityShader.SetFloat("noiseScale", noiseScale);
            densityShader.SetInt("numOctaves", numOctaves);
            densityShader.SetFloat("lacunarity", lacunarity);
            densityShader.SetFloat("persistence", persistence);
            densityShader.SetFloat("hardFloorHeight", hardFloorHeight);
            densityShader.SetFloat("hardFloorWeight", hardFloorWeight);

            base.Generate(points, numPointsPerAxis, boundsSize, worldBounds, centre, offset, spacing);
        }
    }
}
