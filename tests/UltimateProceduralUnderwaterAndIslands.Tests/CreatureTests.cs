/*
 * Drives each creature type through simulated frames in a small sea and bounds where it goes.
 * CreateSea builds a landscape with a 48 by 48 WaterModule, enters play and seeds Unity's random
 * state with 17. Spawn instantiates a prefab named after the component type. Floor casts a 120 m
 * ray down from y 60 to find the ground under a point. Tests then step EngineHost frame by frame
 * and check position against home, the floor and the surface at y 20.
 */
using System;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class CreatureTests : WorldTest
{
    // The seabed of the small test world lies near y 10 under water at y 20.
    static void CreateSea()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        WaterModule water = landscape.gameObject.AddComponent<WaterModule>();
        water.waterSize = new Vector2(48f, 48f);
        water.gridResolution = 4;
        StartPlaying();
        UnityEngine.Random.InitState(17);
    }

    static T Spawn<T>(Vector3 position) where T : Component
    {
        // The prefab is looked up by the component's type name, and the component is read back
        // from the new instance.
        return UnityEngine.Object.Instantiate(Prefab(typeof(T).Name, typeof(T)), position, Quaternion.identity).GetComponent<T>();
    }

    static float Floor(Vector3 p)
    {
        // Asserts a hit, so a point with no ground under it fails the test instead of giving a
        // floor height.
        Assert.True(CreatureLocomotionUtility.TryRaycastLandscape(new Vector3(p.x, 60f, p.z), 120f, 0, out RaycastHit hit));
        return hit.point.y;
    }

    static float HorizontalDistance(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;

    [Fact]
    public void FishWanderEveryFrameInsideTheirRoamRadiusBetweenFloorAndSurface()
    {
        CreateSea();
        FishSwimmer fish = Spawn<FishSwimmer>(new Vector3(0f, 15f, 0f));
        Vector3 home = fish.transform.position;
        Transform visual = fish.transform.GetChild(0);
        Quaternion restingVisual = visual.localRotation;
        int still = 0;

        for (int frame = 0; frame < 600; frame++)
        {
            Vector3 before = fish.transform.position;
            EngineHost.Step();
            Vector3 p = fish.transform.position;
            // Counts frames in which the fish did not move at all.
            if (p == before) still++;
            // Roam radius is measured horizontally from the spawn point, with 0.01 m tolerance.
            Assert.True(HorizontalDistance(p, home) <= fish.roamRadius + 0.01f);
            // The floor is looked up per 8 m cell, so it is only near the ground under the fish.
            Assert.InRange(p.y, Floor(p) - 1f, 20f - fish.surfaceClearance + 0.01f);
        }
        // Only pressed against the edge of its roam circle does a fish stand still for a frame.
        Assert.True(still < 30);
        // After 600 frames the fish must have ended more than 1 m from home.
        Assert.True(HorizontalDistance(fish.transform.position, home) > 1f);
        // The swim motion wobbles the visual child.
        Assert.NotEqual(restingVisual, visual.localRotation);

        // Without a child the swim motion wobbles the creature itself, which still swims away.
        var bare = new GameObject("bare fish", typeof(FishSwimmer));
        bare.transform.position = home;
        EngineHost.Step(300);
        // The object was created with FishSwimmer alone, yet a CreatureSwimMotion must be present
        // after the steps.
        Assert.NotNull(bare.GetComponent<CreatureSwimMotion>());
        Assert.True(HorizontalDistance(bare.transform.position, home) > 1f);
    }

    [Fact]
    public void FishFleeFromTheNearbyPlayerButSharksDoNot()
    {
        CreateSea();
        FishSwimmer fish = Spawn<FishSwimmer>(new Vector3(0f, 15f, 0f));
        SharkSwimmer shark = Spawn<SharkSwimmer>(new Vector3(6f, 15f, 6f));
        var player = new GameObject("Player", typeof(SimpleFirstPersonController));
        // Gravity is set to zero so only the test moves the player.
        player.GetComponent<SimpleFirstPersonController>().gravity = 0f;
        player.transform.position = new Vector3(0.5f, 15f, 0f);
        EngineHost.Step();

        // Keep the player just behind the fish: it keeps swimming away from it.
        for (int frame = 0; frame < 60; frame++)
        {
            // Each frame the player is placed 0.5 m behind the fish along their horizontal offset.
            // The fish must end the frame farther away than that.
            Vector3 away = (fish.transform.position - player.transform.position);
            away.y = 0f;
            player.transform.position = fish.transform.position - away.normalized * 0.5f;
            EngineHost.Step();
            Assert.True(HorizontalDistance(fish.transform.position, player.transform.position) > 0.5f);
        }
        // The shark keeps its defaults: no fleeing and a swim speed of 3.4.
        Assert.False(shark.fleeFromPlayer);
        Assert.Equal(3.4f, shark.swimSpeed);
    }

    [Fact]
    public void RaysHugTheFloor()
    {
        CreateSea();
        RaySwimmer ray = Spawn<RaySwimmer>(new Vector3(0f, 16f, 0f));
        EngineHost.Step(600);
        Vector3 p = ray.transform.position;
        // Spawned 6 m up, it settles on the floor as its 8 m lookup cell knows it.
        Assert.InRange(p.y - Floor(p), -1.5f, ray.maxHeightAboveFloor + 0.5f);
    }

    [Fact]
    public void JellyfishRiseAndHangUnderTheSurfaceOnTheirChancePerRetarget()
    {
        CreateSea();
        JellyfishSwimmer jelly = Spawn<JellyfishSwimmer>(new Vector3(0f, 13f, 0f));
        // A chance of 1 every 0.5 s makes the rise certain at its first retarget.
        jelly.ascendChancePerRetarget = 1f;
        jelly.retargetInterval = 0.5f;
        // A 1% chance is rolled once per retarget interval, not every frame.
        JellyfishSwimmer rare = Spawn<JellyfishSwimmer>(new Vector3(-10f, 14f, -10f));
        rare.ascendChancePerRetarget = 0.01f;
        rare.retargetInterval = 1f;
        float highest = float.MinValue, rareHighest = float.MinValue;
        for (int frame = 0; frame < 1200; frame++)
        {
            EngineHost.Step();
            highest = Math.Max(highest, jelly.transform.position.y);
            rareHighest = Math.Max(rareHighest, rare.transform.position.y);
            Assert.True(jelly.transform.position.y <= 20f - jelly.surfaceClearance + 0.01f);
        }
        // The certain jelly climbs above 19.5 without passing its surface clearance. The rare one
        // must stay below 15.5 for the whole run.
        Assert.True(highest > 19.5f);
        Assert.True(rareHighest < 15.5f);
    }

    [Fact]
    public void CrabsWalkOnTheGroundNearHome()
    {
        CreateSea();
        CrabWalker crab = Spawn<CrabWalker>(new Vector3(2f, 18f, 2f));
        // The first step runs outside the loop. From the next frame on, the crab must sit exactly
        // groundOffset above the floor and within roamRadius of (2, 2) horizontally.
        EngineHost.Step();
        Vector3 home = new Vector3(2f, 0f, 2f);
        for (int frame = 0; frame < 600; frame++)
        {
            EngineHost.Step();
            Vector3 p = crab.transform.position;
            Assert.True(Math.Abs(Floor(p) + crab.groundOffset - p.y) < 0.001f);
            Assert.True(HorizontalDistance(p, home) <= crab.roamRadius + 0.01f);
        }
        Assert.True(HorizontalDistance(crab.transform.position, home) > 0.1f);
    }

    [Fact]
    public void SwimmersSteerAwayFromTerrainAhead()
    {
        CreateSea();
        // From 0.6 m above the ground, heading down at 45 degrees, the steer must point higher
        // than the heading, with a weight between 0.01 and 1. Heading straight up, no steer is
        // returned.
        Vector3 above = new Vector3(0f, Floor(Vector3.zero) + 0.6f, 0f);
        Vector3 diving = new Vector3(1f, -1f, 0f).normalized;

        Assert.True(CreatureLocomotionUtility.TryGetObstacleSteer(null, above, diving, 0.28f, 2f, 2f, 0,
            out Vector3 steer, out float weight));
        Assert.True(steer.y > diving.y);
        Assert.InRange(weight, 0.01f, 1f);
        Assert.False(CreatureLocomotionUtility.TryGetObstacleSteer(null, above, Vector3.up, 0.28f, 2f, 2f, 0, out _, out _));
    }
}
