// Stand-in for the Unity engine: the live scene objects and their lifecycle (host side).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): the live GameObjects and components in creation order, the
    /// lifecycle rules (Awake/OnEnable/OnDisable/OnDestroy/Reset), AddComponent, Destroy and the
    /// object searches. EngineHost drives the frames on top of it.
    /// </summary>
    internal static class SceneRuntime
    {
        internal const string EditModeDestroyError = "Destroy may not be called from edit mode! Use DestroyImmediate instead.";

        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<Component> s_components = new List<Component>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static readonly HashSet<Object> s_pendingSet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static bool s_needsCompaction;

        /// <summary>True in Play mode.</summary>
        internal static bool IsPlaying { get; set; }

        /// <summary>The name of the scene (EngineHost.NewScene).</summary>
        internal static string SceneName { get; set; } = "Scene";

        /// <summary>Live GameObjects in creation order.</summary>
        internal static IReadOnlyList<GameObject> GameObjects
        {
            get
            {
                Compact();
                return s_gameObjects;
            }
        }

        /// <summary>Live scripts in creation order.</summary>
        internal static IReadOnlyList<MonoBehaviour> Behaviours
        {
            get
            {
                Compact();
                return s_behaviours;
            }
        }

        /// <summary>Whether the script's messages run now: always in Play mode, else only with [ExecuteAlways].</summary>
        internal static bool RunsNow(MonoBehaviour behaviour)
        {
            return IsPlaying || behaviour.Messages.ExecuteAlways;
        }

        internal static void RegisterGameObject(GameObject gameObject)
        {
            s_gameObjects.Add(gameObject);
        }

        /// <summary>Attaches a new component to its object and registers it; no messages.</summary>
        internal static void AttachComponent(GameObject owner, Component component)
        {
            component.BindGameObject(owner);
            owner.Components.Add(component);
            s_components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                s_behaviours.Add(behaviour);
            }
        }

        /// <summary>AddComponent with [RequireComponent], [DisallowMultipleComponent] and the add-time messages.</summary>
        internal static Component AddComponent(GameObject owner, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (owner.IsDestroyed)
            {
                throw new InvalidOperationException("AddComponent on a destroyed GameObject.");
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                throw new ArgumentException("AddComponent asked for '" + type.FullName + "', which is not a Component.", nameof(type));
            }
            if (type == typeof(Transform))
            {
                Debug.LogError("Can't add a Transform to '" + owner.name + "': a GameObject always has exactly one.", owner);
                return null;
            }
            if (type.IsAbstract)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to '" + owner.name + "' because the type is abstract.", owner);
                return null;
            }
            Type disallowing = DisallowingType(type);
            if (disallowing != null && owner.Components.Any(existing => !existing.IsDestroyed && disallowing.IsInstanceOfType(existing)))
            {
                Debug.LogError("Can't add component '" + type.Name + "' to '" + owner.name + "': it allows only one per GameObject and the object already has one.", owner);
                return null;
            }

            foreach (RequireComponent requirement in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each RequireComponent is read and added here; in Unity, a
                // RequireComponent that names a second or third type gets those components added
                // as well.
                Type required = requirement.m_Type0;
                if (required != null && owner.GetComponent(required) == null)
                {
                    AddComponent(owner, required);
                }
            }

            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(owner, component);
            component.HostOnAttached();

            if (component is MonoBehaviour behaviour)
            {
                Awaken(behaviour);
                if (!IsPlaying && !behaviour.IsDestroyed)
                {
                    // As the editor does when a component is added to an object.
                    MessageSet.Invoke(behaviour, behaviour.Messages.Reset);
                }
            }
            return component;
        }

        /// <summary>Awake (once), then OnEnable when enabled, if the object is active and the script runs now.</summary>
        internal static void Awaken(MonoBehaviour behaviour)
        {
            if (behaviour.IsDestroyed || !RunsNow(behaviour) || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!behaviour.Awoken)
            {
                behaviour.Awoken = true;
                MessageSet.Invoke(behaviour, behaviour.Messages.Awake);
                if (behaviour.IsDestroyed || !behaviour.gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (behaviour.enabled && !behaviour.EnableCalled)
            {
                behaviour.EnableCalled = true;
                MessageSet.Invoke(behaviour, behaviour.Messages.OnEnable);
            }
        }

        /// <summary>OnDisable when OnEnable was called.</summary>
        internal static void Disable(MonoBehaviour behaviour)
        {
            if (!behaviour.EnableCalled)
            {
                return;
            }
            behaviour.EnableCalled = false;
            MessageSet.Invoke(behaviour, behaviour.Messages.OnDisable);
        }

        /// <summary>Reacts to Behaviour.enabled changing on a script.</summary>
        internal static void EnabledChanged(MonoBehaviour behaviour)
        {
            if (behaviour.enabled)
            {
                Awaken(behaviour);
            }
            else
            {
                Disable(behaviour);
            }
        }

        /// <summary>
        /// Reacts to an object's activeInHierarchy possibly changing (SetActive, SetParent): the
        /// object and its descendants that follow it get Awake/OnEnable or OnDisable, and
        /// deactivated scripts lose their coroutines.
        /// </summary>
        internal static void HierarchyActiveChanged(GameObject root, bool wasActive)
        {
            bool isActive = root.activeInHierarchy;
            if (isActive != wasActive)
            {
                SetTreeActive(root, isActive, true);
            }
        }

        static void SetTreeActive(GameObject gameObject, bool active, bool isRoot)
        {
            if (gameObject.IsDestroyed || (!isRoot && !gameObject.activeSelf))
            {
                return;
            }
            foreach (Component component in gameObject.Components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (active)
                    {
                        Awaken(behaviour);
                    }
                    else
                    {
                        Disable(behaviour);
                        CoroutineScheduler.StopAll(behaviour);
                    }
                }
            }
            foreach (Transform child in gameObject.transform.Children.ToArray())
            {
                SetTreeActive(child.gameObject, active, false);
            }
        }

        /// <summary>Activation messages for a freshly built hierarchy (Instantiate).</summary>
        internal static void ActivateNewHierarchy(GameObject root)
        {
            if (root.activeInHierarchy)
            {
                SetTreeActive(root, true, true);
            }
        }

        /// <summary>A new ScriptableObject gets Awake and OnEnable.</summary>
        internal static void AwakenScriptableObject(ScriptableObject instance)
        {
            MessageSet.Invoke(instance, instance.Messages.Awake);
            if (!instance.IsDestroyed && !instance.EnableCalled)
            {
                instance.EnableCalled = true;
                MessageSet.Invoke(instance, instance.Messages.OnEnable);
            }
        }

        /// <summary>Object.Destroy: deferred to the end of the frame in Play mode, refused in edit mode.</summary>
        internal static void Destroy(Object target)
        {
            if (!IsPlaying)
            {
                Debug.LogError(EditModeDestroyError);
                return;
            }
            if (target == null)
            {
                return;
            }
            if (s_pendingSet.Add(target))
            {
                s_pendingDestroy.Add(target);
            }
        }

        /// <summary>Carries out the Destroy calls made so far (the end of a frame).</summary>
        internal static void ProcessPendingDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object[] batch = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                s_pendingSet.Clear();
                foreach (Object target in batch)
                {
                    DestroyImmediate(target);
                }
            }
        }

        /// <summary>Object.DestroyImmediate: at once, with OnDisable/OnDestroy.</summary>
        internal static void DestroyImmediate(Object target)
        {
            if (target == null)
            {
                return;
            }
            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    break;
                case Transform transform:
                    Debug.LogError("Can't destroy the Transform of '" + transform.name + "'; destroy the GameObject instead.", transform);
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                case ScriptableObject scriptableObject:
                    if (scriptableObject.EnableCalled)
                    {
                        scriptableObject.EnableCalled = false;
                        MessageSet.Invoke(scriptableObject, scriptableObject.Messages.OnDisable);
                    }
                    MessageSet.Invoke(scriptableObject, scriptableObject.Messages.OnDestroy);
                    scriptableObject.MarkDestroyed();
                    break;
                default:
                    target.MarkDestroyed();
                    break;
            }
        }

        static readonly HashSet<GameObject> s_beingDestroyed = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        static void DestroyGameObject(GameObject root)
        {
            if (!s_beingDestroyed.Add(root))
            {
                return;
            }
            try
            {
                var tree = new List<GameObject>();
                CollectTree(root, tree);
                foreach (GameObject gameObject in tree)
                {
                    s_beingDestroyed.Add(gameObject);
                }

                foreach (GameObject gameObject in tree)
                {
                    foreach (Component component in gameObject.Components.ToArray())
                    {
                        if (component is MonoBehaviour behaviour && !behaviour.IsDestroyed)
                        {
                            Disable(behaviour);
                            CoroutineScheduler.StopAll(behaviour);
                        }
                    }
                }
                foreach (GameObject gameObject in tree)
                {
                    foreach (Component component in gameObject.Components.ToArray())
                    {
                        if (component is MonoBehaviour behaviour && !behaviour.IsDestroyed && behaviour.Awoken)
                        {
                            MessageSet.Invoke(behaviour, behaviour.Messages.OnDestroy);
                        }
                    }
                }

                // Whatever the messages added below the root goes too.
                tree.Clear();
                CollectTree(root, tree);
                root.transform.AttachToParent(null);
                foreach (GameObject gameObject in tree)
                {
                    foreach (Component component in gameObject.Components.ToArray())
                    {
                        StopCoroutinesOf(component);
                        component.MarkDestroyed();
                    }
                    gameObject.Components.Clear();
                    gameObject.MarkDestroyed();
                }
                s_needsCompaction = true;
            }
            finally
            {
                s_beingDestroyed.Remove(root);
                s_beingDestroyed.RemoveWhere(gameObject => gameObject.IsDestroyed);
            }
        }

        static void StopCoroutinesOf(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                CoroutineScheduler.StopAll(behaviour);
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                Disable(behaviour);
                CoroutineScheduler.StopAll(behaviour);
                if (behaviour.Awoken && !behaviour.IsDestroyed)
                {
                    MessageSet.Invoke(behaviour, behaviour.Messages.OnDestroy);
                }
            }
            if (component.IsDestroyed)
            {
                return;
            }
            component.gameObject.Components.Remove(component);
            component.MarkDestroyed();
            s_needsCompaction = true;
        }

        // The type in the hierarchy that carries [DisallowMultipleComponent], or null.
        static Type DisallowingType(Type type)
        {
            for (Type current = type; current != null && current != typeof(Component); current = current.BaseType)
            {
                if (current.IsDefined(typeof(DisallowMultipleComponent), false))
                {
                    return current;
                }
            }
            return null;
        }

        static void CollectTree(GameObject gameObject, List<GameObject> tree)
        {
            tree.Add(gameObject);
            foreach (Transform child in gameObject.transform.Children)
            {
                CollectTree(child.gameObject, tree);
            }
        }

        /// <summary>Destroys every live GameObject at once (roots first, in creation order).</summary>
        internal static void DestroyAllGameObjects()
        {
            while (true)
            {
                GameObject root = GameObjects.FirstOrDefault(gameObject => !gameObject.IsDestroyed && ReferenceEquals(gameObject.transform.parent, null));
                if (root == null)
                {
                    break;
                }
                DestroyGameObject(root);
            }
            s_pendingDestroy.Clear();
            s_pendingSet.Clear();
            Compact();
        }

        /// <summary>The scene objects of the type (GameObjects or components), active ones unless asked.</summary>
        internal static T[] FindObjects<T>(bool includeInactive, bool sortByInstanceId) where T : Object
        {
            Compact();
            var found = new List<T>();
            if (typeof(T).IsAssignableFrom(typeof(GameObject)))
            {
                foreach (GameObject gameObject in s_gameObjects)
                {
                    if (gameObject is T match && (includeInactive || gameObject.activeInHierarchy))
                    {
                        found.Add(match);
                    }
                }
            }
            if (typeof(T) != typeof(GameObject))
            {
                foreach (Component component in s_components)
                {
                    if (component is T match && !component.IsDestroyed && (includeInactive || component.gameObject.activeInHierarchy))
                    {
                        found.Add(match);
                    }
                }
            }
            if (sortByInstanceId)
            {
                found.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            }
            return found.ToArray();
        }

        static void Compact()
        {
            if (!s_needsCompaction)
            {
                return;
            }
            s_needsCompaction = false;
            s_gameObjects.RemoveAll(gameObject => gameObject.IsDestroyed);
            s_components.RemoveAll(component => component.IsDestroyed);
            s_behaviours.RemoveAll(behaviour => behaviour.IsDestroyed);
        }
    }
}
