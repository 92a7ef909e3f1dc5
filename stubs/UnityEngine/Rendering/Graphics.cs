// Stand-in for the Unity engine: Graphics (draw calls are recorded, not drawn).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Immediate draw calls. Nothing is drawn; each call is recorded for the host to read.</summary>
    public static class Graphics
    {
        // Host side (not Unity API): one DrawMeshInstancedProcedural call as it was made.
        public sealed class ProceduralDraw
        {
            public Mesh mesh;
            public int submeshIndex;
            public Material material;
            public Bounds bounds;
            public int count;
            public ShadowCastingMode castShadows;
            public bool receiveShadows;
            public int layer;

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
                mesh = mesh,
                submeshIndex = submeshIndex,
                material = material,
                bounds = bounds,
                count = count,
                castShadows = castShadows,
                receiveShadows = receiveShadows,
                layer = layer,
                frame = Time.frameCount
            });
        }
    }
}
