/*
 * Checks PropsModule scattering and FishModule spawning on a generated landscape with a
 * WaterModule. CreateProps and CreateFish build the world and set up one or two groups. The tests
 * then read the placed objects back from the "Props" and "Fish" containers. They check spacing,
 * scale, tilt to the slope, grounding, water zones, depth bands, repeatability, replacement on
 * regenerating, and warnings when the landscape or water is missing.
 */
using System.Collections.Generic;
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class PropsTests : WorldTest
{
    /// <summary>
    /// Builds a landscape with water at height 11 and configures the first prop group: one rock
    /// prefab and up to 15 props spaced at least 3 apart. Props go on any ground whose normal y is
    /// at least 0.8, scaled 0.5 to 1.5 and sunk 0.2 into the ground. The water module comes back
    /// through out for the zone test.
    /// </summary>
    static PropsModule CreateProps(out WaterModule water)
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        water = landscape.gameObject.AddComponent<WaterModule>();
        water.waterLevel = 11f;
        water.gridResolution = 4;
        PropsModule props = landscape.gameObject.AddComponent<PropsModule>();
        PropGroup group = props.groups[0];
        group.prefabs.Add(Prefab("rock"));
        group.count = 15;
        group.minSpacing = 3f;
        group.flatGroundOnly = false;
        group.minSurfaceNormalY = 0.8f;
        group.scaleMin = 0.5f;
        group.scaleMax = 1.5f;
        group.groundSink = 0.2f;
        return props;
    }

    /// <summary>
    /// Takes the first PropCount children of the "Props" child as the placed props.
    /// </summary>
    static Transform[] Placed(PropsModule props) =>
        Enumerable.Range(0, props.PropCount).Select(i => props.transform.Find("Props").GetChild(i)).ToArray();

    [Fact]
    public void PropsAreSpacedScaledTiltedToTheSlopeAndGroundedRepeatably()
    {
        PropsModule props = CreateProps(out _);
        StartPlaying();
        props.GenerateProps();

        Transform[] placed = Placed(props);
        // Spacing and slope can leave fewer than the 15 requested, but at least 5 are expected.
        Assert.InRange(placed.Length, 5, 15);
        foreach (Transform prop in placed)
        {
            Assert.InRange(prop.localScale.x, 0.5f, 1.5f);
            // Spacing is measured in the xz plane only, so props at different heights still count
            // as close.
            Assert.All(placed.Where(other => other != prop), other =>
                Assert.True(new Vector2(other.position.x - prop.position.x, other.position.z - prop.position.z).magnitude >= 3f));
            // A ray from height 100 down 200 units, on every layer and ignoring triggers, finds
            // the ground under the prop. The prop's up axis must match the ground normal (dot
            // above 0.9998), and the lowest point of its renderer bounds must sit 0.2 below the
            // hit, matching groundSink.
            Assert.True(Physics.Raycast(new Vector3(prop.position.x, 100f, prop.position.z), Vector3.down, out RaycastHit ground, 200f, ~0, QueryTriggerInteraction.Ignore));
            Assert.True(ground.normal.y >= 0.8f);
            Assert.True(Vector3.Dot(prop.up, ground.normal.normalized) > 0.9998f);
            Assert.Equal(ground.point.y - 0.2f, prop.GetComponentInChildren<MeshRenderer>().bounds.min.y, 3);
        }

        Vector3[] first = placed.Select(p => p.position).ToArray();
        // Generating again with the same inputs must put the props at exactly the same positions;
        // the Step lets the replaced props be destroyed first.
        props.GenerateProps();
        EngineHost.Step();
        Assert.Equal(first, Placed(props).Select(p => p.position).ToArray());
    }

    [Fact]
    public void FlatGroundOnlyStandsPropsUprightOnLevelSpots()
    {
        PropsModule props = CreateProps(out _);
        PropGroup group = props.groups[0];
        // With flat ground only, heights sampled 1 unit away on four sides may differ by at most
        // 0.4, and each prop stands upright instead of following the slope.
        group.flatGroundOnly = true;
        group.flatCheckRadius = 1f;
        group.flatMaxHeightDiff = 0.4f;
        StartPlaying();
        props.GenerateProps();

        Transform[] placed = Placed(props);
        Assert.NotEmpty(placed);
        Assert.All(placed, prop =>
        {
            Assert.True(prop.up.y > 0.9999f);
            float[] around = { SurfaceY(prop.position.x + 1f, prop.position.z), SurfaceY(prop.position.x - 1f, prop.position.z),
                SurfaceY(prop.position.x, prop.position.z + 1f), SurfaceY(prop.position.x, prop.position.z - 1f) };
            Assert.True(around.Max() - around.Min() <= 0.4f);
        });
    }

    [Fact]
    public void WaterZonesKeepPropsOnTheirSideOfTheSurface()
    {
        PropsModule props = CreateProps(out WaterModule water);
        props.groups[0].minSpacing = 0f;
        props.groups[0].snapBaseToGround = false;
        StartPlaying();

        // Underwater props must sit more than 0.1 below the water surface, and Island props more
        // than 0.1 above it.
        props.groups[0].placementZone = PropPlacementZone.Underwater;
        props.GenerateProps();
        EngineHost.Step();
        Assert.NotEmpty(Placed(props));
        Assert.All(Placed(props), prop => Assert.True(prop.position.y < water.SurfaceY - 0.1f));

        props.groups[0].placementZone = PropPlacementZone.Island;
        props.GenerateProps();
        EngineHost.Step();
        Assert.NotEmpty(Placed(props));
        Assert.All(Placed(props), prop => Assert.True(prop.position.y > water.SurfaceY + 0.1f));

        // ClearProps plus one frame leaves no props.
        props.ClearProps();
        EngineHost.Step();
        Assert.Equal(0, props.PropCount);
    }

    [Fact]
    public void GeneratingAgainInEditModeReplacesTheProps()
    {
        PropsModule props = CreateProps(out _);
        props.Landscape.GenerateLandscape();
        props.GenerateProps();
        int count = props.PropCount;
        Assert.True(count > 0);
        // In edit mode a second GenerateProps replaces the first set, so the count stays the same
        // instead of doubling.
        props.GenerateProps();
        Assert.Equal(count, props.PropCount);
    }

    [Fact]
    public void NothingIsPlacedBeforeTheLandscapeExists()
    {
        PropsModule props = CreateProps(out _);
        // The landscape is never generated here, so the call logs a warning asking to generate it
        // first and places nothing.
        Assert.Contains(Logged(LogType.Warning, props.GenerateProps), w => w.Contains("generate the landscape first"));
        Assert.Equal(0, props.PropCount);
    }
}

