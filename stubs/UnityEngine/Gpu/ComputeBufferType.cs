// Stand-in for the Unity engine: ComputeBufferType (Unity's values).
using System;

namespace UnityEngine
{
    /// <summary>The kind of a ComputeBuffer; Append and Counter buffers carry a hidden counter.</summary>
    [Flags]
    public enum ComputeBufferType
    {
        Default = 0,
        Append = 2,
        Counter = 4,
        Structured = 16,
        IndirectArguments = 256
    }
}
