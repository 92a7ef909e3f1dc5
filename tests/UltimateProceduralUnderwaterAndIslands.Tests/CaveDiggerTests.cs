/*
 * Runs CaveDigger and SurfaceHeightField directly, without a scene. Each digger test builds a
 * CaveDigConfig from Straight and Phase, passes it through Dig, which seeds Unity's random state
 * with 7 and collects every emitted LandscapeDeformOperation into a list, then checks the count,
 * type and centre of the spheres. Straight turns off surface containment, jitter, turn time and
 * scale variation, so apart from the seed the route is fixed. Tests that need containment switch
 * it back on and pass a flat height field from FlatGround. The height-field tests use 2 by 2 grids
 * to check bilinear sampling, edge fallback and NaN holes.
 */
using System.Collections.Generic;
using System.Linq;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class CaveDiggerTests
{
    /// <summary>
    /// A single-phase recipe flying level, or at entryPitch degrees, at 6 m/s with a sphere every
    /// 0.5 m. A scale range of (1, 1) keeps spheres at base radius 1, so the hall test can pick out
    /// hall spheres by radius alone.
    /// </summary>
    static CaveDigConfig Straight(float length, float entryPitch = 0f)
    {
        return new CaveDigConfig
        {
            useSurfaceContainment = false,
            entryPitchDeg = entryPitch,
            speed = 6f,
            digSpacingMeters = 0.5f,
            baseRadius = 1f,
            scaleRange = new Vector2(1f, 1f),
            phases = new List<CaveDigPhase> { Phase(length, 0f) }
        };
    }

    /// <summary>
    /// Zero turn time and zero jitter leave only the length and the pitch change to shape the
    /// phase.
    /// </summary>
    static CaveDigPhase Phase(float length, float pitchDelta)
    {
        return new CaveDigPhase { length = length, pitchDeltaDeg = pitchDelta, turnDuration = 0f, yawJitterDegPerSec = 0f, pitchJitterDegPerSec = 0f };
    }

    /// <summary>
    /// Reseeds before every run, so repeated calls see the same random sequence. The yaw of 90
    /// degrees sends the first phase along +X. Passing a digger lets a test read EmittedOpCount and
    /// Path afterwards.
    /// </summary>
    static List<LandscapeDeformOperation> Dig(CaveDigConfig cfg, Vector3 start, CaveDigConstraints constraints = null, CaveDigger digger = null)
    {
        Random.InitState(7);
        var ops = new List<LandscapeDeformOperation>();
        (digger ?? new CaveDigger()).Dig(cfg, ops.Add, start, 90f, constraints);
        return ops;
    }

    /// <summary>
    /// A 101 by 101 grid at 2 m spacing starting at -100 reaches -100 + 100 × 2 = +100 on both
    /// axes, with every sample at height y.
    /// </summary>
    static SurfaceHeightField FlatGround(float y)
    {
        return new SurfaceHeightField(-100f, -100f, 2f, 101, 101, Enumerable.Repeat(y, 101 * 101).ToArray());
    }

    [Fact]
    public void PhasesAreFlownInOrderWithOneSpherePerSpacing()
    {
        // Two 3 m phases: level, then a pitch change of -90 degrees.
        CaveDigConfig cfg = Straight(3f);
        cfg.phases.Add(Phase(3f, -90f));
        var digger = new CaveDigger();
        List<LandscapeDeformOperation> ops = Dig(cfg, Vector3.zero, null, digger);

        // Start sphere, one per 0.5 m over 6 m, and the end sphere.
        Assert.InRange(ops.Count, 13, 15);
        Assert.Equal(ops.Count, digger.EmittedOpCount);
        Assert.Equal(ops.Count + 1, digger.Path.Count);
        Assert.All(ops, op => Assert.Equal(LandscapeDeformType.Carve, op.Type));
        Assert.Equal(Vector3.zero, ops[0].Center);
        // Yaw 90 flies along +X first; the second phase turns down (pitch clamped to -85).
        Assert.Equal(3f, ops[ops.Count / 2 - 1].Center.x, 0);
        // At -85 degrees, sin 85 ≈ 0.996 and cos 85 ≈ 0.087. The last 3 m therefore drop y to
        // about -2.99 while x creeps on to about 3.26.
        Assert.InRange(ops[ops.Count - 1].Center.y, -3.1f, -2.8f);
        Assert.InRange(ops[ops.Count - 1].Center.x, 3.1f, 3.5f);
    }

    [Fact]
    public void EmptyRouteOrMissingCallbackEmitsNothing()
    {
        var digger = new CaveDigger();
        CaveDigConfig cfg = Straight(5f);
        // A config with no phases has nothing to fly. A full config with a null callback must also
        // emit nothing.
        cfg.phases.Clear();
        Assert.Empty(Dig(cfg, Vector3.zero, null, digger));
        digger.Dig(Straight(5f), null, Vector3.zero, 0f, null);
        Assert.Equal(0, digger.EmittedOpCount);
    }

    [Fact]
    public void CarveEmitsOnlyUnderTheSurfaceAndEndsWhenItComesBackOut()
    {
        // Starts 5 m above flat ground at y 0, heading 45 degrees down. Descending 14 m drops
        // about 9.9 m, to y ≈ -4.9, which stays inside the -6 floor checked below.
        CaveDigConfig cfg = Straight(14f, -45f);
        cfg.useSurfaceContainment = true;
        cfg.surfaceStartMargin = 1f;
        // Climb back out, then dive deep again: the dive must never happen.
        cfg.phases.Add(Phase(40f, 130f));
        cfg.phases.Add(Phase(80f, -170f));
        var constraints = new CaveDigConstraints { surfaceField = FlatGround(0f) };
        List<LandscapeDeformOperation> ops = Dig(cfg, new Vector3(0f, 5f, 0f), constraints);

        Assert.NotEmpty(ops);
        // Spheres start at most the margin above ground (plus the spacing they trail behind).
        Assert.All(ops, op => Assert.True(op.Center.y < 1f + 0.5f, "sphere above the surface at " + op.Center));
        Assert.True(ops.Min(op => op.Center.y) > -6f);
    }

    [Fact]
    public void BuildEmitsOnlyAboveTheMarginBelowGround()
    {
        // Build mode rises at 45 degrees from 6 m below ground. With a margin of 2.5, only spheres
        // above about y -2.5, less the 0.5 m spacing, may appear, and each is a Fill.
        CaveDigConfig cfg = Straight(10f, 45f);
        cfg.mode = CaveDigMode.Build;
        cfg.useSurfaceContainment = true;
        cfg.surfaceStartMargin = 2.5f;
        var constraints = new CaveDigConstraints { surfaceField = FlatGround(0f) };
        List<LandscapeDeformOperation> ops = Dig(cfg, new Vector3(0f, -6f, 0f), constraints);

        Assert.NotEmpty(ops);
        Assert.All(ops, op => Assert.Equal(LandscapeDeformType.Fill, op.Type));
        Assert.All(ops, op => Assert.True(op.Center.y > -2.5f - 0.5f, "sphere too deep at " + op.Center));
    }

    [Fact]
    public void ForbiddenBandBlocksSpheres()
    {
        // The band is inclusive: y exactly 1 passes and 1.01 is blocked.
        var constraints = new CaveDigConstraints { minEmitY = -1f, maxEmitY = 1f };
        Assert.True(constraints.BlocksAt(new Vector3(0f, 1.01f, 0f)));
        Assert.False(constraints.BlocksAt(new Vector3(0f, 1f, 0f)));

        // A 45 degree descent from the origin leaves the band after about 1 / sin 45 ≈ 1.41 m, yet
        // every emitted centre must still lie inside it.
        List<LandscapeDeformOperation> ops = Dig(Straight(10f, -45f), Vector3.zero, constraints);
        Assert.NotEmpty(ops);
        Assert.All(ops, op => Assert.InRange(op.Center.y, -1f, 1f));
    }

    [Fact]
    public void HallsWidenTheTunnelAtTheirInterval()
    {
        // Halls every 2 m over a 5 m tunnel give two halls. Each is one sphere at 3 × base radius
        // 1, plus two extra spheres sized between 0.55 and 0.85 of that radius, so four extras in
        // all.
        CaveDigConfig cfg = Straight(5f);
        cfg.createHalls = true;
        cfg.hallIntervalMeters = 2f;
        cfg.hallRadiusMultiplier = 3f;
        cfg.hallExtraSpheres = 2;
        List<LandscapeDeformOperation> ops = Dig(cfg, Vector3.zero);

        Assert.Equal(2, ops.Count(op => Mathf.Approximately(op.Radius, 3f)));
        Assert.Equal(4, ops.Count(op => op.Radius >= 0.55f * 3f - 1e-4f && op.Radius <= 0.85f * 3f + 1e-4f));
    }

    [Fact]
    public void TimeoutStopsTheRunWithoutTheEndSphere()
    {
        CaveDigConfig cfg = Straight(100f);
        cfg.maxRunSeconds = 1f;
        List<LandscapeDeformOperation> ops = Dig(cfg, Vector3.zero);

        // One simulated second at 6 m/s.
        Assert.InRange(ops.Max(op => op.Center.x), 5.5f, 6.11f);
    }

    [Fact]
    public void HeadingAndYawPitchConvertBothWays()
    {
        // Yaw 90 and pitch 30 give y = sin 30 = 0.5 and x = cos 30 ≈ 0.866. Converting back must
        // recover both angles.
        Vector3 heading = CaveDigger.HeadingFromYawPitch(90f, 30f);
        Assert.Equal(0.5f, heading.y, 4);
        Assert.True(heading.x > 0.8f);
        CaveDigger.ExtractYawPitch(heading, out float yaw, out float pitch);
        Assert.Equal(90f, yaw, 3);
        Assert.Equal(30f, pitch, 3);
    }
}

