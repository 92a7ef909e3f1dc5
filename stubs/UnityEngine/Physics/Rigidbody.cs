// Stand-in for the Unity engine: Rigidbody (moved by its velocity and gravity; no collision response).

namespace UnityEngine
{
    /// <summary>
    /// A body the physics step moves: each Play-mode frame a non-kinematic body gains gravity
    /// (when <see cref="useGravity"/>) and moves by its velocity. The stand-in does no collision
    /// response; the colliders on the body (and its children) take part in trigger contacts.
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField] Vector3 velocity;
        [SerializeField] bool gravityEnabled = true;
        [SerializeField] bool kinematic;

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

        /// <summary>Whether gravity accelerates the body.</summary>
        public bool useGravity
        {
            get { return gravityEnabled; }
            set { gravityEnabled = value; }
        }

        /// <summary>A kinematic body is not moved by the physics step.</summary>
        public bool isKinematic
        {
            get { return kinematic; }
            set { kinematic = value; }
        }
    }
}
