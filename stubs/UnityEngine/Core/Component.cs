// Stand-in for the Unity engine: Component (something attached to a GameObject).
namespace UnityEngine
{
    /// <summary>Base class of everything attached to a GameObject.</summary>
    public class Component : Object
    {
        GameObject _gameObject;

        /// <summary>The object this component is attached to.</summary>
        public GameObject gameObject => _gameObject;

        /// <summary>The Transform of the object this component is attached to.</summary>
        public Transform transform => _gameObject.transform;

        /// <summary>The first component of the type on the same object, or null.</summary>
        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        /// <summary>Finds the first component of the type on the same object.</summary>
        public bool TryGetComponent<T>(out T component)
        {
            return _gameObject.TryGetComponent(out component);
        }

        /// <summary>The first component of the type on the object or an active child (depth first).</summary>
        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>();
        }

        /// <summary>The first component of the type on the object or a child (depth first).</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        /// <summary>The components of the type on the object and its active children (depth first).</summary>
        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>();
        }

        /// <summary>The components of the type on the object and its children, inactive ones when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>The first component of the type on the object or a parent (active objects only).</summary>
        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

        // Host side (not Unity API): a component's name is its GameObject's name.
        internal override string GetObjectName()
        {
            return !ReferenceEquals(_gameObject, null) ? _gameObject.name : base.GetObjectName();
        }

        // Host side (not Unity API): a component's name is its GameObject's name.
        internal override void SetObjectName(string value)
        {
            if (!ReferenceEquals(_gameObject, null))
            {
                _gameObject.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }

        // Host side (not Unity API): ties the component to its object (AddComponent, Instantiate).
        internal void BindGameObject(GameObject owner)
        {
            _gameObject = owner;
        }

        // Host side (not Unity API): called once right after the component is attached to its
        // object (by AddComponent, or by Instantiate after the clone's serialized fields are
        // copied), before any Awake/Reset. Parts override it to set themselves up.
        internal virtual void HostOnAttached()
        {
        }
    }
}
