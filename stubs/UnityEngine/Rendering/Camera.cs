// Stand-in for the Unity engine: Camera (a perspective camera that renders nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A perspective camera. Nothing is rendered; the view settings are kept so that the view
    /// frustum can be computed (GeometryUtility.CalculateFrustumPlanes).
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private const string MainCameraTag = "MainCamera";

        // Every camera attached to an object, in order; destroyed ones are dropped when met.
        private static readonly List<Camera> Cameras = new List<Camera>();

        // Serialized fields, so that Instantiate copies a camera's settings as Unity does.
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private float _nearClipPlane = 0.3f;
        [SerializeField] private float _farClipPlane = 1000f;
        // There is no screen here; its aspect is taken as 16:9.
        private float _aspect = 16f / 9f;

        // Host side (not Unity API): a camera counts for Camera.main once it is on an object.
        internal override void HostOnAttached()
        {
            base.HostOnAttached();
            lock (Cameras)
            {
                Cameras.Add(this);
            }
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                lock (Cameras)
                {
                    Cameras.RemoveAll(camera => camera == null);
                    foreach (Camera camera in Cameras)
                    {
                        if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.CompareTag(MainCameraTag))
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView
        {
            get { return _fieldOfView; }
        }

        /// <summary>Distance of the near clipping plane.</summary>
        public float nearClipPlane
        {
            get { return _nearClipPlane; }
        }

        /// <summary>Distance of the far clipping plane.</summary>
        public float farClipPlane
        {
            get { return _farClipPlane; }
        }

        /// <summary>Width divided by height of the view (the screen's, 16:9).</summary>
        public float aspect
        {
            get { return _aspect; }
        }
    }
}
