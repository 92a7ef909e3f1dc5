// Stand-in for the Unity engine: AsyncGPUReadbackRequest (done on a frame after the request).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// A readback in flight. It holds the bytes copied when it was requested and reports done once
    /// Time.frameCount has passed the frame of the request; a failed request is done at once with hasError.
    /// </summary>
    public struct AsyncGPUReadbackRequest
    {
        private readonly byte[] _data;
        private readonly int _frame;

        internal AsyncGPUReadbackRequest(byte[] data, int frame)
        {
            _data = data;
            _frame = frame;
        }

        public bool done => _data == null || Time.frameCount > _frame;

        public bool hasError => _data == null;

        /// <summary>The bytes read back as elements of T; their size must be a multiple of T's.</summary>
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (hasError)
                throw new InvalidOperationException("Cannot access the data as the readback request has an error.");
            if (!done)
                throw new InvalidOperationException("Cannot access the data as it is not available.");
            if (layer != 0)
                throw new ArgumentException($"Layer {layer} is out of range: a buffer readback has one layer.", nameof(layer));
            int size = Unsafe.SizeOf<T>();
            if (_data.Length % size != 0)
                throw new ArgumentException(
                    $"Cannot create a NativeArray of {typeof(T).Name}: the data size {_data.Length} is not a multiple of the type size {size}.");
            T[] items = new T[_data.Length / size];
            _data.AsSpan().CopyTo(MemoryMarshal.AsBytes(items.AsSpan()));
            return new NativeArray<T>(items);
        }
    }
}