public class FishTests : WorldTest
{
    /// <summary>
    /// Builds a landscape with optional 40 by 40 water and two groups of 10: "bottom" fish near the
    /// floor, whose prefab carries a BoxCollider and is scaled 0.5 to 0.8, and "top" jellies near
    /// the surface, both spaced 2 apart. Passing withWater false tests the missing-water warning.
    /// </summary>
    static FishModule CreateFish(out ProceduralWorldGenerator landscape, bool withWater = true)
    {
        landscape = CreateLandscape();
        if (withWater)
        {
            WaterModule water = landscape.gameObject.AddComponent<WaterModule>();
            water.waterSize = new Vector2(40f, 40f);
            water.gridResolution = 4;
        }
        FishModule fish = landscape.gameObject.AddComponent<FishModule>();
        GameObject prefab = Prefab("fish");
        prefab.GetComponentInChildren<MeshRenderer>(true).gameObject.AddComponent<BoxCollider>();
        fish.groups = new List<FishSpawnGroup>
        {
            new FishSpawnGroup { name = "bottom", prefabs = { prefab }, count = 10, minSpacing = 2f, depthZone = FishSpawnDepthZone.NearBottom, scaleMin = 0.5f, scaleMax = 0.8f },
            new FishSpawnGroup { name = "top", prefabs = { Prefab("jelly") }, count = 10, minSpacing = 2f, depthZone = FishSpawnDepthZone.NearSurface }
        };
        return fish;
    }

