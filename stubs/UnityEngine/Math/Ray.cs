// Stand-in for the Unity engine: Ray (Unity's maths).
namespace UnityEngine
{
    /// <summary>A half-line from origin along a unit direction.</summary>
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        /// <summary>The direction is normalised.</summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get => m_Origin;
        }

        /// <summary>Always unit length.</summary>
        public Vector3 direction
        {
            get => m_Direction;
        }
    }
}
