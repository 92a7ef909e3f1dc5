// Stand-in for the Unity engine: Transform (the hierarchy and local/world position, rotation and scale).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale of an object, and its place in the hierarchy.</summary>
    public sealed class Transform : Component
    {
        readonly List<Transform> _children = new List<Transform>();
        Transform _parent;
        Vector3 _localPosition = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        /// <summary>Position relative to the parent.</summary>
        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        /// <summary>Rotation relative to the parent.</summary>
        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        /// <summary>Scale relative to the parent.</summary>
        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        /// <summary>World-space position.</summary>
        public Vector3 position
        {
            get { return HasParent ? _parent.TransformPoint(_localPosition) : _localPosition; }
            set { _localPosition = HasParent ? _parent.InverseTransformPoint(value) : value; }
        }

        /// <summary>World-space rotation.</summary>
        public Quaternion rotation
        {
            get { return HasParent ? _parent.rotation * _localRotation : _localRotation; }
            set { _localRotation = HasParent ? Quaternion.Inverse(_parent.rotation) * value : value; }
        }

        /// <summary>World-space rotation as Euler angles in degrees.</summary>
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        /// <summary>
        /// World-space scale: the scale along each of this transform's own axes once every
        /// parent is applied (approximate when a rotated parent has a non-uniform scale).
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (!HasParent)
                {
                    return _localScale;
                }
                Quaternion world = rotation;
                return new Vector3(
                    Vector3.Dot(world * Vector3.right, TransformVector(Vector3.right)),
                    Vector3.Dot(world * Vector3.up, TransformVector(Vector3.up)),
                    Vector3.Dot(world * Vector3.forward, TransformVector(Vector3.forward)));
            }
        }

        /// <summary>The blue axis (local +Z) in world space.</summary>
        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>The red axis (local +X) in world space.</summary>
        public Vector3 right => rotation * Vector3.right;

        /// <summary>The green axis (local +Y) in world space.</summary>
        public Vector3 up => rotation * Vector3.up;

        /// <summary>The parent, or null for a root object.</summary>
        public Transform parent
        {
            get { return _parent; }
        }

        /// <summary>Number of direct children.</summary>
        public int childCount => _children.Count;

        /// <summary>Matrix from this transform's local space to world space.</summary>
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                return HasParent ? _parent.localToWorldMatrix * local : local;
            }
        }

        /// <summary>Matrix from world space to this transform's local space.</summary>
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                // Undoes this level's translation, then its rotation, then its scale.
                Matrix4x4 inverseLocal =
                    Matrix4x4.TRS(Vector3.zero, Quaternion.identity, InverseScale(_localScale))
                    * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(_localRotation), Vector3.one)
                    * Matrix4x4.TRS(-_localPosition, Quaternion.identity, Vector3.one);
                return HasParent ? inverseLocal * _parent.worldToLocalMatrix : inverseLocal;
            }
        }

        /// <summary>
        /// Sets the parent. With worldPositionStays the world pose is kept (the local values
        /// change); without it the local values are kept (the world pose changes).
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == null)
            {
                // A destroyed parent compares equal to null: it becomes a real null (no parent).
                parent = null;
            }
            if (ReferenceEquals(parent, _parent) || IsDestroyed)
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make '" + name + "' a child of its own descendant '" + parent.name + "'.", this);
                return;
            }

            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            AttachToParent(parent);

            if (worldPositionStays)
            {
                if (parent != null)
                {
                    _localPosition = parent.InverseTransformPoint(worldPosition);
                    _localRotation = Quaternion.Inverse(parent.rotation) * worldRotation;
                    Vector3 parentScale = parent.lossyScale;
                    _localScale = new Vector3(
                        SafeDivide(worldScale.x, parentScale.x),
                        SafeDivide(worldScale.y, parentScale.y),
                        SafeDivide(worldScale.z, parentScale.z));
                }
                else
                {
                    _localPosition = worldPosition;
                    _localRotation = worldRotation;
                    _localScale = worldScale;
                }
            }

            SceneRuntime.HierarchyActiveChanged(gameObject, wasActive);
        }

        /// <summary>The direct child with the name ("a/b" walks down one level per part), or null.</summary>
        public Transform Find(string n)
        {
            if (n == null)
            {
                throw new ArgumentNullException(nameof(n));
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>The direct child at the index.</summary>
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            }
            return _children[index];
        }

        /// <summary>True when this transform is the given one or lies anywhere below it.</summary>
        public bool IsChildOf(Transform parent)
        {
            if (ReferenceEquals(parent, null))
            {
                return false;
            }
            for (Transform current = this; !ReferenceEquals(current, null); current = current._parent)
            {
                if (ReferenceEquals(current, parent))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A point from local space to world space (scale, rotation and position applied).</summary>
        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = _localRotation * Vector3.Scale(_localScale, position) + _localPosition;
            return HasParent ? _parent.TransformPoint(inParent) : inParent;
        }

        /// <summary>A point from world space to local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = HasParent ? _parent.InverseTransformPoint(position) : position;
            Vector3 unrotated = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
            return Vector3.Scale(unrotated, InverseScale(_localScale));
        }

        /// <summary>A direction from world space to local space (rotation only).</summary>
        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        // Host side (not Unity API): the children in order.
        internal List<Transform> Children => _children;

        // Host side (not Unity API): moves this transform under the parent (or to the root)
        // without touching its local values or sending activation messages.
        internal void AttachToParent(Transform parent)
        {
            if (HasParent)
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
        }

        bool HasParent => !ReferenceEquals(_parent, null);

        // A vector from local space to world space with scale and rotation (no translation).
        Vector3 TransformVector(Vector3 vector)
        {
            Vector3 inParent = _localRotation * Vector3.Scale(_localScale, vector);
            return HasParent ? _parent.TransformVector(inParent) : inParent;
        }

        static Vector3 InverseScale(Vector3 scale)
        {
            return new Vector3(SafeDivide(1f, scale.x), SafeDivide(1f, scale.y), SafeDivide(1f, scale.z));
        }

        static float SafeDivide(float value, float divisor)
        {
            return divisor == 0f ? 0f : value / divisor;
        }
    }
}
