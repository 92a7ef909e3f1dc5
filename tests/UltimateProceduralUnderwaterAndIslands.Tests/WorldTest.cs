using System;
using System.Reflection;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Base of the tests that build a scene: a fresh scene and save folder for each test, and the
/// landscape set up as the demo's Inspector would (small grid, the project's shaders).
/// </summary>
public abstract class WorldTest : IDisposable
{
    readonly TempDataFolder _folder = new TempDataFolder();

    protected WorldTest()
    {
        EngineHost.NewScene("TestScene");
    }

    public void Dispose()
    {
        EngineHost.NewScene("TestScene");
        Mouse.current.leftButton.SetPressed(false);
        Mouse.current.rightButton.SetPressed(false);
        Graphics.ProceduralDraws.Clear();
        _folder.Dispose();
    }

    /// <summary>3 x 2 x 3 chunks of 16 m (x, z from -24 to 24, y from -16 to 16), seabed near y 12.</summary>
    protected static ProceduralWorldGenerator CreateLandscape(Vector3Int? chunks = null, int pointsPerAxis = 13, string name = "Landscape")
    {
        var landscape = new GameObject(name).AddComponent<ProceduralWorldGenerator>();
        var material = new Material(Shader.Find("Landscape/Terrain"));
        var density = landscape.GetComponent<DensityGenerator>();
        density.densityShader = Resources.Load<ComputeShader>("GenerateDensity");
        landscape.MeshGenerator.Configure(density, Resources.Load<ComputeShader>("MarchingCubes"), material);
        landscape.Deformer.SetDeformShader(Resources.Load<ComputeShader>("LandscapeDeform"));
        landscape.ColorRamp.material = material;
        SetField(landscape.MeshGenerator, "numChunks", chunks ?? new Vector3Int(3, 2, 3));
        SetField(landscape.MeshGenerator, "boundsSize", 16f);
        SetField(landscape.MeshGenerator, "numPointsPerAxis", pointsPerAxis);
        return landscape;
    }

    /// <summary>Sets a serialized field as the Inspector would.</summary>
    protected static void SetField(object target, string name, object value)
    {
        FieldInfo field = null;
        for (Type type = target.GetType(); field == null && type != null; type = type.BaseType)
            field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        field.SetValue(target, value);
    }

    /// <summary>Height of the first surface a ray from high above meets, or NaN.</summary>
    protected static float SurfaceY(float x, float z)
    {
        return Physics.Raycast(new Vector3(x, 200f, z), Vector3.down, out RaycastHit hit, 400f, ~0, QueryTriggerInteraction.Ignore)
            ? hit.point.y
            : float.NaN;
    }

    protected static void StartPlaying()
    {
        EngineHost.EnterPlayMode();
        EngineHost.Step();
    }
}
