/*
 * Checks WaterModule in a landscape scene: the surface mesh with its material, ripple texture and
 * trigger; grid clamping and terrain fitting; failure when the shader file is absent; copying
 * settings to and from WaterSettings presets; ripples from impacts, falling bodies and collisions;
 * surface-height queries across several waters; and caustics shader globals. CreateWater attaches
 * the module to the landscape object with a 40 by 30 m area and a 10-cell grid, and most tests
 * then enter play mode so generation and per-frame updates run. Ripple checks read the texture's
 * raw bytes, one per texel in a 512-wide grid, indexed as row times 512 plus column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class WaterTests : WorldTest
{
    static WaterModule CreateWater(out ProceduralWorldGenerator landscape)
    {
        landscape = CreateLandscape();
        WaterModule water = landscape.gameObject.AddComponent<WaterModule>();
        water.waterSize = new Vector2(40f, 30f);
        water.gridResolution = 10;
        return water;
    }

    static Transform WaterObject(WaterModule water) => water.transform.Find(WaterModule.WaterObjectName);

    static byte[] RipplePixels(WaterModule water) => ((Texture2D)water.WaterMaterial.GetTexture("_RippleRT")).GetRawTextureData();

    [Fact]
    public void PlayGeneratesTheSurfaceWithItsMaterialRippleTextureAndTrigger()
    {
        WaterModule water = CreateWater(out _);
        StartPlaying();

        Assert.True(water.HasGeneratedWater);
        Transform surface = WaterObject(water);
        // With no level set, the surface sits at y 20, which the later ripple and query tests rely
        // on.
        Assert.Equal(20f, surface.position.y);
        Mesh mesh = surface.GetComponent<MeshFilter>().sharedMesh;
        // Ten cells per side give 11 vertices per side, 121 in all, few enough for 16-bit indices.
        Assert.Equal(11 * 11, mesh.vertexCount);
        Assert.Equal(IndexFormat.UInt16, mesh.indexFormat);
        Assert.Equal(40f, surface.GetComponent<MeshRenderer>().bounds.size.x, 3);

        Material material = surface.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(WaterModule.ShaderName, material.shader.name);
        Assert.Equal(water.waveSpeed * water.waterSpeed, material.GetFloat("_WaveSpeed"));
        Assert.Equal(water.glintIntensity, material.GetFloat("_GlintIntensity"));
        Assert.True(material.IsKeywordEnabled("_REFRACTION_ON"));
        // The ripple area packs the centre X and Z, then the full width and depth, 40 and 30.
        Assert.Equal(new Vector4(0f, 0f, 40f, 30f), material.GetVector("_RippleArea"));
        Assert.Equal(512, material.GetTexture("_RippleRT").width);

        BoxCollider trigger = surface.GetComponent<BoxCollider>();
        Assert.True(trigger.isTrigger);
        Assert.Same(water, surface.GetComponent<WaterRippleCollisionReceiver>().Owner);
        // Without generateMeshCollider the surface carries only the trigger box and no mesh
        // collider.
        Assert.Null(surface.GetComponent<MeshCollider>());
    }

    [Fact]
    public void GenerateWaterClampsTheGridFitsTheTerrainAndClearRemovesIt()
    {
        WaterModule water = CreateWater(out ProceduralWorldGenerator landscape);
        water.generateOnPlay = false;
        // The requested grid of 1000 is cut to 400 cells, giving 401 by 401 = 160,801 vertices,
        // more than a 16-bit index can address, so the mesh uses 32-bit indices; the mesh collider
        // shares that mesh.
        water.gridResolution = 1000;
        water.useTerrainBounds = true;
        water.generateMeshCollider = true;
        StartPlaying();
        Assert.False(water.HasGeneratedWater);

        water.GenerateWater();
        Mesh mesh = WaterObject(water).GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(401 * 401, mesh.vertexCount);
        Assert.Equal(IndexFormat.UInt32, mesh.indexFormat);
        Assert.Same(mesh, WaterObject(water).GetComponent<MeshCollider>().sharedMesh);
        // The terrain spans 48 m; the padding adds 5 m on each side.
        Assert.Equal(new Vector2(29f, 29f), water.CausticsHalfExtentsXZ);

        water.ClearWater();
        EngineHost.Step();
        Assert.False(water.HasGeneratedWater);
        Assert.Null(WaterObject(water));
    }

    [Fact]
    public void AMissingShaderIsReportedAndNothingIsGenerated()
    {
        WaterModule water = CreateWater(out _);
        water.generateOnPlay = false;
        // The shader file is renamed inside the build output folder so it cannot be loaded, and
        // the finally block moves it back even if GenerateWater throws, so later tests still find
        // it.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Water.shader");
        File.Move(file, file + ".hidden");
        List<string> errors;
        try
        {
            errors = Logged(LogType.Error, water.GenerateWater);
        }
        finally
        {
            File.Move(file + ".hidden", file);
        }

        // The error text must mention the shader, and the failed attempt leaves no water object
        // behind.
        Assert.Contains(errors, e => e.Contains("Could not find shader"));
        Assert.False(water.HasGeneratedWater);
        Assert.Null(WaterObject(water));
    }

    /// <summary>
    /// The preset's public instance fields drive both helpers below, and each one must have a
    /// public field of the same name on WaterModule.
    /// </summary>
    static readonly FieldInfo[] PresetFields = typeof(WaterSettings).GetFields(BindingFlags.Instance | BindingFlags.Public);

    // A preset whose every setting differs from the module's defaults.
    static WaterSettings DistinctPreset()
    {
        var preset = ScriptableObject.CreateInstance<WaterSettings>();
        // n counts fields from 1, so each float gains a different offset and each colour a
        // different green; booleans flip, vectors shift by (n, -n) and both enums take fixed
        // values, while any other field type throws with the field's name.
        int n = 0;
        foreach (FieldInfo field in PresetFields)
        {
            n++;
            object value = field.GetValue(preset) switch
            {
                float f => f + n,
                bool b => !b,
                Color c => new Color(c.r * 0.5f, n / 100f, c.b * 0.25f, 1f),
                Vector2 v => v + new Vector2(n, -n),
                WaterTextureVariation _ => WaterTextureVariation.DeepClearBlue,
                WaterCausticsType _ => WaterCausticsType.Cells,
                _ => throw new InvalidOperationException(field.Name)
            };
            field.SetValue(preset, value);
        }
        return preset;
    }

    static void AssertSameSettings(WaterSettings preset, WaterModule water)
    {
        // Values are compared boxed through Equals, so floats and colours must match exactly.
        foreach (FieldInfo field in PresetFields)
            Assert.Equal(field.GetValue(preset), typeof(WaterModule).GetField(field.Name).GetValue(water));
    }

    [Fact]
    public void PresetsCopyEverySettingBothWaysAndTheColourOverrideNeedsAPreset()
    {
        WaterModule water = CreateWater(out _);
        water.generateOnPlay = false;
        StartPlaying();
        WaterSettings preset = DistinctPreset();

        // With regenerate false the settings are copied but no surface is built.
        water.SetPreset(preset, regenerate: false);
        AssertSameSettings(preset, water);
        Assert.False(water.HasGeneratedWater);

        var captured = ScriptableObject.CreateInstance<WaterSettings>();
        // Capturing into a fresh preset must reproduce the module's current values field by field.
        water.CaptureToPreset(captured);
        AssertSameSettings(captured, water);

        // With overrideColors on and a preset applied, regeneration builds the surface and the
        // material takes overrideShallowColor.
        water.overrideColors = true;
        water.SetPreset(preset);
        Assert.True(water.HasGeneratedWater);
        Assert.Equal(water.overrideShallowColor, water.WaterMaterial.GetColor("_ShallowColor"));

        // Clearing the preset and reapplying material settings gives back shallowColor even though
        // overrideColors is still true, so the override only takes effect while a preset is set.
        water.SetPreset(null, regenerate: false);
        water.ApplyMaterialSettings(water.WaterMaterial);
        Assert.Equal(water.shallowColor, water.WaterMaterial.GetColor("_ShallowColor"));
    }

    [Fact]
    public void AnInspectorChangeOfThePresetAppliesIt()
    {
        WaterModule water = CreateWater(out _);
        WaterSettings preset = DistinctPreset();
        water.preset = preset;
        // InspectorChanged plays the part of an Inspector edit, and a newly assigned preset is
        // copied into the module.
        EngineHost.InspectorChanged(water);
        AssertSameSettings(preset, water);

        // Later manual edits are kept while the preset stays the same.
        water.waveAmplitude = 3f;
        EngineHost.InspectorChanged(water);
        Assert.Equal(3f, water.waveAmplitude);
    }

    [Fact]
    public void RipplesSpreadAroundTheImpactAndFadeOut()
    {
        WaterModule water = CreateWater(out _);
        StartPlaying();
        // Disabled and enabled again, the water still ripples.
        water.enabled = false;
        water.enabled = true;
        EngineHost.Step();
        // Before any ripple, every byte of the ripple texture reads 128.
        Assert.All(RipplePixels(water), pixel => Assert.Equal(128, pixel));

        // The ripple lands at the water's centre on its y 20 surface; after one frame the centre
        // texel (256, 256) differs from 127 while texel 0 in the corner reads 127.
        water.AddRipple(new Vector3(0f, 20f, 0f), 2f, 1f);
        EngineHost.Step();
        byte[] early = RipplePixels(water);
        int centre = 256 * 512 + 256;
        Assert.NotEqual(127, early[centre]);
        Assert.Equal(127, early[0]);
        // Counting texels other than 127 after one frame and again ten frames later shows the
        // disturbance widening.
        int disturbed = early.Count(pixel => pixel != 127);

        EngineHost.Step(10);
        Assert.True(RipplePixels(water).Count(pixel => pixel != 127) > disturbed);

        // After 400 more frames the texture no longer changes between frames, and fewer texels lie
        // more than 2 away from 127 than were disturbed at first.
        EngineHost.Step(400);
        byte[] settled = RipplePixels(water);
        EngineHost.Step(10);
        Assert.Equal(settled, RipplePixels(water));
        Assert.True(settled.Count(pixel => Math.Abs(pixel - 127) > 2) < disturbed);
    }

    [Fact]
    public void BodiesEnteringTheWaterAndCollisionsMakeRipplesOnTheirLayers()
    {
        WaterModule water = CreateWater(out _);
        // Every layer but layer 3 can make ripples.
        water.rippleCollisionLayers = ~(1 << 3);
        StartPlaying();

        // The box on layer 3 falls from 1 m above the surface for 30 frames and leaves the texture
        // untouched.
        var ignored = new GameObject("ignored") { layer = 3 };
        ignored.transform.position = new Vector3(-10f, 21f, 0f);
        ignored.AddComponent<BoxCollider>();
        ignored.AddComponent<Rigidbody>();
        EngineHost.Step(30);
        Assert.All(RipplePixels(water), pixel => Assert.Equal(128, pixel));

        var ball = new GameObject("ball");
        ball.transform.position = new Vector3(10f, 21f, 0f);
        ball.AddComponent<BoxCollider>();
        ball.AddComponent<Rigidbody>();
        EngineHost.Step(30);
        byte[] pixels = RipplePixels(water);
        // x 10 on the 40 m width maps to u = 10 / 40 + 0.5 = 0.75, column round(0.75 x 511) = 383
        // on the middle row; the mirror column for x -10 is round(0.25 x 511) = 128 and stays at
        // 127.
        int ballCell = 256 * 512 + (int)Math.Round((10f / 40f + 0.5f) * 511);
        Assert.NotEqual(127, pixels[ballCell]);
        Assert.Equal(127, pixels[256 * 512 + (int)Math.Round((-10f / 40f + 0.5f) * 511)]);

        // The collision's last vector, (0, 20, -10), gives v = -10 / 30 + 0.5, about 0.167, so row
        // round(0.167 x 511) = 85 in column 256 is disturbed.
        water.NotifyCollision(new Collision(ball.GetComponent<Collider>(), new Vector3(0f, -10f, 0f), new Vector3(0f, 20f, -10f)));
        EngineHost.Step();
        Assert.NotEqual(127, RipplePixels(water)[(int)Math.Round((-10f / 30f + 0.5f) * 511) * 512 + 256]);
    }

    [Fact]
    public void SurfaceQueriesAnswerInsideAndOutsideEveryWater()
    {
        WaterModule water = CreateWater(out _);
        var pool = new GameObject("pool").AddComponent<WaterModule>();
        pool.transform.position = new Vector3(100f, 0f, 0f);
        pool.waterLevel = 5f;
        pool.waterSize = new Vector2(10f, 10f);
        pool.gridResolution = 4;
        var lake = new GameObject("lake").AddComponent<WaterModule>();
        lake.transform.position = new Vector3(100f, 0f, 0f);
        lake.waterLevel = 8f;
        lake.waterSize = new Vector2(4f, 4f);
        lake.gridResolution = 4;
        StartPlaying();

        // The main water spans x -20 to 20 and z -15 to 15 at y 20, so (19, -15) on its edge
        // answers 20.
        Assert.True(WaterModule.TryGetSurfaceYAt(new Vector3(19f, 0f, -15f), out float y));
        Assert.Equal(20f, y);
        // A point 0.9 m past the x edge still counts and one 1.1 m past does not, while ContainsXZ
        // below rejects 0.5 m past unless given a margin of 1.
        Assert.True(WaterModule.TryGetSurfaceYAt(new Vector3(20.9f, 0f, 0f), out _));
        Assert.False(WaterModule.TryGetSurfaceYAt(new Vector3(21.1f, 0f, 0f), out _));
        // At x 100 the 10 m pool at y 5 and the 4 m lake at y 8 overlap and the higher surface, 8,
        // wins; at x 104 the point is outside the lake's half-width of 2 but inside the pool's
        // half-width of 5, so the pool answers.
        Assert.True(WaterModule.TryGetSurfaceYAt(new Vector3(100f, 0f, 0f), out float highest));
        Assert.Equal(8f, highest);
        Assert.True(WaterModule.TryGetSurfaceYAt(new Vector3(104f, 0f, 0f), out float pooled));
        Assert.Equal(5f, pooled);

        // Points 1 m under and 1 m over the y 20 surface give true and false.
        Assert.True(WaterModule.IsUnderwater(new Vector3(0f, 19f, 0f), out _));
        Assert.False(WaterModule.IsUnderwater(new Vector3(0f, 21f, 0f), out _));
        // The corner (20, 15) lies on the boundary and counts as inside.
        Assert.True(water.ContainsXZ(new Vector3(20f, 0f, 15f)));
        Assert.False(water.ContainsXZ(new Vector3(20.5f, 0f, 0f)));
        Assert.True(water.ContainsXZ(new Vector3(20.5f, 0f, 0f), 1f));
    }

    [Fact]
    public void CausticsGlobalsFollowTheWaterOncePerFrameAndTheCameraTexturesAreTurnedOn()
    {
        var pipeline = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
        // A URP asset becomes the default pipeline for this test and is reset to null in finally
        // so later tests are unaffected.
        GraphicsSettings.defaultRenderPipeline = pipeline;
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        try
        {
            WaterModule water = CreateWater(out _);
            water.causticsIntensity = 0.8f;
            water.waterSpeed = 2f;
            StartPlaying();

            // Entering play mode has turned on the opaque and depth textures both on the pipeline
            // asset and in the main camera's additional data.
            Assert.True(pipeline.supportsCameraOpaqueTexture);
            Assert.True(pipeline.supportsCameraDepthTexture);
            UniversalAdditionalCameraData data = camera.GetComponent<UniversalAdditionalCameraData>();
            Assert.True(data.requiresColorTexture);
            Assert.True(data.requiresDepthTexture);

            Assert.Equal(1f, Shader.GetGlobalFloat("_UnderwaterCausticsEnabled"));
            Assert.Equal(0.8f, Shader.GetGlobalFloat("_UnderwaterCausticsIntensity"));
            // The published speed is causticsSpeed times waterSpeed, here 2, and the area holds
            // the centre X and Z with half extents 20 and 15, half of the 40 by 30 size.
            Assert.Equal(water.causticsSpeed * 2f, Shader.GetGlobalFloat("_UnderwaterCausticsSpeed"));
            Assert.Equal(new Vector4(0f, 0f, 20f, 15f), Shader.GetGlobalVector("_UnderwaterCausticsArea"));

            // Already published this frame: a second call changes nothing until the next frame.
            water.causticsIntensity = 0.1f;
            UnderwaterCausticsGlobals.Refresh();
            Assert.Equal(0.8f, Shader.GetGlobalFloat("_UnderwaterCausticsIntensity"));
            EngineHost.Step();
            Assert.Equal(0.1f, Shader.GetGlobalFloat("_UnderwaterCausticsIntensity"));

            // Turning caustics off publishes 0 for the enabled flag on the next frame.
            water.enableUnderwaterCaustics = false;
            EngineHost.Step();
            Assert.Equal(0f, Shader.GetGlobalFloat("_UnderwaterCausticsEnabled"));
        }
        finally
        {
            GraphicsSettings.defaultRenderPipeline = null;
        }
    }
}
