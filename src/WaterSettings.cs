/*
 * Stores water appearance tuning as a ScriptableObject asset that the Create menu can produce. The
 * two enums choose a texture pack and a caustics drawing style. The class has only serialized
 * fields with their starting values and no methods.
 */
namespace UltimateProceduralUnderwaterAndIslands
{
    using UnityEngine;
    using UnityEngine.InputSystem;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.Universal;
    using UnityEngine.SceneManagement;

    public enum WaterTextureVariation
    {
        CrystalLagoon,
        TropicalRockPool,
        DeepClearBlue,
        SoftCartoonShore,
        GoldenCausticClear,
    }

    public enum WaterCausticsType
    {
        CleanLines,
        Cells,
        Soft,
    }

    /// <summary>
    /// One shared, look-and-feel-only configuration for a water type: which bundled texture pack to use and
    /// the full tuning surface it drives (colors, absorption, waves, flow, refraction, foam, specular,
    /// caustics, speed).
    /// </summary>
    [CreateAssetMenu(fileName = "WaterSettings", menuName = "Example Studio/Ultimate Procedural Underwater And Islands/Water Settings")]
    public sealed class WaterSettings : ScriptableObject
    {
        /// <summary>
        /// Header attributes only group the fields under labels in the Inspector and have no effect
        /// at runtime.
        /// </summary>
        [Header("Textures & caustics")]
        [Tooltip("Which bundled texture pack (normals, foam, caustics, flow) skins this water type.")]
        public WaterTextureVariation variation = WaterTextureVariation.SoftCartoonShore;

        /// <summary>
        /// The \n escapes split the tooltip into one line per caustics type.
        /// </summary>
        [Tooltip("How the seabed caustics are drawn:\nClean Lines - the bundled stylized texture.\nCells - procedural Voronoi cell network (relief look).\nSoft - procedural soft dappled blobs.")]
        public WaterCausticsType causticsType = WaterCausticsType.Soft;

        /// <summary>
        /// This field has no header of its own, so it shows under Textures &amp; caustics, apart
        /// from refractionStrength further down.
        /// </summary>
        public bool enableRefraction = true;

        [Header("Colors")]
        [ColorUsage(true, false)] public Color shallowColor = new Color(0.45f, 0.95f, 0.95f, 1f);
        [ColorUsage(true, false)] public Color midColor = new Color(0.15f, 0.65f, 0.92f, 1f);
        [ColorUsage(true, false)] public Color deepColor = new Color(0.05f, 0.25f, 0.55f, 1f);
        [ColorUsage(true, false)] public Color foamColor = Color.white;
        [ColorUsage(true, false)] public Color causticsColor = Color.white;

        [Header("Water Visibility")]
        public float waterTransparency = 0.45f;
        public float depthVisibilityNear = 5f;
        public float depthVisibilityFar = 25f;
        public float depthDarkeningPower = 1.6f;
        public float depthAbsorptionStrength = 0.85f;

        [Header("Waves")]
        public float waveAmplitude = 0.18f;
        public float waveScale = 0.12f;
        public float waveSpeed = 0.55f;
        public float secondaryWaveAmplitude = 0.05f;
        public float secondaryWaveScale = 0.35f;
        public float secondaryWaveSpeed = 0.8f;
        /// <summary>
        /// The default directions are not unit length: (1, 0.35) has length about 1.06, and (-0.45,
        /// 1) about 1.10.
        /// </summary>
        public Vector2 waveDirectionA = new Vector2(1f, 0.35f);
        public Vector2 waveDirectionB = new Vector2(-0.45f, 1f);
        public float normalStrength = 0.65f;

        [Tooltip("Global multiplier on wave/flow/caustics scrolling speed.")]
        public float waterSpeed = 1f;

        [Header("Flow")]
        public float flowStrength = 0.12f;
        public float flowScale = 0.08f;
        public float flowSpeed = 0.18f;

        [Header("Foam")]
        public float foamIntensity = 1.5f;
        public float foamDistance = 0.6f;
        public float foamCutoff = 0.3f;
        public float foamSoftness = 0.22f;
        public float contactFoamStrength = 1f;

        [Header("Caustics")]
        public bool enableUnderwaterCaustics = true;
        public float causticsIntensity = 0.35f;
        public float causticsScale = -0.5f;
        public float causticsSpeed = 0.35f;
        public float causticsDepthFade = 18f;

        [Header("Refraction & Specular")]
        public float refractionStrength = 0.055f;
        public float specularIntensity = 0.7f;
        public float specularPower = 64f;
        public float glintIntensity = 0.45f;
    }
}
