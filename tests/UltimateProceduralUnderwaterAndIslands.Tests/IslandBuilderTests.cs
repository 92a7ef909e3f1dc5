/*
 * Runs IslandBuilder for each island preset at the surface point (10, -4, 20) and checks the shape
 * of what it emits. Build seeds Unity's random state with 3, collects every operation through the
 * callback and asserts that EmittedOpCount agrees. DistanceXZ measures horizontal reach from the
 * surface point, which the tests compare with the config's radii, lengths and scale range.
 */
using System.Collections.Generic;
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class IslandBuilderTests
{
    static readonly Vector3 Surface = new Vector3(10f, -4f, 20f);

    static List<LandscapeDeformOperation> Build(IslandBuildConfig cfg, float yaw = 0f)
    {
        Random.InitState(3);
        var ops = new List<LandscapeDeformOperation>();
        var builder = new IslandBuilder();
        builder.Build(cfg, Surface, yaw, ops.Add);
        Assert.Equal(ops.Count, builder.EmittedOpCount);
        return ops;
    }

    static float DistanceXZ(Vector3 p) => new Vector2(p.x - Surface.x, p.z - Surface.z).magnitude;

    [Fact]
    public void RoundIslandStacksFillsFromTheSurfaceUpToThePeak()
    {
        IslandBuildConfig cfg = IslandBuildConfig.RoundIsland();
        List<LandscapeDeformOperation> ops = Build(cfg);

        Assert.NotEmpty(ops);
        Assert.All(ops, op => Assert.Equal(LandscapeDeformType.Fill, op.Type));
        // No fill centre sits below the surface point, within 0.01 m.
        Assert.All(ops, op => Assert.True(op.Center.y >= Surface.y - 0.01f));
        float top = ops.Max(op => op.Center.y);
        Assert.InRange(top, Surface.y + cfg.peakHeight * 0.6f, Surface.y + cfg.peakHeight * 1.27f);
        // No centre reaches farther than baseRadius at the largest scale.
        Assert.True(ops.Max(op => DistanceXZ(op.Center)) <= cfg.baseRadius * cfg.scaleRange.y);
    }

    [Fact]
    public void ArchipelagoAddsSatellitesAroundTheMainDome()
    {
        IslandBuildConfig cfg = IslandBuildConfig.Archipelago();
        List<LandscapeDeformOperation> ops = Build(cfg);

        float farthest = ops.Max(op => DistanceXZ(op.Center));
        // With satellites, some centre lies beyond 0.82 of the orbit radius at the smallest scale.
        // With none, everything stays inside the main dome's largest radius.
        Assert.True(farthest > cfg.satelliteOrbitRadius * cfg.scaleRange.x * 0.82f);
        cfg.satelliteCount = 0;
        Assert.True(Build(cfg).Max(op => DistanceXZ(op.Center)) < cfg.baseRadius * cfg.scaleRange.y);
    }

    [Fact]
    public void HarborEndsWithTheBasinCarveBelowTheSurface()
    {
        IslandBuildConfig cfg = IslandBuildConfig.Harbor();
        List<LandscapeDeformOperation> ops = Build(cfg);

        // The basin carve is the last operation, centred 0.45 × harborBasinDepth straight below
        // the surface point, and every earlier operation is a Fill.
        LandscapeDeformOperation basin = ops[ops.Count - 1];
        Assert.Equal(LandscapeDeformType.Carve, basin.Type);
        Assert.Equal(Surface + Vector3.down * cfg.harborBasinDepth * 0.45f, basin.Center);
        Assert.All(ops.Take(ops.Count - 1), op => Assert.Equal(LandscapeDeformType.Fill, op.Type));

        cfg.harborCarveBasin = false;
        Assert.DoesNotContain(Build(cfg), op => op.Type == LandscapeDeformType.Carve);
    }

    [Fact]
    public void AtollLeavesTheLagoonOpen()
    {
        IslandBuildConfig cfg = IslandBuildConfig.Atoll();
        List<LandscapeDeformOperation> ops = Build(cfg);

        Assert.All(ops, op => Assert.Equal(LandscapeDeformType.Fill, op.Type));
        // No fill lies closer than half the inner radius to the centre, so the lagoon stays open.
        Assert.True(ops.Min(op => DistanceXZ(op.Center)) > cfg.atollInnerRadius * 0.5f);
    }

    [Fact]
    public void PlateauTrimsTheSummitWithARoundedFlatten()
    {
        IslandBuildConfig cfg = IslandBuildConfig.Plateau();
        List<LandscapeDeformOperation> ops = Build(cfg);

        LandscapeDeformOperation flatten = ops[ops.Count - 1];
        Assert.Equal(LandscapeDeformType.Flatten, flatten.Type);
        Assert.Equal(LandscapeFlattenShape.RoundedBox, flatten.Shape);
        Assert.Equal(cfg.plateauSmoothness, flatten.Smoothness);
        // The plane lies between 0.9 × 0.85 ≈ 0.77 and 1.1 × 1.15 ≈ 1.27 times peakHeight above
        // the surface, and the box centre lies below it.
        Assert.InRange(flatten.TargetPlaneY - Surface.y, cfg.peakHeight * 0.9f * 0.85f, cfg.peakHeight * 1.1f * 1.15f);
        Assert.True(flatten.Center.y < flatten.TargetPlaneY);
    }

    [Fact]
    public void PeninsulaRunsAlongTheYaw()
    {
        IslandBuildConfig cfg = IslandBuildConfig.Peninsula();
        // Yaw 90 points the strip along +X.
        List<LandscapeDeformOperation> ops = Build(cfg, 90f);

        // Reach along +X must pass 0.9 of the length at the smallest scale, while the spread in Z
        // stays under 0.6 of that reach.
        float reach = ops.Max(op => op.Center.x - Surface.x);
        Assert.True(reach > cfg.peninsulaLength * cfg.scaleRange.x * 0.9f);
        Assert.True(ops.Max(op => Mathf.Abs(op.Center.z - Surface.z)) < reach * 0.6f);
    }

    [Fact]
    public void NoConfigBuildsNothing()
    {
        var builder = new IslandBuilder();
        var ops = new List<LandscapeDeformOperation>();
        builder.Build(null, Surface, 0f, ops.Add);
        Assert.Empty(ops);
        Assert.Equal(0, builder.EmittedOpCount);
        // The six default presets each have a different shape.
        Assert.Equal(6, IslandBuildConfig.DefaultPresetList().Select(c => c.shape).Distinct().Count());
    }
}
