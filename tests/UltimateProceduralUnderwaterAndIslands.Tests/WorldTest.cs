using System;
using System.Collections.Generic;
using System.Reflection;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Base of the tests that build a scene: a fresh scene and save folder for each test, and the
/// landscape set up as the demo's Inspector would (small grid, the project's shaders).
/// </summary>
public abstract class WorldTest : IDisposable
{
    readonly TempDataFolder _folder = new TempDataFolder();
    readonly List<string> _exceptions = new List<string>();

    protected WorldTest()
    {
        EngineHost.NewScene("TestScene");
        Application.logMessageReceived += CollectExceptions;
    }

    public void Dispose()
    {
        EngineHost.NewScene("TestScene");
        Application.logMessageReceived -= CollectExceptions;
        Mouse.current.leftButton.SetPressed(false);
        Mouse.current.rightButton.SetPressed(false);
        Graphics.ProceduralDraws.Clear();
        _folder.Dispose();
        // The engine logs an exception thrown by a script's message instead of passing it on.
        Assert.Empty(_exceptions);
    }

    void CollectExceptions(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception) _exceptions.Add(condition + "\n" + stackTrace);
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

    /// <summary>
    /// A prefab placeholder: a root (carrying the given scripts) with a child unit cube renderer,
    /// kept under an inactive holder as an asset is kept out of the scene; its clones are active.
    /// </summary>
    protected static GameObject Prefab(string name, params Type[] scripts)
    {
        var holder = new GameObject("Prefab assets");
        holder.SetActive(false);
        var root = new GameObject(name, scripts);
        root.transform.SetParent(holder.transform, false);
        var visual = new GameObject("visual");
        visual.transform.SetParent(root.transform, false);
        var mesh = new Mesh();
        mesh.vertices = new[]
        {
            new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(0.5f, 1f, -0.5f), new Vector3(-0.5f, 1f, -0.5f),
            new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(0.5f, 1f, 0.5f), new Vector3(-0.5f, 1f, 0.5f)
        };
        mesh.triangles = new[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 6, 2, 3, 7, 6, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5 };
        mesh.RecalculateBounds();
        visual.AddComponent<MeshFilter>().sharedMesh = mesh;
        visual.AddComponent<MeshRenderer>();
        return root;
    }

    /// <summary>The messages of the given type logged while the action runs.</summary>
    protected static List<string> Logged(LogType type, Action action)
    {
        var messages = new List<string>();
        Application.LogCallback log = (condition, stackTrace, logType) => { if (logType == type) messages.Add(condition); };
        Application.logMessageReceived += log;
        try
        {
            action();
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        return messages;
    }

    protected static void StartPlaying()
    {
        EngineHost.EnterPlayMode();
        EngineHost.Step();
    }
}
