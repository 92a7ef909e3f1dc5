// Stand-in for the Unity engine: Rect (a 2D rectangle in GUI coordinates).
namespace UnityEngine
{
    /// <summary>A rectangle given by its position and size (not kept: GUI draws nothing here).</summary>
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }
}
