// Stand-in for the Unity engine: the contract between ComputeShader.Dispatch and the CPU ports of kernels.
using System;

// Host side (not Unity API): a GPU can't run here, so each kernel of the project's .compute files has
// a C# port that mirrors its HLSL; ComputeShader.Dispatch runs it once per thread.
namespace UnityEngine
{
    /// <summary>Names the .compute file (without extension) and the kernel that a port stands in for.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class ComputeKernelPortAttribute : Attribute
    {
        public ComputeKernelPortAttribute(string computeFileName, string kernelName)
        {
            ComputeFileName = computeFileName;
            KernelName = kernelName;
        }

        public string ComputeFileName { get; }

        public string KernelName { get; }
    }

    /// <summary>
    /// The CPU port of one kernel. One instance per ComputeShader and kernel; Bind is called once per
    /// Dispatch, then Execute once for every thread of the dispatched groups, one at a time.
    /// </summary>
    internal abstract class ComputeKernelPort
    {
        /// <summary>
        /// Reads the bound buffers (shader.GetBuffer) and values (shader.GetInt, GetFloat, GetVector,
        /// GetMatrix) into fields, so Execute does no lookups.
        /// </summary>
        public abstract void Bind(ComputeShader shader, int kernelIndex);

        /// <summary>One thread; <paramref name="id"/> is SV_DispatchThreadID.</summary>
        public abstract void Execute(uint3 id);
    }
}
