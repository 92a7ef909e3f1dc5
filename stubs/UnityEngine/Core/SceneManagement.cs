// Stand-in for the Unity engine: UnityEngine.SceneManagement (the one scene the host builds).
namespace UnityEngine.SceneManagement
{
    /// <summary>A scene; the stand-in has one, named by EngineHost.NewScene.</summary>
    public struct Scene
    {
        readonly string _name;

        internal Scene(string name)
        {
            _name = name;
        }

        /// <summary>The scene's name.</summary>
        public string name => _name;
    }

    /// <summary>Access to the loaded scenes.</summary>
    public static class SceneManager
    {
        /// <summary>The scene that new objects go into.</summary>
        public static Scene GetActiveScene()
        {
            return new Scene(SceneRuntime.SceneName);
        }
    }
}
