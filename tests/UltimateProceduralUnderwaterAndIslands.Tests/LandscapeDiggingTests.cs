/*
 * Drives digging through ProceduralWorldGenerator and its Deformer. An edit is accepted at once
 * and raises Deformed and Changed, but in play mode the chunk meshes change only over the
 * following EngineHost.Step frames. FlushImmediate and edit mode apply edits during the call. The
 * tests also cover the per-frame budgets for mesh rebuilds and collider bakes, and clearing live
 * and baked operations. They check that a chunk destroyed from outside is recreated exactly once,
 * and that edits are refused without a deform shader.
 */
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class LandscapeDiggingTests : WorldTest
{
    [Fact]
    public void DigFillAndFlattenReshapeTheSurfaceOverTheNextFrames()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        int deformed = 0, changed = 0;
        landscape.Deformed += op => deformed++;
        landscape.Deformer.Changed += () => changed++;
        // Surface heights are sampled before any edit, at the origin and at points 14 units away
        // along both diagonals, so each later assertion compares against untouched ground.
        float digY = SurfaceY(0f, 0f), fillY = SurfaceY(14f, 14f), flatY = SurfaceY(-14f, -14f);
        // The vertices of the first active chunk with coord x 0 and z 2 are copied before the
        // edits; the last assertion expects them unchanged.
        Chunk far = landscape.MeshGenerator.ActiveChunks.First(c => c.Coord.x == 0 && c.Coord.z == 2);
        Vector3[] farVertices = far.Mesh.vertices;

        landscape.Dig(new Vector3(0f, digY, 0f));
        landscape.Fill(new Vector3(14f, fillY, 14f), 2.5f);
        landscape.ApplyOperation(LandscapeDeformOperation.Flatten(new Vector3(-14f, flatY, -14f),
            new Vector3(3f, 4f, 3f), Quaternion.identity, flatY - 1.5f));
        // Each of the three calls raises both events once, yet right after the calls the work is
        // still queued.
        Assert.Equal(3, deformed);
        Assert.Equal(3, changed);
        Assert.True(landscape.Deformer.HasPendingWork);

        // Four frames are enough here for every queued rebuild and bake to finish.
        EngineHost.Step(4);
        Assert.False(landscape.Deformer.HasPendingWork);
        Assert.True(SurfaceY(0f, 0f) < digY - 1.5f);
        Assert.True(SurfaceY(14f, 14f) > fillY + 1.5f);
        // The flatten's target height, flatY - 1.5, must be matched to one decimal place.
        Assert.Equal(flatY - 1.5f, SurfaceY(-14f, -14f), 1);
        // Chunks that no edit reaches keep their meshes.
        Assert.Equal(farVertices, far.Mesh.vertices);
    }

    [Fact]
    public void RebuildsFollowTheFrameBudgetAndColliderBakesTrailTheMeshes()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        // With one mesh rebuild and one collider bake allowed per frame, a dig on the corner of
        // four chunks cannot finish in its first frame.
        SetField(landscape.Deformer, "chunkRebuildsPerFrame", 1);
        SetField(landscape.Deformer, "colliderBakesPerFrame", 1);
        StartPlaying();
        float before = SurfaceY(8f, 8f);
        // On the corner of four chunks.
        landscape.Dig(new Vector3(8f, before, 8f), 3f);

        EngineHost.Step();
        Assert.True(landscape.Deformer.HasPendingMeshRebuilds);
        // After the rebuild budget is raised to 6, the meshes finish in the next frame while
        // HasPendingWork stays true, so collider bakes trail the meshes by at least a frame.
        SetField(landscape.Deformer, "chunkRebuildsPerFrame", 6);
        EngineHost.Step();
        Assert.False(landscape.Deformer.HasPendingMeshRebuilds);
        Assert.True(landscape.Deformer.HasPendingWork);
        EngineHost.Step(3);
        Assert.False(landscape.Deformer.HasPendingWork);
        Assert.True(SurfaceY(8f, 8f) < before - 1.5f);
    }

    [Fact]
    public void FlushImmediateAndEditModeApplyEditsAtOnce()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        // GenerateLandscape without StartPlaying leaves the world in edit mode, where Dig reshapes
        // the surface during the call.
        landscape.GenerateLandscape();
        float before = SurfaceY(0f, 0f);
        landscape.Dig(new Vector3(0f, before, 0f), 3f);
        float editModeDug = SurfaceY(0f, 0f);
        Assert.True(editModeDug < before - 1.5f);

        StartPlaying();
        landscape.Fill(new Vector3(0f, editModeDug, 0f), 3f);
        // In play mode the fill would wait for later frames; FlushImmediate completes it inside
        // the call.
        landscape.Deformer.FlushImmediate();
        Assert.False(landscape.Deformer.HasPendingWork);
        Assert.True(SurfaceY(0f, 0f) > editModeDug + 1.5f);
    }

    [Fact]
    public void ClearOperationsFillsTheHolesBackIn()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        float before = SurfaceY(0f, 0f), bakedBefore = SurfaceY(14f, 14f);
        // The baked carve is kept apart from the live dig: ClearOperations brings OperationCount
        // to 0 and restores the origin, while the ground at (14, 14) stays carved.
        landscape.Deformer.SetBakedOperations(new[] { LandscapeDeformOperation.Carve(new Vector3(14f, bakedBefore, 14f), 3f) });
        landscape.Dig(new Vector3(0f, before, 0f), 3f);
        EngineHost.Step(4);

        landscape.Deformer.ClearOperations();
        EngineHost.Step(4);
        Assert.Equal(0, landscape.Deformer.OperationCount);
        Assert.Equal(before, SurfaceY(0f, 0f), 3);
        Assert.True(SurfaceY(14f, 14f) < bakedBefore - 1.5f);

        // A new baked set still reopens what the old one carved.
        landscape.Deformer.SetBakedOperations(new LandscapeDeformOperation[0]);
        EngineHost.Step(4);
        Assert.Equal(bakedBefore, SurfaceY(14f, 14f), 3);
    }

    [Fact]
    public void AChunkDestroyedElsewhereIsMadeOnceAgainByTheNextEdits()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        float before = SurfaceY(0f, 0f);
        var coord = new Vector3Int(1, 1, 1);
        // Object.Destroy takes effect at the end of the frame, so one Step lets the chunk at (1,
        // 1, 1) disappear before the digs.
        Object.Destroy(landscape.MeshGenerator.ActiveChunks.Single(c => c.Coord == coord).gameObject);
        EngineHost.Step();

        landscape.Dig(new Vector3(0f, before, 0f), 2f);
        EngineHost.Step(4);
        landscape.Dig(new Vector3(1f, before, 0f), 2f);
        EngineHost.Step(4);
        // After two digs near the origin, exactly one chunk with that coord exists among the
        // children and in ActiveChunks, so it is remade once and not duplicated.
        Assert.Single(landscape.GetComponentsInChildren<Chunk>(), c => c.Coord == coord);
        Assert.Single(landscape.MeshGenerator.ActiveChunks, c => c.Coord == coord);
    }

    [Fact]
    public void WithoutADeformShaderEditsAreRefused()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        // Once the deform shader is cleared, a dig records no operation and queues no work.
        landscape.Deformer.SetDeformShader(null);
        StartPlaying();
        landscape.Dig(Vector3.zero);
        Assert.Equal(0, landscape.Deformer.OperationCount);
        Assert.False(landscape.Deformer.HasPendingWork);
    }
}
