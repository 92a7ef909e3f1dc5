// Stand-in for the Unity engine: CPU mirror of src/Resources/Noise.hlsl (3D simplex noise) for the kernel ports.
using static UnityEngine.Hlsl;

// Host side (not Unity API): the functions of the shared include, line for line, so that the ports of
// GenerateDensity.compute and LandscapeDeform.compute call them by the same names. The noise runs about
// 100,000 times per chunk, and in a Debug build every float3/int3 operator is a call, so here a vector
// parameter or statement of the HLSL is written out per component (dx, dy, dz for d; cellX, cellY, cellZ
// for cell): the same operations in the same order, so the results are the same.
namespace UnityEngine
{
    /// <summary>The functions and constants of Noise.hlsl.</summary>
    internal static class NoiseHlsl
    {
        // Skewing a point by (x + y + z) * SimplexSkew finds its cube of the simplex grid; SimplexUnskew maps
        // cube corners back. These are (sqrt(4) - 1) / 3 and (1 - 1 / sqrt(4)) / 3.
        public const float SimplexSkew = 1f / 3f;
        public const float SimplexUnskew = 1f / 6f;
        // Squared radius of each corner's influence. 0.5 keeps every corner's falloff inside the simplices
        // that share the corner, so the noise has no seams.
        public const float SimplexRadiusSquared = 0.5f;
        // Brings the sum of the four corner contributions to about -1..1.
        public const float SimplexScale = 76f;

        // Scrambles the bits of a 32-bit value (xor-shift and multiply rounds).
        public static uint NoiseMix(uint h)
        {
            h ^= h >> 16;
            h *= 0x7FEB352Du;
            h ^= h >> 15;
            h *= 0x846CA68Bu;
            h ^= h >> 16;
            return h;
        }

        // A random 32-bit value per lattice cell.
        public static uint NoiseHash(int cellX, int cellY, int cellZ)
        {
            return NoiseMix(asuint(cellX) ^ NoiseMix(asuint(cellY) ^ NoiseMix(asuint(cellZ) ^ 0x9E3779B9u)));
        }

        // The dot product of d with one of the twelve directions from a cube's centre to the middles of
        // its edges, picked by h.
        public static float GradientDot(uint h, float dx, float dy, float dz)
        {
            uint k = h % 12u;
            float a = (k & 1u) != 0 ? -1f : 1f;
            float b = (k & 2u) != 0 ? -1f : 1f;
            uint axis = k >> 2;
            if (axis == 0u)
                return a * dx + b * dy;
            if (axis == 1u)
                return a * dx + b * dz;
            return a * dy + b * dz;
        }

        // The contribution of the lattice corner `cell` at offset `d` from the sample point.
        public static float SimplexCorner(float dx, float dy, float dz, int cellX, int cellY, int cellZ)
        {
            float t = SimplexRadiusSquared - (dx * dx + dy * dy + dz * dz);
            if (t <= 0f)
                return 0f;
            t *= t;
            return t * t * GradientDot(NoiseHash(cellX, cellY, cellZ), dx, dy, dz);
        }

        // 3D simplex noise: the four corners of the simplex that holds v each add a gradient ramp that fades
        // out with distance.
        public static float SimplexNoise(float3 v)
        {
            // The cube of the skewed grid that holds v, and v's offset from the cube's first corner.
            float skew = (v.x + v.y + v.z) * SimplexSkew;
            int cellX = (int)floor(v.x + skew);
            int cellY = (int)floor(v.y + skew);
            int cellZ = (int)floor(v.z + skew);
            float unskew = (cellX + cellY + cellZ) * SimplexUnskew;
            float d0x = v.x - ((float)cellX - unskew);
            float d0y = v.y - ((float)cellY - unskew);
            float d0z = v.z - ((float)cellZ - unskew);

            // The cube splits into six simplices; the order of the offset's components picks one, and with it
            // the second and third corners (the first is the cube's origin, the fourth its far corner).
            int step1X, step1Y, step1Z;
            int step2X, step2Y, step2Z;
            if (d0x >= d0y)
            {
                if (d0y >= d0z)
                {
                    step1X = 1; step1Y = 0; step1Z = 0;
                    step2X = 1; step2Y = 1; step2Z = 0;
                }
                else if (d0x >= d0z)
                {
                    step1X = 1; step1Y = 0; step1Z = 0;
                    step2X = 1; step2Y = 0; step2Z = 1;
                }
                else
                {
                    step1X = 0; step1Y = 0; step1Z = 1;
                    step2X = 1; step2Y = 0; step2Z = 1;
                }
            }
            else
            {
                if (d0y < d0z)
                {
                    step1X = 0; step1Y = 0; step1Z = 1;
                    step2X = 0; step2Y = 1; step2Z = 1;
                }
                else if (d0x < d0z)
                {
                    step1X = 0; step1Y = 1; step1Z = 0;
                    step2X = 0; step2Y = 1; step2Z = 1;
                }
                else
                {
                    step1X = 0; step1Y = 1; step1Z = 0;
                    step2X = 1; step2Y = 1; step2Z = 0;
                }
            }

            // Offsets from the other three corners, in unskewed space.
            float d1x = d0x - (float)step1X + SimplexUnskew;
            float d1y = d0y - (float)step1Y + SimplexUnskew;
            float d1z = d0z - (float)step1Z + SimplexUnskew;
            float d2x = d0x - (float)step2X + 2f * SimplexUnskew;
            float d2y = d0y - (float)step2Y + 2f * SimplexUnskew;
            float d2z = d0z - (float)step2Z + 2f * SimplexUnskew;
            float d3x = d0x - 1f + 3f * SimplexUnskew;
            float d3y = d0y - 1f + 3f * SimplexUnskew;
            float d3z = d0z - 1f + 3f * SimplexUnskew;

            float n = SimplexCorner(d0x, d0y, d0z, cellX, cellY, cellZ);
            n += SimplexCorner(d1x, d1y, d1z, cellX + step1X, cellY + step1Y, cellZ + step1Z);
            n += SimplexCorner(d2x, d2y, d2z, cellX + step2X, cellY + step2Y, cellZ + step2Z);
            n += SimplexCorner(d3x, d3y, d3z, cellX + 1, cellY + 1, cellZ + 1);
            return n * SimplexScale;
        }
    }
}