    [Fact]
    public void FishFillEachGroupsDepthBandOverTheWaterWithSpacingScaleAndYaw()
    {
        FishModule fish = CreateFish(out ProceduralWorldGenerator landscape);
        StartPlaying();
        fish.GenerateFish();

        Transform root = fish.transform.Find("Fish");
        // Both groups fill completely, 10 + 10.
        Assert.Equal(20, fish.FishCount);
        var placed = Enumerable.Range(0, root.childCount).Select(root.GetChild).ToArray();
        foreach (Transform creature in placed)
        {
            Vector3 p = creature.position;
            Assert.True(WaterModule.TryGetSurfaceYAt(p, out float surface));
            Assert.True(CreatureLocomotionUtility.TryRaycastLandscape(new Vector3(p.x, 60f, p.z), 120f, 0, out RaycastHit floor));
            // t places the creature between the floor plus floorClearance and the surface minus
            // surfaceClearance; for example, minY 2, maxY 12 and y 4 give t = 0.2, inside the
            // bottom band 0.03 to 0.29, while top creatures need 0.71 to 0.95.
            float minY = floor.point.y + fish.floorClearance, maxY = surface - fish.surfaceClearance;
            float t = (p.y - minY) / (maxY - minY);
            bool bottom = creature.name.StartsWith("fish");
            Assert.InRange(t, bottom ? 0.03f : 0.71f, bottom ? 0.29f : 0.95f);
            // Only yaw varies; pitch and roll stay zero.
            Assert.Equal(0f, creature.rotation.eulerAngles.x, 3);
            Assert.Equal(0f, creature.rotation.eulerAngles.z, 3);
            Assert.All(placed.Where(other => other != creature), other =>
                Assert.True(new Vector2(other.position.x - p.x, other.position.z - p.z).magnitude >= 2f));
            if (bottom)
            {
                Assert.InRange(creature.localScale.x, 0.5f, 0.8f);
                // The collider on the bottom fish prefab is disabled on the spawned fish.
                Assert.False(creature.GetComponentInChildren<BoxCollider>(true).enabled);
            }
            Assert.Equal(ShadowCastingMode.Off, creature.GetComponentInChildren<MeshRenderer>().shadowCastingMode);
        }

        fish.ClearFish();
        EngineHost.Step();
        Assert.Equal(0, fish.FishCount);
    }

    [Fact]
    public void GeneratingAgainInEditModeReplacesTheFish()
    {
        FishModule fish = CreateFish(out ProceduralWorldGenerator landscape);
        landscape.GenerateLandscape();
        landscape.Water.GenerateWater();
        fish.GenerateFish();
        // Generating twice in edit mode replaces the fish, so there are still 20.
        fish.GenerateFish();
        Assert.Equal(20, fish.FishCount);
    }

    [Fact]
    public void NoFishWithoutALandscapeOrWater()
    {
        // Before play the landscape is missing, giving the first warning; in play without water
        // the second warning follows, and no fish are spawned in either case.
        List<string> warnings = Logged(LogType.Warning, () =>
        {
            FishModule dry = CreateFish(out ProceduralWorldGenerator landscape, withWater: false);
            dry.GenerateFish();
            StartPlaying();
            dry.GenerateFish();
        });
        Assert.Contains(warnings, w => w.Contains("generate the landscape first"));
        Assert.Contains(warnings, w => w.Contains("no Water Module"));
        Assert.Equal(0, Object.FindFirstObjectByType<FishModule>().FishCount);
    }
}
