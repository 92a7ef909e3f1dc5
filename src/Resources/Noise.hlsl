// Noise.hlsl: 3D simplex noise shared by the terrain compute shaders (GenerateDensity.compute for the
// seabed, LandscapeDeform.compute for the ragged rim of digs). SimplexNoise returns about -1..1 and is
// continuous everywhere; the same position always gives the same value.
#ifndef LANDSCAPE_NOISE_INCLUDED
#define LANDSCAPE_NOISE_INCLUDED

// Skewing a point by (x + y + z) * SimplexSkew finds its cube of the simplex grid; SimplexUnskew maps
// cube corners back. These are (sqrt(4) - 1) / 3 and (1 - 1 / sqrt(4)) / 3.
static const float SimplexSkew = 1.0 / 3.0;
static const float SimplexUnskew = 1.0 / 6.0;
// Squared radius of each corner's influence. 0.5 keeps every corner's falloff inside the simplices
// that share the corner, so the noise has no seams.
static const float SimplexRadiusSquared = 0.5;
// Brings the sum of the four corner contributions to about -1..1.
static const float SimplexScale = 76.0;

// Scrambles the bits of a 32-bit value (xor-shift and multiply rounds).
uint NoiseMix(uint h)
{
    h ^= h >> 16;
    h *= 0x7FEB352Du;
    h ^= h >> 15;
    h *= 0x846CA68Bu;
    h ^= h >> 16;
    return h;
}

// A random 32-bit value per lattice cell.
uint NoiseHash(int3 cell)
{
    return NoiseMix(asuint(cell.x) ^ NoiseMix(asuint(cell.y) ^ NoiseMix(asuint(cell.z) ^ 0x9E3779B9u)));
}

// The dot product of d with one of the twelve directions from a cube's centre to the middles of its
// edges, picked by h.
float GradientDot(uint h, float3 d)
{
    uint k = h % 12u;
    float a = (k & 1u) != 0 ? -1.0 : 1.0;
    float b = (k & 2u) != 0 ? -1.0 : 1.0;
    uint axis = k >> 2;
    if (axis == 0u)
        return a * d.x + b * d.y;
    if (axis == 1u)
        return a * d.x + b * d.z;
    return a * d.y + b * d.z;
}

// The contribution of the lattice corner `cell` at offset `d` from the sample point.
float SimplexCorner(float3 d, int3 cell)
{
    float t = SimplexRadiusSquared - dot(d, d);
    if (t <= 0.0)
        return 0.0;
    t *= t;
    return t * t * GradientDot(NoiseHash(cell), d);
}

// 3D simplex noise: the four corners of the simplex that holds v each add a gradient ramp that fades
// out with distance.
float SimplexNoise(float3 v)
{
    // The cube of the skewed grid that holds v, and v's offset from the cube's first corner.
    float skew = (v.x + v.y + v.z) * SimplexSkew;
    int3 cell = (int3)floor(v + skew);
    float unskew = (cell.x + cell.y + cell.z) * SimplexUnskew;
    float3 d0 = v - ((float3)cell - unskew);

    // The cube splits into six simplices; the order of the offset's components picks one, and with it
    // the second and third corners (the first is the cube's origin, the fourth its far corner).
    int3 step1;
    int3 step2;
    if (d0.x >= d0.y)
    {
        if (d0.y >= d0.z)
        {
            step1 = int3(1, 0, 0);
            step2 = int3(1, 1, 0);
        }
        else if (d0.x >= d0.z)
        {
            step1 = int3(1, 0, 0);
            step2 = int3(1, 0, 1);
        }
        else
        {
            step1 = int3(0, 0, 1);
            step2 = int3(1, 0, 1);
        }
    }
    else
    {
        if (d0.y < d0.z)
        {
            step1 = int3(0, 0, 1);
            step2 = int3(0, 1, 1);
        }
        else if (d0.x < d0.z)
        {
            step1 = int3(0, 1, 0);
            step2 = int3(0, 1, 1);
        }
        else
        {
            step1 = int3(0, 1, 0);
            step2 = int3(1, 1, 0);
        }
    }

    // Offsets from the other three corners, in unskewed space.
    float3 d1 = d0 - (float3)step1 + SimplexUnskew;
    float3 d2 = d0 - (float3)step2 + 2.0 * SimplexUnskew;
    float3 d3 = d0 - 1.0 + 3.0 * SimplexUnskew;

    float n = SimplexCorner(d0, cell);
    n += SimplexCorner(d1, cell + step1);
    n += SimplexCorner(d2, cell + step2);
    n += SimplexCorner(d3, cell + int3(1, 1, 1));
    return n * SimplexScale;
}

#endif // LANDSCAPE_NOISE_INCLUDED
