/*
 * Checks the LandscapeDeformOperation factories and their value semantics. Carve, Fill and Flatten
 * clamp their inputs. WorldBounds covers the shape plus its padding. Equals tolerates tiny float
 * differences but not a change of type or a real change in value.
 */
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class LandscapeDeformOperationTests
{
    [Fact]
    public void CarveAndFillClampTheirInputs()
    {
        // Radius -3 is raised to 0.01 on each axis and strength 0 is read as 1. The remaining
        // out-of-range inputs come back as blend 0.01, noise amplitude 0 and noise scale 0.1.
        LandscapeDeformOperation carve = LandscapeDeformOperation.Carve(Vector3.one, -3f, 0f, 0f, -1f, 0f);
        Assert.Equal(LandscapeDeformType.Carve, carve.Type);
        Assert.Equal(new Vector3(0.01f, 0.01f, 0.01f), carve.HalfExtents);
        Assert.Equal(1f, carve.Strength);
        Assert.Equal(0.01f, carve.BlendMargin);
        Assert.Equal(0f, carve.NoiseAmplitude);
        Assert.Equal(0.1f, carve.NoiseScale);

        // Fill's strength of 2.5 is capped at 1.
        LandscapeDeformOperation fill = LandscapeDeformOperation.Fill(Vector3.zero, 2f, 2.5f);
        Assert.Equal(LandscapeDeformType.Fill, fill.Type);
        Assert.Equal(2f, fill.Radius);
        Assert.Equal(1f, fill.Strength);
        Assert.Equal(0.3f, LandscapeDeformOperation.Carve(Vector3.zero, 1f, 0.3f).Strength);
    }

    [Fact]
    public void FlattenForcesNoiseOffAndClampsSmoothness()
    {
        LandscapeDeformOperation flatten = LandscapeDeformOperation.Flatten(
            Vector3.zero, new Vector3(4f, 1f, 2f), Quaternion.identity, 3f, 1f, 0.5f, LandscapeFlattenShape.Capsule, 9f);
        Assert.Equal(LandscapeDeformType.Flatten, flatten.Type);
        Assert.Equal(0f, flatten.NoiseAmplitude);
        Assert.Equal(3f, flatten.Smoothness);
        Assert.Equal(3f, flatten.TargetPlaneY);
        Assert.Equal(LandscapeFlattenShape.Capsule, flatten.Shape);
    }

    [Fact]
    public void SphereBoundsCoverRadiusNoiseAndBlend()
    {
        // A size of 6.6 means a half size of 3.3 around the centre, which is more than the radius
        // of 2.
        Bounds bounds = LandscapeDeformOperation.Carve(new Vector3(1f, 2f, 3f), 2f, 1f, 0.6f, 0.4f).WorldBounds;
        Assert.Equal(new Vector3(1f, 2f, 3f), bounds.center);
        Assert.Equal(6.6f, bounds.size.x, 4);
        Assert.Equal(6.6f, bounds.size.y, 4);
    }

    [Fact]
    public void RotatedFlattenBoundsCoverTheTurnedBoxAndItsBlend()
    {
        LandscapeDeformOperation flatten = LandscapeDeformOperation.Flatten(
            new Vector3(10f, 0f, 0f), new Vector3(4f, 1f, 2f), Quaternion.Euler(0f, 90f, 0f), 0f, 1f, 0.5f);
        Bounds bounds = flatten.WorldBounds;
        // A quarter turn about Y swaps the X and Z half extents; the blend margin pads every face.
        Assert.Equal(10f, bounds.center.x, 4);
        Assert.Equal(2f * 2f + 1f, bounds.size.x, 3);
        Assert.Equal(2f * 1f + 1f, bounds.size.y, 3);
        Assert.Equal(2f * 4f + 1f, bounds.size.z, 3);
    }

    [Fact]
    public void EqualityToleratesFloatNoiseButNotOtherShapes()
    {
        LandscapeDeformOperation a = LandscapeDeformOperation.Carve(Vector3.one, 2f, 0.5f);
        // A copy nudged by 1e-7 in strength still equals the original and has the same hash.
        LandscapeDeformOperation b = a;
        b.Strength += 1e-7f;
        Assert.True(a.Equals(b));
        Assert.Equal(a.GetHashCode(), b.GetHashCode());

        LandscapeDeformOperation fill = a;
        fill.Type = LandscapeDeformType.Fill;
        Assert.False(a.Equals(fill));
        Assert.False(a.Equals((object)"not an operation"));
        // A strength difference of 0.1 is beyond the tolerance.
        Assert.False(a.Equals(LandscapeDeformOperation.Carve(Vector3.one, 2f, 0.6f)));
    }
}
