// Stand-in for the Unity engine: ComputeBufferType (Unity's values).
using System;

namespace UnityEngine
{
    /// <summary>The kind of a ComputeBuffer; Append and Counter buffers carry a hidden counter.</summary>
    [Flags]
    public enum ComputeBufferType
    {
        Default = 0,
        Raw = 1,
        Append = 2,
        Counter = 4,
        Constant = 8,
        Structured = 16,
        IndirectArguments = 256
    }
}
