// Stand-in for the Unity engine: LayerMask (a 32-bit mask of layers).
namespace UnityEngine
{
    /// <summary>A bit mask of layers; converts to and from int.</summary>
    public struct LayerMask
    {
        private int m_Mask;

        public int value
        {
            get => m_Mask;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
