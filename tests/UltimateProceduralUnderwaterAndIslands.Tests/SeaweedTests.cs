/*
 * Checks AlgaeModule's seaweed, which is scattered per chunk by a compute shader and drawn
 * procedurally from a matrix buffer. Drawn reads the procedural draws recorded in the current
 * frame, and Roots takes each instance's position from the _InstanceMatrices buffer. The tests
 * cover the slope filter, full builds in edit mode against a few chunks a frame in play, and
 * distance and frustum LOD. They also cover clearing inside digs and baked caves, the WebGL player
 * throttle, and warnings when the compute shader or the shader is missing.
 */
using System.Collections.Generic;
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class SeaweedTests : WorldTest
{
    /// <summary>
    /// Loads the GrassScatter compute shader and the Seaweed shader from Resources and sets 256
    /// instances per chunk.
    /// </summary>
    static AlgaeModule CreateSeaweed(out ProceduralWorldGenerator landscape)
    {
        landscape = CreateLandscape();
        AlgaeModule algae = landscape.gameObject.AddComponent<AlgaeModule>();
        SetField(algae, "scatterCompute", Resources.Load<ComputeShader>("GrassScatter"));
        SetField(algae, "grassShader", Resources.Load<Shader>("Seaweed"));
        SetField(algae, "instancesPerChunk", 256);
        return algae;
    }

    static Graphics.ProceduralDraw[] Drawn()
    {
        // Only draws from the current frame count, so each query sees just the latest frame.
        return Graphics.ProceduralDraws.Where(draw => draw.frame == Time.frameCount).ToArray();
    }

    // The roots of the instances a draw holds; the zero matrices (nothing to draw) are left out.
    static List<Vector3> Roots(Graphics.ProceduralDraw draw)
    {
        ComputeBuffer buffer = draw.material.GetBuffer("_InstanceMatrices");
        var matrices = new Matrix4x4[buffer.count];
        buffer.GetData(matrices);
        // The translation column of each matrix (m03, m13, m23) is the instance's root position.
        return matrices.Where(m => !m.Equals(default(Matrix4x4))).Select(m => new Vector3(m.m03, m.m13, m.m23)).ToList();
    }

    static List<Vector3> AllRoots() => Drawn().SelectMany(Roots).ToList();

    /// <summary>
    /// Counts roots strictly within the radius; clear expects none, otherwise at least one.
    /// </summary>
    static void AssertClear(List<Vector3> roots, Vector3 centre, float radius, bool clear)
    {
        int inside = roots.Count(root => (root - centre).magnitude < radius);
        if (clear) Assert.Equal(0, inside);
        else Assert.True(inside > 0);
    }

    [Fact]
    public void EditModeScattersEveryChunkAtOnceOnlyOnFacesThatAreFlatEnough()
    {
        AlgaeModule algae = CreateSeaweed(out ProceduralWorldGenerator landscape);
        SetField(algae, "minNormalY", 0.9f);
        SetField(algae, "usePatchMask", false);
        landscape.GenerateLandscape();
        EngineHost.Step();

        Graphics.ProceduralDraw[] draws = Drawn();
        // In edit mode one Step draws every active chunk, one draw per chunk.
        Assert.Equal(landscape.MeshGenerator.ActiveChunks.Count, draws.Length);
        List<Vector3> roots = AllRoots();
        Assert.True(roots.Count > 100);
        // A root counts as steep when a ray from 0.3 above it, 1 unit long, misses or hits a
        // normal y below 0.85; with 1000 roots, 1000 / 50 = 20 allows at most 19 steep.
        int steep = roots.Count(root =>
            !Physics.Raycast(root + Vector3.up * 0.3f, Vector3.down, out RaycastHit hit, 1f) || hit.normal.y < 0.85f);
        Assert.True(steep < roots.Count / 50, $"{steep} of {roots.Count} on steep ground");

        // Rebuilding must give the same roots in the same order.
        algae.RebuildGrass();
        EngineHost.Step();
        Assert.Equal(roots, AllRoots());
    }

    [Fact]
    public void PlayModeBuildsAFewChunksAFrameAndDrawsWithDistanceAndFrustumLod()
    {
        AlgaeModule algae = CreateSeaweed(out ProceduralWorldGenerator landscape);
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 30f, 0f);
        // The camera sits 30 above the origin, pitched 90 degrees to look straight down.
        camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        StartPlaying();
        int chunks = landscape.MeshGenerator.ActiveChunks.Count;
        // The first play frame draws some chunks but not all; after one more frame per chunk every
        // chunk is drawn with all 256 instances.
        Assert.InRange(Drawn().Length, 1, chunks - 1);
        EngineHost.Step(chunks);
        Assert.Equal(chunks, Drawn().Length);
        Assert.All(Drawn(), draw => Assert.Equal(256, draw.count));

        // Between the half-density distance (75 m) and the draw distance (140 m): 40% of the blades.
        camera.transform.position = new Vector3(0f, 110f, 0f);
        EngineHost.Step();
        // 40 percent of 256 is 102.4, drawn as 102 instances.
        Assert.All(Drawn(), draw => Assert.Equal(102, draw.count));
        camera.transform.position = new Vector3(0f, 200f, 0f);
        EngineHost.Step();
        // At height 200 the camera is beyond the 140 m draw distance, so nothing is drawn.
        Assert.Empty(Drawn());

        // Looking away from the terrain: nothing in the frustum.
        camera.transform.position = new Vector3(0f, 30f, 0f);
        // Pitch -90 turns the camera straight up, away from the terrain.
        camera.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
        EngineHost.Step();
        Assert.Empty(Drawn());

        // No camera yet: the fallback density.
        Object.DestroyImmediate(camera.gameObject);
        EngineHost.Step();
        Assert.All(Drawn(), draw => Assert.Equal(90, draw.count));
    }

    // With 16 chunks a frame the first build ends before its first yield.
    [Theory]
    [InlineData(2)]
    [InlineData(16)]
    public void DigsAndBakedCavesClearTheSeaweedInsideThem(int chunksPerFrame)
    {
        AlgaeModule algae = CreateSeaweed(out ProceduralWorldGenerator landscape);
        SetField(algae, "rebuildChunksPerFrame", chunksPerFrame);
        SetField(algae, "usePatchMask", false);
        SetField(algae, "useClumps", false);
        StartPlaying();
        // Twenty frames let the initial build finish before the ground is sampled.
        EngineHost.Step(20);
        float ground = SurfaceY(0f, 0f);
        var dig = new Vector3(0f, ground, 0f);
        AssertClear(AllRoots(), dig, 2f, clear: false);
        int before = AllRoots().Count;

        landscape.Dig(dig, 2f);
        EngineHost.Step(5);
        List<Vector3> roots = AllRoots();
        // The dug circle must be empty while more than half of the earlier seaweed remains, so the
        // clearing is local.
        AssertClear(roots, dig, 2f, clear: true);
        Assert.True(roots.Count > before / 2);

        var cave = new Vector3(12f, SurfaceY(12f, 12f), 12f);
        AssertClear(roots, cave, 2f, clear: false);
        // A baked carve followed by GenerateLandscape clears the seaweed inside the cave after the
        // rebuild.
        landscape.Deformer.SetBakedOperations(new[] { LandscapeDeformOperation.Carve(cave, 2f) });
        landscape.GenerateLandscape();
        EngineHost.Step(20);
        AssertClear(AllRoots(), cave, 2f, clear: true);

        // With removeGrassInCaves off, a rebuild puts seaweed back within 1 unit of a point 1.5
        // below the cave centre.
        SetField(algae, "removeGrassInCaves", false);
        algae.RebuildGrass();
        EngineHost.Step(20);
        AssertClear(AllRoots(), cave - Vector3.up * 1.5f, 1f, clear: false);
    }

    [Fact]
    public void OnTheWebPlayerADigWhoseUpdateTheThrottleDeferredIsClearedSoonAfter()
    {
        AlgaeModule algae = CreateSeaweed(out ProceduralWorldGenerator landscape);
        SetField(algae, "usePatchMask", false);
        SetField(algae, "useClumps", false);
        // The platform is set before play starts, so the module runs with the WebGL player's
        // throttling.
        EngineHost.Platform = RuntimePlatform.WebGLPlayer;
        StartPlaying();
        EngineHost.Step(150);
        var first = new Vector3(0f, SurfaceY(0f, 0f), 0f);
        var second = new Vector3(-12f, SurfaceY(-12f, 12f), 12f);
        AssertClear(AllRoots(), second, 2f, clear: false);

        landscape.Dig(first, 2f);
        // The first dig is cleared within ten frames, and the second, deferred one within forty
        // more.
        EngineHost.Step(10);
        AssertClear(AllRoots(), first, 2f, clear: true);
        // Within 0.45 s of the first update, and no terrain rebuild follows it.
        landscape.Dig(second, 2f);
        EngineHost.Step(40);
        AssertClear(AllRoots(), second, 2f, clear: true);
    }

    [Fact]
    public void WithoutTheComputeShaderOrAShaderNothingIsDrawn()
    {
        List<string> warnings = Logged(LogType.Warning, () =>
        {
            AlgaeModule algae = CreateSeaweed(out ProceduralWorldGenerator landscape);
            // Without the compute shader nothing is drawn; restoring it but clearing the shader
            // also draws nothing, and each case logs its own warning.
            SetField(algae, "scatterCompute", null);
            landscape.GenerateLandscape();
            EngineHost.Step();
            Assert.Empty(Drawn());

            SetField(algae, "scatterCompute", Resources.Load<ComputeShader>("GrassScatter"));
            SetField(algae, "grassShader", null);
            algae.RebuildGrass();
            EngineHost.Step();
            Assert.Empty(Drawn());
        });
        Assert.Contains(warnings, w => w.Contains("GrassScatter compute shader"));
        Assert.Contains(warnings, w => w.Contains("Seaweed Material or Seaweed Shader"));
    }
}
