// Stand-in for the Unity engine: AsyncGPUReadback (reads a ComputeBuffer back over later frames).
using System;

namespace UnityEngine.Rendering
{
    /// <summary>Starts readbacks of GPU buffers; each request copies the bytes at once and is done on a later frame.</summary>
    public static class AsyncGPUReadback
    {
        /// <summary>Reads the whole buffer.</summary>
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            return Request(src, src.count * src.stride, 0);
        }

        /// <summary>Reads <paramref name="size"/> bytes from byte <paramref name="offset"/>; a range outside the buffer gives a request with hasError.</summary>
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, int size, int offset)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (!src.IsValid() || size < 0 || offset < 0 || (long)offset + size > src.Data.Length)
                return new AsyncGPUReadbackRequest(null, Time.frameCount);
            return new AsyncGPUReadbackRequest(src.Data.AsSpan(offset, size).ToArray(), Time.frameCount);
        }
    }
}
