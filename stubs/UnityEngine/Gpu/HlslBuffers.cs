// Stand-in for the Unity engine: HLSL buffer views over a ComputeBuffer for the CPU ports of kernels.
using System;
using System.Runtime.CompilerServices;

// Host side (not Unity API): a port takes these views in Bind and keeps them in fields, so that its
// Execute indexes buffers the way the HLSL does, without a lookup per thread.
namespace UnityEngine
{
    /// <summary>HLSL StructuredBuffer&lt;T&gt;: read-only elements; T must be as large as the stride.</summary>
    internal readonly struct StructuredBuffer<T> where T : struct
    {
        private readonly RWStructuredBuffer<T> _view;

        public StructuredBuffer(ComputeBuffer buffer)
        {
            _view = new RWStructuredBuffer<T>(buffer);
        }

        public ref readonly T this[int index] => ref _view[index];

        public ref readonly T this[uint index] => ref _view[index];
    }

    /// <summary>
    /// HLSL RWStructuredBuffer&lt;T&gt;: elements by reference; T must be as large as the stride.
    /// An index out of range throws (a GPU would read 0 and drop the write).
    /// </summary>
    internal readonly struct RWStructuredBuffer<T> where T : struct
    {
        private readonly byte[] _data;
        private readonly int _count;
        private readonly int _stride;
        private readonly string _label;

        public RWStructuredBuffer(ComputeBuffer buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            buffer.CheckStride<T>();
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
                throw new ArgumentException($"{typeof(T).Name} is not blittable.");
            _data = buffer.Data;
            _count = buffer.count;
            _stride = buffer.stride;
            _label = buffer.Label;
        }

        public ref T this[int index] => ref Element(index);

        public ref T this[uint index] => ref Element(index);

        private ref T Element(long index)
        {
            if ((ulong)index >= (ulong)_count)
                throw new IndexOutOfRangeException($"Index {index} is outside {_label} of {_count} elements.");
            return ref Unsafe.As<byte, T>(ref _data[(int)index * _stride]);
        }
    }

    /// <summary>HLSL AppendStructuredBuffer&lt;T&gt; over a buffer created as ComputeBufferType.Append.</summary>
    internal readonly struct AppendStructuredBuffer<T> where T : struct
    {
        private readonly ComputeBuffer _buffer;

        public AppendStructuredBuffer(ComputeBuffer buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if ((buffer.Type & ComputeBufferType.Append) == 0)
                throw new InvalidOperationException($"{buffer.Label} is not an Append buffer.");
            buffer.CheckStride<T>();
            _buffer = buffer;
        }

        /// <summary>Writes the value at the buffer's counter and increments the counter.</summary>
        public void Append(T value) => _buffer.Append(value);
    }
}
