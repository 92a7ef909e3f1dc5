/*
 * Checks the store that writes a landscape's deform operations to a .json file per save id, and
 * the operation list held by a LandscapeDigInfo asset. Each store test opens a TempDataFolder in a
 * using declaration, so the folder is disposed when the test ends. The first test round-trips a
 * carve and a capsule flatten through Save, TryLoad and Delete. The others pin how ids become file
 * names and expect TryLoad to answer false on a file it cannot parse.
 */
using System.Collections.Generic;
using System.IO;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using Xunit;

public class LandscapeDestructionStoreTests
{
    [Fact]
    public void SaveAndLoadKeepEveryOperationField()
    {
        using var folder = new TempDataFolder();
        var saved = new List<LandscapeDeformOperation>
        {
            LandscapeDeformOperation.Carve(new Vector3(1.5f, -2f, 3f), 2.25f, 0.7f, 0.4f, 0.3f, 1.7f),
            LandscapeDeformOperation.Flatten(new Vector3(-4f, 5f, 6f), new Vector3(3f, 1f, 2f),
                Quaternion.Euler(10f, 35f, -5f), 4.5f, 0.9f, 0.8f, LandscapeFlattenShape.Capsule, 2.2f)
        };

        LandscapeDestructionStore.Save("world", saved);
        Assert.True(LandscapeDestructionStore.Exists("world"));
        // The save path must begin with the temporary folder's path, so the test writes nowhere
        // else.
        Assert.StartsWith(folder.Path, LandscapeDestructionStore.GetSavePath("world"));

        Assert.True(LandscapeDestructionStore.TryLoad("world", out List<LandscapeDeformOperation> loaded));
        // Assert.Equal compares the two lists element by element, using the operations' own
        // equality.
        Assert.Equal(saved, loaded);
        // These lines compare the flatten's Smoothness and the w component of its rotation
        // directly after the round trip.
        Assert.Equal(saved[1].Smoothness, loaded[1].Smoothness);
        Assert.Equal(saved[1].Rotation.w, loaded[1].Rotation.w);

        LandscapeDestructionStore.Delete("world");
        Assert.False(LandscapeDestructionStore.Exists("world"));
        // After Delete, TryLoad answers false but still hands back a list that is empty rather
        // than null, which Assert.Empty needs.
        Assert.False(LandscapeDestructionStore.TryLoad("world", out List<LandscapeDeformOperation> none));
        Assert.Empty(none);
    }

    [Fact]
    public void UnsafeIdCharactersBecomeUnderscoresAndEmptyIdsShareOneFile()
    {
        using var folder = new TempDataFolder();
        // The '/' in "a/b" becomes '_', giving a_b.json; an empty id gives landscape.json, and a
        // null id maps to that same path.
        Assert.Equal("a_b.json", Path.GetFileName(LandscapeDestructionStore.GetSavePath("a/b")));
        Assert.Equal("landscape.json", Path.GetFileName(LandscapeDestructionStore.GetSavePath("")));
        Assert.Equal(LandscapeDestructionStore.GetSavePath(null), LandscapeDestructionStore.GetSavePath(""));
    }

    [Fact]
    public void UnreadableFileAnswersFalse()
    {
        using var folder = new TempDataFolder();
        string path = LandscapeDestructionStore.GetSavePath("broken");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "{ this is not json");

        // A malformed file makes TryLoad return false with an empty list; the test expects no
        // exception.
        Assert.False(LandscapeDestructionStore.TryLoad("broken", out List<LandscapeDeformOperation> ops));
        Assert.Empty(ops);
    }
}

public class LandscapeDigInfoTests
{
    [Fact]
    public void SetOperationsRefillsTheSameListInOrder()
    {
        var info = ScriptableObject.CreateInstance<LandscapeDigInfo>();
        // A reference to the asset's list is kept, so the next assertions can show that
        // SetOperations fills this same object rather than replacing it.
        List<LandscapeDeformOperation> live = info.operations;
        var ops = new[] { LandscapeDeformOperation.Carve(Vector3.one, 1f), LandscapeDeformOperation.Fill(Vector3.zero, 2f) };

        info.SetOperations(ops);
        Assert.Same(live, info.operations);
        Assert.Equal(ops, info.operations);

        // With the list set to null, Count still reads 0, and SetOperations(null) leaves a
        // non-null, empty list.
        info.operations = null;
        Assert.Equal(0, info.Count);
        info.SetOperations(null);
        Assert.NotNull(info.operations);
        Assert.Equal(0, info.Count);
    }
}
