/*
 * Makes a uniquely named folder under the system temp path and publishes its path through an
 * environment variable on construction; Dispose clears the variable first and then deletes the
 * folder with everything in it.
 */
using System;
using System.IO;

/// <summary>Points the stand-in's Application.persistentDataPath at a fresh temporary folder.</summary>
public sealed class TempDataFolder : IDisposable
{
    const string Variable = "UNITY_STANDIN_PERSISTENT_DATA_PATH";

    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "upui-tests-" + Guid.NewGuid().ToString("N"));

    public TempDataFolder()
    {
        Directory.CreateDirectory(Path);
        Environment.SetEnvironmentVariable(Variable, Path);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(Variable, null);
        if (Directory.Exists(Path)) Directory.Delete(Path, true);
    }
}
