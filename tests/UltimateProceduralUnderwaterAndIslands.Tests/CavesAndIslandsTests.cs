/*
 * Runs CavesModule and IslandsModule on a small generated world from WorldTest and checks what
 * they bake into the landscape's Deformer. Each module keeps its operations in a list (BakedCaves,
 * BakedIslands). The tests compare that list with Deformer.BakedOperations and with the triangle
 * count of the active chunk meshes. The same seed must repeat the same list, and zero caves must
 * bring back the untouched surface. Islands generated after caves must leave the caves at the
 * front of the deformer's list. Most tests call StartPlaying before generating; one bakes first
 * and then checks that the operations reach the deformer on entering play mode.
 */
using System.Collections.Generic;
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class CavesTests : WorldTest
{
    // Caves emit only inside the volume's inset band, so the world reaches from y -32 to 32.
    static CavesModule CreateCaves(out ProceduralWorldGenerator landscape)
    {
        landscape = CreateLandscape(new Vector3Int(3, 4, 3));
        CavesModule caves = landscape.gameObject.AddComponent<CavesModule>();
        caves.totalCaves = 3;
        caves.randomSeed = 5;
        return caves;
    }

    /// <summary>
    /// Sums vertexCount / 3 over the active chunks. It is used only to compare surface before and
    /// after baking.
    /// </summary>
    static int TriangleCount(ProceduralWorldGenerator landscape) =>
        landscape.MeshGenerator.ActiveChunks.Sum(chunk => chunk.Mesh.vertexCount / 3);

    [Fact]
    public void GenerateCavesBakesTunnelsIntoTheWorldAndTheSeedRepeatsThem()
    {
        CavesModule caves = CreateCaves(out ProceduralWorldGenerator landscape);
        StartPlaying();
        // Taken before any cave is baked; the zero-cave run at the end must return to exactly this
        // count.
        int pristineTriangles = TriangleCount(landscape);

        caves.GenerateCaves();
        Assert.True(caves.CaveCount > 0);
        Assert.All(caves.BakedCaves, op => Assert.Equal(LandscapeDeformType.Carve, op.Type));
        // Collection equality checks order as well, so the deformer holds the module's operations
        // in the module's order.
        Assert.Equal(caves.BakedCaves, landscape.Deformer.BakedOperations);
        // The tunnels' walls add surface to the world.
        Assert.True(TriangleCount(landscape) > pristineTriangles);
        // Kept for the ground check at the end, which runs after the world has been restored.
        LandscapeDeformOperation first = caves.BakedCaves[0];

        List<LandscapeDeformOperation> firstRun = caves.BakedCaves.ToList();
        // A second run with the same seed must repeat the first, operation for operation.
        caves.GenerateCaves();
        Assert.Equal(firstRun, caves.BakedCaves);

        // Zero caves empties both the module and the deformer and restores the pristine triangle
        // count.
        caves.totalCaves = 0;
        caves.GenerateCaves();
        Assert.Equal(0, caves.CaveCount);
        Assert.Empty(landscape.Deformer.BakedOperations);
        Assert.Equal(pristineTriangles, TriangleCount(landscape));
        // A tunnel starts at the ground: its first sphere is at most the margin above the surface.
        float ground = SurfaceY(first.Center.x, first.Center.z);
        Assert.InRange(first.Center.y, ground - 6f, ground + 1.5f);
    }

    [Fact]
    public void ClearAndReapplyRemoveAndRestoreTheStoredCaves()
    {
        CavesModule caves = CreateCaves(out ProceduralWorldGenerator landscape);
        StartPlaying();
        caves.GenerateCaves();
        int count = caves.CaveCount;

        // Emptying the deformer directly leaves the module's list intact, and ReapplyCaves pushes
        // that list back.
        landscape.Deformer.SetBakedOperations(null);
        caves.ReapplyCaves();
        Assert.Equal(count, landscape.Deformer.BakedOperations.Count);

        caves.ClearCaves();
        Assert.Equal(0, caves.CaveCount);
        Assert.Empty(landscape.Deformer.BakedOperations);
    }

    [Fact]
    public void BuildRecipesAreUsedOnlyWhenIncluded()
    {
        CavesModule caves = CreateCaves(out ProceduralWorldGenerator landscape);
        // The test's own assertions show ArchBuilder yields Fill. With includeBuildConfigs off it
        // produces no caves, even as the only recipe.
        caves.caveConfigs = new List<CaveDigConfig> { CaveDigConfig.ArchBuilder() };
        StartPlaying();

        caves.GenerateCaves();
        Assert.Equal(0, caves.CaveCount);

        caves.includeBuildConfigs = true;
        caves.GenerateCaves();
        Assert.True(caves.CaveCount > 0);
        Assert.All(caves.BakedCaves, op => Assert.Equal(LandscapeDeformType.Fill, op.Type));
    }

    [Fact]
    public void BakedCavesReachTheDeformerWhenPlayStarts()
    {
        CavesModule caves = CreateCaves(out ProceduralWorldGenerator landscape);
        caves.GenerateCaves();
        Assert.True(caves.CaveCount > 0);
        // The deformer is emptied before play starts, so whatever it holds afterwards came from
        // entering play mode.
        landscape.Deformer.SetBakedOperations(null, false);

        EngineHost.EnterPlayMode();
        Assert.Equal(caves.CaveCount, landscape.Deformer.BakedOperations.Count);
    }

    [Fact]
    public void EveryCavePresetDigsOrBuildsThroughTheModule()
    {
        CavesModule caves = CreateCaves(out ProceduralWorldGenerator landscape);
        caves.includeBuildConfigs = true;
        caves.totalCaves = 1;
        StartPlaying();
        // Each default preset, plus ArchBuilder, runs alone with one cave. Build recipes must
        // yield only Fill and all others only Carve.
        foreach (CaveDigConfig preset in CaveDigConfig.DefaultPresetList().Append(CaveDigConfig.ArchBuilder()))
        {
            caves.caveConfigs = new List<CaveDigConfig> { preset };
            caves.GenerateCaves();
            Assert.True(caves.CaveCount > 0, preset.label);
            LandscapeDeformType expected = preset.mode == CaveDigMode.Build ? LandscapeDeformType.Fill : LandscapeDeformType.Carve;
            Assert.All(caves.BakedCaves, op => Assert.Equal(expected, op.Type));
        }
    }
}

