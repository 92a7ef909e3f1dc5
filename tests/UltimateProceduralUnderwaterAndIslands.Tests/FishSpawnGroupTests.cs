/*
 * Checks that FishSpawnGroup.GetDepthFractions gives each preset depth zone its own fixed pair of
 * fractions, and that Custom returns the group's own fractions.
 */
using UltimateProceduralUnderwaterAndIslands;
using Xunit;

public class FishSpawnGroupTests
{
    [Theory]
    [InlineData(FishSpawnDepthZone.NearSurface, 0.72f, 0.94f)]
    [InlineData(FishSpawnDepthZone.MidWater, 0.32f, 0.68f)]
    [InlineData(FishSpawnDepthZone.NearBottom, 0.04f, 0.28f)]
    [InlineData(FishSpawnDepthZone.Custom, 0.3f, 0.8f)]
    public void DepthZonesGiveTheirBands(FishSpawnDepthZone zone, float min, float max)
    {
        // Custom fractions are entered the wrong way round and still come back ordered.
        var group = new FishSpawnGroup { depthZone = zone, depthMinFraction = 0.8f, depthMaxFraction = 0.3f };
        group.GetDepthFractions(out float minT, out float maxT);
        // The group's fraction fields are the same in every case, so preset zones must ignore
        // them.
        Assert.Equal(min, minT);
        Assert.Equal(max, maxT);
    }
}
