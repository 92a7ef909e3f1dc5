// Stand-in for the Unity engine: the cooked triangles of a collider, with a bounding volume hierarchy for queries.

using System;
using System.Collections.Generic;
using FastVector3 = System.Numerics.Vector3;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): a snapshot of triangles in a collider's local space, cooked once
    /// (as a mesh is cooked when it is assigned to a collider) into a bounding volume hierarchy:
    /// binned surface-area splits, at most four triangles per leaf. Rays and sphere sweeps walk the
    /// hierarchy nearest child first and stop at the best hit so far. Only the front side of a
    /// triangle is hit: the side that <c>Cross(b - a, c - a)</c> points to.
    /// </summary>
    internal sealed class TriangleMeshShape
    {
        const int MaxLeafSize = 4;
        const int MaxDepth = 56;
        const int BinCount = 12;
        const float EdgeTolerance = 1e-5f;

        // Per triangle, in leaf order: the first corner and the two edges from it.
        readonly FastVector3[] corners;
        readonly FastVector3[] firstEdges;
        readonly FastVector3[] secondEdges;
        readonly int[] sourceTriangles;

        // Per node: bounds; a leaf has count > 0 and its triangles from first on; an inner node has
        // count 0 and its children at first and first + 1.
        readonly FastVector3[] nodeMin;
        readonly FastVector3[] nodeMax;
        readonly int[] nodeFirst;
        readonly int[] nodeCount;
        int nodesUsed;

        // Build scratch.
        FastVector3[] triangleMin;
        FastVector3[] triangleMax;
        FastVector3[] centroids;
        int[] order;

        /// <summary>
        /// True for shapes that fill their local bounds (boxes): a sweep that starts inside one
        /// reports nothing for it. (A sweep that starts touching a triangle reports nothing for
        /// the shape in either case.)
        /// </summary>
        public bool Solid;

        TriangleMeshShape(List<FastVector3> vertices, List<int> indices)
        {
            var valid = new List<int>(indices.Count / 3);
            for (int t = 0; t + 2 < indices.Count; t += 3)
            {
                int i0 = indices[t], i1 = indices[t + 1], i2 = indices[t + 2];
                if ((uint)i0 >= (uint)vertices.Count || (uint)i1 >= (uint)vertices.Count || (uint)i2 >= (uint)vertices.Count)
                {
                    continue;
                }

                FastVector3 n = FastVector3.Cross(vertices[i1] - vertices[i0], vertices[i2] - vertices[i0]);
                float lengthSquared = n.LengthSquared();
                if (!(lengthSquared > 0f) || float.IsInfinity(lengthSquared))
                {
                    // Degenerate (or not finite) triangles have no side to hit.
                    continue;
                }

                valid.Add(t / 3);
            }

            int count = valid.Count;
            corners = new FastVector3[count];
            firstEdges = new FastVector3[count];
            secondEdges = new FastVector3[count];
            sourceTriangles = new int[count];
            int maxNodes = Math.Max(1, 2 * count - 1);
            nodeMin = new FastVector3[maxNodes];
            nodeMax = new FastVector3[maxNodes];
            nodeFirst = new int[maxNodes];
            nodeCount = new int[maxNodes];
            TriangleCount = count;
            if (count == 0)
            {
                return;
            }

            triangleMin = new FastVector3[count];
            triangleMax = new FastVector3[count];
            centroids = new FastVector3[count];
            order = new int[count];
            for (int k = 0; k < count; k++)
            {
                int t = valid[k] * 3;
                FastVector3 a = vertices[indices[t]];
                FastVector3 b = vertices[indices[t + 1]];
                FastVector3 c = vertices[indices[t + 2]];
                triangleMin[k] = FastVector3.Min(a, FastVector3.Min(b, c));
                triangleMax[k] = FastVector3.Max(a, FastVector3.Max(b, c));
                centroids[k] = (triangleMin[k] + triangleMax[k]) * 0.5f;
                order[k] = k;
            }

            nodesUsed = 1;
            BuildNode(0, 0, count, 0);

            // Lay the triangles out in leaf order.
            for (int k = 0; k < count; k++)
            {
                int source = valid[order[k]];
                int t = source * 3;
                FastVector3 a = vertices[indices[t]];
                corners[k] = a;
                firstEdges[k] = vertices[indices[t + 1]] - a;
                secondEdges[k] = vertices[indices[t + 2]] - a;
                sourceTriangles[k] = source;
            }

            triangleMin = null;
            triangleMax = null;
            centroids = null;
            order = null;
        }

        /// <summary>The number of triangles kept (degenerate ones are dropped).</summary>
        public int TriangleCount { get; }

        /// <summary>The smallest corner of the local bounds.</summary>
        public FastVector3 BoundsMin => nodeMin[0];

        /// <summary>The largest corner of the local bounds.</summary>
        public FastVector3 BoundsMax => nodeMax[0];

        /// <summary>Cooks the triangles of a mesh; null when it has none.</summary>
        public static TriangleMeshShape Cook(Mesh mesh)
        {
            if (mesh == null)
            {
                return null;
            }

            var meshVertices = new List<Vector3>();
            mesh.GetVertices(meshVertices);
            var vertices = new List<FastVector3>(meshVertices.Count);
            for (int i = 0; i < meshVertices.Count; i++)
            {
                Vector3 v = meshVertices[i];
                vertices.Add(new FastVector3(v.x, v.y, v.z));
            }

            // The stand-in's meshes hold one sub-mesh.
            var indices = new List<int>();
            mesh.GetTriangles(indices, 0);

            return Create(vertices, indices);
        }

        /// <summary>Cooks the given triangles; null when none is usable.</summary>
        public static TriangleMeshShape Create(List<FastVector3> vertices, List<int> indices)
        {
            var shape = new TriangleMeshShape(vertices, indices);
            return shape.TriangleCount > 0 ? shape : null;
        }

        void BuildNode(int node, int start, int count, int depth)
        {
            FastVector3 boundsMin = new FastVector3(float.PositiveInfinity);
            FastVector3 boundsMax = new FastVector3(float.NegativeInfinity);
            FastVector3 centroidMin = boundsMin;
            FastVector3 centroidMax = boundsMax;
            for (int i = start; i < start + count; i++)
            {
                int k = order[i];
                boundsMin = FastVector3.Min(boundsMin, triangleMin[k]);
                boundsMax = FastVector3.Max(boundsMax, triangleMax[k]);
                centroidMin = FastVector3.Min(centroidMin, centroids[k]);
                centroidMax = FastVector3.Max(centroidMax, centroids[k]);
            }

            nodeMin[node] = boundsMin;
            nodeMax[node] = boundsMax;
            if (count <= MaxLeafSize || depth >= MaxDepth)
            {
                nodeFirst[node] = start;
                nodeCount[node] = count;
                return;
            }

            int bestAxis = -1;
            int bestBin = 0;
            float bestCost = float.PositiveInfinity;
            Span<int> binCounts = stackalloc int[BinCount];
            Span<FastVector3> binMin = stackalloc FastVector3[BinCount];
            Span<FastVector3> binMax = stackalloc FastVector3[BinCount];
            Span<float> leftCost = stackalloc float[BinCount];
            for (int axis = 0; axis < 3; axis++)
            {
                float low = Component(centroidMin, axis);
                float extent = Component(centroidMax, axis) - low;
                if (!(extent > 0f))
                {
                    continue;
                }

                float scale = BinCount / extent;
                for (int b = 0; b < BinCount; b++)
                {
                    binCounts[b] = 0;
                    binMin[b] = new FastVector3(float.PositiveInfinity);
                    binMax[b] = new FastVector3(float.NegativeInfinity);
                }

                for (int i = start; i < start + count; i++)
                {
                    int k = order[i];
                    int b = Math.Min(BinCount - 1, (int)((Component(centroids[k], axis) - low) * scale));
                    binCounts[b]++;
                    binMin[b] = FastVector3.Min(binMin[b], triangleMin[k]);
                    binMax[b] = FastVector3.Max(binMax[b], triangleMax[k]);
                }

                // leftCost[b]: count times area of bins 0..b; the right side is swept back below.
                FastVector3 runMin = new FastVector3(float.PositiveInfinity);
                FastVector3 runMax = new FastVector3(float.NegativeInfinity);
                int runCount = 0;
                for (int b = 0; b < BinCount - 1; b++)
                {
                    runCount += binCounts[b];
                    runMin = FastVector3.Min(runMin, binMin[b]);
                    runMax = FastVector3.Max(runMax, binMax[b]);
                    leftCost[b] = runCount == 0 ? 0f : runCount * HalfArea(runMin, runMax);
                }

                runMin = new FastVector3(float.PositiveInfinity);
                runMax = new FastVector3(float.NegativeInfinity);
                runCount = 0;
                for (int b = BinCount - 1; b > 0; b--)
                {
                    runCount += binCounts[b];
                    runMin = FastVector3.Min(runMin, binMin[b]);
                    runMax = FastVector3.Max(runMax, binMax[b]);
                    if (runCount == 0 || runCount == count)
                    {
                        continue;
                    }

                    float cost = leftCost[b - 1] + runCount * HalfArea(runMin, runMax);
                    if (cost < bestCost)
                    {
                        bestCost = cost;
                        bestAxis = axis;
                        bestBin = b - 1;
                    }
                }
            }

            int middle;
            if (bestAxis < 0)
            {
                // All centroids coincide: split the range in two.
                middle = start + count / 2;
            }
            else
            {
                float low = Component(centroidMin, bestAxis);
                float scale = BinCount / (Component(centroidMax, bestAxis) - low);
                int i = start;
                int j = start + count - 1;
                while (i <= j)
                {
                    int b = Math.Min(BinCount - 1, (int)((Component(centroids[order[i]], bestAxis) - low) * scale));
                    if (b <= bestBin)
                    {
                        i++;
                    }
                    else
                    {
                        int swap = order[i];
                        order[i] = order[j];
                        order[j] = swap;
                        j--;
                    }
                }

                middle = i;
                if (middle == start || middle == start + count)
                {
                    middle = start + count / 2;
                }
            }

            int left = nodesUsed;
            nodesUsed += 2;
            nodeFirst[node] = left;
            nodeCount[node] = 0;
            BuildNode(left, start, middle - start, depth + 1);
            BuildNode(left + 1, middle, start + count - middle, depth + 1);
        }

        /// <summary>
        /// The nearest front-facing triangle along a local ray. The direction need not be unit
        /// length: distances are in its units (so a world ray carried to local space without
        /// normalising keeps world distances). Answers the triangle's original index and its
        /// local (not normalised) normal.
        /// </summary>
        public bool Raycast(FastVector3 origin, FastVector3 direction, float maxDistance, out float distance, out int triangle, out FastVector3 normal)
        {
            distance = 0f;
            triangle = -1;
            normal = default(FastVector3);
            var test = new RayTest { Origin = origin, Direction = direction };
            int nearest = Walk(ref test, origin, direction, default(FastVector3), maxDistance, out float best);
            if (nearest < 0)
            {
                return false;
            }

            distance = best;
            triangle = sourceTriangles[nearest];
            normal = FastVector3.Cross(firstEdges[nearest], secondEdges[nearest]);
            return true;
        }

        /// <summary>
        /// Sweeps a sphere along a world ray against the triangles carried to world space. The walk
        /// uses the local ray (the world ray through <paramref name="worldToLocal"/>, not
        /// normalised) and node bounds grown by <paramref name="localReach"/>, the local half-size
        /// of the sphere's image, so no node the sphere can touch is skipped.
        /// </summary>
        public bool SweepSphere(FastVector3 localOrigin, FastVector3 localDirection, FastVector3 localReach, in PhysicsAffine localToWorld,
            in PhysicsAffine worldToLocal, FastVector3 worldOrigin, FastVector3 worldDirection, float radius, float maxDistance,
            out float distance, out FastVector3 point, out FastVector3 normal, out int triangle)
        {
            distance = 0f;
            point = default(FastVector3);
            normal = default(FastVector3);
            triangle = -1;
            if (Solid && StartsInside(localOrigin))
            {
                return false;
            }

            var test = new SweepTest
            {
                LocalToWorld = localToWorld, WorldToLocal = worldToLocal,
                Origin = worldOrigin, Direction = worldDirection, Radius = radius,
            };
            int nearest = Walk(ref test, localOrigin, localDirection, localReach, maxDistance, out float best);
            if (nearest < 0)
            {
                return false;
            }

            distance = best;
            point = test.Point;
            normal = test.Normal;
            triangle = sourceTriangles[nearest];
            return true;
        }

        /// <summary>The test of one triangle (by its leaf-order index) in a walk of the hierarchy.</summary>
        interface ITriangleTest
        {
            /// <summary>
            /// SweepMath.Contact when the triangle is hit no farther than best (best then becomes that
            /// distance), NoContact, or StartsOverlapping, which ends the walk with no hit.
            /// </summary>
            int Test(TriangleMeshShape shape, int k, ref float best);
        }

        struct RayTest : ITriangleTest
        {
            public FastVector3 Origin;
            public FastVector3 Direction;

            public int Test(TriangleMeshShape shape, int k, ref float best)
            {
                FastVector3 edge1 = shape.firstEdges[k];
                FastVector3 edge2 = shape.secondEdges[k];
                FastVector3 p = FastVector3.Cross(Direction, edge2);
                float determinant = FastVector3.Dot(edge1, p);
                if (!(determinant > 0f))
                {
                    // Seen from behind, or edge on.
                    return SweepMath.NoContact;
                }

                FastVector3 s = Origin - shape.corners[k];
                float u = FastVector3.Dot(s, p);
                float slack = determinant * EdgeTolerance;
                if (u < -slack || u > determinant + slack)
                {
                    return SweepMath.NoContact;
                }

                FastVector3 q = FastVector3.Cross(s, edge1);
                float v = FastVector3.Dot(Direction, q);
                if (v < -slack || u + v > determinant + slack)
                {
                    return SweepMath.NoContact;
                }

                float t = FastVector3.Dot(edge2, q) / determinant;
                if (t >= 0f && t <= best)
                {
                    best = t;
                    return SweepMath.Contact;
                }

                return SweepMath.NoContact;
            }
        }

        // A sphere swept along a world ray against the triangle carried to world space; keeps the
        // contact point and normal of the nearest hit.
        struct SweepTest : ITriangleTest
        {
            public PhysicsAffine LocalToWorld;
            public PhysicsAffine WorldToLocal;
            public FastVector3 Origin;
            public FastVector3 Direction;
            public float Radius;
            public FastVector3 Point;
            public FastVector3 Normal;

            public int Test(TriangleMeshShape shape, int k, ref float best)
            {
                FastVector3 a = shape.corners[k];
                FastVector3 worldA = LocalToWorld.Point(a);
                FastVector3 worldB = LocalToWorld.Point(a + shape.firstEdges[k]);
                FastVector3 worldC = LocalToWorld.Point(a + shape.secondEdges[k]);
                FastVector3 front = WorldToLocal.TransposedVector(FastVector3.Cross(shape.firstEdges[k], shape.secondEdges[k]));
                float length = front.Length();
                if (!(length > 0f))
                {
                    return SweepMath.NoContact;
                }

                int result = SweepMath.SweepSphereTriangle(Origin, Direction, Radius, worldA, worldB, worldC,
                    front / length, best, out float t, out FastVector3 contact, out FastVector3 contactNormal);
                if (result == SweepMath.Contact)
                {
                    best = t;
                    Point = contact;
                    Normal = contactNormal;
                }

                return result;
            }
        }

        /// <summary>
        /// Walks the hierarchy along a local ray, nearest child first, with every node's bounds grown
        /// by <paramref name="reach"/>, and tests each triangle of the leaves the ray reaches before
        /// the best hit so far. Answers the leaf-order index of the nearest hit (-1 for none) and its
        /// distance.
        /// </summary>
        int Walk<TTest>(ref TTest test, FastVector3 origin, FastVector3 direction, FastVector3 reach, float maxDistance, out float best)
            where TTest : struct, ITriangleTest
        {
            best = maxDistance;
            FastVector3 inverse = Inverse(direction);
            if (!SlabTest(nodeMin[0] - reach, nodeMax[0] + reach, origin, inverse, maxDistance, out float rootEntry))
            {
                return -1;
            }

            Span<int> stackNodes = stackalloc int[MaxDepth + 8];
            Span<float> stackEntries = stackalloc float[MaxDepth + 8];
            int stackSize = 0;
            stackNodes[stackSize] = 0;
            stackEntries[stackSize++] = rootEntry;
            int bestTriangle = -1;
            while (stackSize > 0)
            {
                stackSize--;
                if (stackEntries[stackSize] > best)
                {
                    continue;
                }

                int node = stackNodes[stackSize];
                int count = nodeCount[node];
                if (count > 0)
                {
                    int first = nodeFirst[node];
                    for (int k = first; k < first + count; k++)
                    {
                        int result = test.Test(this, k, ref best);
                        if (result == SweepMath.StartsOverlapping)
                        {
                            // A sweep does not report a shape that the sphere overlaps at the start.
                            return -1;
                        }

                        if (result == SweepMath.Contact)
                        {
                            bestTriangle = k;
                        }
                    }

                    continue;
                }

                int left = nodeFirst[node];
                bool hitLeft = SlabTest(nodeMin[left] - reach, nodeMax[left] + reach, origin, inverse, best, out float leftEntry);
                bool hitRight = SlabTest(nodeMin[left + 1] - reach, nodeMax[left + 1] + reach, origin, inverse, best, out float rightEntry);
                PushChildren(stackNodes, stackEntries, ref stackSize, left, hitLeft, leftEntry, hitRight, rightEntry);
            }

            return bestTriangle;
        }

        /// <summary>For solid shapes (boxes, which fill their local bounds): the sphere starts inside.</summary>
        bool StartsInside(FastVector3 localOrigin)
        {
            FastVector3 low = nodeMin[0];
            FastVector3 high = nodeMax[0];
            return localOrigin.X >= low.X && localOrigin.Y >= low.Y && localOrigin.Z >= low.Z
                && localOrigin.X <= high.X && localOrigin.Y <= high.Y && localOrigin.Z <= high.Z;
        }

        static void PushChildren(Span<int> stackNodes, Span<float> stackEntries, ref int stackSize, int left,
            bool hitLeft, float leftEntry, bool hitRight, float rightEntry)
        {
            if (hitLeft && hitRight)
            {
                // The nearer child goes on top so it is visited first.
                bool leftFirst = leftEntry <= rightEntry;
                stackNodes[stackSize] = leftFirst ? left + 1 : left;
                stackEntries[stackSize++] = leftFirst ? rightEntry : leftEntry;
                stackNodes[stackSize] = leftFirst ? left : left + 1;
                stackEntries[stackSize++] = leftFirst ? leftEntry : rightEntry;
            }
            else if (hitLeft)
            {
                stackNodes[stackSize] = left;
                stackEntries[stackSize++] = leftEntry;
            }
            else if (hitRight)
            {
                stackNodes[stackSize] = left + 1;
                stackEntries[stackSize++] = rightEntry;
            }
        }

        /// <summary>Per-axis reciprocal of a direction; a (near) zero component gets a huge finite value so that no NaN appears.</summary>
        internal static FastVector3 Inverse(FastVector3 direction)
        {
            return new FastVector3(
                Math.Abs(direction.X) > 1e-30f ? 1f / direction.X : 1e30f,
                Math.Abs(direction.Y) > 1e-30f ? 1f / direction.Y : 1e30f,
                Math.Abs(direction.Z) > 1e-30f ? 1f / direction.Z : 1e30f);
        }

        /// <summary>Ray against a box over [0, maxDistance]; answers where the ray enters (0 when it starts inside).</summary>
        internal static bool SlabTest(FastVector3 boxMin, FastVector3 boxMax, FastVector3 origin, FastVector3 inverse, float maxDistance, out float entry)
        {
            FastVector3 t1 = (boxMin - origin) * inverse;
            FastVector3 t2 = (boxMax - origin) * inverse;
            FastVector3 near = FastVector3.Min(t1, t2);
            FastVector3 far = FastVector3.Max(t1, t2);
            entry = Math.Max(Math.Max(near.X, near.Y), Math.Max(near.Z, 0f));
            float exit = Math.Min(Math.Min(far.X, far.Y), Math.Min(far.Z, maxDistance));
            return entry <= exit;
        }

        static float HalfArea(FastVector3 min, FastVector3 max)
        {
            FastVector3 d = max - min;
            return d.X * d.Y + d.Y * d.Z + d.Z * d.X;
        }

        static float Component(FastVector3 v, int axis)
        {
            return axis == 0 ? v.X : axis == 1 ? v.Y : v.Z;
        }
    }
}
