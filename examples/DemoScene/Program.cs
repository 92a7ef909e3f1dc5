// The start: does what Unity and the person at the editor would do for the demo scene. It builds
// the scene in edit mode, assigns the assets the Inspector would, enters Play mode, presses the
// modules' Generate buttons, holds the dig button, steps frames, quits, and prints what each step
// produced. Small world settings keep it quick.
using System;
using System.Linq;
using System.Reflection;
using UltimateProceduralUnderwaterAndIslands;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Program
{
    public static void Main()
    {
        EngineHost.NewScene("DemoScene");
        // Every run starts from the pristine terrain: digging saved by an earlier run is forgotten.
        LandscapeDestructionStore.Delete("demo_scene");

        // --- edit mode: the scene as it is authored ---
        GameObject landscapeObject = new GameObject("Landscape");
        ProceduralWorldGenerator landscape = landscapeObject.AddComponent<ProceduralWorldGenerator>();
        IslandsModule islands = landscapeObject.AddComponent<IslandsModule>();
        CavesModule caves = landscapeObject.AddComponent<CavesModule>();
        WaterModule water = landscapeObject.AddComponent<WaterModule>();
        PropsModule props = landscapeObject.AddComponent<PropsModule>();
        FishModule fish = landscapeObject.AddComponent<FishModule>();
        AlgaeModule algae = landscapeObject.AddComponent<AlgaeModule>();

        // Assets the Inspector holds: compute shaders, the terrain material, the seaweed shader.
        Material terrainMaterial = new Material(Shader.Find("Landscape/Terrain"));
        landscape.GetComponent<DensityGenerator>().densityShader = Resources.Load<ComputeShader>("GenerateDensity");
        landscape.MeshGenerator.Configure(landscape.GetComponent<DensityGenerator>(),
            Resources.Load<ComputeShader>("MarchingCubes"), terrainMaterial);
        landscape.Deformer.SetDeformShader(Resources.Load<ComputeShader>("LandscapeDeform"));
        landscape.ColorRamp.material = terrainMaterial;
        landscape.ColorRamp.mode = LandscapeColoringMode.HeightGradient;
        SetField(algae, "scatterCompute", Resources.Load<ComputeShader>("GrassScatter"));
        SetField(algae, "grassShader", Resources.Load<Shader>("Seaweed"));
        // Every chunk's seaweed is drawn whatever the camera sees, so the printout counts it all.
        SetField(algae, "enableDistanceLod", false);

        // A small world: 4 x 4 x 4 chunks of 16 m reach from y -32 to 32 around the seabed.
        SetField(landscape.MeshGenerator, "numChunks", new Vector3Int(4, 4, 4));
        SetField(landscape.MeshGenerator, "boundsSize", 16f);
        SetField(landscape.MeshGenerator, "numPointsPerAxis", 17);
        SetField(landscape, "saveId", "demo_scene");
        islands.totalIslands = 2;
        islands.randomSeed = 11;
        caves.totalCaves = 3;
        caves.randomSeed = 5;
        water.useTerrainBounds = true;
        water.gridResolution = 64;

        // Prefabs are assets, not scene objects: they are kept under an inactive holder so their
        // scripts stay asleep, and their clones are active.
        GameObject prefabs = new GameObject("Prefab assets");
        prefabs.SetActive(false);
        GameObject rock = Placeholder("rock", prefabs);
        props.groups[0].prefabs.Add(rock);
        props.groups[0].count = 20;
        props.groups[0].scaleMin = 0.5f;
        props.groups[0].scaleMax = 1.5f;

        fish.groups = FishSpawnPresets.DefaultGroups();
        AddCreature<FishSwimmer>(fish.groups[0], Placeholder("reef fish", prefabs), 12);
        AddCreature<SharkSwimmer>(fish.groups[1], Placeholder("shark", prefabs), 2);
        AddCreature<RaySwimmer>(fish.groups[2], Placeholder("manta ray", prefabs), 4);
        AddCreature<CrabWalker>(fish.groups[2], Placeholder("orange crab", prefabs), 4);
        AddCreature<JellyfishSwimmer>(fish.groups[3], Placeholder("jellyfish", prefabs), 6);
        AddCreature<FishSwimmer>(fish.groups[4], Placeholder("turtle", prefabs), 3);

        GameObject player = new GameObject("Player");
        SimpleFirstPersonController controller = player.AddComponent<SimpleFirstPersonController>();
        LandscapeShovel shovel = player.AddComponent<LandscapeShovel>();
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        cameraObject.transform.SetParent(player.transform, false);
        cameraObject.transform.localPosition = new Vector3(0f, 1.7f, 0f);

        // --- Play ---
        EngineHost.EnterPlayMode();
        EngineHost.Step();
        int chunks = landscapeObject.GetComponentsInChildren<Chunk>().Length;
        Print("landscape", $"{chunks} chunks with meshes, {landscape.MeshGenerator.ActiveChunks.Sum(c => c.Mesh.vertexCount / 3)} triangles");

        islands.GenerateIslands();
        Print("islands", $"{islands.IslandOpCount} build operations baked");
        caves.GenerateCaves();
        Print("caves", $"{caves.CaveCount} carve operations baked");
        Print("water", water.HasGeneratedWater
            ? $"surface at y {water.SurfaceY}, {water.CausticsHalfExtentsXZ.x * 2f:0.#} x {water.CausticsHalfExtentsXZ.y * 2f:0.#} m"
            : "none");

        props.GenerateProps();
        Print("props", $"{props.PropCount} placed");
        fish.GenerateFish();
        Print("fish", $"{fish.FishCount} creatures spawned");
        // Seaweed is scattered a few chunks a frame after the terrain's last rebuild.
        EngineHost.Step(30);
        int seaweed = SeaweedInstances();
        Print("seaweed", $"{seaweed} instances placed on {Graphics.ProceduralDraws.Count(d => d.frame == Time.frameCount)} chunks");

        // The player stands on the ground in the middle of the map and looks down at it.
        if (Physics.Raycast(new Vector3(0f, 100f, 0f), Vector3.down, out RaycastHit ground, 200f, ~0, QueryTriggerInteraction.Ignore))
            player.transform.position = ground.point;
        // Moving the mouse down 600 pixels tilts the view 60 degrees towards the ground.
        Mouse.current.delta.SetValue(new Vector2(0f, -600f));
        EngineHost.Step();
        int digs = 0;
        shovel.Dug += point => digs++;
        Mouse.current.leftButton.SetPressed(true);
        EngineHost.Step(30);
        Mouse.current.leftButton.SetPressed(false);
        EngineHost.Step(30);
        Print("shovel", $"{digs} digs, {landscape.Deformer.OperationCount} operations, pending rebuilds: {landscape.Deformer.HasPendingWork}");
        Print("seaweed", $"{seaweed - SeaweedInstances()} instances culled by the digs");

        Transform[] creatures = Enumerable.Range(0, fish.FishCount).Select(i => fish.transform.Find("Fish").GetChild(i)).ToArray();
        Vector3[] before = creatures.Select(c => c.position).ToArray();
        EngineHost.Step(120);
        Print("creatures", $"{creatures.Where((c, i) => c.position != before[i]).Count()} of {creatures.Length} creatures moved in 2 s");
        Print("player", $"standing at {player.transform.position}, flying: {controller.IsFlying}");

        EngineHost.Quit();
        Print("save", LandscapeDestructionStore.Exists("demo_scene")
            ? $"digging saved to {LandscapeDestructionStore.GetSavePath("demo_scene")}"
            : "nothing saved");
    }

    // The seaweed instances drawn in the last frame that have a place (a zero matrix draws nothing).
    static int SeaweedInstances()
    {
        int placed = 0;
        foreach (var draw in Graphics.ProceduralDraws.Where(d => d.frame == Time.frameCount))
        {
            ComputeBuffer buffer = draw.material.GetBuffer("_InstanceMatrices");
            var matrices = new Matrix4x4[buffer.count];
            buffer.GetData(matrices);
            placed += matrices.Count(m => !m.Equals(default(Matrix4x4)));
        }
        return placed;
    }

    static void Print(string step, string result)
    {
        Console.WriteLine($"[demo] {step,-10} {result}");
    }

    // A prefab placeholder: a root with a child cube renderer (the visual the scripts move).
    static GameObject Placeholder(string name, GameObject holder)
    {
        GameObject root = new GameObject(name);
        root.transform.SetParent(holder.transform, false);
        GameObject visual = new GameObject("visual");
        visual.transform.SetParent(root.transform, false);
        visual.AddComponent<MeshFilter>().sharedMesh = Cube();
        visual.AddComponent<MeshRenderer>();
        visual.AddComponent<BoxCollider>();
        return root;
    }

    static void AddCreature<T>(FishSpawnGroup group, GameObject prefab, int count) where T : Component
    {
        prefab.AddComponent<T>();
        group.prefabs.Add(prefab);
        group.count = count;
    }

    static Mesh Cube()
    {
        Mesh mesh = new Mesh { name = "cube" };
        mesh.vertices = new[]
        {
            new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(0.5f, 1f, -0.5f), new Vector3(-0.5f, 1f, -0.5f),
            new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(0.5f, 1f, 0.5f), new Vector3(-0.5f, 1f, 0.5f)
        };
        mesh.triangles = new[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 6, 2, 3, 7, 6, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5 };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    // The Inspector edits private serialized fields; reflection stands in for it here.
    static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
