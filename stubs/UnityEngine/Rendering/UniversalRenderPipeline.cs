// Stand-in for the Unity engine: UnityEngine.Rendering.Universal (pipeline asset, camera data, camera extension).
namespace UnityEngine.Rendering.Universal
{
    /// <summary>Settings of the universal render pipeline that the project reads and changes.</summary>
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] private bool _supportsCameraOpaqueTexture;
        [SerializeField] private bool _supportsCameraDepthTexture;

        /// <summary>Whether cameras can get a copy of the opaque colour texture.</summary>
        public bool supportsCameraOpaqueTexture
        {
            get { return _supportsCameraOpaqueTexture; }
            set { _supportsCameraOpaqueTexture = value; }
        }

        /// <summary>Whether cameras can get a depth texture.</summary>
        public bool supportsCameraDepthTexture
        {
            get { return _supportsCameraDepthTexture; }
            set { _supportsCameraDepthTexture = value; }
        }
    }

    /// <summary>Per-camera settings of the universal render pipeline.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private bool _requiresColorTexture;
        [SerializeField] private bool _requiresDepthTexture;

        /// <summary>Whether this camera asks for the opaque colour texture.</summary>
        public bool requiresColorTexture
        {
            get { return _requiresColorTexture; }
            set { _requiresColorTexture = value; }
        }

        /// <summary>Whether this camera asks for the depth texture.</summary>
        public bool requiresDepthTexture
        {
            get { return _requiresDepthTexture; }
            set { _requiresDepthTexture = value; }
        }
    }

    /// <summary>Camera extension methods of the universal render pipeline.</summary>
    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added to its object when missing.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            UniversalAdditionalCameraData data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            if (data == null)
            {
                data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            }
            return data;
        }
    }
}
