// Stand-in for the Unity engine: Rigidbody (moved by its velocity and gravity; no collision response).

namespace UnityEngine
{
    /// <summary>
    /// A body the physics step moves: each Play-mode frame it gains gravity and moves by its
    /// velocity. The stand-in does no collision response; the colliders on the body (and its
    /// children) take part in trigger contacts.
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField] Vector3 velocity;

        public Rigidbody()
        {
            PhysicsWorld.Register(this);
        }

        /// <summary>The linear velocity in world units per second.</summary>
        public Vector3 linearVelocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
    }
}
