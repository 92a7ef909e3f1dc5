// Stand-in for the Unity engine: the geometry behind sphere sweeps (a sphere moving along a ray against triangles).

using FastVector3 = System.Numerics.Vector3;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): exact sphere-versus-triangle sweeps in world space. A moving
    /// sphere first touches a triangle on its face, on one of its edges or at one of its corners;
    /// all three are tested, so no contact that the exact sweep finds is missed.
    /// </summary>
    internal static class SweepMath
    {
        /// <summary>The sphere does not touch the triangle within the distance.</summary>
        public const int NoContact = 0;

        /// <summary>The sphere touches the triangle's front side within the distance.</summary>
        public const int Contact = 1;

        /// <summary>The sphere already overlaps the triangle (either side) at the start.</summary>
        public const int StartsOverlapping = 2;

        /// <summary>
        /// Sweeps a sphere (centre <paramref name="origin"/>, unit <paramref name="direction"/>,
        /// <paramref name="radius"/>) against the triangle abc whose front side is the unit normal
        /// <paramref name="frontNormal"/>. Only the front side is hit. On a contact, answers the
        /// travel of the centre, the contact point on the triangle and the contact normal.
        /// </summary>
        public static int SweepSphereTriangle(FastVector3 origin, FastVector3 direction, float radius, FastVector3 a, FastVector3 b, FastVector3 c, FastVector3 frontNormal,
            float maxDistance, out float distance, out FastVector3 point, out FastVector3 normal)
        {
            distance = 0f;
            point = default(FastVector3);
            normal = default(FastVector3);

            float startHeight = FastVector3.Dot(origin - a, frontNormal);
            if (System.Math.Abs(startHeight) <= radius && SphereOverlapsTriangle(origin, radius, a, b, c))
            {
                return StartsOverlapping;
            }

            float approach = FastVector3.Dot(direction, frontNormal);
            if (approach >= 0f || startHeight < 0f)
            {
                // Moving away from the front side, or starting behind it: any contact would be
                // with the back.
                return NoContact;
            }

            if (startHeight - radius > -approach * maxDistance)
            {
                // The sphere cannot even reach the triangle's plane within the distance.
                return NoContact;
            }

            if (startHeight >= radius)
            {
                float faceDistance = (startHeight - radius) / -approach;
                FastVector3 contact = origin + direction * faceDistance - frontNormal * radius;
                if (PointInTriangle(contact, a, b, c, frontNormal))
                {
                    // The first touch of the plane lies inside the triangle, so nothing comes earlier.
                    distance = faceDistance;
                    point = contact;
                    normal = frontNormal;
                    return Contact;
                }
            }

            bool found = false;
            float best = maxDistance;
            FastVector3 bestPoint = default(FastVector3);
            TryEdge(origin, direction, radius, a, b, ref best, ref found, ref bestPoint);
            TryEdge(origin, direction, radius, b, c, ref best, ref found, ref bestPoint);
            TryEdge(origin, direction, radius, c, a, ref best, ref found, ref bestPoint);
            TryCorner(origin, direction, radius, a, ref best, ref found, ref bestPoint);
            TryCorner(origin, direction, radius, b, ref best, ref found, ref bestPoint);
            TryCorner(origin, direction, radius, c, ref best, ref found, ref bestPoint);
            if (!found)
            {
                return NoContact;
            }

            distance = best;
            point = bestPoint;
            FastVector3 centre = origin + direction * best;
            FastVector3 away = centre - bestPoint;
            float length = away.Length();
            normal = length > 0f ? away / length : frontNormal;
            return Contact;
        }

        /// <summary>True when the sphere (centre, radius) overlaps the triangle abc.</summary>
        public static bool SphereOverlapsTriangle(FastVector3 centre, float radius, FastVector3 a, FastVector3 b, FastVector3 c)
        {
            return FastVector3.DistanceSquared(centre, ClosestPointOnTriangle(centre, a, b, c)) <= radius * radius;
        }

        /// <summary>The point of triangle abc nearest to p (by regions of the triangle).</summary>
        public static FastVector3 ClosestPointOnTriangle(FastVector3 p, FastVector3 a, FastVector3 b, FastVector3 c)
        {
            FastVector3 ab = b - a;
            FastVector3 ac = c - a;
            FastVector3 ap = p - a;
            float d1 = FastVector3.Dot(ab, ap);
            float d2 = FastVector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }

            FastVector3 bp = p - b;
            float d3 = FastVector3.Dot(ab, bp);
            float d4 = FastVector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }

            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                return a + ab * (d1 / (d1 - d3));
            }

            FastVector3 cp = p - c;
            float d5 = FastVector3.Dot(ab, cp);
            float d6 = FastVector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }

            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                return a + ac * (d2 / (d2 - d6));
            }

            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }

            float denominator = 1f / (va + vb + vc);
            return a + ab * (vb * denominator) + ac * (vc * denominator);
        }

        /// <summary>True when q (on the plane of abc) lies inside the triangle, edges included.</summary>
        static bool PointInTriangle(FastVector3 q, FastVector3 a, FastVector3 b, FastVector3 c, FastVector3 normal)
        {
            return FastVector3.Dot(FastVector3.Cross(b - a, q - a), normal) >= 0f
                && FastVector3.Dot(FastVector3.Cross(c - b, q - b), normal) >= 0f
                && FastVector3.Dot(FastVector3.Cross(a - c, q - c), normal) >= 0f;
        }

        /// <summary>The sphere touching the segment pq along its length (a ray against the side of a capsule).</summary>
        static void TryEdge(FastVector3 origin, FastVector3 direction, float radius, FastVector3 p, FastVector3 q, ref float best, ref bool found, ref FastVector3 bestPoint)
        {
            FastVector3 edge = q - p;
            FastVector3 m = origin - p;
            double ee = FastVector3.Dot(edge, edge);
            if (ee <= 0.0)
            {
                return;
            }

            double md = FastVector3.Dot(m, edge);
            double nd = FastVector3.Dot(direction, edge);
            double a = ee - nd * nd;
            if (a <= ee * 1e-12)
            {
                // Moving along the edge: only its ends can be touched, and the corners cover them.
                return;
            }

            double b = ee * FastVector3.Dot(m, direction) - nd * md;
            double c = ee * ((double)FastVector3.Dot(m, m) - (double)radius * radius) - md * md;
            double discriminant = b * b - a * c;
            if (discriminant < 0.0)
            {
                return;
            }

            double t = (-b - System.Math.Sqrt(discriminant)) / a;
            if (t < 0.0 || t > best)
            {
                return;
            }

            double s = (md + t * nd) / ee;
            if (s < 0.0 || s > 1.0)
            {
                return;
            }

            best = (float)t;
            bestPoint = p + edge * (float)s;
            found = true;
        }

        /// <summary>The sphere touching one corner (a ray against a sphere around the corner).</summary>
        static void TryCorner(FastVector3 origin, FastVector3 direction, float radius, FastVector3 corner, ref float best, ref bool found, ref FastVector3 bestPoint)
        {
            FastVector3 m = origin - corner;
            double b = FastVector3.Dot(m, direction);
            double c = (double)FastVector3.Dot(m, m) - (double)radius * radius;
            if (c > 0.0 && b > 0.0)
            {
                return;
            }

            double discriminant = b * b - c;
            if (discriminant < 0.0)
            {
                return;
            }

            double t = -b - System.Math.Sqrt(discriminant);
            if (t < 0.0)
            {
                t = 0.0;
            }

            if (t > best)
            {
                return;
            }

            best = (float)t;
            bestPoint = corner;
            found = true;
        }
    }
}
