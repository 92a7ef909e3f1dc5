// Stand-in for the Unity engine: ScriptableObject (a data object that lives outside the scene).
using System;

namespace UnityEngine
{
    /// <summary>Base class of data objects that are not attached to a GameObject.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>Creates an instance of the type (its Awake and OnEnable run).</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>Creates an instance of the type (its Awake and OnEnable run).</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type.Name + " couldn't be created because it is not a non-abstract ScriptableObject type.");
                return null;
            }
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            SceneRuntime.AwakenScriptableObject(instance);
            return instance;
        }

        // Host side (not Unity API): the messages this type declares.
        internal MessageSet Messages => _messages ?? (_messages = MessageSet.ForType(GetType()));

        // Host side (not Unity API): OnEnable has been called and OnDisable not since.
        internal bool EnableCalled { get; set; }

        MessageSet _messages;
    }
}
