// Stand-in for the Unity engine: Plane (Unity's maths).
namespace UnityEngine
{
    /// <summary>A plane: the points p with Dot(normal, p) + distance == 0.</summary>
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        /// <summary>The plane through inPoint with the (normalised) normal inNormal.</summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal
        {
            get => m_Normal;
        }

        public float distance
        {
            get => m_Distance;
        }
    }
}
