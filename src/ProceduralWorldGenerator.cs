using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// The MAIN component of Ultimate Procedural Underwater And Islands.
    ///
    /// It builds the landscape, gives access to the optional modules (islands, caves, water,
    /// props, fish, algae), and handles digging and filling the terrain, including saving
    /// and restoring the player's digging.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MarchingCubesMeshGenerator))]
    [RequireComponent(typeof(LandscapeDeformer))]
    [AddComponentMenu("BelnoDor/Ultimate Procedural Underwater And Islands/[FPS] Procedural World Generator")]
    public sealed class ProceduralWorldGenerator : MonoBehaviour
    {
        /// <summary>Name shown in the Inspector and build log for the world generator component.</summary>
        public const string DisplayName = "[FPS] Procedural World Generator";

        // --- setup -------------------------------------------------------------------

        [Tooltip("Build the terrain automatically the moment Play starts.\n" +
                 "ON: the landscape is there as soon as the scene runs.\n" +
                 "OFF: nothing appears until your code calls GenerateLandscape() " +
                 "(e.g. after a loading screen).")]
        [SerializeField] bool generateOnStart = false;

        [Tooltip("Editor only. Rebuild the terrain instantly whenever you change a setting here, so you see the result live.\n" +
                 "ON: instant preview (best for tweaking). May stutter or lag when you change settings quickly (e.g. dragging a slider).\n" +
                 "OFF: nothing rebuilds until you press Generate Landscape (default; safer on large volumes).")]
        [SerializeField] bool autoRemakeAfterEdit = false;

        [Tooltip("Project asset that stores the digging done in Play so it is baked into the mesh and visible in the editor after you stop the game. " +
                 "Created automatically (named after the scene) on the first save. Drag in your own asset to share digging between landscapes.")]
        [SerializeField] LandscapeDigInfo savedDigging;

        // --- baked terrain -------------------------------------------------------

        [Tooltip("Store the baked terrain MESHES inside the scene file.\n" +
                 "ON: the generated chunk meshes are saved into the scene/build - the terrain is visible in the editor without pressing Play, and Play loads instantly, " +
                 "BUT the scene file and the BUILD grow a lot (easily tens-hundreds of MB on dense worlds).\n" +
                 "OFF: the meshes are NOT stored; the terrain regenerates on Start instead - the scene/build stays small. In the editor it appears after Generate Landscape or entering Play.\n" +
                 "For shipping BUILDS turn this OFF (it directly affects build size); leave it ON only while authoring if you want the baked preview to persist.")]
        [SerializeField] bool saveLandscapeInEditor = true;

        // --- landscape destruction persistence ---

        [Tooltip("Remember the holes the player digs and restore them next time.\n" +
                 "ON: digging is baked into the mesh and saved, so the world keeps its damage.\n" +
                 "OFF: every run starts from the pristine terrain.\n" +
                 "Note: edits made during Play reappear the NEXT time you press Play — the editor always reverts Play-mode scene changes, which is normal Unity behaviour.")]
        [SerializeField] bool saveLandscapeDestruction = true;

        [Tooltip("Name of the save file (standalone builds). Leave empty to build one automatically from the scene and object name. Set a fixed value if you want several objects to share one save.")]
        [SerializeField] string saveId = "";

        [Tooltip("How long to wait after the last dig before auto-saving, in seconds.\n" +
                 "Higher = fewer disk writes, but more recent digging could be lost on a crash.\n" +
                 "Lower = saves almost immediately, at the cost of more frequent writes.")]
        [SerializeField, Min(0f)] float autoSaveDelay = 1.5f;

        // --- digging defaults ---

        [Tooltip("Size of the hole a Dig()/Fill() makes when no radius is given, in world metres.\n" +
                 "Higher = bigger scoops removed/added at once.\n" +
                 "Lower = small, precise edits.")]
        [SerializeField, Min(0.05f)] float defaultRadius = 2f;

        [Tooltip("How much terrain a single dig removes or adds (0 to 1).\n" +
                 "1 = full effect in one click.\n" +
                 "Lower = gentle edits that need several passes to break all the way through.")]
        [SerializeField, Range(0f, 1f)] float defaultStrength = 1f;

        [Tooltip("Width of the soft, feathered edge around a dig, in world metres.\n" +
                 "Higher = smoother, rounded rims that blend into the ground.\n" +
                 "Lower = sharper, crisper edges (too low can look blocky).")]
        [SerializeField, Min(0.01f)] float defaultBlendMargin = 0.6f;

        [Tooltip("How much the dig edge wobbles, for natural rocky walls instead of a clean sphere (world metres).\n" +
                 "Higher = rougher, more irregular holes.\n" +
                 "0 = a perfectly smooth spherical scoop.")]
        [SerializeField, Min(0f)] float defaultNoiseAmplitude = 0.4f;

        [Tooltip("Size of the wobble pattern on a dig edge, in world metres.\n" +
                 "Higher = long, gentle undulations.\n" +
                 "Lower = small, busy, jagged detail.")]
        [SerializeField, Min(0.1f)] float defaultNoiseScale = 2f;

        // Cached so callers reach the same instances rather than each doing their own GetComponent.
        MarchingCubesMeshGenerator _meshGenerator;
        LandscapeDeformer _deformer;

        // ---------- events ----------

        /// <summary>Fired after GenerateLandscape() has rebuilt the terrain.</summary>
        public event Action Generated;

        /// <summary>Fired after a dig/fill has been applied.</summary>
        public event Action<LandscapeDeformOperation> Deformed;

        // ---------- references ----------

        public MarchingCubesMeshGenerator MeshGenerator =>
            _meshGenerator != null ? _meshGenerator : _meshGenerator = GetComponent<MarchingCubesMeshGenerator>();

        public LandscapeDeformer Deformer =>
            _deformer != null ? _deformer : _deformer = GetComponent<LandscapeDeformer>();

        public LandscapeColorRamp ColorRamp => GetComponent<LandscapeColorRamp>();
        public IslandsModule      Islands   => GetComponent<IslandsModule>();
        public CavesModule        Caves     => GetComponent<CavesModule>();
        public WaterModule        Water     => GetComponent<WaterModule>();
        public PropsModule        Props     => GetComponent<PropsModule>();
        public FishModule         Fish      => GetComponent<FishModule>();
        public AlgaeModule        Algae     => GetComponent<AlgaeModule>();

        // The properties below read and write the same fields the Inspector edits.
        /// <summary>Whether digging is persisted at all. (live: the Inspector edits this field)</summary>
        public bool SaveLandscapeDestruction
        {
            get => saveLandscapeDestruction;
            set => saveLandscapeDestruction = value;
        }

        /// <summary>
        /// Store the baked terrain meshes inside the scene file.
        /// ON: the chunks are saved into the scene/build -> terrain visible in the editor without
        /// pressing Play, and Play loads instantly - but bigger scene/build files.
        /// OFF: chunk meshes are rebuilt on startup (smaller scene file).
        /// (live: the Inspector edits this field)
        /// </summary>
        public bool SaveLandscapeInEditor
        {
            get => saveLandscapeInEditor;
            set => saveLandscapeInEditor = value;
        }

        /// <summary>
        /// Asset that holds the last Play-session digging, so it survives Play-mode rollback into the
        /// baked mesh and stays visible in the editor. Auto-created (named after the scene) on first save.
        /// Assign your own to share digging between landscapes or to inspect it.
        /// (live: the Inspector edits this field)
        /// </summary>
        public LandscapeDigInfo SavedDigging
        {
            get => savedDigging;
            set => savedDigging = value;
        }

        /// <summary>Size of the hole Dig()/Fill() makes when you do not pass a radius, in world metres. (live)</summary>
        public float DefaultRadius
        {
            get => defaultRadius;
            set => defaultRadius = Mathf.Max(0.05f, value);
        }

        /// <summary>Editor preview: remake chunks on inspector change. (live)</summary>
        public bool AutoRemakeAfterEdit
        {
            get => autoRemakeAfterEdit;
            set => autoRemakeAfterEdit = value;
        }

        /// <summary>Resolves the save id, deriving a scene-unique one when none was typed.</summary>
        public string SaveId
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(saveId)) return saveId;
                return gameObject.scene.name + "_" + gameObject.name;
            }
        }

        void Reset()
        {
            EnsureEngineComponents();
            HideEngineComponents();
        }

        void OnValidate()
        {
            HideEngineComponents();
        }

        void Awake()
        {
            HideEngineComponents();
        }

        /// <summary>Hides the engine components from the Inspector; they keep working as before.</summary>
        public void HideEngineComponents()
        {
            HideComponent(GetComponent<MarchingCubesMeshGenerator>());
            HideComponent(GetComponent<LandscapeDeformer>());
            HideComponent(GetComponent<DensityGenerator>());
            HideComponent(GetComponent<LandscapeColorRamp>());
        }

        static void HideComponent(Component component)
        {
            if (component != null) component.hideFlags |= HideFlags.HideInInspector;
        }

        void Start()
        {
            WebGlLandscapeSupport.LogStartupDiagnostics(this);

            // Starts the debounce clock at Start so a save is never measured against time zero.
            if (Application.isPlaying)
                _lastChangeTime = Time.unscaledTime;

            // Restore runs before the terrain is generated or bound, so the loaded operations are
            // present when the mesh is built.
            if (saveLandscapeDestruction) RestoreSavedDestruction();

            if (generateOnStart)
            {
                GenerateLandscape();
            }
            else if (!MeshGenerator.BindBakedVolume())
            {
                // Nothing baked to bind: generate once so the player still gets terrain.
                GenerateLandscape();
            }
            else
            {
                // Baked meshes were bound instead of regenerated, so loaded operations need a
                // separate rebuild to show on them.
                Deformer.ScheduleLoadedOperationsRebuild();
            }

            if (Application.isPlaying)
                Deformer.Prewarm();
        }

        // Restores damage the player dug in a previous session. The save file is preferred; the
        // LandscapeDigInfo asset is the fallback. Only one source is applied, or each hole is carved twice.
        void RestoreSavedDestruction()
        {
            // The save file wins over the asset; once it loads, the asset is skipped so holes are
            // not carved twice.
            if (LandscapeDestructionStore.TryLoad(SaveId, out List<LandscapeDeformOperation> saved))
            {
                Deformer.LoadOperations(saved);
                return;
            }

            // The asset is only the fallback, used when there is no readable save file and it
            // holds at least one operation.
            if (savedDigging != null && savedDigging.Count > 0)
                Deformer.LoadOperations(savedDigging.operations);
        }

        void OnEnable()
        {
            // Subscribed here and unsubscribed in OnDisable so a disabled generator neither marks
            // saves dirty nor leaks the handler.
            Deformer.Changed += OnDeformerChanged;
        }

        void OnDisable()
        {
            Deformer.Changed -= OnDeformerChanged;

            // Write the save now so pending digging is not lost.
            if (Application.isPlaying) FlushSaveIfNeeded();
        }

        void OnApplicationQuit()
        {
            // Mirror of OnDisable for the case where the app closes without the object ever
            // being disabled. Without this the last unsaved dig is simply lost.
            FlushSaveIfNeeded();
        }

        void Update()
        {
            // Debounced: the save happens once autoSaveDelay has passed since the last dig.
            if (!_saveDirty || !saveLandscapeDestruction) return;

            // Uses unscaled time so the auto-save still fires while the game is paused with
            // timeScale at 0. With the default delay of 1.5 s, a dig at t=10 saves at t≥11.5
            // unless another dig resets the clock.
            if (Time.unscaledTime - _lastChangeTime >= autoSaveDelay)
                SaveDestruction();
        }

        // ---------- API: landscape ----------

        /// <summary>
        /// (Re)builds the terrain from the current settings.
        /// </summary>
        public void GenerateLandscape()
        {
            // Passes the Inspector choice on before every build, because Generate decides whether
            // chunk meshes are stored in the scene.
            MeshGenerator.SaveChunksInScene = saveLandscapeInEditor;
            MeshGenerator.Generate();
            Generated?.Invoke();
        }

        // ---------- API: digging ----------

        /// <summary>Digs a hole at a world position using the default radius.</summary>
        public LandscapeDeformOperation Dig(Vector3 worldPosition)
        {
            return Dig(worldPosition, defaultRadius);
        }

        /// <summary>Digs a hole at a world position with an explicit radius.</summary>
        public LandscapeDeformOperation Dig(Vector3 worldPosition, float radius)
        {
            LandscapeDeformOperation op = LandscapeDeformOperation.Carve(
                worldPosition, radius, defaultStrength, defaultBlendMargin,
                defaultNoiseAmplitude, defaultNoiseScale);
            ApplyOperation(op);
            return op;
        }

        /// <summary>Adds (raises) terrain at a world position.</summary>
        public LandscapeDeformOperation Fill(Vector3 worldPosition)
        {
            return Fill(worldPosition, defaultRadius);
        }

        public LandscapeDeformOperation Fill(Vector3 worldPosition, float radius)
        {
            LandscapeDeformOperation op = LandscapeDeformOperation.Fill(
                worldPosition, radius, defaultStrength, defaultBlendMargin,
                defaultNoiseAmplitude, defaultNoiseScale);
            ApplyOperation(op);
            return op;
        }

        /// <summary>Digs where a ray hits the terrain. Returns false when nothing was hit.</summary>
        public bool DigAlongRay(Ray ray, float maxDistance, float radius, LayerMask layerMask, out RaycastHit hit)
        {
            if (Physics.Raycast(ray, out hit, maxDistance, layerMask, QueryTriggerInteraction.Ignore))
            {
                // A negative radius means use the default; zero is passed through as given.
                Dig(hit.point, radius < 0 ? defaultRadius : radius);
                return true;
            }
            return false;
        }

        /// <summary>Applies any deformation operation through this world.</summary>
        public void ApplyOperation(LandscapeDeformOperation op)
        {
            // Deformer.Changed marks the save dirty through OnDeformerChanged, so digging through
            // here is saved without further calls.
            Deformer.AddOperation(op);
            Deformed?.Invoke(op);
        }

        // ---------- persistence ----------

        /// <summary>Writes the current dig list to disk right now.</summary>
        public void SaveDestruction()
        {
            LandscapeDestructionStore.Save(SaveId, Deformer.Operations);
            // Cleared only after Save returns; Save logs and swallows its own failures, so a
            // failed write still clears the flag.
            _saveDirty = false;
        }

        /// <summary>Loads the dig list from disk and regenerates the terrain with it applied.</summary>
        public bool LoadDestruction()
        {
            if (!LandscapeDestructionStore.TryLoad(SaveId, out List<LandscapeDeformOperation> ops))
            {
                return false;
            }

            Deformer.LoadOperations(ops);
            // Regenerates from scratch so the loaded list is applied to clean terrain instead of
            // on top of the current holes.
            GenerateLandscape();
            return true;
        }

        /// <summary>Forgets all digging, in memory, on disk and in the saved-digging asset.</summary>
        public void ClearDestruction()
        {
            Deformer.ClearOperations();
            // Emptied too, or Start's fallback would restore the holes from it once the file is gone.
            if (savedDigging != null) savedDigging.Clear();
            // Memory is cleared before the file is deleted; the cleared list is never written, so
            // an old file cannot come back through a pending save.
            LandscapeDestructionStore.Delete(SaveId);
            // Clearing the flag stops the debounced save from writing the now-empty state once the
            // delay passes.
            _saveDirty = false;
        }

        void OnDeformerChanged()
        {
            _lastChangeTime = Time.unscaledTime;
            _saveDirty      = true;
        }

        void FlushSaveIfNeeded()
        {
            // Saves only when persistence is on and there are unsaved changes, so repeated
            // shutdown calls cause at most one write.
            if (saveLandscapeDestruction && _saveDirty) SaveDestruction();
        }

        void EnsureEngineComponents()
        {
            // Caches both required components; RequireComponent means they exist when Reset runs.
            _meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
            _deformer      = GetComponent<LandscapeDeformer>();

            // Without a density generator there is no terrain to build or dig.
            if (GetComponent<DensityGenerator>() == null)
            {
                // The new noise generator must also be handed to the mesh generator, since adding
                // the component alone does not connect them.
                NoiseDensityGenerator noise = gameObject.AddComponent<NoiseDensityGenerator>();
                _meshGenerator.SetDensityGenerator(noise);
            }

            // The ramp colours the terrain.
            if (GetComponent<LandscapeColorRamp>() == null)
            {
                gameObject.AddComponent<LandscapeColorRamp>();
            }
        }

        bool _saveDirty;
        float _lastChangeTime;
    }
}
