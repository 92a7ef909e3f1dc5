// Stand-in for the Unity engine: Bounds (Unity's maths, axis-aligned box).
namespace UnityEngine
{
    /// <summary>An axis-aligned box given by its centre and extents (half its size).</summary>
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        /// <summary>A box around center with the given total size.</summary>
        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => m_Center;
        }

        /// <summary>The total size (twice the extents).</summary>
        public Vector3 size
        {
            get => m_Extents * 2f;
        }

        /// <summary>Half the size.</summary>
        public Vector3 extents
        {
            get => m_Extents;
        }

        public Vector3 min
        {
            get => m_Center - m_Extents;
        }

        public Vector3 max
        {
            get => m_Center + m_Extents;
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        /// <summary>Grows the box to include point.</summary>
        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        /// <summary>Grows the box to include bounds.</summary>
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.m_Center - bounds.m_Extents);
            Encapsulate(bounds.m_Center + bounds.m_Extents);
        }

        /// <summary>Adds amount to the size on every axis, so each face moves out by amount / 2.</summary>
        public void Expand(float amount)
        {
            float half = amount * 0.5f;
            m_Extents += new Vector3(half, half, half);
        }

        /// <summary>Adds amount to the size per axis, so each face moves out by half of it.</summary>
        public void Expand(Vector3 amount)
        {
            m_Extents += amount * 0.5f;
        }

        /// <summary>True when the boxes overlap or touch (faces that meet count).</summary>
        public bool Intersects(Bounds bounds)
        {
            Vector3 aMin = min;
            Vector3 aMax = max;
            Vector3 bMin = bounds.min;
            Vector3 bMax = bounds.max;
            return aMin.x <= bMax.x && aMax.x >= bMin.x &&
                   aMin.y <= bMax.y && aMax.y >= bMin.y &&
                   aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        /// <summary>The point of the box nearest to point (point itself when it is inside).</summary>
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 boxMin = min;
            Vector3 boxMax = max;
            return new Vector3(
                Mathf.Clamp(point.x, boxMin.x, boxMax.x),
                Mathf.Clamp(point.y, boxMin.y, boxMax.y),
                Mathf.Clamp(point.z, boxMin.z, boxMax.z));
        }

        /// <summary>The squared distance from point to the box; 0 inside.</summary>
        public float SqrDistance(Vector3 point)
        {
            return (ClosestPoint(point) - point).sqrMagnitude;
        }
    }
}
