/*
 * Shares the seabed caustics settings of the scene's water with every shader as global values, so
 * terrain and prop materials can project caustics without a reference to the water. Each
 * WaterModule calls Refresh from its Update; only the first call of a frame does the work.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Publishes the caustics of the first water with underwater caustics on as global shader values
    /// once per frame, and switches them off when no water has them on.
    /// </summary>
    public static class UnderwaterCausticsGlobals
    {
        static readonly int EnabledId = Shader.PropertyToID("_UnderwaterCausticsEnabled");
        static readonly int ColorId = Shader.PropertyToID("_UnderwaterCausticsColor");
        static readonly int TypeId = Shader.PropertyToID("_UnderwaterCausticsType");
        static readonly int IntensityId = Shader.PropertyToID("_UnderwaterCausticsIntensity");
        static readonly int ScaleId = Shader.PropertyToID("_UnderwaterCausticsScale");
        static readonly int SpeedId = Shader.PropertyToID("_UnderwaterCausticsSpeed");
        static readonly int DepthFadeId = Shader.PropertyToID("_UnderwaterCausticsDepthFade");
        static readonly int FlowId = Shader.PropertyToID("_UnderwaterCausticsFlow");
        static readonly int AreaId = Shader.PropertyToID("_UnderwaterCausticsArea");
        static readonly int SurfaceYId = Shader.PropertyToID("_UnderwaterCausticsSurfaceY");

        static int _lastRefreshFrame = -1;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            _lastRefreshFrame = -1;
        }

        public static void Refresh()
        {
            if (_lastRefreshFrame == Time.frameCount) return;
            _lastRefreshFrame = Time.frameCount;

            WaterModule source = null;
            var waters = WaterModule.Instances;
            for (int i = 0; i < waters.Count; i++)
            {
                if (waters[i] != null && waters[i].EnableUnderwaterCaustics)
                {
                    source = waters[i];
                    break;
                }
            }

            if (source == null)
            {
                Shader.SetGlobalFloat(EnabledId, 0f);
                return;
            }

            // Scrolling speeds follow the water's global speed multiplier, as on the water material.
            float speed = Mathf.Max(0f, source.WaterSpeed);
            Vector2 center = source.CausticsCenterXZ;
            Vector2 halfExtents = source.CausticsHalfExtentsXZ;

            Shader.SetGlobalFloat(EnabledId, 1f);
            Shader.SetGlobalColor(ColorId, source.CausticsColor);
            Shader.SetGlobalFloat(TypeId, (float)source.CausticsType);
            Shader.SetGlobalFloat(IntensityId, source.CausticsIntensity);
            Shader.SetGlobalFloat(ScaleId, source.CausticsScale);
            Shader.SetGlobalFloat(SpeedId, source.CausticsSpeed * speed);
            Shader.SetGlobalFloat(DepthFadeId, source.CausticsDepthFade);
            Shader.SetGlobalVector(FlowId, new Vector4(source.FlowStrength, source.FlowScale, source.FlowSpeed * speed, 0f));
            Shader.SetGlobalVector(AreaId, new Vector4(center.x, center.y, halfExtents.x, halfExtents.y));
            Shader.SetGlobalFloat(SurfaceYId, source.SurfaceY);
        }
    }
}
