// Stand-in for the Unity engine: CPU port of src/Resources/GenerateDensity.compute, kernel Density.
using static UnityEngine.Hlsl;
using static UnityEngine.NoiseHlsl;

// Host side (not Unity API): mirrors the HLSL line for line; the uniforms are fields read in Bind.
namespace UnityEngine
{
    /// <summary>The seabed density of one chunk: float4(density-space position, density) per point.</summary>
    [ComputeKernelPort("GenerateDensity", "Density")]
    internal sealed class GenerateDensityPort : ComputeKernelPort
    {
        // One float4 per point: xyz the density-space position, w the density.
        private RWStructuredBuffer<float4> points;

        // The chunk's grid (set by DensityGenerator.Generate).
        private int numPointsPerAxis;
        private float boundsSize;
        private float3 worldSize;
        private float3 centre;
        private float3 offset;
        private float spacing;

        // The seabed's shape (set by NoiseDensityGenerator.Generate).
        private float3 seedOffset;
        private float seabedHeight;
        private float hillHeight;
        private float noiseScale;
        private int numOctaves;
        private float lacunarity;
        private float persistence;
        private float hardFloorHeight;
        private float hardFloorWeight;

        public override void Bind(ComputeShader shader, int kernelIndex)
        {
            points = new RWStructuredBuffer<float4>(shader.GetBuffer(kernelIndex, "points"));

            numPointsPerAxis = shader.GetInt("numPointsPerAxis");
            boundsSize = shader.GetFloat("boundsSize");
            worldSize = ((float4)shader.GetVector("worldSize")).xyz;
            centre = ((float4)shader.GetVector("centre")).xyz;
            offset = ((float4)shader.GetVector("offset")).xyz;
            spacing = shader.GetFloat("spacing");

            seedOffset = ((float4)shader.GetVector("seedOffset")).xyz;
            seabedHeight = shader.GetFloat("seabedHeight");
            hillHeight = shader.GetFloat("hillHeight");
            noiseScale = shader.GetFloat("noiseScale");
            numOctaves = shader.GetInt("numOctaves");
            lacunarity = shader.GetFloat("lacunarity");
            persistence = shader.GetFloat("persistence");
            hardFloorHeight = shader.GetFloat("hardFloorHeight");
            hardFloorWeight = shader.GetFloat("hardFloorWeight");
        }

        private int indexFromCoord(int x, int y, int z)
        {
            return z * numPointsPerAxis * numPointsPerAxis + y * numPointsPerAxis + x;
        }

        // Sums numOctaves layers of simplex noise, each at lacunarity times the frequency and persistence
        // times the amplitude of the one before, divided by the sum of the amplitudes (about -1..1). The seed
        // offset is added after the frequency so that it never grows large enough to cost float precision.
        private float FractalNoise(float3 samplePos)
        {
            float sum = 0f;
            float amplitude = 1f;
            float frequency = 1f;
            float amplitudeSum = 0f;
            for (int octave = 0; octave < numOctaves; octave++)
            {
                // samplePos * frequency + seedOffset, per component (the vector operators are calls in a Debug build).
                sum += SimplexNoise(new float3(samplePos.x * frequency + seedOffset.x, samplePos.y * frequency + seedOffset.y, samplePos.z * frequency + seedOffset.z)) * amplitude;
                amplitudeSum += amplitude;
                amplitude *= persistence;
                frequency *= lacunarity;
            }
            return amplitudeSum > 0f ? sum / amplitudeSum : 0f;
        }

        public override void Execute(uint3 id)
        {
            if (id.x >= (uint)numPointsPerAxis || id.y >= (uint)numPointsPerAxis || id.z >= (uint)numPointsPerAxis)
                return;

            // The point's density-space position; the noise is sampled through offset.
            float3 pos = centre + (float3)id * spacing - boundsSize / 2f;
            float3 p = pos + offset;

            float density = (seabedHeight - pos.y) + hillHeight * FractalNoise(p * noiseScale);

            // The bottom hardFloorHeight metres of the world are held solid.
            float floorTop = -worldSize.y / 2f + hardFloorHeight;
            if (pos.y < floorTop)
                density += hardFloorWeight;

            int index = indexFromCoord((int)id.x, (int)id.y, (int)id.z);
            points[index] = new float4(pos, density);
        }
    }
}
