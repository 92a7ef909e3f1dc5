/*
 * Compares the frame-spread build used on the WebGL platform with a direct build, and checks the
 * landscape's colour ramp material. The web test first generates synchronously as a reference,
 * starts a new scene, switches the platform and then steps until the meshes exist. The ramp test
 * bakes its texture without entering play mode.
 */
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class WebPlayerTests : WorldTest
{
    [Fact]
    public void TheWebPlayerSpreadsGenerationAndDigRebuildsOverFramesWithTheSameMeshes()
    {
        ProceduralWorldGenerator direct = CreateLandscape();
        direct.GenerateLandscape();
        // Chunks are ordered by name so the vertex arrays of the two builds line up.
        Vector3[][] reference = direct.MeshGenerator.ActiveChunks.OrderBy(c => c.name).Select(c => c.Mesh.vertices).ToArray();

        EngineHost.NewScene();
        ProceduralWorldGenerator landscape = CreateLandscape();
        int meshReady = 0;
        landscape.MeshGenerator.MeshReady += () => meshReady++;
        EngineHost.Platform = RuntimePlatform.WebGLPlayer;
        StartPlaying();
        Assert.True(landscape.MeshGenerator.UsesAsyncBuild);
        Assert.False(landscape.MeshGenerator.IsGenerated);

        // Up to 200 frames are allowed; the build must take more than 10, fire MeshReady once and
        // produce the reference vertices.
        int frames = 1;
        while (!landscape.MeshGenerator.IsGenerated && frames < 200)
        {
            EngineHost.Step();
            frames++;
        }
        Assert.True(frames > 10);
        Assert.Equal(1, meshReady);
        Assert.Equal(reference, landscape.MeshGenerator.ActiveChunks.OrderBy(c => c.name).Select(c => c.Mesh.vertices).ToArray());

        float before = SurfaceY(0f, 0f);
        // Chunk (1, 1, 1) spans x and z from -8 to 8 and y from 0 to 16, so it holds the ground at
        // the origin; after the dig its mesh is unchanged for one frame, and 30 frames later the
        // surface there has dropped more than 1.5 m through a rebuild that is not a full
        // regeneration.
        Chunk dug = landscape.MeshGenerator.ActiveChunks.Single(c => c.Coord == new Vector3Int(1, 1, 1));
        Vector3[] vertices = dug.Mesh.vertices;
        landscape.Dig(new Vector3(0f, before, 0f), 3f);
        EngineHost.Step();
        Assert.Equal(vertices, dug.Mesh.vertices);
        EngineHost.Step(30);
        Assert.True(SurfaceY(0f, 0f) < before - 1.5f);
        Assert.False(landscape.MeshGenerator.LastMeshReadyWasFullRegen);
    }
}

public class ColorRampTests : WorldTest
{
    [Fact]
    public void TheRampBakesTheGradientAndTheWorldHeightEveryFrameEvenInEditMode()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        LandscapeColorRamp ramp = landscape.ColorRamp;
        ramp.mode = LandscapeColoringMode.HeightGradient;
        // Only a step runs, without StartPlaying, so the ramp updates in edit mode.
        EngineHost.Step();

        Material material = ramp.material;
        var texture = Assert.IsType<Texture2D>(material.GetTexture("ramp"));
        Assert.Equal(64, texture.width);
        Assert.Equal(1, texture.height);
        // The last of the 64 texels matches the gradient at 1 in blue and has full alpha.
        Color top = ramp.gradient.Evaluate(1f), pixel = texture.GetPixel(63, 0);
        Assert.Equal(top.b, pixel.b, 2);
        Assert.Equal(1f, pixel.a);
        // boundsY is 32 because two 16 m chunks span y -16 to 16.
        Assert.Equal(32f, material.GetFloat("boundsY"));
        Assert.Equal(0.2f, material.GetFloat("normalOffsetWeight"));

        ramp.normalOffsetWeight = 0.5f;
        // The new gradient's alpha keys are 0.2, yet the first texel comes back as opaque red, so
        // the texel's alpha does not come from the gradient.
        ramp.gradient.SetKeys(new[] { new GradientColorKey(new Color(1f, 0f, 0f, 1f), 0f), new GradientColorKey(new Color(0f, 0f, 1f, 1f), 1f) },
            new[] { new GradientAlphaKey(0.2f, 0f), new GradientAlphaKey(0.2f, 1f) });
        EngineHost.Step();
        texture = (Texture2D)material.GetTexture("ramp");
        Assert.Equal(new Color(1f, 0f, 0f, 1f), texture.GetPixel(0, 0));
        Assert.Equal(0.5f, material.GetFloat("normalOffsetWeight"));
    }
}
