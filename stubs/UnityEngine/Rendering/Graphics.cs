// Stand-in for the Unity engine: Graphics (draw calls are recorded, not drawn).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Immediate draw calls. Nothing is drawn; each call is recorded for the host to read.</summary>
    public static class Graphics
    {
        // Host side (not Unity API): what the host reads of one DrawMeshInstancedProcedural call.
        public sealed class ProceduralDraw
        {
            public Material material;
            public int count;

            /// <summary>Time.frameCount when the call was made.</summary>
            public int frame;
        }

        // Host side (not Unity API): every DrawMeshInstancedProcedural call, oldest first; the host reads and clears it.
        public static readonly List<ProceduralDraw> ProceduralDraws = new List<ProceduralDraw>();

        /// <summary>Draws count instances of a mesh whose placement the shader computes; recorded only.</summary>
        public static void DrawMeshInstancedProcedural(
            Mesh mesh,
            int submeshIndex,
            Material material,
            Bounds bounds,
            int count,
            MaterialPropertyBlock properties = null,
            ShadowCastingMode castShadows = ShadowCastingMode.On,
            bool receiveShadows = true,
            int layer = 0)
        {
            ProceduralDraws.Add(new ProceduralDraw
            {
                material = material,
                count = count,
                frame = Time.frameCount
            });
        }
    }
}
