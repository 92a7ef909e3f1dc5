// Stand-in for the Unity engine: GeometryUtility (view frustum planes and box tests, computed for real).
using System;

namespace UnityEngine
{
    /// <summary>Frustum planes of a camera and box-against-planes tests.</summary>
    public static class GeometryUtility
    {
        /// <summary>
        /// Fills planes with the camera's six frustum planes, normals pointing inwards, in the order
        /// left, right, bottom, top, near, far.
        /// </summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            if (camera == null)
            {
                throw new ArgumentNullException(nameof(camera));
            }
            if (planes == null)
            {
                throw new ArgumentNullException(nameof(planes));
            }
            if (planes.Length != 6)
            {
                throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            }

            Transform view = camera.transform;
            Vector3 position = view.position;
            Vector3 forward = view.forward;
            Vector3 right = view.right;
            Vector3 up = view.up;
            float tanHalfVertical = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float tanHalfHorizontal = tanHalfVertical * camera.aspect;

            // A side plane contains the camera position and one edge direction of the view; its
            // inward normal leans from the side axis towards the view direction.
            planes[0] = new Plane((right + forward * tanHalfHorizontal).normalized, position);
            planes[1] = new Plane((-right + forward * tanHalfHorizontal).normalized, position);
            planes[2] = new Plane((up + forward * tanHalfVertical).normalized, position);
            planes[3] = new Plane((-up + forward * tanHalfVertical).normalized, position);
            planes[4] = new Plane(forward, position + forward * camera.nearClipPlane);
            planes[5] = new Plane(-forward, position + forward * camera.farClipPlane);
        }

        /// <summary>True when the box is inside or crosses every plane (on the normals' side).</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            if (planes == null)
            {
                throw new ArgumentNullException(nameof(planes));
            }

            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 normal = planes[i].normal;
                float centerDistance = Vector3.Dot(normal, center) + planes[i].distance;
                float reach = Mathf.Abs(normal.x) * extents.x + Mathf.Abs(normal.y) * extents.y + Mathf.Abs(normal.z) * extents.z;
                if (centerDistance + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
