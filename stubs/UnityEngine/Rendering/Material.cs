// Stand-in for the Unity engine: Material (a property store on a shader).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader plus the values set on it. Nothing is drawn; the values are kept so they can be
    /// read back, and HasProperty answers from the properties the shader declares.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, ComputeBuffer> _buffers = new Dictionary<int, ComputeBuffer>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        /// <summary>Creates a material that uses the given shader.</summary>
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>Creates a copy of another material: shader, values, keywords and name.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
            foreach (KeyValuePair<int, float> pair in source._floats) _floats[pair.Key] = pair.Value;
            foreach (KeyValuePair<int, Color> pair in source._colors) _colors[pair.Key] = pair.Value;
            foreach (KeyValuePair<int, Vector4> pair in source._vectors) _vectors[pair.Key] = pair.Value;
            foreach (KeyValuePair<int, Texture> pair in source._textures) _textures[pair.Key] = pair.Value;
            foreach (KeyValuePair<int, ComputeBuffer> pair in source._buffers) _buffers[pair.Key] = pair.Value;
            _keywords.UnionWith(source._keywords);
        }

        /// <summary>The shader this material uses.</summary>
        public Shader shader { get; set; }

        /// <summary>Whether GPU instancing is enabled.</summary>
        public bool enableInstancing { get; set; }

        /// <summary>Whether the shader declares the property.</summary>
        public bool HasProperty(int nameID)
        {
            Shader current = shader;
            return current != null && current.DeclaresProperty(nameID);
        }

        /// <summary>Sets a float value.</summary>
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }

        /// <summary>Sets a float value.</summary>
        public void SetFloat(int nameID, float value) { _floats[nameID] = value; }

        /// <summary>Sets an integer value (kept as a float, as Unity does).</summary>
        public void SetInt(string name, int value) { SetFloat(Shader.PropertyToID(name), value); }

        /// <summary>Sets a color value (colors and vectors share their storage).</summary>
        public void SetColor(int nameID, Color value)
        {
            _colors[nameID] = value;
            _vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        }

        /// <summary>Sets a vector value (colors and vectors share their storage).</summary>
        public void SetVector(int nameID, Vector4 value)
        {
            _vectors[nameID] = value;
            _colors[nameID] = new Color(value.x, value.y, value.z, value.w);
        }

        /// <summary>Sets a texture.</summary>
        public void SetTexture(int nameID, Texture value) { _textures[nameID] = value; }

        /// <summary>Sets a compute buffer.</summary>
        public void SetBuffer(int nameID, ComputeBuffer value) { _buffers[nameID] = value; }

        /// <summary>Gets a float value (0 when never set).</summary>
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        /// <summary>Gets a float value (0 when never set).</summary>
        public float GetFloat(int nameID) { return _floats.TryGetValue(nameID, out float value) ? value : 0f; }

        /// <summary>Gets a color value (clear black when never set).</summary>
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        /// <summary>Gets a color value (clear black when never set).</summary>
        public Color GetColor(int nameID) { return _colors.TryGetValue(nameID, out Color value) ? value : new Color(0f, 0f, 0f, 0f); }

        /// <summary>Gets a vector value (zero when never set).</summary>
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }

        /// <summary>Gets a vector value (zero when never set).</summary>
        public Vector4 GetVector(int nameID) { return _vectors.TryGetValue(nameID, out Vector4 value) ? value : new Vector4(0f, 0f, 0f, 0f); }

        /// <summary>Gets a texture (null when never set).</summary>
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

        /// <summary>Gets a texture (null when never set).</summary>
        public Texture GetTexture(int nameID) { return _textures.TryGetValue(nameID, out Texture value) ? value : null; }

        // Host side (not Unity API): reads back a buffer set with SetBuffer (null when never set).
        public ComputeBuffer GetBuffer(string name) { return GetBuffer(Shader.PropertyToID(name)); }

        // Host side (not Unity API): reads back a buffer set with SetBuffer (null when never set).
        public ComputeBuffer GetBuffer(int nameID) { return _buffers.TryGetValue(nameID, out ComputeBuffer value) ? value : null; }

        /// <summary>Enables a local shader keyword.</summary>
        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }

        /// <summary>Disables a local shader keyword.</summary>
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }

        /// <summary>Whether a local shader keyword is enabled.</summary>
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

        /// <summary>Activates a pass for immediate drawing; always succeeds here.</summary>
        public bool SetPass(int pass) { return true; }
    }
}
