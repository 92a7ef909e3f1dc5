// Stand-in for the Unity engine: how script messages are found and called (host side).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): the messages a script type declares, found by name on the type
    /// and its base types (private, protected and virtual ones included; the most-derived
    /// declaration wins, so an override is called once), cached per type.
    /// </summary>
    internal sealed class MessageSet
    {
        const BindingFlags DeclaredInstanceMethods =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, MessageSet> s_byType = new Dictionary<Type, MessageSet>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_receivers = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly object s_lock = new object();

        MessageSet(Type type)
        {
            Awake = Find(type, "Awake");
            OnEnable = Find(type, "OnEnable");
            Start = Find(type, "Start");
            Update = Find(type, "Update");
            LateUpdate = Find(type, "LateUpdate");
            OnRenderObject = Find(type, "OnRenderObject");
            OnGUI = Find(type, "OnGUI");
            OnDisable = Find(type, "OnDisable");
            OnDestroy = Find(type, "OnDestroy");
            OnApplicationQuit = Find(type, "OnApplicationQuit");
            OnValidate = Find(type, "OnValidate");
            Reset = Find(type, "Reset");
            ExecuteAlways = type.IsDefined(typeof(ExecuteAlways), false);
        }

        internal MethodInfo Awake { get; }
        internal MethodInfo OnEnable { get; }
        internal MethodInfo Start { get; }
        internal MethodInfo Update { get; }
        internal MethodInfo LateUpdate { get; }
        internal MethodInfo OnRenderObject { get; }
        internal MethodInfo OnGUI { get; }
        internal MethodInfo OnDisable { get; }
        internal MethodInfo OnDestroy { get; }
        internal MethodInfo OnApplicationQuit { get; }
        internal MethodInfo OnValidate { get; }
        internal MethodInfo Reset { get; }

        /// <summary>The type is marked [ExecuteAlways]: its messages run in edit mode too.</summary>
        internal bool ExecuteAlways { get; }

        internal static MessageSet ForType(Type type)
        {
            lock (s_lock)
            {
                if (!s_byType.TryGetValue(type, out MessageSet set))
                {
                    set = new MessageSet(type);
                    s_byType.Add(type, set);
                }
                return set;
            }
        }

        /// <summary>
        /// The method SendMessage calls on a script of the type: the most-derived one with the
        /// name that takes no parameter or one parameter the value fits; null when there is none.
        /// </summary>
        internal static MethodInfo FindReceiver(Type type, string methodName, object value)
        {
            MethodInfo[] candidates;
            lock (s_lock)
            {
                if (!s_receivers.TryGetValue((type, methodName), out candidates))
                {
                    var found = new List<MethodInfo>();
                    for (Type current = type; current != null && !IsEngineBase(current); current = current.BaseType)
                    {
                        foreach (MethodInfo method in current.GetMethods(DeclaredInstanceMethods))
                        {
                            if (method.Name == methodName && !method.IsGenericMethodDefinition && method.GetParameters().Length <= 1)
                            {
                                found.Add(method);
                            }
                        }
                    }
                    candidates = found.ToArray();
                    s_receivers.Add((type, methodName), candidates);
                }
            }
            foreach (MethodInfo method in candidates)
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == 0)
                {
                    return method;
                }
                Type parameterType = parameters[0].ParameterType;
                bool fits = value == null ? !parameterType.IsValueType : parameterType.IsInstanceOfType(value);
                if (fits)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls a message. An exception thrown by the script is logged (LogType.Exception) and
        /// the caller goes on, as the engine does. A message that returns an IEnumerator (such as
        /// "IEnumerator Start()") is started as a coroutine.
        /// </summary>
        internal static void Invoke(Object target, MethodInfo method, object[] arguments = null)
        {
            if (method == null)
            {
                return;
            }
            object result;
            try
            {
                result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
            catch (Exception exception)
            {
                Debug.LogScriptException(exception);
                return;
            }
            if (result is IEnumerator routine && target is MonoBehaviour behaviour)
            {
                behaviour.StartCoroutine(routine);
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            for (Type current = type; current != null && !IsEngineBase(current); current = current.BaseType)
            {
                foreach (MethodInfo method in current.GetMethods(DeclaredInstanceMethods))
                {
                    if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length == 0)
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        // The stand-in's own base classes declare no messages; the search stops there.
        static bool IsEngineBase(Type type)
        {
            return type == typeof(MonoBehaviour) || type == typeof(ScriptableObject) || type == typeof(Object);
        }
    }
}
