// Stand-in for the Unity engine: CPU port of src/Resources/LandscapeDeform.compute, kernel ApplyDeform.
using static UnityEngine.Hlsl;
using static UnityEngine.NoiseHlsl;

// Host side (not Unity API): mirrors the HLSL line for line; the uniforms are fields read in Bind.
namespace UnityEngine
{
    /// <summary>Applies Carve, Fill and Flatten ops, in order, to one chunk's density points.</summary>
    [ComputeKernelPort("LandscapeDeform", "ApplyDeform")]
    internal sealed class LandscapeDeformPort : ComputeKernelPort
    {
        // One op, 80 bytes, as LandscapeDeformer.GpuDeformOp; all in density space. Its fields are read from
        // the buffer's bytes, never assigned.
#pragma warning disable CS0649
        private struct DeformOp
        {
            public float4 centerTargetY;       // xyz centre, w the target height of Flatten
            public float4 halfExtentsStrength; // xyz half extents (x is the radius of Carve and Fill), w strength 0-1
            public float4 rotation;            // quaternion xyzw of the op's shape
            public float4 blendNoise;          // blend margin, smoothness 0-3, noise amplitude, noise scale
            public float4 shapeModeKind;       // shape (0 Box, 1 RoundedBox, 2 Capsule), 1, type (1 Carve, 2 Fill, 0 Flatten), 0
        }
#pragma warning restore CS0649

        private const int TypeCarve = 1;
        private const int TypeFill = 2;

        private const int ShapeRoundedBox = 1;
        private const int ShapeCapsule = 2;

        // The noise never reaches further than this many noise amplitudes; WorldBounds allows the same.
        private const float NoiseReach = 1.75f;

        // One float4 per point: xyz the density-space position, w the density.
        private RWStructuredBuffer<float4> points;
        private StructuredBuffer<DeformOp> deformOps;

        private int numPointsPerAxis;
        private int deformOpCount;

        // Host side (not in the HLSL): every op's reach as a sphere (xyz centre, w the squared radius, a
        // little larger than the kernel's own reach tests), and the box around all of them. A point outside
        // an op's sphere is one where that op returns the density unchanged, so skipping it changes nothing;
        // it saves the per-point work when a chunk is dispatched with many ops (islands add thousands).
        private float4[] reachSpheres = new float4[0];
        private float3 reachMin;
        private float3 reachMax;

        public override void Bind(ComputeShader shader, int kernelIndex)
        {
            points = new RWStructuredBuffer<float4>(shader.GetBuffer(kernelIndex, "points"));
            deformOps = new StructuredBuffer<DeformOp>(shader.GetBuffer(kernelIndex, "deformOps"));

            numPointsPerAxis = shader.GetInt("numPointsPerAxis");
            deformOpCount = shader.GetInt("deformOpCount");

            FindReach();
        }

        // Host side (not in the HLSL): the reach of each op, as tested by ApplySphereOp and ApplyFlattenOp,
        // widened by a relative 1e-4 (and 1e-3 units) so that float rounding never skips an op that the
        // kernel would apply.
        private void FindReach()
        {
            if (reachSpheres.Length < deformOpCount)
                reachSpheres = new float4[deformOpCount];
            reachMin = new float3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            reachMax = new float3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            for (int i = 0; i < deformOpCount; i++)
            {
                DeformOp op = deformOps[i];
                int kind = (int)op.shapeModeKind.z;
                float reach = kind == TypeCarve || kind == TypeFill
                    ? op.halfExtentsStrength.x + abs(op.blendNoise.z) * NoiseReach + op.blendNoise.x
                    : length(abs(op.halfExtentsStrength.xyz)) + op.blendNoise.x;
                reach = reach * 1.0001f + 0.001f;
                float3 center = op.centerTargetY.xyz;
                // An op whose reach is not a finite number is never skipped.
                if (!float.IsFinite(reach) || !float.IsFinite(center.x) || !float.IsFinite(center.y) || !float.IsFinite(center.z))
                {
                    reach = float.PositiveInfinity;
                    center = new float3(0f, 0f, 0f);
                }
                reachSpheres[i] = new float4(center, reach * reach);
                reachMin = min(reachMin, center - reach);
                reachMax = max(reachMax, center + reach);
            }
        }

        private int indexFromCoord(int x, int y, int z)
        {
            return z * numPointsPerAxis * numPointsPerAxis + y * numPointsPerAxis + x;
        }

        // v rotated by the inverse of the unit quaternion q.
        private static float3 RotateByInverse(float4 q, float3 v)
        {
            float3 u = -q.xyz;
            float3 t = 2f * cross(u, v);
            return v + q.w * t + cross(u, t);
        }

        // Signed distance from q to a box of the given half size around the origin (negative inside).
        private static float BoxDistance(float3 q, float3 halfSize)
        {
            float3 outside = abs(q) - halfSize;
            return length(max(outside, 0f)) + min(max(outside.x, max(outside.y, outside.z)), 0f);
        }

