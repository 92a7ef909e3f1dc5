// Stand-in for the Unity engine: GameObject (components, activation, layer, tag, messages).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>An object in the scene: a Transform plus the components added to it.</summary>
    public sealed class GameObject : Object
    {
        const string DefaultTag = "Untagged";

        readonly List<Component> _components = new List<Component>();
        readonly Transform _transform;
        bool _activeSelf = true;
        int _layer;
        string _tag = DefaultTag;

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform();
            SceneRuntime.RegisterGameObject(this);
            SceneRuntime.AttachComponent(this, _transform);
        }

        public GameObject(string name, params Type[] components)
            : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>The object's Transform.</summary>
        public Transform transform => _transform;

        /// <summary>The physics/render layer, 0 to 31.</summary>
        public int layer
        {
            get { return _layer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                _layer = value;
            }
        }

        /// <summary>The object's tag ("MainCamera", "Player", ...).</summary>
        public string tag
        {
            get { return _tag; }
            set { _tag = string.IsNullOrEmpty(value) ? DefaultTag : value; }
        }

        /// <summary>The scene the object is in.</summary>
        public Scene scene => SceneManager.GetActiveScene();

        /// <summary>The object's own active flag.</summary>
        public bool activeSelf => _activeSelf;

        /// <summary>Active itself and all its parents are active.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf)
                {
                    return false;
                }
                Transform parent = _transform.parent;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Activates or deactivates the object (OnEnable/OnDisable follow).</summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value || IsDestroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            SceneRuntime.HierarchyActiveChanged(this, wasActive);
        }

        /// <summary>Whether the object has the tag.</summary>
        public bool CompareTag(string tag)
        {
            return _tag == tag;
        }

        /// <summary>Adds a component of the type (with its required components first).</summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)SceneRuntime.AddComponent(this, typeof(T));
        }

        /// <summary>Adds a component of the type (with its required components first).</summary>
        public Component AddComponent(Type componentType)
        {
            return SceneRuntime.AddComponent(this, componentType);
        }

        /// <summary>The first component of the type on this object, or null.</summary>
        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T match && !component.IsDestroyed)
                {
                    return match;
                }
            }
            return default;
        }

        /// <summary>The first component of the type on this object, or null.</summary>
        public Component GetComponent(Type type)
        {
            foreach (Component component in _components)
            {
                if (type.IsInstanceOfType(component) && !component.IsDestroyed)
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>Finds the first component of the type on this object.</summary>
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>The first component of the type on this object or an active child (depth first).</summary>
        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        /// <summary>The first component of the type on this object or a child (depth first).</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        /// <summary>The components of the type on this object and its active children (depth first).</summary>
        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        /// <summary>The components of the type on this object and its children, inactive ones when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found, false);
            return found.ToArray();
        }

        /// <summary>The first component of the type on this object or a parent (active objects only).</summary>
        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        /// <summary>The first component of the type on this object or a parent.</summary>
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform current = _transform; !ReferenceEquals(current, null); current = current.parent)
            {
                GameObject owner = current.gameObject;
                if (!includeInactive && !owner.activeInHierarchy)
                {
                    continue;
                }
                T match = owner.GetComponent<T>();
                if (match != null)
                {
                    return match;
                }
            }
            return default;
        }

        /// <summary>
        /// Calls the named method (private ones too) on every MonoBehaviour of this object, with
        /// the value when the method takes one parameter. Nothing is sent to an inactive object.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component component in _components.ToArray())
                {
                    if (!(component is MonoBehaviour behaviour) || behaviour.IsDestroyed)
                    {
                        continue;
                    }
                    MethodInfo method = MessageSet.FindReceiver(behaviour.GetType(), methodName, value);
                    if (method == null)
                    {
                        continue;
                    }
                    received = true;
                    object[] arguments = method.GetParameters().Length == 0 ? null : new[] { value };
                    MessageSet.Invoke(behaviour, method, arguments);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
            }
        }

        // Host side (not Unity API): the components in the order they were added (Transform first).
        internal List<Component> Components => _components;

        // Host side (not Unity API): sets the active flag without any messages (Instantiate builds
        // the clone first and activates it afterwards).
        internal void SetActiveSelfQuietly(bool value)
        {
            _activeSelf = value;
        }

        static void CollectInChildren<T>(GameObject gameObject, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in gameObject._components)
            {
                if (component is T match && !component.IsDestroyed)
                {
                    found.Add(match);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            Transform transform = gameObject._transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                CollectInChildren(transform.GetChild(i).gameObject, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
            }
        }
    }
}
