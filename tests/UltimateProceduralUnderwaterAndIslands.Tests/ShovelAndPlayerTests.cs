/*
 * Exercises terrain editing and the first-person player against a generated landscape in play
 * mode. DigAlongRay is checked directly for hits, misses and the radius it records.
 * LandscapeShovel is driven by simulated mouse buttons and scroll and by its code entry points,
 * and the deformer's operation list and the Dug event serve as evidence.
 * SimpleFirstPersonController is driven by keys and mouse motion and judged by its transform. Each
 * test builds the landscape, calls StartPlaying before creating players or casting rays, and
 * advances time with EngineHost.Step.
 */
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class DigAlongRayTests : WorldTest
{
    [Fact]
    public void DigsWhereTheRayHitsAndAnswersFalseOnAMiss()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        var down = new Ray(new Vector3(2f, 40f, 3f), Vector3.down);

        // A negative radius makes the dig use the landscape's DefaultRadius, and the recorded
        // operation is centred exactly on the ray's hit point.
        Assert.True(landscape.DigAlongRay(down, 100f, -1f, ~0, out RaycastHit hit));
        LandscapeDeformOperation op = landscape.Deformer.Operations[0];
        Assert.Equal(hit.point, op.Center);
        Assert.Equal(landscape.DefaultRadius, op.Radius);

        Assert.True(landscape.DigAlongRay(down, 100f, 0.5f, ~0, out _));
        Assert.Equal(0.5f, landscape.Deformer.Operations[1].Radius);

        // Three misses follow: a ray pointing up, a 10 m reach that ends at y 30 above the ground,
        // and a layer mask holding only layer 5; none adds an operation, so the count stays at the
        // two hits.
        Assert.False(landscape.DigAlongRay(new Ray(new Vector3(2f, 40f, 3f), Vector3.up), 100f, 1f, ~0, out _));
        Assert.False(landscape.DigAlongRay(down, 10f, 1f, ~0, out _));
        Assert.False(landscape.DigAlongRay(down, 100f, 1f, 1 << 5, out _));
        Assert.Equal(2, landscape.Deformer.OperationCount);
    }
}

public class ShovelTests : WorldTest
{
    // A player standing on the ground, looking down at it through the main camera.
    static LandscapeShovel CreatePlayer(float pitch = 60f)
    {
        var player = new GameObject("Player");
        player.transform.position = new Vector3(0f, SurfaceY(0f, 0f), 0f);
        // The MainCamera tag lets Camera.main find this camera, which sits 1.7 m above the feet,
        // and the positive pitch about X tilts it down toward the ground.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0f, 1.7f, 0f);
        camera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        return player.AddComponent<LandscapeShovel>();
    }

    [Fact]
    public void HoldingTheButtonsDigsAndBuildsOncePerIntervalAndTheWheelResizes()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        LandscapeShovel shovel = CreatePlayer();
        // With the camera 1.7 m up looking 60 degrees down, the ray meets flat ground about 1.7 /
        // sin 60 = 1.96 m away, well inside the 10 m reach.
        SetField(shovel, "reach", 10f);
        int dug = 0;
        shovel.Dug += point => dug++;

        Mouse.current.leftButton.SetPressed(true);
        // One frame of the left button gives one Carve at the default radius of 1.5.
        EngineHost.Step();
        Mouse.current.leftButton.SetPressed(false);
        Assert.Equal(LandscapeDeformType.Carve, landscape.Deformer.Operations[0].Type);
        Assert.Equal(1.5f, landscape.Deformer.Operations[0].Radius);

        EngineHost.Step(10);
        shovel.Radius = 0.5f;
        Mouse.current.rightButton.SetPressed(true);
        EngineHost.Step(30);
        Mouse.current.rightButton.SetPressed(false);
        // Half a second of 1/60 s frames with a 0.12 s interval: an edit every 8th frame.
        Assert.Equal(5, dug);
        // Operation 0 is the left-click carve and operations 1 to 4 are the four fills of the
        // right-button hold, which is why dug reaches 5.
        Assert.Equal(LandscapeDeformType.Fill, landscape.Deformer.Operations[4].Type);
        Assert.Equal(0.5f, landscape.Deformer.Operations[4].Radius);

