/*
 * Checks landscape generation. Entering play builds chunks under a "Chunks" parent, each with a
 * mesh, a MeshCollider sharing that mesh and a material, and raises Generated and MeshReady once.
 * Only non-empty chunks are kept. Further tests check that seed and settings fully decide the
 * vertices and that missing shaders leave nothing built. An instantiated copy is expected to keep
 * the baked chunks and replay saved digs without generating again.
 */
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class LandscapeGenerationTests : WorldTest
{
    [Fact]
    public void StartGeneratesChunksWithMeshesAndCollidersAndDropsEmptyOnes()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        int generated = 0, meshReady = 0;
        landscape.Generated += () => generated++;
        landscape.MeshGenerator.MeshReady += () => meshReady++;
        StartPlaying();

        Chunk[] chunks = landscape.GetComponentsInChildren<Chunk>();
        Assert.Equal(1, generated);
        Assert.Equal(1, meshReady);
        Assert.True(landscape.MeshGenerator.IsGenerated);
        Assert.True(landscape.MeshGenerator.LastMeshReadyWasFullRegen);
        // The solid bottom layer and the open top give nothing, so only the seabed layer stays.
        Assert.InRange(chunks.Length, 1, 17);
        Assert.Equal(chunks.Length, landscape.MeshGenerator.ActiveChunks.Count);
        Assert.All(chunks, chunk =>
        {
            Assert.Equal("Chunks", chunk.transform.parent.name);
            Assert.True(chunk.Mesh.vertexCount > 0);
            // The collider must share the very mesh object the chunk renders.
            Assert.Same(chunk.Mesh, chunk.GetComponent<MeshCollider>().sharedMesh);
            Assert.NotNull(chunk.GetComponent<MeshRenderer>().sharedMaterial);
        });
        // The ground at the origin lies between heights 4 and 16.
        Assert.InRange(SurfaceY(0f, 0f), 4f, 16f);
    }

    [Fact]
    public void TheSameSeedAndSettingsGiveTheSameMeshes()
    {
        ProceduralWorldGenerator first = CreateLandscape();
        first.GenerateLandscape();
        // Ordering by name gives both runs the same chunk order before their vertex arrays are
        // compared.
        Vector3[][] reference = first.MeshGenerator.ActiveChunks.OrderBy(c => c.name).Select(c => c.Mesh.vertices).ToArray();

        EngineHost.NewScene();
        ProceduralWorldGenerator second = CreateLandscape();
        second.GenerateLandscape();
        Assert.Equal(reference, second.MeshGenerator.ActiveChunks.OrderBy(c => c.name).Select(c => c.Mesh.vertices).ToArray());

        // With the noise seed changed to 2, regenerating must change at least one chunk's vertex
        // array.
        SetField(second.GetComponent<NoiseDensityGenerator>(), "seed", 2);
        second.GenerateLandscape();
        Assert.NotEqual(reference, second.MeshGenerator.ActiveChunks.OrderBy(c => c.name).Select(c => c.Mesh.vertices).ToArray());
    }

    [Fact]
    public void MissingShadersLeaveTheLandscapeUngenerated()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        // Configure keeps the density source but passes null for both shaders; generation then
        // builds no chunks and IsGenerated stays false.
        landscape.MeshGenerator.Configure(landscape.MeshGenerator.Density, null, null);
        landscape.GenerateLandscape();
        Assert.False(landscape.MeshGenerator.IsGenerated);
        Assert.Empty(landscape.GetComponentsInChildren<Chunk>());
    }

    [Fact]
    public void AnInstantiatedLandscapeBindsItsBakedChunksAndRebuildsTheLoadedDigs()
    {
        ProceduralWorldGenerator original = CreateLandscape();
        StartPlaying();
        float pristine = SurfaceY(0f, 0f);
        int chunkCount = original.MeshGenerator.ActiveChunks.Count;

        // The copy carries the baked chunks; the original is gone by the end of the next frame.
        ProceduralWorldGenerator copy = Object.Instantiate(original);
        // The save for the copy's SaveId is written before the original is destroyed. After three
        // frames the copy has not raised Generated, owns the same number of chunks as the
        // original, all parented under it, and has loaded the one carve, sinking the origin by
        // more than 2.
        LandscapeDestructionStore.Save(copy.SaveId, new[] { LandscapeDeformOperation.Carve(new Vector3(0f, pristine, 0f), 3f) });
        Object.Destroy(original.gameObject);
        int generated = 0;
        copy.Generated += () => generated++;
        EngineHost.Step(3);

        Assert.Equal(0, generated);
        Assert.Equal(chunkCount, copy.MeshGenerator.ActiveChunks.Count);
        Assert.All(copy.MeshGenerator.ActiveChunks, chunk => Assert.True(chunk.transform.IsChildOf(copy.transform)));
        Assert.Equal(1, copy.Deformer.OperationCount);
        Assert.True(SurfaceY(0f, 0f) < pristine - 2f);
    }
}
