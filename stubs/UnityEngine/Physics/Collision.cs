// Stand-in for the Unity engine: Collision (what OnCollisionEnter receives).
using System.Linq;

namespace UnityEngine
{
    /// <summary>Describes a collision: the other object, the relative velocity and the contact points.</summary>
    public class Collision
    {
        readonly Collider _other;
        readonly ContactPoint[] _contacts;

        /// <summary>
        /// Host side (not Unity API): the stand-in has no collision response, so the host builds the
        /// collision a script would receive: the collider hit, the relative velocity, the contacts.
        /// </summary>
        public Collision(Collider other, Vector3 relativeVelocity, params Vector3[] contactPoints)
        {
            _other = other;
            this.relativeVelocity = relativeVelocity;
            _contacts = contactPoints.Select(point => new ContactPoint { point = point }).ToArray();
        }

        /// <summary>The GameObject that was hit.</summary>
        public GameObject gameObject => _other != null ? _other.gameObject : null;

        /// <summary>The Transform of the object that was hit.</summary>
        public Transform transform => _other != null ? _other.transform : null;

        /// <summary>The relative linear velocity of the two colliding objects.</summary>
        public Vector3 relativeVelocity { get; }

        /// <summary>The number of contact points.</summary>
        public int contactCount => _contacts.Length;

        /// <summary>The contact point at the given index (0 to contactCount - 1).</summary>
        public ContactPoint GetContact(int index)
        {
            if (index < 0 || index >= _contacts.Length)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");
            }

            return _contacts[index];
        }
    }
}
