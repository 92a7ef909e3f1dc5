// Stand-in for the Unity engine: ComputeShader (kernels read from a .compute file, run by CPU ports).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// A compute shader asset. Its kernels are the file's <c>#pragma kernel</c> lines in order; the
    /// Set* calls store buffers per kernel and values per name; Dispatch runs the kernel's CPU port
    /// (a ComputeKernelPort) for every thread of the dispatched groups.
    /// </summary>
    public sealed class ComputeShader : Object
    {
        private static readonly Lazy<Dictionary<(string, string), Type>> Ports =
            new Lazy<Dictionary<(string, string), Type>>(FindPorts);

        private readonly string _fileName;
        private readonly string[] _kernelNames;
        private readonly int[][] _groupSizes;
        private readonly Dictionary<string, ComputeBuffer>[] _buffers;
        private readonly ComputeKernelPort[] _ports;
        // Each value has a 64-byte slot, as in a constant buffer: SetInt/SetFloat write its first 4
        // bytes, SetVector 16, SetMatrix 64; the getters read the same bytes back.
        private readonly Dictionary<string, uint[]> _values = new Dictionary<string, uint[]>();

        private ComputeShader(string fileName, string source)
        {
            _fileName = fileName;
            name = fileName;
            string code = Regex.Replace(source, @"/\*.*?\*/|//[^\n]*", " ", RegexOptions.Singleline);
            _kernelNames = Regex.Matches(code, @"^[ \t]*#[ \t]*pragma[ \t]+kernel[ \t]+(\w+)", RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value)
                .ToArray();

            // [numthreads(x, y, z)] takes literals, #define'd or static const integers.
            var constants = new Dictionary<string, int>();
            foreach (Match m in Regex.Matches(code, @"#[ \t]*define[ \t]+(\w+)[ \t]+\(?[ \t]*(\d+)[ \t]*\)?[ \t]*$", RegexOptions.Multiline))
                constants[m.Groups[1].Value] = int.Parse(m.Groups[2].Value);
            foreach (Match m in Regex.Matches(code, @"static\s+const\s+u?int\s+(\w+)\s*=\s*(\d+)u?\s*;"))
                constants[m.Groups[1].Value] = int.Parse(m.Groups[2].Value);
            var sizes = new Dictionary<string, int[]>();
            // Unity's shader compiler takes any integer constant expression in [numthreads]. This
            // parser accepts only plain integer literals and names matched by the two #define and
            // static const patterns above. Any other form leaves the kernel without a group size,
            // and Dispatch then throws.
            foreach (Match m in Regex.Matches(code, @"\[\s*numthreads\s*\(\s*(\w+)\s*,\s*(\w+)\s*,\s*(\w+)\s*\)\s*\]\s*void\s+(\w+)\s*\("))
            {
                int[] size = new int[3];
                bool known = true;
                for (int axis = 0; axis < 3; axis++)
                {
                    string token = m.Groups[axis + 1].Value;
                    known &= int.TryParse(token, out size[axis]) || constants.TryGetValue(token, out size[axis]);
                }
                if (known)
                    sizes[m.Groups[4].Value] = size;
            }

            _groupSizes = _kernelNames.Select(k => sizes.TryGetValue(k, out int[] s) ? s : null).ToArray();
            _buffers = _kernelNames.Select(_ => new Dictionary<string, ComputeBuffer>()).ToArray();
            _ports = new ComputeKernelPort[_kernelNames.Length];
        }

        // Host side (not Unity API): loads a .compute file; the asset's name is the file name.
        internal static ComputeShader LoadFromFile(string path) =>
            new ComputeShader(Path.GetFileNameWithoutExtension(path), File.ReadAllText(path));

        /// <summary>Index of the kernel declared by <c>#pragma kernel name</c>.</summary>
        public int FindKernel(string name)
        {
            int index = Array.IndexOf(_kernelNames, name);
            if (index < 0)
                throw new ArgumentException($"Kernel '{name}' not found.", nameof(name));
            return index;
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer)
        {
            CheckKernel(kernelIndex);
            _buffers[kernelIndex][name] = buffer;
        }

        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) =>
            SetBuffer(kernelIndex, PropertyName(nameID), buffer);

        public void SetInt(string name, int val) => Slot(name)[0] = unchecked((uint)val);

        public void SetInt(int nameID, int val) => SetInt(PropertyName(nameID), val);

        public void SetFloat(string name, float val) => Slot(name)[0] = BitConverter.SingleToUInt32Bits(val);

        public void SetFloat(int nameID, float val) => SetFloat(PropertyName(nameID), val);

        public void SetVector(string name, Vector4 val)
        {
            uint[] slot = Slot(name);
            slot[0] = BitConverter.SingleToUInt32Bits(val.x);
            slot[1] = BitConverter.SingleToUInt32Bits(val.y);
            slot[2] = BitConverter.SingleToUInt32Bits(val.z);
            slot[3] = BitConverter.SingleToUInt32Bits(val.w);
        }

        /// <summary>Stored column by column, the memory layout of Matrix4x4 and of HLSL's float4x4.</summary>
        public void SetMatrix(string name, Matrix4x4 val)
        {
            uint[] slot = Slot(name);
            float[] elements =
            {
                val.m00, val.m10, val.m20, val.m30, val.m01, val.m11, val.m21, val.m31,
                val.m02, val.m12, val.m22, val.m32, val.m03, val.m13, val.m23, val.m33
            };
            for (int i = 0; i < 16; i++)
                slot[i] = BitConverter.SingleToUInt32Bits(elements[i]);
        }

        public void SetMatrix(int nameID, Matrix4x4 val) => SetMatrix(PropertyName(nameID), val);

        /// <summary>
        /// Runs the kernel's CPU port: Bind once, then Execute for every thread, x fastest, then y,
        /// then z over the whole dispatch.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            CheckKernel(kernelIndex);
            if (threadGroupsX < 0 || threadGroupsY < 0 || threadGroupsZ < 0)
                throw new ArgumentOutOfRangeException(nameof(threadGroupsX),
                    $"Thread group counts must not be negative ({threadGroupsX}, {threadGroupsY}, {threadGroupsZ}).");
            if (threadGroupsX > 65535 || threadGroupsY > 65535 || threadGroupsZ > 65535)
            {
                Debug.LogError("Thread group count is above the maximum allowed limit. Maximum allowed thread group count is 65535.");
                return;
            }

            string kernel = _kernelNames[kernelIndex];
            int[] groupSize = _groupSizes[kernelIndex] ?? throw new InvalidOperationException(
                $"Compute shader '{_fileName}': no [numthreads(x, y, z)] found before the function of kernel '{kernel}'.");
            ComputeKernelPort port = _ports[kernelIndex];
            if (port == null)
            {
                if (!Ports.Value.TryGetValue((_fileName, kernel), out Type portType))
                    throw new InvalidOperationException(
                        $"Compute shader '{_fileName}': kernel '{kernel}' has no CPU port. Add a class with " +
                        $"[ComputeKernelPort(\"{_fileName}\", \"{kernel}\")] deriving from ComputeKernelPort.");
                port = (ComputeKernelPort)Activator.CreateInstance(portType, nonPublic: true);
                _ports[kernelIndex] = port;
            }

            uint sizeX = (uint)(threadGroupsX * groupSize[0]);
            uint sizeY = (uint)(threadGroupsY * groupSize[1]);
            uint sizeZ = (uint)(threadGroupsZ * groupSize[2]);
            if (sizeX == 0 || sizeY == 0 || sizeZ == 0)
                return;
            port.Bind(this, kernelIndex);
            // Unity queues the work for the GPU, where threads run in parallel in no set order.
            // Here every thread runs on the calling thread, one after another in this fixed order,
            // and the buffers are already written when Dispatch returns. A race between threads
            // that would show on a GPU therefore cannot show here.
            for (uint z = 0; z < sizeZ; z++)
                for (uint y = 0; y < sizeY; y++)
                    for (uint x = 0; x < sizeX; x++)
                        port.Execute(new uint3(x, y, z));
        }

        // Host side (not Unity API): the getters the CPU ports read in Bind.
        internal ComputeBuffer GetBuffer(int kernelIndex, string name)
        {
            CheckKernel(kernelIndex);
            if (!_buffers[kernelIndex].TryGetValue(name, out ComputeBuffer buffer) || buffer == null)
                throw new InvalidOperationException(
                    $"Compute shader '{_fileName}' kernel '{_kernelNames[kernelIndex]}': buffer '{name}' is not set.");
            if (!buffer.IsValid())
                throw new InvalidOperationException(
                    $"Compute shader '{_fileName}' kernel '{_kernelNames[kernelIndex]}': buffer '{name}' ({buffer.Label}) has been released.");
            return buffer;
        }

        /// <summary>A value never set reads as 0, as an unset uniform does.</summary>
        internal int GetInt(string name) => unchecked((int)Read(name, 0));

        internal float GetFloat(string name) => BitConverter.UInt32BitsToSingle(Read(name, 0));

        internal Vector4 GetVector(string name) => new Vector4(ReadFloat(name, 0), ReadFloat(name, 1), ReadFloat(name, 2), ReadFloat(name, 3));

        internal Matrix4x4 GetMatrix(string name)
        {
            var columns = new Vector4[4];
            for (int c = 0; c < 4; c++)
                columns[c] = new Vector4(ReadFloat(name, 4 * c), ReadFloat(name, 4 * c + 1), ReadFloat(name, 4 * c + 2), ReadFloat(name, 4 * c + 3));
            return new Matrix4x4(columns[0], columns[1], columns[2], columns[3]);
        }

        private static string PropertyName(int nameID) =>
            Shader.PropertyName(nameID) ?? throw new ArgumentException($"No property name has the id {nameID} (see Shader.PropertyToID).", nameof(nameID));

        private uint[] Slot(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (!_values.TryGetValue(name, out uint[] slot))
            {
                slot = new uint[16];
                _values[name] = slot;
            }
            return slot;
        }

        private uint Read(string name, int index) => _values.TryGetValue(name, out uint[] slot) ? slot[index] : 0u;

        private float ReadFloat(string name, int index) => BitConverter.UInt32BitsToSingle(Read(name, index));

        private void CheckKernel(int kernelIndex)
        {
            if (kernelIndex < 0 || kernelIndex >= _kernelNames.Length)
                throw new ArgumentException($"Kernel index ({kernelIndex}) out of range", nameof(kernelIndex));
        }

        private static Dictionary<(string, string), Type> FindPorts()
        {
            var ports = new Dictionary<(string, string), Type>();
            foreach (Type type in typeof(ComputeKernelPort).Assembly.GetTypes())
            {
                var attribute = type.GetCustomAttribute<ComputeKernelPortAttribute>();
                if (attribute == null)
                    continue;
                if (type.IsAbstract || !typeof(ComputeKernelPort).IsAssignableFrom(type))
                    throw new InvalidOperationException($"{type} has [ComputeKernelPort] but is not a concrete ComputeKernelPort.");
                var key = (attribute.ComputeFileName, attribute.KernelName);
                if (ports.TryGetValue(key, out Type other))
                    throw new InvalidOperationException($"Kernel '{key.Item2}' of '{key.Item1}' has two ports: {other} and {type}.");
                ports[key] = type;
            }
            return ports;
        }
    }
}
