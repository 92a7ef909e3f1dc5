// Stand-in for the Unity engine: Collision (what OnCollisionEnter receives).

namespace UnityEngine
{
    /// <summary>Describes a collision: the other object, the relative velocity and the contact points.</summary>
    public class Collision
    {
        // Host side (not Unity API): the other collider and the contacts.
        internal Collider OtherCollider { get; set; }
        internal ContactPoint[] Contacts { get; set; } = new ContactPoint[0];

        /// <summary>The GameObject that was hit.</summary>
        public GameObject gameObject => OtherCollider != null ? OtherCollider.gameObject : null;

        /// <summary>The Transform of the object that was hit.</summary>
        public Transform transform => OtherCollider != null ? OtherCollider.transform : null;

        /// <summary>The relative linear velocity of the two colliding objects.</summary>
        public Vector3 relativeVelocity { get; internal set; }

        /// <summary>The number of contact points.</summary>
        public int contactCount => Contacts.Length;

        /// <summary>The contact point at the given index (0 to contactCount - 1).</summary>
        public ContactPoint GetContact(int index)
        {
            if (index < 0 || index >= Contacts.Length)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");
            }

            return Contacts[index];
        }
    }
}