public class IslandsTests : WorldTest
{
    // A world tall enough for islands to rise above the seabed (y from -24 to 24).
    static IslandsModule CreateIslands(out ProceduralWorldGenerator landscape)
    {
        landscape = CreateLandscape(new Vector3Int(3, 3, 3));
        IslandsModule islands = landscape.gameObject.AddComponent<IslandsModule>();
        islands.totalIslands = 1;
        islands.randomSeed = 9;
        return islands;
    }

    // The recipe's shape at a size that fits the small test world.
    static IslandBuildConfig Small(IslandBuildConfig cfg)
    {
        cfg.baseRadius *= 0.35f;
        cfg.peakHeight *= 0.6f;
        cfg.buildSpacing = 2.5f;
        cfg.satelliteOrbitRadius *= 0.35f;
        cfg.atollInnerRadius *= 0.35f;
        cfg.atollRingWidth *= 0.35f;
        cfg.plateauFlatHalfExtents *= 0.35f;
        cfg.peninsulaLength *= 0.35f;
        cfg.peninsulaWidth *= 0.35f;
        cfg.harborBasinDepth *= 0.35f;
        return cfg;
    }

    [Fact]
    public void EveryIslandShapeRaisesTheWorldWhereItIsBuiltAndClearRemovesIt()
    {
        IslandsModule islands = CreateIslands(out ProceduralWorldGenerator landscape);
        StartPlaying();
        foreach (IslandBuildConfig preset in IslandBuildConfig.DefaultPresetList())
        {
            islands.islandConfigs = new List<IslandBuildConfig> { Small(preset) };
            islands.GenerateIslands();
            Assert.True(islands.IslandOpCount > 0, preset.label);
            Assert.Equal(islands.BakedIslands, landscape.Deformer.BakedOperations);

            // The first fill sits on the first dome's base, on the island's ground.
            Vector3 foot = islands.BakedIslands[0].Center;
            // Height sampled while the island stands. After ClearIslands, the same spot must sit
            // more than 1 m lower.
            float raised = SurfaceY(foot.x, foot.z);
            islands.ClearIslands();
            Assert.Equal(0, islands.IslandOpCount);
            Assert.True(raised > SurfaceY(foot.x, foot.z) + 1f, preset.label);
        }
    }

    [Fact]
    public void IslandsKeepTheBakedCaves()
    {
        IslandsModule islands = CreateIslands(out ProceduralWorldGenerator landscape);
        CavesModule caves = landscape.gameObject.AddComponent<CavesModule>();
        caves.totalCaves = 2;
        caves.randomSeed = 5;
        islands.islandConfigs = new List<IslandBuildConfig> { Small(IslandBuildConfig.RoundIsland()) };
        StartPlaying();
        // Caves are generated first. The deformer must then hold both sets, with the caves still
        // first and in their original order.
        caves.GenerateCaves();
        islands.GenerateIslands();

        Assert.Equal(caves.CaveCount + islands.IslandOpCount, landscape.Deformer.BakedOperations.Count);
        Assert.Equal(caves.BakedCaves, landscape.Deformer.BakedOperations.Take(caves.CaveCount));
    }
}