        // A scroll of 120 raises the radius by 0.25, from 0.5 to 0.75.
        Mouse.current.scroll.SetValue(new Vector2(0f, 120f));
        EngineHost.Step();
        Assert.Equal(0.75f, shovel.Radius);
        // Ten downward scroll steps would take 0.75 below zero, yet the radius ends at 0.25, so it
        // is held at that minimum; setting 100 likewise clamps to the maximum of 8.
        for (int notch = 0; notch < 10; notch++)
        {
            Mouse.current.scroll.SetValue(new Vector2(0f, -1f));
            EngineHost.Step();
        }
        Assert.Equal(0.25f, shovel.Radius);
        shovel.Radius = 100f;
        Assert.Equal(8f, shovel.Radius);
    }

    [Fact]
    public void WithoutContinuousDiggingEachClickEditsOnce()
    {
        CreateLandscape();
        StartPlaying();
        LandscapeShovel shovel = CreatePlayer();
        // With continuous off, holding the button for 30 frames edits once; only the release and a
        // new press produce the second edit.
        SetField(shovel, "continuous", false);
        int dug = 0;
        shovel.Dug += point => dug++;

        Mouse.current.rightButton.SetPressed(true);
        EngineHost.Step(30);
        Mouse.current.rightButton.SetPressed(false);
        EngineHost.Step();
        Mouse.current.rightButton.SetPressed(true);
        EngineHost.Step();
        Mouse.current.rightButton.SetPressed(false);
        Assert.Equal(2, dug);
    }

    [Fact]
    public void CodeCallsEditWhereTheCameraAimsAndFailWithoutLandscapeOrHit()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        LandscapeShovel shovel = CreatePlayer();
        Vector3 edited = Vector3.zero;
        shovel.Dug += point => edited = point;

        // With the default pitch of 60 degrees the ray hits the ground, and Dug reports the same
        // point that TryDig returns.
        Assert.True(shovel.TryDig(out RaycastHit hit));
        Assert.Equal(hit.point, edited);
        // Build and Dig each add one operation to the one from TryDig, three in all.
        Assert.True(shovel.Build());
        Assert.True(shovel.Dig());
        Assert.Equal(3, landscape.Deformer.OperationCount);

        // Looking at the sky: nothing within reach.
        Camera.main.transform.localRotation = Quaternion.Euler(-60f, 0f, 0f);
        Assert.False(shovel.TryBuild(out _));

        // Once the landscape is destroyed, aiming back at the ground yields false.
        Object.DestroyImmediate(landscape.gameObject);
        Camera.main.transform.localRotation = Quaternion.Euler(60f, 0f, 0f);
        Assert.False(shovel.Dig());
    }
}

public class PlayerTests : WorldTest
{
    [Fact]
    public void ThePlayerWalksOnTheGroundTurnsWithTheMouseAndFliesAfterADoubleSpace()
    {
        CreateLandscape();
        StartPlaying();
        var player = new GameObject("Player");
        // The player starts 15 m up; 60 frames of stepping let it fall and settle on the surface
        // below the origin.
        player.transform.position = new Vector3(0f, 15f, 0f);
        SimpleFirstPersonController controller = player.AddComponent<SimpleFirstPersonController>();
        // Passing null to ResolvePlayer finds this controller's transform.
        Assert.Same(player.transform, CreatureLocomotionUtility.ResolvePlayer(null));

        EngineHost.Step(60);
        Assert.Equal(SurfaceY(0f, 0f), player.transform.position.y, 2);

        // Half a second of W walks about 2.5 m forward (+Z), still on the ground.
        Keyboard.current.wKey.SetPressed(true);
        EngineHost.Step(30);
        Keyboard.current.wKey.SetPressed(false);
        Vector3 walked = player.transform.position;
        Assert.InRange(walked.z, 2f, 3f);
        Assert.Equal(SurfaceY(walked.x, walked.z), walked.y, 1);

        // A mouse delta of 900 in a single frame turns the yaw to 90 degrees, a tenth of a degree
        // per unit of delta.
        Mouse.current.delta.SetValue(new Vector2(900f, 0f));
        EngineHost.Step();
        Assert.Equal(90f, player.transform.eulerAngles.y, 1);

        // Two taps of space five frames apart switch flying on; holding space while flying then
        // climbs more than 2 m in half a second.
        Tap();
        EngineHost.Step(5);
        Tap();
        Assert.True(controller.IsFlying);
        Keyboard.current.spaceKey.SetPressed(true);
        EngineHost.Step(30);
        Keyboard.current.spaceKey.SetPressed(false);
        Assert.True(player.transform.position.y > walked.y + 2f);

        EngineHost.Step(30);
        // After a pause, a second double tap switches flying off, and 90 frames let the player
        // drop back onto the ground.
        Tap();
        EngineHost.Step(5);
        Tap();
        Assert.False(controller.IsFlying);
        EngineHost.Step(90);
        Assert.Equal(SurfaceY(player.transform.position.x, player.transform.position.z), player.transform.position.y, 1);
    }

    /// <summary>
    /// Pressing for one frame and releasing for the next makes each call a separate press the
    /// controller can count.
    /// </summary>
    static void Tap()
    {
        Keyboard.current.spaceKey.SetPressed(true);
        EngineHost.Step();
        Keyboard.current.spaceKey.SetPressed(false);
        EngineHost.Step();
    }
}
