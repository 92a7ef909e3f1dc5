// Stand-in for the Unity engine: EngineHost, the driver that does the editor's and the player loop's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): what the editor and the player loop do. Build a scene in edit
    /// mode, enter Play mode, step frames, report Inspector edits and quit.
    /// </summary>
    public static class EngineHost
    {
        static readonly Dictionary<Assembly, (MethodInfo Method, RuntimeInitializeLoadType LoadType)[]> s_initializers =
            new Dictionary<Assembly, (MethodInfo, RuntimeInitializeLoadType)[]>();

        /// <summary>What Application.platform answers (RuntimePlatform.LinuxEditor unless set).</summary>
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxEditor;

        /// <summary>
        /// Raised once per frame in Play mode, after the Start calls and before Update (the physics
        /// stand-in moves rigidbodies and reports trigger contacts here).
        /// </summary>
        internal static event Action PhysicsStep;

        /// <summary>
        /// Starts an empty scene with the given name: every live GameObject is destroyed at once
        /// (OnDisable/OnDestroy called), Time goes back to zero, edit mode, editor platform.
        /// </summary>
        public static void NewScene(string name = "Scene")
        {
            SceneRuntime.DestroyAllGameObjects();
            CoroutineScheduler.Clear();
            Time.ResetClock();
            SceneRuntime.IsPlaying = false;
            Platform = RuntimePlatform.LinuxEditor;
            SceneRuntime.SceneName = name ?? "Scene";
        }

        /// <summary>
        /// Enters Play mode as the editor does: scripts awake in edit mode get OnDisable and every
        /// script's lifecycle starts over (objects and fields stay); Time goes back to zero;
        /// [RuntimeInitializeOnLoadMethod] methods run (SubsystemRegistration, then
        /// BeforeSceneLoad); Awake and OnEnable run on every active script in creation order; then
        /// the AfterSceneLoad methods run. Start follows in the first frame.
        /// </summary>
        public static void EnterPlayMode()
        {
            if (SceneRuntime.IsPlaying)
            {
                throw new InvalidOperationException("EnterPlayMode: already in Play mode.");
            }
            MonoBehaviour[] behaviours = SceneRuntime.Behaviours.ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.IsDestroyed)
                {
                    SceneRuntime.Disable(behaviour);
                }
            }
            CoroutineScheduler.Clear();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.Awoken = false;
                behaviour.EnableCalled = false;
                behaviour.Started = false;
            }

            SceneRuntime.IsPlaying = true;
            Time.ResetClock();

            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            foreach (MonoBehaviour behaviour in SceneRuntime.Behaviours.ToArray())
            {
                SceneRuntime.Awaken(behaviour);
            }
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>
        /// Runs frames. Each frame: Time advances; Start for scripts not started yet; PhysicsStep
        /// (Play mode); Update; coroutines resume; LateUpdate; OnRenderObject; OnGUI; then the
        /// Destroy calls of the frame are carried out. In edit mode only [ExecuteAlways] scripts
        /// get messages.
        /// </summary>
        public static void Step(int frames = 1, float deltaTime = 1f / 60f)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                Time.BeginFrame(deltaTime);

                foreach (MonoBehaviour behaviour in SceneRuntime.Behaviours.ToArray())
                {
                    if (!behaviour.IsDestroyed && behaviour.EnableCalled && !behaviour.Started && SceneRuntime.RunsNow(behaviour))
                    {
                        behaviour.Started = true;
                        MessageSet.Invoke(behaviour, behaviour.Messages.Start);
                    }
                }

                if (SceneRuntime.IsPlaying)
                {
                    PhysicsStep?.Invoke();
                }

                RunMessage(messages => messages.Update);
                CoroutineScheduler.ResumeAll();
                RunMessage(messages => messages.LateUpdate);
                RunMessage(messages => messages.OnRenderObject);
                RunMessage(messages => messages.OnGUI);

                SceneRuntime.ProcessPendingDestroys();
            }
        }

        /// <summary>
        /// Quits as the application does: OnApplicationQuit on every script, then every object is
        /// destroyed (OnDisable/OnDestroy), the scene is left empty and Play mode ends.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in SceneRuntime.Behaviours.ToArray())
            {
                if (!behaviour.IsDestroyed && behaviour.Awoken)
                {
                    MessageSet.Invoke(behaviour, behaviour.Messages.OnApplicationQuit);
                }
            }
            SceneRuntime.DestroyAllGameObjects();
            CoroutineScheduler.Clear();
            SceneRuntime.IsPlaying = false;
        }

        /// <summary>
        /// Reports that a field of the target was edited in the Inspector: OnValidate is called on
        /// it (a script or ScriptableObject; for a GameObject, on each of its scripts).
        /// </summary>
        public static void InspectorChanged(Object target)
        {
            switch (target)
            {
                case MonoBehaviour behaviour when !behaviour.IsDestroyed:
                    MessageSet.Invoke(behaviour, behaviour.Messages.OnValidate);
                    break;
                case ScriptableObject scriptableObject when !scriptableObject.IsDestroyed:
                    MessageSet.Invoke(scriptableObject, scriptableObject.Messages.OnValidate);
                    break;
                case GameObject gameObject when !gameObject.IsDestroyed:
                    foreach (Component component in gameObject.Components.ToArray())
                    {
                        if (component is MonoBehaviour script && !script.IsDestroyed)
                        {
                            MessageSet.Invoke(script, script.Messages.OnValidate);
                        }
                    }
                    break;
            }
        }

        // One per-frame message on every script that is enabled, started and runs now.
        static void RunMessage(Func<MessageSet, MethodInfo> select)
        {
            foreach (MonoBehaviour behaviour in SceneRuntime.Behaviours.ToArray())
            {
                MethodInfo method = select(behaviour.Messages);
                if (method != null && !behaviour.IsDestroyed && behaviour.EnableCalled && behaviour.Started && SceneRuntime.RunsNow(behaviour))
                {
                    MessageSet.Invoke(behaviour, method);
                }
            }
        }

        static void RunInitializers(RuntimeInitializeLoadType loadType)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach ((MethodInfo method, RuntimeInitializeLoadType methodLoadType) in InitializersOf(assembly))
                {
                    if (methodLoadType != loadType)
                    {
                        continue;
                    }
                    try
                    {
                        method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogScriptException(exception);
                    }
                }
            }
        }

        // The [RuntimeInitializeOnLoadMethod] methods of an assembly that uses the engine, cached.
        static (MethodInfo, RuntimeInitializeLoadType)[] InitializersOf(Assembly assembly)
        {
            if (s_initializers.TryGetValue(assembly, out var cached))
            {
                return cached;
            }
            var found = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            Assembly engine = typeof(Object).Assembly;
            bool usesEngine = assembly == engine
                || assembly.GetReferencedAssemblies().Any(reference => reference.Name == engine.GetName().Name);
            if (usesEngine && !assembly.IsDynamic)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    types = exception.Types.Where(type => type != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (type.ContainsGenericParameters)
                    {
                        continue;
                    }
                    MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    foreach (MethodInfo method in methods)
                    {
                        var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute != null && method.GetParameters().Length == 0 && !method.ContainsGenericParameters)
                        {
                            found.Add((method, attribute.loadType));
                        }
                    }
                }
            }
            var result = found.ToArray();
            s_initializers[assembly] = result;
            return result;
        }
    }
}
