/*
 * Builds and runs an interactive water surface: a flat grid mesh placed at waterLevel over either
 * a manual XZ footprint or the padded bounds of scene mesh renderers, drawn with one shader whose
 * properties are pushed from the serialized fields. GenerateWater runs the steps in a fixed order:
 * apply a changed preset, clear earlier water, resolve the footprint, allocate ripple buffers, get
 * or create the material, build the child object, push material values, and turn on URP camera
 * textures. Ripples are a CPU height field. AddRipple, fed by trigger and collision notifications,
 * bumps the current buffer, and Update steps it and uploads it to an 8-bit texture bound as
 * _RippleRT. A static list of enabled modules answers surface-height and underwater queries at
 * world points, and a WaterSettings preset can be copied into or out of the fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// One-click generated interactive water surface built around a dedicated shader
    /// ("Features Per Second/Ultimate Underwater World/Realistic Interactive Water URP"), grouped under
    /// "Features Per Second/Ultimate Procedural Underwater And Islands/[FPS] Water Module".
    ///
    /// It can:
    ///  - fit a plane to terrain bounds (or use a manual size) at a configurable water level
    ///  - build a grid mesh with world-space UVs
    ///  - take its whole look from a water-type preset, optionally with its own colors
    ///  - pick one of five water texture variations, all driven by one shader
    ///  - simulate interactive ripples (dual-buffer height integrator -> _RippleRT)
    ///  - submit ripple "disturbances" from trigger / collision events
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [AddComponentMenu("Features Per Second/Ultimate Procedural Underwater And Islands/[FPS] Water Module")]
    public sealed class WaterModule : MonoBehaviour
    {
        // ----------------------------------------------------------- public constants ----

        public const string ShaderName = "Features Per Second/Ultimate Underwater World/Realistic Interactive Water URP";
        /// <summary>
        /// Generated children are found again by this exact name: ClearWater destroys every direct
        /// child that carries it, and TryGetTerrainBounds skips renderers with it so the water
        /// never widens its own terrain bounds.
        /// </summary>
        public const string WaterObjectName = "[FPS] Generated Interactive Water";
        public const string MeshName = "FPS_InteractiveWaterSurface";

        // ------------------------------------------------------------ runtime registry ---

        static readonly List<WaterModule> s_instances = new List<WaterModule>();
        /// <summary>
        /// Holds every enabled module, added in OnEnable and removed in OnDisable; being static, it
        /// is shared by all instances, and the static queries below scan it in list order.
        /// </summary>
        public static IReadOnlyList<WaterModule> Instances => s_instances;

        // ------------------------------------------------------------------ paths --------

        const string AssetRoot = "Assets/Features Per Second/Ultimate Procedural Underwater And Islands";
        const string MaterialAssetPath = AssetRoot + "/Materials/Water/M_InteractiveWater_Runtime.mat";
        const string MaterialFolder = AssetRoot + "/Materials/Water";
        const string TexturesWaterFolder = AssetRoot + "/Textures/Water";
        const string LogPrefix = "[FPS Water]";

        // ------------------------------------------------------------ shader ids ----------

        static readonly int ID_ShallowColor = Shader.PropertyToID("_ShallowColor");
        /// <summary>
        /// Like the line above, these IDs are computed once when the type loads, so each Set call
        /// in ApplyMaterialSettings uses an int instead of looking up the name string.
        /// </summary>
        static readonly int ID_MidColor = Shader.PropertyToID("_MidColor");
        static readonly int ID_DeepColor = Shader.PropertyToID("_DeepColor");
        static readonly int ID_FoamColor = Shader.PropertyToID("_FoamColor");
        static readonly int ID_CausticsColor = Shader.PropertyToID("_CausticsColor");
        static readonly int ID_WaterTransparency = Shader.PropertyToID("_WaterTransparency");
        static readonly int ID_DepthVisibilityNear = Shader.PropertyToID("_DepthVisibilityNear");
        static readonly int ID_DepthVisibilityFar = Shader.PropertyToID("_DepthVisibilityFar");
        static readonly int ID_DepthDarkeningPower = Shader.PropertyToID("_DepthDarkeningPower");
        static readonly int ID_DepthAbsorptionStrength = Shader.PropertyToID("_DepthAbsorptionStrength");
        static readonly int ID_WaveAmplitude = Shader.PropertyToID("_WaveAmplitude");
        static readonly int ID_WaveScale = Shader.PropertyToID("_WaveScale");
        static readonly int ID_WaveSpeed = Shader.PropertyToID("_WaveSpeed");
        static readonly int ID_WaveDirectionA = Shader.PropertyToID("_WaveDirectionA");
        static readonly int ID_WaveDirectionB = Shader.PropertyToID("_WaveDirectionB");
        static readonly int ID_SecondaryWaveAmplitude = Shader.PropertyToID("_SecondaryWaveAmplitude");
        static readonly int ID_SecondaryWaveScale = Shader.PropertyToID("_SecondaryWaveScale");
        static readonly int ID_SecondaryWaveSpeed = Shader.PropertyToID("_SecondaryWaveSpeed");
        static readonly int ID_NormalStrength = Shader.PropertyToID("_NormalStrength");
        static readonly int ID_FlowStrength = Shader.PropertyToID("_FlowStrength");
        static readonly int ID_FlowScale = Shader.PropertyToID("_FlowScale");
        static readonly int ID_FlowSpeed = Shader.PropertyToID("_FlowSpeed");
        static readonly int ID_FoamIntensity = Shader.PropertyToID("_FoamIntensity");
        static readonly int ID_FoamDistance = Shader.PropertyToID("_FoamDistance");
        static readonly int ID_FoamCutoff = Shader.PropertyToID("_FoamCutoff");
        static readonly int ID_FoamSoftness = Shader.PropertyToID("_FoamSoftness");
        static readonly int ID_ContactFoamStrength = Shader.PropertyToID("_ContactFoamStrength");
        static readonly int ID_CausticsIntensity = Shader.PropertyToID("_CausticsIntensity");
        static readonly int ID_CausticsScale = Shader.PropertyToID("_CausticsScale");
        static readonly int ID_CausticsSpeed = Shader.PropertyToID("_CausticsSpeed");
        static readonly int ID_CausticsDepthFade = Shader.PropertyToID("_CausticsDepthFade");
        static readonly int ID_RefractionStrength = Shader.PropertyToID("_RefractionStrength");
        static readonly int ID_SpecularIntensity = Shader.PropertyToID("_SpecularIntensity");
        static readonly int ID_SpecularPower = Shader.PropertyToID("_SpecularPower");
        static readonly int ID_GlintIntensity = Shader.PropertyToID("_GlintIntensity");
        static readonly int ID_RippleStrength = Shader.PropertyToID("_RippleStrength");
        static readonly int ID_RippleSize = Shader.PropertyToID("_RippleSize");
        static readonly int ID_RippleSpeed = Shader.PropertyToID("_RippleSpeed");
        static readonly int ID_RippleFade = Shader.PropertyToID("_RippleFade");
        static readonly int ID_RippleNormalStrength = Shader.PropertyToID("_RippleNormalStrength");
        static readonly int ID_RippleArea = Shader.PropertyToID("_RippleArea");
        /// <summary>
        /// Receives the CPU ripple texture; it is set only when a texture exists, so otherwise the
        /// material keeps whatever texture it already had.
        /// </summary>
        static readonly int ID_RippleRT = Shader.PropertyToID("_RippleRT");

        // ----------------------------------------------------------------- inspector ------

        [Header("Water Type Preset")]
        [Tooltip("Optional 'water type' asset that drives the whole look below (texture pack, caustics type, " +
                 "colors, waves, flow, foam, refraction). Assign one to skin the water in a click; leave empty to tune " +
                 "every field manually. Create via Assets ▸ Create ▸ Features Per Second ▸ Ultimate Procedural Underwater " +
                 "And Islands ▸ Water Settings.")]
        public WaterSettings preset;
        /// <summary>
        /// Takes effect only through the Resolved*Color properties, which also require a preset;
        /// CaptureToPreset still saves the plain shallow/mid/deep fields, not these overrides.
        /// </summary>
        [Tooltip("Keep the preset's whole look but replace its shallow/mid/deep colors with the ones below - lets " +
                 "you reuse a water type with a custom tint. Ignored when no preset is assigned.")]
        public bool overrideColors = false;
        [ColorUsage(true, false)] public Color overrideShallowColor = new Color(0.35f, 0.95f, 0.9f, 1f);
        [ColorUsage(true, false)] public Color overrideMidColor = new Color(0.05f, 0.45f, 0.9f, 1f);
        [ColorUsage(true, false)] public Color overrideDeepColor = new Color(0f, 0.05f, 0.28f, 1f);
        /// <summary>
        /// Serialized so the comparison in OnValidate and GenerateWater survives reloads and saves;
        /// ApplyPreset sets it even to null, so clearing the preset is remembered and a later
        /// reassignment copies values again.
        /// </summary>
        [SerializeField, HideInInspector] WaterSettings _appliedPreset;   // tracks preset changes (inspector + runtime/UI)

        [Header("Generation")]
        [Tooltip("World-space Y of the water surface.")]
        public float waterLevel = 20f;
        [Tooltip("Fit the water to terrain bounds instead of the manual size.")]
        public bool useTerrainBounds = false;
        [Tooltip("Manual water plane size on X/Z (used when Use Terrain Bounds is off).")]
        public Vector2 waterSize = new Vector2(350f, 350f);
        /// <summary>
        /// BuildGridMesh clamps this to 1..400; the default 321 gives 322 x 322 = 103,684 vertices
        /// and 618,246 triangle indices, enough to need 32-bit indices.
        /// </summary>
        [Tooltip("Grid subdivisions per axis. Higher = smoother vertex waves, heavier mesh.")]
        public int gridResolution = 321;
        [Tooltip("Extra padding added around the detected terrain bounds (meters).")]
        public float boundsPadding = 5f;
        /// <summary>
        /// When a root is set, inactive child renderers count too; when empty, FindObjectsByType
        /// returns only active renderers in the scene.
        /// </summary>
        [Tooltip("Root whose child MeshRenderers define the bounds. Empty = whole scene (excluding water).")]
        public Transform terrainRoot;
        [Tooltip("Generate the water automatically when entering Play mode.")]
        public bool generateOnPlay = true;
        [Tooltip("Add a non-trigger MeshCollider to the water surface.")]
        public bool generateMeshCollider = false;

        [Header("Material")]
        public Material waterMaterial;
        /// <summary>
        /// Mapped to a folder name by VariationFolder and copied to and from presets, but
        /// ApplyMaterialSettings does not send it to the material.
        /// </summary>
        public WaterTextureVariation variation = WaterTextureVariation.SoftCartoonShore;
        /// <summary>
        /// Drives both the _REFRACTION_ON keyword and the _RefractionEnabled float in
        /// ApplyMaterialSettings.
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
        /// <summary>
        /// Sent to the shader as at least depthVisibilityNear + 0.01 so the near-to-far range never
        /// collapses or inverts; near 5 with far 3 sends 5.01.
        /// </summary>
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
        public Vector2 waveDirectionA = new Vector2(1f, 0.35f);
        public Vector2 waveDirectionB = new Vector2(-0.45f, 1f);
        public float normalStrength = 0.65f;
        /// <summary>
        /// Negative values are treated as 0, which stops wave, secondary wave, flow and caustics
        /// scrolling; 2 doubles them, so waveSpeed 0.55 reaches the shader as 1.1.
        /// </summary>
        [Tooltip("Global multiplier on wave/flow/caustics scrolling speed.")]
        public float waterSpeed = 1f;

        [Header("Flow")]
        public float flowStrength = 0.12f;
        public float flowScale = 0.08f;
        public float flowSpeed = 0.18f;

        [Header("Foam")]
        public float foamIntensity = 1.5f;
        [Tooltip("Width of the contact-foam band where geometry meets the water surface, in metres (along the view ray). " +
                 "Small values (~0.4-0.8) give crisp shoreline/rock foam; large values smear it.")]
        public float foamDistance = 0.6f;
        public float foamCutoff = 0.3f;
        public float foamSoftness = 0.22f;
        public float contactFoamStrength = 1f;

        [Header("Caustics")]
        [Tooltip("Project animated caustics onto underwater terrain and props (sun + shadows). " +
                 "Requires the Underwater Caustics renderer feature on your URP Renderer.")]
        public bool enableUnderwaterCaustics = true;
        [Tooltip("Seabed caustics pattern:\nClean Lines - the bundled stylized texture.\nCells - procedural Voronoi cell network (relief look).\nSoft - procedural soft dappled blobs.")]
        public WaterCausticsType causticsType = WaterCausticsType.Soft;
        public float causticsIntensity = 0.35f;
        public float causticsScale = -0.5f;
        public float causticsSpeed = 0.35f;
        public float causticsDepthFade = 18f;

        [Header("Refraction & Specular")]
        public float refractionStrength = 0.055f;
        public float specularIntensity = 0.7f;
        public float specularPower = 64f;
        public float glintIntensity = 0.45f;

        [Header("Interactive Ripples")]
        public bool enableCollisionRipples = true;
        /// <summary>
        /// Tested bitwise against the hit object's layer in HandleImpact; the default ~0 sets every
        /// bit and accepts every layer.
        /// </summary>
        public LayerMask rippleCollisionLayers = ~0;
        /// <summary>
        /// Scales impact strength in HandleImpact before the 0..4 clamp, and is also sent to the
        /// shader as _RippleStrength.
        /// </summary>
        public float rippleStrength = 1f;
        /// <summary>
        /// Radius in meters of each impact's disturbance, converted to simulation cells in
        /// AddRipple; also sent to the shader as _RippleSize.
        /// </summary>
        public float rippleRadius = 1.5f;
        /// <summary>
        /// Rounded and clamped to 1..4 simulation steps per frame in StepRipples, so 0.4 still
        /// gives one step and 2.6 gives three.
        /// </summary>
        public float rippleSpeed = 1f;
        /// <summary>
        /// Per-step damping factor, clamped to 0.8..0.999 in StepRipples; at 0.965 a wave keeps
        /// about 0.965^60 ≈ 12% of its height after 60 steps.
        /// </summary>
        public float rippleFade = 0.965f;
        public float rippleNormalStrength = 1f;
        /// <summary>
        /// Snapped by NearestRippleSize: up to 384 gives 256, up to 768 gives 512, anything larger
        /// gives 1024.
        /// </summary>
        [Tooltip("Ripple simulation resolution. 256 / 512 / 1024.")]
        public int rippleTextureSize = 512;

        // -------------------------------------------------------------------- state -------

        GameObject _waterObject;
        /// <summary>
        /// Together with _waterObject above, these point into the generated child and are all reset
        /// by ClearWater; _hasWater turns true only at the end of a successful GenerateWater.
        /// </summary>
        MeshRenderer _renderer;
        Mesh _mesh;
        bool _hasWater;

        // resolved by ResolveBounds (XZ area + center + a water volume depth for trigger colliders)
        Vector2 _resolvedSize = new Vector2(100f, 100f);
        /// <summary>
        /// Height of the ripple trigger volume below the surface: 20 unless terrain bounds are
        /// used, then the gap from the lowest terrain point up to waterLevel, at least 2.
        /// </summary>
        float _resolvedDepth = 20f;
        Vector2 _centerXZ;
        float _surfaceWorldY;
        bool _settingsDirty;                // re-push material settings on the next Update

        // simulation texture (single-component 8-bit, encoded -1..1 around mid-grey)
        Texture2D _rippleTex;
        /// <summary>
        /// Two height buffers of _simSize * _simSize cells in row-major order (index z * n + x);
        /// StepRipples writes each new generation into _ripplePrev and then swaps the references,
        /// so _rippleCur always holds the newest heights.
        /// </summary>
        float[] _rippleCur;
        float[] _ripplePrev;
        /// <summary>
        /// Byte copy of _rippleCur that is uploaded to _rippleTex, one R8 value per cell.
        /// </summary>
        byte[] _ripplePixels;
        /// <summary>
        /// Zero whenever the buffers are released, which AddRipple checks before touching them.
        /// </summary>
        int _simSize;
        /// <summary>
        /// AddRipple sets this 6 s ahead, so stepping stops 6 s after the last disturbance and the
        /// last uploaded heights stay in the texture.
        /// </summary>
        float _simulateUntil;               // simulate only while ripples are needed

        /// <summary>
        /// Packed as (centerX, centerZ, sizeX, sizeZ) in world units; ResolveBoundsAndPlacement
        /// fills it, and AddRipple and the shader both use it to map world XZ to ripple UVs.
        /// </summary>
        Vector4 _rippleArea = new Vector4(0f, 0f, 100f, 100f);

        // ---------------------------------------------------------------- public API ------

        public float SurfaceY => _hasWater ? _surfaceWorldY : waterLevel;
        /// <summary>
        /// SurfaceY above reports waterLevel until water is generated, then the level captured at
        /// generation, so later edits to waterLevel show there only after regenerating.
        /// </summary>
        public bool HasGeneratedWater => _hasWater;

        // ---- queries used by other modules ----------------------------------------------
        // Kept public so other modules read through this API rather than duplicating water
        // logic or poking at this class internals.

        public bool EnableUnderwaterCaustics => enableUnderwaterCaustics;
        /// <summary>
        /// Can be null until GenerateWater assigns a runtime fallback material.
        /// </summary>
        public Material WaterMaterial => waterMaterial;
        public Color CausticsColor => causticsColor;
        public WaterCausticsType CausticsType => causticsType;
        public float CausticsIntensity => causticsIntensity;
        public float CausticsScale => causticsScale;
        public float CausticsSpeed => causticsSpeed;
        public float CausticsDepthFade => causticsDepthFade;

        // Water-surface animation data.
        public float FlowStrength => flowStrength;
        public float FlowScale => flowScale;
        public float FlowSpeed => flowSpeed;
        public float WaterSpeed => waterSpeed;

        // Cached each generate pass (ResolveBoundsAndPlacement) so a caustics consumer
        // doesn't need to re-run terrain-bounds detection every frame.
        public Vector2 CausticsCenterXZ => CenterXZNow;
        /// <summary>
        /// Before generation, these fall back to the transform position and the manual waterSize,
        /// even when useTerrainBounds is on.
        /// </summary>
        public Vector2 CausticsHalfExtentsXZ => SizeXZNow * 0.5f;

        Vector2 CenterXZNow => (_hasWater) ? _centerXZ : new Vector2(transform.position.x, transform.position.z);
        Vector2 SizeXZNow => _hasWater ? _resolvedSize : waterSize;

        /// <summary>
        /// Axis-aligned footprint test in XZ with inclusive edges; height is ignored. For a 350 x
        /// 350 surface at the origin with margin 1, the half-extent is 176, so x = 176 is inside
        /// and x = 176.5 is not.
        /// </summary>
        public bool ContainsXZ(Vector3 worldPos, float margin = 0f)
        {
            Vector2 half = (SizeXZNow * 0.5f) + new Vector2(margin, margin);
            Vector2 c = CenterXZNow;
            return Mathf.Abs(worldPos.x - c.x) <= half.x && Mathf.Abs(worldPos.z - c.y) <= half.y;
        }

        // entry-point helpers for other modules / UI (no separate water logic needed elsewhere)
        public static bool TryGetSurfaceYAt(Vector3 worldPos, out float surfaceY)
        {
            // Checks every registered module whose footprint, widened by 1 m, holds the point and
            // keeps the highest surface; with overlapping surfaces at 20 and 25 the result is 25.
            // Returns false with negative infinity when none match.
            surfaceY = float.NegativeInfinity;
            bool found = false;
            for (int i = 0; i < s_instances.Count; i++)
            {
                WaterModule w = s_instances[i];
                // Destroyed modules compare equal to null in Unity and are skipped along with
                // modules whose footprint misses the point.
                if (w == null || !w.ContainsXZ(worldPos, 1f)) continue;
                float y = w.SurfaceY;
                if (!found || y > surfaceY) { surfaceY = y; found = true; }
            }
            return found;
        }

        /// <summary>
        /// Only a point strictly below the surface counts; a point exactly at the surface height,
        /// or outside every footprint, is not underwater.
        /// </summary>
        public static bool IsUnderwater(Vector3 worldPos, out float surfaceY)
        {
            return TryGetSurfaceYAt(worldPos, out surfaceY) && worldPos.y < surfaceY;
        }

        // --------------------------------------------------------------- unity messages -----

        void Start()
        {
            // Runs only in Play mode and only when this module has not already generated water;
            // GenerateWater replaces any same-named child left in the scene rather than adding a
            // second one.
            if (Application.isPlaying && generateOnPlay && !_hasWater) GenerateWater();
        }

        void OnEnable()
        {
            // Registration is guarded so the list holds each module at most once.
            if (!s_instances.Contains(this)) s_instances.Add(this);
            // Water that is still there gets back the ripple texture that OnDisable released.
            if (_hasWater && _rippleTex == null)
            {
                // Recreating the texture resets the simulation to flat, and ApplyMaterialSettings
                // then binds the new texture and the ripple area to the material.
                CreateRippleTexture();
                if (waterMaterial != null) ApplyMaterialSettings(waterMaterial);
            }
        }

        void OnDisable()
        {
            // A disabled module holds no ripple texture or buffers, but the generated child object
            // and mesh stay in place.
            s_instances.Remove(this);
            ReleaseRipple();
        }

        /// <summary>
        /// Releasing again is harmless because ReleaseRipple tolerates fields that are already
        /// null.
        /// </summary>
        void OnDestroy() { ReleaseRipple(); }

        void OnValidate()
        {
            // If the assigned water-type preset changed, apply it before pushing values to the
            // material. Compared against the last-applied preset rather than on every validate,
            // so later manual edits still override the preset's values.
            if (preset != _appliedPreset) ApplyPreset();

            // Outside Play mode the values are pushed immediately; the dirty flag also makes the
            // next Update push them.
            _settingsDirty = true;
            if (!Application.isPlaying && waterMaterial != null) ApplyMaterialSettings(waterMaterial);
        }

        void Update()
        {
            // keep the shared underwater-caustics globals in sync (cheap when already up to date)
            UnderwaterCausticsGlobals.Refresh();

            // Consumes the flag that OnValidate sets, so inspector edits made during Play mode
            // reach the material at most once per frame.
            if (_settingsDirty && waterMaterial != null)
            {
                _settingsDirty = false;
                ApplyMaterialSettings(waterMaterial);
            }

            // The simulation steps only in Play mode, only while a texture exists, and only until
            // _simulateUntil passes.
            if (!Application.isPlaying || _rippleTex == null) return;
            if (Time.time > _simulateUntil) return;

            StepRipples();
        }

        // ------------------------------------------------------------- preset -------------

        /// <summary>
        /// Copy the assigned water-type preset asset's values onto this module's serialized fields.
        /// No-op when no preset is assigned. Call <see cref="SetPreset"/> (not this) to also regenerate.
        /// </summary>
        public void ApplyPreset()
        {
            // Recorded before the null check so that clearing the preset is also remembered. All
            // look fields are copied; generation, ripple and override-color fields are left alone.
            _appliedPreset = preset;
            if (preset == null) return;

            variation = preset.variation;
            causticsType = preset.causticsType;
            enableRefraction = preset.enableRefraction;
            shallowColor = preset.shallowColor;
            midColor = preset.midColor;
            deepColor = preset.deepColor;
            foamColor = preset.foamColor;
            causticsColor = preset.causticsColor;
            waterTransparency = preset.waterTransparency;
            depthVisibilityNear = preset.depthVisibilityNear;
            depthVisibilityFar = preset.depthVisibilityFar;
            depthDarkeningPower = preset.depthDarkeningPower;
            depthAbsorptionStrength = preset.depthAbsorptionStrength;
            waveAmplitude = preset.waveAmplitude;
            waveScale = preset.waveScale;
            waveSpeed = preset.waveSpeed;
            secondaryWaveAmplitude = preset.secondaryWaveAmplitude;
            secondaryWaveScale = preset.secondaryWaveScale;
            secondaryWaveSpeed = preset.secondaryWaveSpeed;
            waveDirectionA = preset.waveDirectionA;
            waveDirectionB = preset.waveDirectionB;
            normalStrength = preset.normalStrength;
            waterSpeed = preset.waterSpeed;
            flowStrength = preset.flowStrength;
            flowScale = preset.flowScale;
            flowSpeed = preset.flowSpeed;
            foamIntensity = preset.foamIntensity;
            foamDistance = preset.foamDistance;
            foamCutoff = preset.foamCutoff;
            foamSoftness = preset.foamSoftness;
            contactFoamStrength = preset.contactFoamStrength;
            enableUnderwaterCaustics = preset.enableUnderwaterCaustics;
            causticsIntensity = preset.causticsIntensity;
            causticsScale = preset.causticsScale;
            causticsSpeed = preset.causticsSpeed;
            causticsDepthFade = preset.causticsDepthFade;
            refractionStrength = preset.refractionStrength;
            specularIntensity = preset.specularIntensity;
            specularPower = preset.specularPower;
            glintIntensity = preset.glintIntensity;

            // Pushed right away so the material shows the preset even before the water is
            // regenerated.
            if (waterMaterial != null) ApplyMaterialSettings(waterMaterial);
        }

        /// <summary>Assign a preset at runtime (e.g. from a UI dropdown) and rebuild the water with it.</summary>
        public void SetPreset(WaterSettings newPreset, bool regenerate = true)
        {
            // ApplyPreset runs unconditionally here, so reassigning the same preset restores its
            // values over manual edits; GenerateWater then finds the preset already applied and
            // does not copy again.
            preset = newPreset;
            ApplyPreset();
            if (regenerate) GenerateWater();
        }

        /// <summary>
        /// Save this module's current look into the given preset asset (inverse of <see cref="ApplyPreset"/>).
        /// </summary>
        public void CaptureToPreset(WaterSettings dst)
        {
            // A null target is ignored. The module's own colors are written, not the override
            // colors, and generation and ripple settings are not copied.
            if (dst == null) return;
            dst.variation = variation;
            dst.causticsType = causticsType;
            dst.enableRefraction = enableRefraction;
            dst.shallowColor = shallowColor;
            dst.midColor = midColor;
            dst.deepColor = deepColor;
            dst.foamColor = foamColor;
            dst.causticsColor = causticsColor;
            dst.waterTransparency = waterTransparency;
            dst.depthVisibilityNear = depthVisibilityNear;
            dst.depthVisibilityFar = depthVisibilityFar;
            dst.depthDarkeningPower = depthDarkeningPower;
            dst.depthAbsorptionStrength = depthAbsorptionStrength;
            dst.waveAmplitude = waveAmplitude;
            dst.waveScale = waveScale;
            dst.waveSpeed = waveSpeed;
            dst.secondaryWaveAmplitude = secondaryWaveAmplitude;
            dst.secondaryWaveScale = secondaryWaveScale;
            dst.secondaryWaveSpeed = secondaryWaveSpeed;
            dst.waveDirectionA = waveDirectionA;
            dst.waveDirectionB = waveDirectionB;
            dst.normalStrength = normalStrength;
            dst.waterSpeed = waterSpeed;
            dst.flowStrength = flowStrength;
            dst.flowScale = flowScale;
            dst.flowSpeed = flowSpeed;
            dst.foamIntensity = foamIntensity;
            dst.foamDistance = foamDistance;
            dst.foamCutoff = foamCutoff;
            dst.foamSoftness = foamSoftness;
            dst.contactFoamStrength = contactFoamStrength;
            dst.enableUnderwaterCaustics = enableUnderwaterCaustics;
            dst.causticsIntensity = causticsIntensity;
            dst.causticsScale = causticsScale;
            dst.causticsSpeed = causticsSpeed;
            dst.causticsDepthFade = causticsDepthFade;
            dst.refractionStrength = refractionStrength;
            dst.specularIntensity = specularIntensity;
            dst.specularPower = specularPower;
            dst.glintIntensity = glintIntensity;
        }

        // Colors resolve from the active preset + optional per-module override. Read at every
        // material-apply call site so a preset change or "Override Colors" toggle is reflected
        // immediately without touching the underlying preset asset.
        Color ResolvedShallowColor => (preset != null && overrideColors) ? overrideShallowColor : shallowColor;
        /// <summary>
        /// Like ResolvedShallowColor above, an override applies only when a preset is assigned and
        /// overrideColors is on; without a preset the toggle is ignored and the plain color fields
        /// are used.
        /// </summary>
        Color ResolvedMidColor => (preset != null && overrideColors) ? overrideMidColor : midColor;
        Color ResolvedDeepColor => (preset != null && overrideColors) ? overrideDeepColor : deepColor;

        // ------------------------------------------------------- generation / lifecycle -----

        public void GenerateWater()
        {
            // keep the preset's whole look even across a path that skipped OnValidate (e.g. a
            // direct field assign from the editor window or a UI dropdown). No-op when nothing changed.
            if (preset != null && preset != _appliedPreset) ApplyPreset();

            // Clearing first removes the previous child, mesh and ripple buffers, so repeated
            // calls replace the surface instead of stacking surfaces.
            ClearWater();
            // Must run before CreateRippleTexture, BuildWaterObject and ApplyMaterialSettings,
            // which read the _rippleArea, _resolvedSize, _centerXZ and _surfaceWorldY it sets.
            ResolveBoundsAndPlacement();

            CreateRippleTexture();

            // A material created here stays assigned to waterMaterial, so later generations reuse
            // it instead of building another.
            if (waterMaterial == null)
            {
                // no material assigned: build one from the shader at runtime
                waterMaterial = CreateRuntimeMaterialFallback();
            }

            if (waterMaterial == null)
            {
                // Shader itself is missing - water can't be drawn at all.
                Debug.LogError(LogPrefix + " Could not find shader '" + ShaderName + "'. Water not generated.", this);
                return;
            }

            BuildWaterObject();
            // _hasWater is still false at this point, but the ripple texture created above is
            // non-null, so the ripple area and texture are still bound.
            ApplyMaterialSettings(waterMaterial);
            EnsureUrpCameraTextures();
            _hasWater = true;

            Debug.Log(LogPrefix + " Generated water (" + _resolvedSize.x.ToString("0.#") + " x " + _resolvedSize.y.ToString("0.#")
                      + " m, res " + gridResolution + ").", this);
        }

        public void ClearWater()
        {
            // Walks children from last to first because DestroyImmediate in edit mode removes a
            // child at once and would shift later indices; matching by name also removes water
            // that _waterObject no longer points to.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                if (child != null && child.name == WaterObjectName) SafeDestroy(child.gameObject);
            }

            // The mesh is created in code and referenced through sharedMesh, so it is destroyed
            // separately; destroying the child object alone would not free it.
            SafeDestroy(_mesh);
            _mesh = null;

            ReleaseRipple();

            _waterObject = null;
            _renderer = null;
            _hasWater = false;
        }

        // -------------------------------------------------------------- geometry helpers ----

        void ResolveBoundsAndPlacement()
        {
            // decide footprint (XZ) and center; Y comes from waterLevel
            Vector2 size = waterSize;
            // Y always comes from waterLevel; without usable terrain bounds the plane is centered
            // on the transform and uses the manual size.
            Vector3 center = new Vector3(transform.position.x, waterLevel, transform.position.z);
            _resolvedDepth = 20f;

            if (useTerrainBounds)
            {
                if (TryGetTerrainBounds(out Bounds b))
                {
                    // Padding is added on both sides: bounds of 200 x 150 with padding 5 give 210
                    // x 160.
                    size = new Vector2(b.size.x + boundsPadding * 2f, b.size.z + boundsPadding * 2f);
                    center = new Vector3(b.center.x, waterLevel, b.center.z);
                    // With waterLevel 20 and the lowest terrain point at 0 the depth is 20; with
                    // the lowest point at 19 it is raised to the minimum of 2.
                    _resolvedDepth = Mathf.Max(2f, waterLevel - b.min.y);
                }
            }

            // Each side is at least 1 m, so a zero or negative manual size still yields a usable
            // mesh and a non-zero ripple area.
            size.x = Mathf.Max(1f, size.x);
            size.y = Mathf.Max(1f, size.y);
            _resolvedSize = size;
            _centerXZ = new Vector2(center.x, center.z);
            _surfaceWorldY = waterLevel;

            _rippleArea = new Vector4(center.x, center.z, size.x, size.y);
        }

        bool TryGetTerrainBounds(out Bounds bounds)
        {
            bounds = new Bounds();
            bool found = false;

            // With a root, inactive children are included (the true argument); without one, only
            // active renderers in the scene are returned.
            MeshRenderer[] renderers = (terrainRoot != null)
                ? terrainRoot.GetComponentsInChildren<MeshRenderer>(true)
                : FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None);

            foreach (MeshRenderer mr in renderers)
            {
                if (mr == null) continue;
                // ignore the water objects themselves when picking terrain bounds (the module
                // usually sits on the landscape object, above the terrain's own renderers)
                if (mr.name == WaterObjectName) continue;

                // Starting from the first renderer's bounds, rather than the default Bounds at the
                // origin, keeps the origin from being pulled into the result.
                if (!found)
                {
                    bounds = mr.bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(mr.bounds);
                }
            }

            // False when no renderer qualifies, and ResolveBoundsAndPlacement then keeps the
            // manual size and transform-centered placement.
            return found;
        }

        void BuildWaterObject()
        {
            GameObject go = new GameObject(WaterObjectName);
            // Position and rotation are then set in world space, so they ignore the parent's
            // transform, but localScale = one means a scaled parent still scales the surface.
            go.transform.SetParent(transform, true);
            go.transform.position = new Vector3(_centerXZ.x, _surfaceWorldY, _centerXZ.y);
            go.transform.rotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            // Vertices are local offsets around this child, so the center is passed only to build
            // the world-space UVs.
            _mesh = BuildGridMesh(_resolvedSize, gridResolution, _centerXZ);

            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = _mesh;

            _renderer = go.AddComponent<MeshRenderer>();
            _renderer.sharedMaterial = waterMaterial;
            _renderer.shadowCastingMode = ShadowCastingMode.Off;
            _renderer.receiveShadows = false;
            // the surface writes no per-object motion vectors
            _renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;

            // Shares the render mesh, so the collider is the flat plane at water level without the
            // shader's wave displacement.
            if (generateMeshCollider)
            {
                MeshCollider mc = go.AddComponent<MeshCollider>();
                mc.sharedMesh = _mesh;        // non-trigger surface collider
            }

            if (enableCollisionRipples)
            {
                // volumetric TRIGGER under the surface so ground contact can drive ripples
                float depth = Mathf.Max(2f, _resolvedDepth);
                BoxCollider bc = go.AddComponent<BoxCollider>();
                bc.isTrigger = true;
                // The box covers the full footprint, and its center at -depth/2 + 0.05 puts its
                // top 0.05 m above the surface: with depth 20 it spans local Y -19.95 to 0.05, so
                // an object touching the surface is already inside.
                bc.size = new Vector3(_resolvedSize.x, depth, _resolvedSize.y);
                bc.center = new Vector3(0f, -depth * 0.5f + 0.05f, 0f);

                // The receiver gets this module as Owner; NotifyTrigger and NotifyCollision below
                // are the public entry points that turn such events into ripples.
                WaterRippleCollisionReceiver rcv = go.AddComponent<WaterRippleCollisionReceiver>();
                rcv.Owner = this;
            }

            _waterObject = go;
        }

        Mesh BuildGridMesh(Vector2 size, int resolution, Vector2 centerXZ)
        {
            // Resolution is clamped to 1..400 cells per axis; stride is the number of vertices per
            // row, one more than the number of cells.
            int res = Mathf.Clamp(resolution, 1, 400);
            int stride = res + 1;
            int vertexCount = stride * stride;

            Vector3[] verts = new Vector3[vertexCount];
            Vector2[] uv = new Vector2[vertexCount];
            Vector3[] normals = new Vector3[vertexCount];
            Vector4[] tangents = new Vector4[vertexCount];

            float halfX = size.x * 0.5f;
            float halfZ = size.y * 0.5f;

            for (int z = 0; z < stride; z++)
            {
                // Vertices run evenly from -half to +half on each axis; with size 350 and res 321
                // the spacing is 350 / 321 ≈ 1.09 m.
                float tz = (float)z / res;
                float wz = Mathf.Lerp(-halfZ, halfZ, tz);

                for (int x = 0; x < stride; x++)
                {
                    float tx = (float)x / res;
                    float wx = Mathf.Lerp(-halfX, halfX, tx);

                    int i = z * stride + x;
                    // flat plane at the water level; the shader displaces the waves
                    verts[i] = new Vector3(wx, 0f, wz);
                    // world-space UVs so textures line up across separately generated surfaces
                    uv[i] = new Vector2((wx + centerXZ.x) * 0.05f, (wz + centerXZ.y) * 0.05f);
                    // The UV scale of 0.05 makes textures repeat every 20 m of world space;
                    // normals point straight up because the mesh itself is flat.
                    normals[i] = Vector3.up;
                    tangents[i] = new Vector4(1f, 0f, 0f, -1f);
                }
            }

            // Each grid cell becomes two triangles that share the i0-i3 diagonal, so res 321 needs
            // 321 * 321 * 6 = 618,246 indices.
            int[] tris = new int[(res * res) * 6];
            int t = 0;
            for (int z = 0; z < res; z++)
            {
                for (int x = 0; x < res; x++)
                {
                    // i0 and i1 are a cell's two corners on row z; i2 and i3 are the corners
                    // directly across on row z + 1.
                    int i0 = z * stride + x;
                    int i1 = i0 + 1;
                    int i2 = i0 + stride;
                    int i3 = i2 + 1;
                    tris[t++] = i0; tris[t++] = i2; tris[t++] = i3;
                    tris[t++] = i0; tris[t++] = i3; tris[t++] = i1;
                }
            }

            Mesh m = new Mesh();
            m.name = MeshName;
            // 16-bit indices address at most 65,535 vertices, so larger grids switch to 32-bit;
            // the 65000 threshold sits just under that limit.
            if (vertexCount > 65000) m.indexFormat = IndexFormat.UInt32;
            m.SetVertices(verts);
            m.SetUVs(0, uv);
            m.SetNormals(normals);
            m.SetTangents(tangents);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // ----------------------------------------------------------- ripple simulation ------

        void CreateRippleTexture()
        {
            // Releasing first means repeated calls never keep an older texture or buffers alive.
            ReleaseRipple();

            int size = NearestRippleSize(rippleTextureSize);
            _simSize = size;
            _rippleCur = new float[size * size];
            _ripplePrev = new float[size * size];
            _ripplePixels = new byte[size * size];
            // Every byte starts at 128, mid-grey, as the flat surface before any simulation step.
            for (int i = 0; i < _ripplePixels.Length; i++) _ripplePixels[i] = 128; // flat mid-grey

            // Single 8-bit channel, no mipmaps, linear rather than sRGB so each byte maps directly
            // to height; DontSave keeps the texture out of scene saves.
            _rippleTex = new Texture2D(size, size, TextureFormat.R8, false, true);
            _rippleTex.name = "FPS_WaterRippleRT";
            _rippleTex.wrapMode = TextureWrapMode.Clamp;
            _rippleTex.filterMode = FilterMode.Bilinear;
            _rippleTex.hideFlags = HideFlags.DontSave;
            _rippleTex.SetPixelData(_ripplePixels, 0, 0);
            _rippleTex.Apply(false);
        }

        void StepRipples()
        {
            int n = _simSize;
            float fade = Mathf.Clamp(rippleFade, 0.8f, 0.999f);
            int steps = Mathf.Clamp(Mathf.RoundToInt(rippleSpeed), 1, 4);

            for (int s = 0; s < steps; s++)
            {
                // Border rows and columns are never written here or in AddRipple, so they stay at
                // zero and act as fixed edges.
                for (int z = 1; z < n - 1; z++)
                {
                    int row = z * n;
                    for (int x = 1; x < n - 1; x++)
                    {
                        int i = row + x;
                        // Two-buffer wave step: half the sum of the four neighbors minus the
                        // previous height. With all four neighbors at 0.5 and a previous height of
                        // 0, next is 1.0, stored as 0.965 at the default fade.
                        float sum = (_rippleCur[i - 1] + _rippleCur[i + 1] + _rippleCur[i - n] + _rippleCur[i + n]) * 0.5f;
                        float next = sum - _ripplePrev[i];
                        // Overwriting _ripplePrev in place works because each cell's old previous
                        // value is read only by that same cell.
                        _ripplePrev[i] = next * fade;
                    }
                }

                // ping-pong
                float[] tmp = _rippleCur;
                // After the swap the freshly written generation is current and the old current
                // becomes the previous buffer for the next step.
                _rippleCur = _ripplePrev;
                _ripplePrev = tmp;
            }

            // Heights are clamped to -1..1 and mapped linearly to 0..255 with truncation, so -1
            // gives 0, 0 gives 127 and 1 gives 255.
            for (int i = 0; i < _rippleCur.Length; i++)
            {
                float v = Mathf.Clamp(_rippleCur[i], -1f, 1f);
                _ripplePixels[i] = (byte)(Mathf.Clamp01(0.5f + 0.5f * v) * 255f);
            }

            // The whole texture is uploaded on each simulated frame; Apply(false) skips mipmap
            // generation.
            _rippleTex.SetPixelData(_ripplePixels, 0, 0);
            _rippleTex.Apply(false);
        }

        void ReleaseRipple()
        {
            SafeDestroy(_rippleTex);
            _rippleTex = null;
            _rippleCur = null;
            _ripplePrev = null;
            _ripplePixels = null;
            // With _simSize at zero, AddRipple ignores calls until a texture exists again.
            _simSize = 0;
        }

        /// <summary>
        /// Inject a ripple "disturbance" at a world position. Centered on the water mesh in XZ.
        /// strength 0..4, radius in meters.
        /// </summary>
        public void AddRipple(Vector3 worldPosition, float strength, float radius)
        {
            // Ignored while no simulation exists, for example before generation or while the
            // module is disabled.
            if (_rippleTex == null || _simSize <= 0) return;

            // Dividing by the area's full width and depth and adding 0.5 maps its centre to u=0.5
            // and its edges to 0 and 1. The 0.001 floor only guards against division by zero.
            float sizeX = Mathf.Max(_rippleArea.z, 0.001f);
            float sizeZ = Mathf.Max(_rippleArea.w, 0.001f);
            // With the area centered at x = 0 and 350 wide, x = 87.5 gives u = 87.5 / 350 + 0.5 =
            // 0.75; points beyond the edges are dropped on the next line.
            float u = (worldPosition.x - _rippleArea.x) / sizeX + 0.5f;
            float v = (worldPosition.z - _rippleArea.y) / sizeZ + 0.5f;
            if (u < 0f || u > 1f || v < 0f || v > 1f) return; // outside the simulated extent

            int n = _simSize;
            // The center cell is kept off the fixed border; with n = 512, u = 0.75 gives cx =
            // round(383.25) = 383.
            int cx = Mathf.Clamp(Mathf.RoundToInt(u * (n - 1)), 1, n - 2);
            int cz = Mathf.Clamp(Mathf.RoundToInt(v * (n - 1)), 1, n - 2);
            // The cell radius comes from the X extent only: 1.5 m on a 350 m area at n = 512 gives
            // round(2.19) = 2 cells, with a minimum of 1.
            int rpx = Mathf.Max(1, Mathf.RoundToInt(radius / sizeX * n));

            float s = Mathf.Clamp(strength, 0f, 4f);

            int radiusSq = rpx * rpx;
            for (int oz = -rpx; oz <= rpx; oz++)
            {
                int z = cz + oz;
                if (z < 1 || z > n - 2) continue;
                for (int ox = -rpx; ox <= rpx; ox++)
                {
                    int distSq = ox * ox + oz * oz;
                    if (distSq > radiusSq) continue;

                    int x = cx + ox;
                    if (x < 1 || x > n - 2) continue;

                    // Linear cone falloff: the center cell gets full strength, a neighbor 1 cell
                    // away half, a diagonal neighbor about 0.29, and cells at distance rpx
                    // nothing.
                    float fall = 1f - Mathf.Sqrt(distSq) / rpx;
                    int cell = z * n + x;
                    // Added to the current heights, so repeated hits stack; only the encoded
                    // texture value is clamped, not the buffer.
                    _rippleCur[cell] += s * fall;
                }
            }

            // wake the sim so the disturbance actually propagates/decays
            _simulateUntil = Time.time + 6f;
        }

        // ----------------------------------------------------- trigger / collision FX -------

        public void NotifyTrigger(Collider other)
        {
            if (other == null) return;
            // Uses the collider's bounds center dropped onto the surface height and the attached
            // rigidbody's velocity if there is one; a collider without a rigidbody makes a speed-0
            // ripple.
            Vector3 c = other.bounds.center;
            Vector3 v = (other.attachedRigidbody != null) ? other.attachedRigidbody.linearVelocity : Vector3.zero;
            HandleImpact(other.gameObject, new Vector3(c.x, _surfaceWorldY, c.z), v);
        }

        public void NotifyCollision(Collision collision)
        {
            if (collision == null) return;
            // Uses the first contact point if any, otherwise the other object's position,
            // flattened onto the surface height.
            Vector3 p = (collision.contactCount > 0) ? collision.GetContact(0).point : collision.transform.position;
            HandleImpact(collision.gameObject, new Vector3(p.x, _surfaceWorldY, p.z), collision.relativeVelocity);
        }

        void HandleImpact(GameObject go, Vector3 surfacePoint, Vector3 relativeVelocity)
        {
            if (!enableCollisionRipples || go == null) return;
            // The object's layer bit must be set in the mask, or the impact is ignored.
            if ((rippleCollisionLayers.value & (1 << go.layer)) == 0) return;

            float speed = relativeVelocity.magnitude;
            // Strength grows with speed: with rippleStrength 1 it is 0.5 at rest and 2.0 at 10
            // m/s, and 30 m/s would give 5, which is clamped to 4.
            float s = Mathf.Clamp(rippleStrength * (0.5f + speed * 0.15f), 0f, 4f);
            AddRipple(surfacePoint, s, rippleRadius);
        }

        // --------------------------------------------------------- material helpers ---------

        /// <summary>
        /// Fallback used when no water material is assigned: creates an unsaved material
        /// instance from the water shader, or returns null when the shader can't be found.
        /// </summary>
        Material CreateRuntimeMaterialFallback()
        {
            // Looks the shader up by its full name; in a player build this succeeds only if the
            // shader is included in the build.
            Shader shader = Shader.Find(ShaderName);
            if (shader == null) return null;

            Material m = new Material(shader);
            m.name = "M_InteractiveWater_RuntimeInstance";
            // DontSave keeps this runtime material from being written into the scene; ClearWater
            // does not destroy it.
            m.hideFlags = HideFlags.DontSave;
            return m;
        }

        public void ApplyMaterialSettings(Material m)
        {
            if (m == null) return;

            // colors
            m.SetColor(ID_ShallowColor, ResolvedShallowColor);
            m.SetColor(ID_MidColor, ResolvedMidColor);
            m.SetColor(ID_DeepColor, ResolvedDeepColor);
            m.SetColor(ID_FoamColor, foamColor);
            m.SetColor(ID_CausticsColor, causticsColor);

            // visibility
            m.SetFloat(ID_WaterTransparency, waterTransparency);
            m.SetFloat(ID_DepthVisibilityNear, depthVisibilityNear);
            m.SetFloat(ID_DepthVisibilityFar, Mathf.Max(depthVisibilityFar, depthVisibilityNear + 0.01f));
            m.SetFloat(ID_DepthDarkeningPower, depthDarkeningPower);
            m.SetFloat(ID_DepthAbsorptionStrength, depthAbsorptionStrength);

            // waves
            float speed = Mathf.Max(0f, waterSpeed);
            // Only the speed terms use the global multiplier computed above; amplitudes, scales
            // and directions pass through unchanged.
            m.SetFloat(ID_WaveAmplitude, waveAmplitude);
            m.SetFloat(ID_WaveScale, waveScale);
            m.SetFloat(ID_WaveSpeed, waveSpeed * speed);
            m.SetVector(ID_WaveDirectionA, new Vector4(waveDirectionA.x, waveDirectionA.y, 0f, 0f));
            m.SetVector(ID_WaveDirectionB, new Vector4(waveDirectionB.x, waveDirectionB.y, 0f, 0f));
            m.SetFloat(ID_SecondaryWaveAmplitude, secondaryWaveAmplitude);
            m.SetFloat(ID_SecondaryWaveScale, secondaryWaveScale);
            m.SetFloat(ID_SecondaryWaveSpeed, secondaryWaveSpeed * speed);
            m.SetFloat(ID_NormalStrength, normalStrength);

            // flow
            m.SetFloat(ID_FlowStrength, flowStrength);
            m.SetFloat(ID_FlowScale, flowScale);
            m.SetFloat(ID_FlowSpeed, flowSpeed * speed);

            // foam
            m.SetFloat(ID_FoamIntensity, foamIntensity);
            m.SetFloat(ID_FoamDistance, foamDistance);
            m.SetFloat(ID_FoamCutoff, foamCutoff);
            m.SetFloat(ID_FoamSoftness, foamSoftness);
            m.SetFloat(ID_ContactFoamStrength, contactFoamStrength);

            // caustics
            m.SetFloat(ID_CausticsIntensity, causticsIntensity);
            m.SetFloat(ID_CausticsScale, causticsScale);
            m.SetFloat(ID_CausticsSpeed, causticsSpeed * speed);
            m.SetFloat(ID_CausticsDepthFade, causticsDepthFade);

            // refraction / specular
            m.SetFloat(ID_RefractionStrength, refractionStrength);
            m.SetFloat(ID_SpecularIntensity, specularIntensity);
            m.SetFloat(ID_SpecularPower, specularPower);
            m.SetFloat(ID_GlintIntensity, glintIntensity);

            // ripples
            m.SetFloat(ID_RippleStrength, rippleStrength);
            m.SetFloat(ID_RippleSize, rippleRadius);
            m.SetFloat(ID_RippleSpeed, rippleSpeed);
            m.SetFloat(ID_RippleFade, rippleFade);
            m.SetFloat(ID_RippleNormalStrength, rippleNormalStrength);
            // The ripple area and texture are bound only once water exists or a texture is
            // allocated; before that the material keeps whatever values it had.
            if (_hasWater || _rippleTex != null)
            {
                m.SetVector(ID_RippleArea, _rippleArea);
                if (_rippleTex != null) m.SetTexture(ID_RippleRT, _rippleTex);
            }

            // refraction toggle
            if (enableRefraction) m.EnableKeyword("_REFRACTION_ON");
            else m.DisableKeyword("_REFRACTION_ON");
            // The float mirrors the keyword as 1 or 0.
            m.SetFloat("_RefractionEnabled", enableRefraction ? 1f : 0f);
        }

        // Refraction samples the camera's opaque texture and the depth fade its depth texture, so
        // URP must render both for the water to look right.
        void EnsureUrpCameraTextures()
        {
            // Changes the active URP asset itself, so every camera rendered with that pipeline
            // asset gets the opaque and depth textures.
            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            {
                urp.supportsCameraOpaqueTexture = true;
                urp.supportsCameraDepthTexture = true;
            }

            // Only the camera tagged MainCamera is configured; with none, the method stops after
            // updating the pipeline asset.
            Camera cam = Camera.main;
            if (cam == null) return;
            UniversalAdditionalCameraData cameraData = cam.GetUniversalAdditionalCameraData();
            cameraData.requiresColorTexture = true;
            cameraData.requiresDepthTexture = true;
        }

        // -------------------------------------------------------------- misc helpers --------

        static void SafeDestroy(Object o)
        {
            // Destroy is deferred and allowed only in Play mode, so edit-mode cleanup uses
            // DestroyImmediate instead.
            if (o == null) return;
            if (Application.isPlaying) Object.Destroy(o);
            else Object.DestroyImmediate(o);
        }

        static int NearestRippleSize(int value)
        {
            // Snaps to a supported size at the midpoints between sizes: 384 and below gives 256,
            // up to 768 gives 512, above that 1024; for example 600 gives 512.
            if (value <= 384) return 256;
            if (value <= 768) return 512;
            return 1024;
        }

        public static string VariationFolder(WaterTextureVariation v)
        {
            // Maps each variation to its texture folder name; any value not listed falls back to
            // the first folder.
            switch (v)
            {
                case WaterTextureVariation.CrystalLagoon: return "01_Crystal_Lagoon";
                case WaterTextureVariation.TropicalRockPool: return "02_Tropical_Rock_Pool";
                case WaterTextureVariation.DeepClearBlue: return "03_Deep_Clear_Blue";
                case WaterTextureVariation.SoftCartoonShore: return "04_Soft_Cartoon_Shore";
                case WaterTextureVariation.GoldenCausticClear: return "05_Golden_Caustic_Clear";
                default: return "01_Crystal_Lagoon";
            }
        }
    }
}
