// Stand-in for the Unity engine: Resources.Load (assets from the Resources folder of the build output).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Loads the project's shader assets: a ComputeShader from <c>Resources/&lt;path&gt;.compute</c>,
    /// a Shader from <c>Resources/&lt;path&gt;.shader</c>, under the application's base directory.
    /// </summary>
    public static class Resources
    {
        // As in Unity, loading the same asset again gives the same object (until it is destroyed).
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        /// <summary>The asset at <paramref name="path"/> (no extension), or null when there is none of type T.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (typeof(T).IsAssignableFrom(typeof(ComputeShader)) && LoadFile(path, ".compute", ComputeShader.LoadFromFile) is T compute)
                return compute;
            if (typeof(T).IsAssignableFrom(typeof(Shader)) && LoadFile(path, ".shader", Shader.LoadFromFile) is T shader)
                return shader;
            return null;
        }

        private static Object LoadFile(string path, string extension, Func<string, Object> load)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
            if (Loaded.TryGetValue(file, out Object asset) && asset != null)
                return asset;
            if (!File.Exists(file))
                return null;
            asset = load(file);
            Loaded[file] = asset;
            return asset;
        }
    }
}
