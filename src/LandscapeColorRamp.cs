/*
 * Keeps a terrain material's shader inputs in sync with the landscape every frame, in the editor
 * as well as in play mode. OnEnable finds the mesh generator on the same object and installs a
 * five-key gradient from dark green to near white when none is set. Update then calls Apply, which
 * writes the world height and the slope weight, and in Height Gradient mode bakes the gradient
 * into a 64-by-1 texture assigned as the ramp. Every write is guarded by HasProperty, so a
 * material without one of these properties is left alone for it.
 */
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Drives the terrain material: in Height Gradient mode it bakes the gradient into the
    /// material's ramp texture, and in every mode it feeds the world height and the slope
    /// weight to the shader.
    /// </summary>
    [ExecuteAlways]
    [AddComponentMenu("BelnoDor/Ultimate Procedural Underwater And Islands/Landscape Color Ramp")]
    public sealed class LandscapeColorRamp : MonoBehaviour
    {
        [Tooltip("The material this drives — normally the same one the terrain renders with.")]
        public Material material;
        [Tooltip("How the terrain surface is coloured.\nTexture Layers: real textures blended by height (the default, looks like a proper material).\nHeight Gradient: cheap flat colour straight from a gradient.")]
        public LandscapeColoringMode mode = LandscapeColoringMode.TextureLayers;
        [Tooltip("The colour ramp used in Height Gradient mode. Left edge = bottom of the world (valleys), right edge = top (peaks).")]
        public Gradient gradient;
        [Tooltip("How much slope shifts the colour, adding variety to cliffs.\nHigher = slopes stand out more strongly.\nLower (0) = colour follows pure height only.")]
        public float normalOffsetWeight = 0.2f;
        [Tooltip("The mesh generator used to read the world's height range. Filled in automatically.")]
        public MarchingCubesMeshGenerator meshGenerator;

        /// <summary>
        /// Each pixel i samples the gradient at i / 63, so pixel 0 is the bottom of the world and
        /// pixel 63 the top.
        /// </summary>
        const int TextureResolution = 64;

        /// <summary>
        /// Property IDs are looked up once for the type instead of hashing the names on every
        /// Apply.
        /// </summary>
        static readonly int RampId = Shader.PropertyToID("ramp");
        static readonly int BoundsYId = Shader.PropertyToID("boundsY");
        static readonly int NormalOffsetWeightId = Shader.PropertyToID("normalOffsetWeight");

        /// <summary>
        /// Created lazily by EnsureTexture and reused across frames.
        /// </summary>
        Texture2D _texture;

        void OnEnable()
        {
            if (meshGenerator == null)
            {
                meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
            }

            EnsureDefaultGradient();
        }

        void Update()
        {
            // With ExecuteAlways this also runs in the editor, so gradient or weight edits show
            // without entering play mode.
            Apply();
        }
        public void Apply()
        {
            if (material == null)
            {
                return;
            }

            if (meshGenerator == null)
            {
                meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
            }

            // The full height of the volume, NumChunks.y * BoundsSize; for example, 4 chunks of 10
            // give 40, and without a generator 20 is used.
            float maxY = meshGenerator != null ? meshGenerator.BoundsSize * meshGenerator.NumChunks.y : 20f;

            // The height gradient lives in the ramp texture.
            if (mode == LandscapeColoringMode.HeightGradient && material.HasProperty(RampId))
            {
                // The gradient is rebaked on every call, so changes to it appear on the next
                // frame.
                EnsureTexture();
                BakeGradient();
                material.SetTexture(RampId, _texture);
            }

            if (material.HasProperty(BoundsYId))
            {
                material.SetFloat(BoundsYId, maxY);
            }

            if (material.HasProperty(NormalOffsetWeightId))
            {
                material.SetFloat(NormalOffsetWeightId, normalOffsetWeight);
            }
        }
        void EnsureTexture()
        {
            if (_texture == null || _texture.width != TextureResolution)
            {
                _texture = new Texture2D(TextureResolution, 1, TextureFormat.RGBA32, false)
                {
                    name = "Landscape Height Ramp"
                };
                // Clamp stops samples at the ends of the ramp from wrapping round to the opposite
                // colour.
                _texture.wrapMode = TextureWrapMode.Clamp;
            }
        }
        void BakeGradient()
        {
            if (gradient == null)
            {
                return;
            }

            Color[] pixels = new Color[TextureResolution];
            for (int i = 0; i < TextureResolution; i++)
            {
                Color color = gradient.Evaluate(i / (float)(TextureResolution - 1));
                // Alpha is forced to 1 so the ramp stays opaque whatever the gradient's alpha keys
                // say.
                color.a = 1f;
                pixels[i] = color;
            }

            _texture.SetPixels(pixels);
            _texture.Apply();
        }
        void EnsureDefaultGradient()
        {
            // A missing gradient, one with fewer than two colour keys, or a two-key all-white one
            // (which is what a new Gradient holds) gets the default ramp.
            bool needsDefault = gradient == null || gradient.colorKeys == null || gradient.colorKeys.Length < 2;
            if (!needsDefault && gradient.colorKeys.Length == 2)
            {
                Color a = gradient.colorKeys[0].color;
                Color b = gradient.colorKeys[1].color;
                if (a == Color.white && b == Color.white)
                {
                    needsDefault = true;
                }
            }

            if (!needsDefault)
            {
                return;
            }

            Gradient ramp = new Gradient();
            ramp.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.16f, 0.26f, 0.12f), 0f),
                    new GradientColorKey(new Color(0.27f, 0.42f, 0.18f), 0.35f),
                    new GradientColorKey(new Color(0.45f, 0.40f, 0.28f), 0.6f),
                    new GradientColorKey(new Color(0.55f, 0.52f, 0.47f), 0.8f),
                    new GradientColorKey(new Color(0.95f, 0.95f, 0.97f), 1f)
                },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            gradient = ramp;
        }
    }
}