        // The same box with its four vertical edges rounded (radius a quarter of the smaller of its X and Z
        // half sizes); its outer size is the box's.
        private static float RoundedBoxDistance(float3 q, float3 halfSize)
        {
            float cornerRadius = 0.25f * min(halfSize.x, halfSize.z);
            float2 rect = abs(q.xz) - (halfSize.xz - cornerRadius);
            float rectDistance = length(max(rect, 0f)) + min(max(rect.x, rect.y), 0f) - cornerRadius;
            float2 extruded = new float2(rectDistance, abs(q.y) - halfSize.y);
            return length(max(extruded, 0f)) + min(max(extruded.x, extruded.y), 0f);
        }

        // A capsule along X from -halfSize.x to +halfSize.x, round ends included, of radius
        // min(halfSize.y, halfSize.z) (no more than halfSize.x, so that it stays inside the box).
        private static float CapsuleDistance(float3 q, float3 halfSize)
        {
            float radius = min(min(halfSize.y, halfSize.z), halfSize.x);
            float halfLength = halfSize.x - radius;
            float3 nearest = new float3(clamp(q.x, -halfLength, halfLength), 0f, 0f);
            return length(q - nearest) - radius;
        }

        // Carve (type 1) and Fill (type 2): a sphere of the op's radius, its rim roughened by noise and
        // softened over the blend margin.
        private static float ApplySphereOp(DeformOp op, float3 p, float density, int kind)
        {
            float3 center = op.centerTargetY.xyz;
            float strength = op.halfExtentsStrength.w;
            float blend = op.blendNoise.x;
            float noiseAmplitude = op.blendNoise.z;
            float noiseScale = op.blendNoise.w;

            float dist = distance(p, center);
            // Beyond the op's reach the weight below is 0 and the density stays as it is.
            if (dist >= op.halfExtentsStrength.x + abs(noiseAmplitude) * NoiseReach + blend)
                return density;

            float radius = op.halfExtentsStrength.x;
            if (noiseAmplitude != 0f)
                radius += SimplexNoise(p / noiseScale) * noiseAmplitude;
            float w = 1f - smoothstep(radius, radius + blend, dist);
            if (kind == TypeCarve)
                return lerp(density, min(density, dist - radius), w * strength);
            return lerp(density, max(density, radius - dist), w * strength);
        }

        // Flatten (type 0): inside the rotated shape the ground is pulled to the plane at targetY; the pull
        // fades out over the blend margin outside the shape and, with more smoothness, already inside it.
        private static float ApplyFlattenOp(DeformOp op, float3 p, float density)
        {
            float3 center = op.centerTargetY.xyz;
            float targetY = op.centerTargetY.w;
            float3 halfSize = abs(op.halfExtentsStrength.xyz);
            float strength = op.halfExtentsStrength.w;
            float blend = op.blendNoise.x;
            float smoothness = op.blendNoise.y;
            int shape = (int)op.shapeModeKind.x;

            // Every shape fits in the sphere around its box's corners; beyond that sphere plus the blend
            // margin the weight below is 0 and the density stays as it is.
            if (distance(p, center) >= length(halfSize) + blend)
                return density;

            float3 q = RotateByInverse(op.rotation, p - center);
            float sd;
            if (shape == ShapeRoundedBox)
                sd = RoundedBoxDistance(q, halfSize);
            else if (shape == ShapeCapsule)
                sd = CapsuleDistance(q, halfSize);
            else
                sd = BoxDistance(q, halfSize);
            float w = 1f - smoothstep(-blend * saturate(smoothness / 3f), blend, sd);
            return lerp(density, targetY - p.y, w * strength);
        }

        public override void Execute(uint3 id)
        {
            if (id.x >= (uint)numPointsPerAxis || id.y >= (uint)numPointsPerAxis || id.z >= (uint)numPointsPerAxis)
                return;

            int index = indexFromCoord((int)id.x, (int)id.y, (int)id.z);
            float3 p = points[index].xyz;
            // Host side (not in the HLSL): no op reaches this point, so it would be written back unchanged.
            if (p.x < reachMin.x || p.y < reachMin.y || p.z < reachMin.z || p.x > reachMax.x || p.y > reachMax.y || p.z > reachMax.z)
                return;
            float d = points[index].w;

            for (int i = 0; i < deformOpCount; i++)
            {
                // Host side (not in the HLSL): the op can't reach this point and would return d unchanged.
                float4 sphere = reachSpheres[i];
                float dx = p.x - sphere.x;
                float dy = p.y - sphere.y;
                float dz = p.z - sphere.z;
                if (dx * dx + dy * dy + dz * dz > sphere.w)
                    continue;

                DeformOp op = deformOps[i];
                int kind = (int)op.shapeModeKind.z;
                if (kind == TypeCarve || kind == TypeFill)
                    d = ApplySphereOp(op, p, d, kind);
                else
                    d = ApplyFlattenOp(op, p, d);
            }

            points[index] = new float4(p, d);
        }
    }
}
