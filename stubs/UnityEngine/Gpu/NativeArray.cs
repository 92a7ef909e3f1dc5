// Stand-in for the Unity engine: Unity.Collections.NativeArray<T> (what a GPU readback returns).
namespace Unity.Collections
{
    /// <summary>A fixed-length array of structs; here it wraps a managed array.</summary>
    public struct NativeArray<T> where T : struct
    {
        private readonly T[] _items;

        internal NativeArray(T[] items)
        {
            _items = items;
        }

        public T this[int index]
        {
            get => _items[index];
        }

        /// <summary>A new managed copy of the elements.</summary>
        public T[] ToArray() => _items == null ? new T[0] : (T[])_items.Clone();
    }
}