public class SurfaceHeightFieldTests
{
    [Fact]
    public void SamplesBilinearlyInsideAndFallsBackToTheNearestCornerAtTheEdge()
    {
        // Cell 1 with heights 0, 1, 2, 3, whose centre averages to 1.5. At (1.2, 0.1), past the
        // grid in X, the sample falls back to the corner holding 1.
        var field = new SurfaceHeightField(0f, 0f, 1f, 2, 2, new[] { 0f, 1f, 2f, 3f });
        Assert.True(field.TrySample(0.5f, 0.5f, out float middle));
        Assert.Equal(1.5f, middle, 5);

        Assert.True(field.TrySample(1.2f, 0.1f, out float edge));
        Assert.Equal(1f, edge);
    }

    [Fact]
    public void MissingSamplesAreSkippedAndAllMissingFails()
    {
        // Only one sample is present, so a point near a missing corner still returns 5.
        var holes = new SurfaceHeightField(0f, 0f, 1f, 2, 2, new[] { float.NaN, 5f, float.NaN, float.NaN });
        Assert.True(holes.TrySample(0.1f, 0.1f, out float y));
        Assert.Equal(5f, y);

        // A cell size of 0 comes back as 0.01, and a grid holding only NaN reports failure.
        var empty = new SurfaceHeightField(0f, 0f, 0f, 2, 2, new[] { float.NaN, float.NaN, float.NaN, float.NaN });
        Assert.Equal(0.01f, empty.Cell);
        Assert.False(empty.TrySample(0f, 0f, out _));
    }
}
