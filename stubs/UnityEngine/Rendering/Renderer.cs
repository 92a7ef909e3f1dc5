// Stand-in for the Unity engine: Renderer base class and MotionVectorGenerationMode.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>How a renderer writes motion vectors.</summary>
    public enum MotionVectorGenerationMode
    {
        Object = 1,
        ForceNoMotion = 2
    }

    /// <summary>
    /// Base class of renderers. Nothing is drawn; the settings are kept, and bounds is the mesh's
    /// bounding box through the transform.
    /// </summary>
    public abstract class Renderer : Component
    {
        // Serialized fields, so that Instantiate copies a renderer's settings as Unity does.
        [SerializeField] private Material _sharedMaterial;
        [SerializeField] private ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;
        [SerializeField] private bool _receiveShadows = true;
        [SerializeField] private MotionVectorGenerationMode _motionVectorGenerationMode = MotionVectorGenerationMode.Object;

        /// <summary>The material, possibly shared with other renderers.</summary>
        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; }
        }

        /// <summary>Whether and how the renderer casts shadows.</summary>
        public ShadowCastingMode shadowCastingMode
        {
            get { return _shadowCastingMode; }
            set { _shadowCastingMode = value; }
        }

        /// <summary>Whether the renderer receives shadows.</summary>
        public bool receiveShadows
        {
            get { return _receiveShadows; }
            set { _receiveShadows = value; }
        }

        /// <summary>How the renderer writes motion vectors.</summary>
        public MotionVectorGenerationMode motionVectorGenerationMode
        {
            get { return _motionVectorGenerationMode; }
            set { _motionVectorGenerationMode = value; }
        }

        /// <summary>
        /// World-space box around the renderer: the box of the 8 corners of the mesh bounds through
        /// the transform's localToWorldMatrix (a zero-size box at the position without a mesh).
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetRenderedMesh();
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }

                Bounds local = mesh.bounds;
                Matrix4x4 localToWorld = transform.localToWorldMatrix;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Vector3 worldMin = Vector3.zero;
                Vector3 worldMax = Vector3.zero;
                for (int corner = 0; corner < 8; corner++)
                {
                    var point = new Vector3(
                        (corner & 1) == 0 ? min.x : max.x,
                        (corner & 2) == 0 ? min.y : max.y,
                        (corner & 4) == 0 ? min.z : max.z);
                    Vector3 world = localToWorld.MultiplyPoint3x4(point);
                    worldMin = corner == 0 ? world : Vector3.Min(worldMin, world);
                    worldMax = corner == 0 ? world : Vector3.Max(worldMax, world);
                }

                var result = new Bounds();
                result.SetMinMax(worldMin, worldMax);
                return result;
            }
        }

        // Host side (not Unity API): the mesh whose bounds this renderer reports.
        internal abstract Mesh GetRenderedMesh();
    }
}
