/*
 * Checks how dig operations persist through LandscapeDestructionStore, keyed by the landscape's
 * SaveId. The tests cover a save written after a delay, immediate writes on disable and on quit,
 * and a LandscapeDigInfo asset used only when no save file exists. They also cover explicit
 * LoadDestruction and ClearDestruction. EngineHost.Quit and NewScene end one play session and
 * begin the next, so each reload happens in a newly built landscape.
 */
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class LandscapePersistenceTests : WorldTest
{
    /// <summary>
    /// Spot is a fixed dig point at height 11 for tests where the exact ground height does not
    /// matter.
    /// </summary>
    static readonly Vector3 Spot = new Vector3(0f, 11f, 0f);

    [Fact]
    public void DiggingIsSavedAfterTheDelayAndTheHolesComeBackOnTheNextStart()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        float pristine = SurfaceY(0f, 0f);
        landscape.Dig(new Vector3(0f, pristine, 0f), 3f);
        // No file exists after 60 frames but one does after 100, so the delayed save lands between
        // those frame counts.
        EngineHost.Step(60);
        Assert.False(LandscapeDestructionStore.Exists(landscape.SaveId));
        EngineHost.Step(40);
        Assert.True(LandscapeDestructionStore.Exists(landscape.SaveId));
        float dug = SurfaceY(0f, 0f);
        EngineHost.Quit();

        // A new landscape in a scene with the same name loads that save; two frames later the
        // origin matches the dug height to three decimals.
        EngineHost.NewScene("TestScene");
        CreateLandscape();
        StartPlaying();
        EngineHost.Step(2);
        Assert.Equal(dug, SurfaceY(0f, 0f), 3);
        EngineHost.Quit();

        // Left with the default save id, another scene's world keeps its own save.
        EngineHost.NewScene("OtherScene");
        CreateLandscape();
        StartPlaying();
        Assert.Equal(pristine, SurfaceY(0f, 0f), 3);
    }

    [Fact]
    public void QuittingAndDisablingWriteTheUnsavedDigging()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        landscape.Dig(Spot);
        // Disabling the component writes the one dig at once; after re-enabling and a second dig,
        // Quit writes both.
        landscape.enabled = false;
        Assert.True(LandscapeDestructionStore.TryLoad(landscape.SaveId, out var disabledSave));
        Assert.Single(disabledSave);

        landscape.enabled = true;
        landscape.Dig(Spot + Vector3.right);
        EngineHost.Quit();
        Assert.True(LandscapeDestructionStore.TryLoad(landscape.SaveId, out var quitSave));
        Assert.Equal(2, quitSave.Count);
    }

    [Fact]
    public void TheDigInfoAssetIsOnlyTheFallbackForAMissingSaveFile()
    {
        var asset = ScriptableObject.CreateInstance<LandscapeDigInfo>();
        asset.SetOperations(new[] { LandscapeDeformOperation.Carve(Spot, 3f), LandscapeDeformOperation.Carve(Spot, 2f) });

        ProceduralWorldGenerator landscape = CreateLandscape();
        // With no save file present, the asset's two carves are loaded.
        landscape.SavedDigging = asset;
        StartPlaying();
        Assert.Equal(2, landscape.Deformer.OperationCount);
        EngineHost.Quit();

        EngineHost.NewScene("TestScene");
        landscape = CreateLandscape();
        // A save file holding one fill takes precedence over the asset's two carves.
        LandscapeDestructionStore.Save(landscape.SaveId, new[] { LandscapeDeformOperation.Fill(Spot, 1f) });
        landscape.SavedDigging = asset;
        StartPlaying();
        Assert.Equal(1, landscape.Deformer.OperationCount);
        Assert.Equal(LandscapeDeformType.Fill, landscape.Deformer.Operations[0].Type);

        // Cleared digging does not come back from the asset either.
        landscape.ClearDestruction();
        EngineHost.Quit();
        EngineHost.NewScene("TestScene");
        landscape = CreateLandscape();
        landscape.SavedDigging = asset;
        StartPlaying();
        Assert.Equal(0, landscape.Deformer.OperationCount);
    }

    [Fact]
    public void LoadDestructionReplaysTheFileAndClearDestructionForgetsIt()
    {
        ProceduralWorldGenerator landscape = CreateLandscape();
        StartPlaying();
        float pristine = SurfaceY(0f, 0f);
        // LoadDestruction answers false while no save exists for this id.
        Assert.False(landscape.LoadDestruction());

        LandscapeDestructionStore.Save(landscape.SaveId, new[] { LandscapeDeformOperation.Carve(new Vector3(0f, pristine, 0f), 3f) });
        // Loading applies the carve within the call, so the origin is already lower without any
        // Step.
        Assert.True(landscape.LoadDestruction());
        Assert.True(SurfaceY(0f, 0f) < pristine - 1.5f);

        // ClearDestruction deletes the file, drops every operation and, within four frames,
        // restores the ground; 120 more frames later there is still no file.
        landscape.ClearDestruction();
        EngineHost.Step(4);
        Assert.False(LandscapeDestructionStore.Exists(landscape.SaveId));
        Assert.Equal(0, landscape.Deformer.OperationCount);
        Assert.Equal(pristine, SurfaceY(0f, 0f), 3);
        EngineHost.Step(120);
        Assert.False(LandscapeDestructionStore.Exists(landscape.SaveId));
    }
}
