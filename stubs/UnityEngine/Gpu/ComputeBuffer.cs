// Stand-in for the Unity engine: ComputeBuffer (its contents are kept in memory, byte for byte).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// A GPU data buffer held as a byte array. SetData and GetData copy blittable elements byte for
    /// byte; Append and Counter buffers carry a hidden counter (SetCounterValue, CopyCount).
    /// </summary>
    public sealed class ComputeBuffer
    {
        private static readonly ConcurrentDictionary<Type, int> ElementSizes = new ConcurrentDictionary<Type, int>();
        private static readonly MethodInfo MeasureMethod =
            typeof(ComputeBuffer).GetMethod(nameof(Measure), BindingFlags.NonPublic | BindingFlags.Static);

        private readonly ComputeBufferType _type;
        private byte[] _data;
        private uint _counter;

        public ComputeBuffer(int count, int stride)
            : this(count, stride, ComputeBufferType.Default)
        {
        }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0)
                throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            if (stride <= 0 || stride > 2048 || stride % 4 != 0)
                throw new ArgumentException(
                    $"Invalid stride {stride} for Compute Buffer - must be greater than 0, less or equal to 2048 and a multiple of 4.",
                    nameof(stride));
            if ((long)count * stride > Array.MaxLength)
                throw new ArgumentException($"Compute Buffer of {count} x {stride} bytes is too large.", nameof(count));
            this.count = count;
            this.stride = stride;
            _type = type;
            _data = new byte[count * stride];
        }

        /// <summary>Number of elements.</summary>
        public int count { get; }

        /// <summary>Size of one element in bytes.</summary>
        public int stride { get; }

        /// <summary>Debug label (set only in Unity; the stand-in reads it in its messages).</summary>
        public string name { internal get; set; }

        /// <summary>False once Release was called.</summary>
        public bool IsValid() => _data != null;

        /// <summary>Frees the contents; the buffer can't be used afterwards.</summary>
        public void Release()
        {
            _data = null;
        }

        public void SetData(Array data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            SetData(data, 0, 0, data.Length);
        }

        /// <summary>Copies count elements; both start indices count elements of the array's type.</summary>
        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            int size = ElementSize(data, "SetData");
            Copy(ArrayBytes(data, size), size, managedBufferStartIndex, computeBufferStartIndex, count, data.Length, toBuffer: true);
        }

        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
            where T : struct
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            Span<byte> bytes = MemoryMarshal.AsBytes(CollectionsMarshal.AsSpan(data));
            Copy(bytes, Unsafe.SizeOf<T>(), managedBufferStartIndex, computeBufferStartIndex, count, data.Count, toBuffer: true);
        }

        public void GetData(Array data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            GetData(data, 0, 0, data.Length);
        }

        /// <summary>Copies count elements back; both start indices count elements of the array's type.</summary>
        public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            int size = ElementSize(data, "GetData");
            Copy(ArrayBytes(data, size), size, managedBufferStartIndex, computeBufferStartIndex, count, data.Length, toBuffer: false);
        }

        /// <summary>Sets the hidden counter of an Append or Counter buffer.</summary>
        public void SetCounterValue(uint counterValue)
        {
            _ = Data;
            _counter = counterValue;
        }

        /// <summary>Writes the counter of <paramref name="src"/> as a 32-bit value into dst at the byte offset.</summary>
        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (dst == null)
                throw new ArgumentNullException(nameof(dst));
            if ((src._type & (ComputeBufferType.Append | ComputeBufferType.Counter)) == 0)
                throw new ArgumentException($"CopyCount: source {src.Label} is not an Append or Counter buffer.", nameof(src));
            _ = src.Data;
            byte[] target = dst.Data;
            if (dstOffsetBytes < 0 || dstOffsetBytes % 4 != 0 || dstOffsetBytes + 4 > target.Length)
                throw new ArgumentOutOfRangeException(nameof(dstOffsetBytes),
                    $"CopyCount: offset {dstOffsetBytes} is not a multiple of 4 inside {dst.Label} of {target.Length} bytes.");
            uint value = src._counter;
            MemoryMarshal.Write(target.AsSpan(dstOffsetBytes), in value);
        }

        // Host side (not Unity API): HLSL Append on an Append buffer: writes at the counter and
        // increments it. As on a GPU, the counter still grows past the end but the write is dropped.
        internal void Append<T>(T value) where T : struct
        {
            if ((_type & ComputeBufferType.Append) == 0)
                throw new InvalidOperationException($"{Label} is not an Append buffer (created as {_type}).");
            CheckStride<T>();
            byte[] data = Data;
            uint index = _counter++;
            if (index < (uint)count)
                MemoryMarshal.Write(data.AsSpan((int)index * stride, stride), in value);
        }

        // Host side (not Unity API): the bytes, for readbacks and the HLSL buffer views.
        internal byte[] Data => _data ?? throw new InvalidOperationException($"{Label} has been released.");

        internal ComputeBufferType Type => _type;

        internal string Label => string.IsNullOrEmpty(name) ? $"ComputeBuffer ({count} x {stride} bytes)" : $"ComputeBuffer '{name}'";

        internal void CheckStride<T>()
        {
            int size = Unsafe.SizeOf<T>();
            if (size != stride)
                throw new InvalidOperationException(
                    $"{Label} has a stride of {stride} bytes but is read as {typeof(T).Name} of {size} bytes.");
        }

        private void Copy(Span<byte> managed, int elementSize, int managedStart, int bufferStart, int elementCount, int managedLength, bool toBuffer)
        {
            if (managedStart < 0 || bufferStart < 0 || elementCount < 0 || managedStart > managedLength - elementCount)
                throw new ArgumentOutOfRangeException(nameof(count),
                    $"Bad indices/count arguments (managedBufferStartIndex:{managedStart} computeBufferStartIndex:{bufferStart} count:{elementCount})");
            byte[] data = Data;
            long offset = (long)bufferStart * elementSize;
            long length = (long)elementCount * elementSize;
            if (offset + length > data.Length)
            {
                Debug.LogError($"{(toBuffer ? "SetData" : "GetData")}(): Accessing {length} bytes at offset {offset} for Compute Buffer of size {data.Length} bytes is not possible.");
                return;
            }
            Span<byte> managedRange = managed.Slice(managedStart * elementSize, (int)length);
            Span<byte> bufferRange = data.AsSpan((int)offset, (int)length);
            if (toBuffer)
                managedRange.CopyTo(bufferRange);
            else
                bufferRange.CopyTo(managedRange);
        }

        private static Span<byte> ArrayBytes(Array data, int elementSize) =>
            MemoryMarshal.CreateSpan(ref MemoryMarshal.GetArrayDataReference(data), data.Length * elementSize);

        private static int ElementSize(Array data, string method)
        {
            Type elementType = data.GetType().GetElementType();
            int size = ElementSizes.GetOrAdd(elementType, t => (int)MeasureMethod.MakeGenericMethod(t).Invoke(null, null));
            if (size < 0)
                throw new ArgumentException(
                    $"Array passed to ComputeBuffer.{method}(array) must be blittable.\n{elementType} contains references.");
            return size;
        }

        private static int Measure<T>() => RuntimeHelpers.IsReferenceOrContainsReferences<T>() ? -1 : Unsafe.SizeOf<T>();
    }
}
