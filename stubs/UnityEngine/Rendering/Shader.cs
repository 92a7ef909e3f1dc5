// Stand-in for the Unity engine: Shader (property ids, loading from .shader files, global values).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// A render shader: its name and the property names its Properties block declares, plus the
    /// global shader values.
    /// </summary>
    public sealed class Shader : Object
    {
        private const string BuiltInColoredName = "Hidden/Internal-Colored";

        private static readonly object RegistryLock = new object();
        private static readonly Dictionary<string, int> IdsByName = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly List<string> NamesById = new List<string>();
        private static readonly Dictionary<string, Shader> LoadedByPath = new Dictionary<string, Shader>(StringComparer.Ordinal);
        private static Shader _builtInColored;

        private static readonly Dictionary<int, float> GlobalFloats = new Dictionary<int, float>();
        private static readonly Dictionary<int, Vector4> GlobalVectors = new Dictionary<int, Vector4>();

        private readonly HashSet<int> _propertyIds = new HashSet<int>();

        private Shader(string shaderName, IEnumerable<string> propertyNames)
        {
            name = shaderName;
            foreach (string propertyName in propertyNames)
            {
                _propertyIds.Add(PropertyToID(propertyName));
            }
        }

        /// <summary>Gets the unique id of a shader property name (the same name always gives the same id).</summary>
        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            lock (RegistryLock)
            {
                if (!IdsByName.TryGetValue(name, out int id))
                {
                    id = NamesById.Count;
                    NamesById.Add(name);
                    IdsByName.Add(name, id);
                }
                return id;
            }
        }

        // Host side (not Unity API): maps a property id back to its name (the GPU stand-in uses it).
        internal static string PropertyName(int id)
        {
            lock (RegistryLock)
            {
                return id >= 0 && id < NamesById.Count ? NamesById[id] : null;
            }
        }

        /// <summary>Finds a shader by the name its file declares; null when there is none.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (name == BuiltInColoredName)
            {
                if (_builtInColored == null)
                {
                    // The built-in shader used for GL line drawing.
                    _builtInColored = new Shader(
                        BuiltInColoredName,
                        new[] { "_Color", "_SrcBlend", "_DstBlend", "_ZWrite", "_ZTest", "_Cull", "_ZBias" });
                    _builtInColored.hideFlags = HideFlags.HideAndDontSave;
                }
                return _builtInColored;
            }

            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(folder))
            {
                return null;
            }

            string[] files = Directory.GetFiles(folder, "*.shader", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                Shader shader = LoadFromFile(file);
                if (shader != null && shader.name == name)
                {
                    return shader;
                }
            }
            return null;
        }

        // Host side (not Unity API): loads (once per path) a .shader file: its name and declared properties.
        internal static Shader LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            string fullPath = Path.GetFullPath(path);
            lock (RegistryLock)
            {
                if (LoadedByPath.TryGetValue(fullPath, out Shader cached) && cached != null)
                {
                    return cached;
                }
            }

            string source = StripComments(File.ReadAllText(fullPath));
            Match nameMatch = Regex.Match(source, "^\\s*Shader\\s+\"([^\"]*)\"", RegexOptions.Multiline);
            if (!nameMatch.Success)
            {
                Debug.LogError("Shader file has no Shader \"Name\" declaration: " + fullPath);
                return null;
            }

            var shader = new Shader(nameMatch.Groups[1].Value, ReadPropertyNames(source, nameMatch.Index + nameMatch.Length));
            lock (RegistryLock)
            {
                LoadedByPath[fullPath] = shader;
            }
            return shader;
        }

        // Host side (not Unity API): whether this shader declares the property (Material.HasProperty asks this).
        internal bool DeclaresProperty(int nameID)
        {
            return _propertyIds.Contains(nameID);
        }

        /// <summary>Sets a global float property for all shaders.</summary>
        public static void SetGlobalFloat(int nameID, float value) { GlobalFloats[nameID] = value; }

        /// <summary>Sets a global color property for all shaders.</summary>
        public static void SetGlobalColor(int nameID, Color value)
        {
            GlobalVectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        }

        /// <summary>Sets a global vector property for all shaders.</summary>
        public static void SetGlobalVector(int nameID, Vector4 value)
        {
            GlobalVectors[nameID] = value;
        }

        /// <summary>Gets a global float property (0 when never set).</summary>
        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }

        /// <summary>Gets a global float property (0 when never set).</summary>
        public static float GetGlobalFloat(int nameID) { return GlobalFloats.TryGetValue(nameID, out float value) ? value : 0f; }

        /// <summary>Gets a global vector property (zero when never set).</summary>
        public static Vector4 GetGlobalVector(string name) { return GetGlobalVector(PropertyToID(name)); }

        /// <summary>Gets a global vector property (zero when never set).</summary>
        public static Vector4 GetGlobalVector(int nameID) { return GlobalVectors.TryGetValue(nameID, out Vector4 value) ? value : new Vector4(0f, 0f, 0f, 0f); }

        private static IEnumerable<string> ReadPropertyNames(string source, int searchFrom)
        {
            var names = new List<string>();
            Match block = Regex.Match(source.Substring(searchFrom), "\\bProperties\\s*\\{");
            if (!block.Success)
            {
                return names;
            }

            int start = searchFrom + block.Index + block.Length;
            int depth = 1;
            int end = start;
            while (end < source.Length && depth > 0)
            {
                if (source[end] == '{')
                {
                    depth++;
                }
                else if (source[end] == '}')
                {
                    depth--;
                }
                end++;
            }

            // Each declaration reads: [Attributes] _Name ("Display name", Type) = default.
            string body = source.Substring(start, Math.Max(0, end - start - 1));
            foreach (string rawLine in body.Split('\n'))
            {
                string line = Regex.Replace(rawLine, "\\[[^\\]]*\\]", " ");
                Match declaration = Regex.Match(line, "^\\s*([A-Za-z_][A-Za-z0-9_]*)\\s*\\(");
                if (declaration.Success)
                {
                    names.Add(declaration.Groups[1].Value);
                }
            }
            return names;
        }

        private static string StripComments(string source)
        {
            var builder = new StringBuilder(source.Length);
            int i = 0;
            bool inString = false;
            while (i < source.Length)
            {
                char c = source[i];
                if (inString)
                {
                    builder.Append(c);
                    if (c == '"')
                    {
                        inString = false;
                    }
                    i++;
                }
                else if (c == '"')
                {
                    inString = true;
                    builder.Append(c);
                    i++;
                }
                else if (c == '/' && i + 1 < source.Length && source[i + 1] == '/')
                {
                    while (i < source.Length && source[i] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == '/' && i + 1 < source.Length && source[i + 1] == '*')
                {
                    int close = source.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    int stop = close < 0 ? source.Length : close + 2;
                    for (int j = i; j < stop; j++)
                    {
                        // Keep line breaks so the line-based property scan still works.
                        if (source[j] == '\n')
                        {
                            builder.Append('\n');
                        }
                    }
                    i = stop;
                }
                else
                {
                    builder.Append(c);
                    i++;
                }
            }
            return builder.ToString();
        }
    }
}
