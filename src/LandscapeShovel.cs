/*
 * Reads the mouse each frame to dig, build and resize a spherical brush on a
 * ProceduralWorldGenerator found through the aim ray. Update runs the wheel resize first, then,
 * unless throttled by _nextEditTime, calls TryBuild for the right button or TryDig for the left,
 * both ending in TryEdit. TryEdit casts the aim ray and passes the hit point and radius to the
 * landscape's Fill or Dig before raising Dug. The resize step also records where that same ray
 * lands, so OnRenderObject can draw a three-circle wireframe there until _gizmoUntil expires.
 * OnGUI draws the control hints and the current radius.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UltimateProceduralUnderwaterAndIslands {
    /// <summary>LMB digs, RMB builds where the camera is aiming; the mouse wheel resizes the brush.</summary>
    [AddComponentMenu("BelnoDor/Ultimate Procedural Underwater And Islands/Landscape Shovel")]
    public sealed class LandscapeShovel : MonoBehaviour {
        /// <summary>Raised after a successful edit, with the world position that was edited.</summary>
        public event Action<Vector3> Dug;

        [Header("References")]
        [Tooltip("The landscape this shovel edits. Leave empty to auto-find the one in your scene.")]
        [SerializeField] private ProceduralWorldGenerator landscape;
        [Tooltip("Where the dig aim ray comes from (position + direction). Leave empty to use the main camera, or this object if there is no camera.")]
        [SerializeField] private Transform digOrigin;

        [Header("Dig Settings")]
        [Tooltip("How far the player can reach to dig, in world metres.\nHigher = dig things farther away.\nLower = you must stand closer to the surface.")]
        [Min(0.1f)] [SerializeField] private float reach = 4f;
        [Tooltip("How big each dig/build is, in world metres. The player can change this live with the mouse wheel.\nHigher = bigger scoops.\nLower = small, precise edits.")]
        [Min(0.05f)] [SerializeField] private float radius = 1.5f;
        [Tooltip("Which physics layers count as the landscape for the aim ray. Default is everything.")]
        [SerializeField] private LayerMask digMask = ~0;

        [Header("Brush Size (Mouse Wheel)")]
        [Tooltip("Smallest brush the mouse wheel can shrink to (world metres).")]
        [Min(0.05f)] [SerializeField] private float minRadius = 0.25f;
        [Tooltip("Largest brush the mouse wheel can grow to (world metres).")]
        [Min(0.1f)] [SerializeField] private float maxRadius = 8f;
        [Tooltip("How much the brush grows/shrinks per wheel notch, in world metres.\nHigher = resizes in big jumps.\nLower = fine, gradual resizing.")]
        [Min(0.01f)] [SerializeField] private float radiusStep = 0.25f;

        [Header("Input")]
        [Tooltip("Let the shovel read the mouse and wheel itself.\nON: works out of the box (LMB dig, RMB build, wheel resize).\nOFF: nothing happens until your own scripts call TryDig()/TryBuild().")]
        [SerializeField] private bool useBuiltInInput = true;
        [Tooltip("Keep digging/building while the mouse button is held down.\nON: hold to carve continuously.\nOFF: one edit per click.")]
        [SerializeField] private bool continuous = true;
        [Tooltip("Time between repeated edits while a button is held, in seconds.\nHigher = slower, more deliberate digging.\nLower = faster, more aggressive carving.")]
        [Min(0.02f)] [SerializeField] private float digInterval = 0.12f;

        [Header("Brush Preview")]
        [Tooltip("Briefly show a wireframe sphere where you are aiming after you resize the brush.\nON: a handy size preview.\nOFF: no preview.")]
        [SerializeField] private bool showBrushGizmo = true;
        [Tooltip("How long the brush preview stays on screen after the last wheel scroll, in seconds.\nHigher = lingers longer.\n0 = never shows.")]
        [Min(0f)] [SerializeField] private float gizmoDuration = 1f;
        [Tooltip("Colour of the brush wireframe preview.")]
        [SerializeField] private Color gizmoColor = new Color(1f, 0.85f, 0.2f, 0.9f);

        [Header("On-screen Help")]
        [Tooltip("Show the control hints and current brush size in the top-left corner while playing.\nON: helpful for demos.\nOFF: a clean screen for your own UI.")]
        [SerializeField] private bool showInstructions = true;

        /// <summary>
        /// Earliest Time.time for the next built-in edit; it is only advanced after an edit
        /// succeeds, so a missed raycast is retried on the next frame.
        /// </summary>
        private float _nextEditTime;
        private float _gizmoUntil;
        private Vector3 _brushPoint;
        /// <summary>
        /// Stays false until the first preview raycast, so the wireframe is never drawn at the
        /// default zero position.
        /// </summary>
        private bool _hasBrushPoint;
        /// <summary>
        /// One material shared by every shovel, created on first draw.
        /// </summary>
        private static Material _lineMaterial;
        private GUIStyle _hudStyle;

        /// <summary>
        /// Clears the cached material so a play session started without a domain reload builds a
        /// fresh one instead of keeping the old reference.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() { _lineMaterial = null; }

        /// <summary>The editable landscape - auto-found in the scene if you don't assign one.</summary>
        public ProceduralWorldGenerator Landscape {
            get {
                // The scene search repeats on every access while nothing is assigned; if no
                // generator exists this returns null and TryEdit reports failure.
                if (landscape == null) landscape = FindAnyObjectByType<ProceduralWorldGenerator>();
                return landscape;
            }
            set { landscape = value; }
        }

        /// <summary>Current brush radius in world metres (changed by the wheel).</summary>
        public float Radius {
            get { return radius; }
            // Clamped to the wheel limits, e.g. setting 10 with the defaults stores 8.
            set { radius = Mathf.Clamp(value, minRadius, maxRadius); }
        }

        private void OnValidate() {
            // Max is fixed before the clamp so the clamp always gets a valid range, e.g. min 2 and
            // max 1 become max 2, and the radius is clamped to 2.
            maxRadius = Mathf.Max(maxRadius, minRadius);
            radius = Mathf.Clamp(radius, minRadius, maxRadius);
        }

        private void Update() {
            // With built-in input off, neither the resize nor the preview runs, but TryDig,
            // TryBuild, Dig and Build still work when called directly.
            if (!useBuiltInInput) return;

            HandleBrushResize();

            // Resizing runs before this throttle, so the wheel keeps working between timed edits.
            if (Time.time < _nextEditTime) return;

            RaycastHit hit;
            // Build is checked first, so holding both buttons builds.
            if (IsBuildActive()) {
                // With continuous on, an edit at t = 5.00 blocks the next until 5.12. Without it
                // the delay is zero, but wasPressedThisFrame is true only on the press frame, so
                // each click edits once.
                if (TryBuild(out hit)) _nextEditTime = Time.time + (continuous ? digInterval : 0f);
            } else if (IsDigActive()) {
                if (TryDig(out hit)) _nextEditTime = Time.time + (continuous ? digInterval : 0f);
            }
        }

        private void HandleBrushResize() {
            // Only the sign is used, so each frame with any scroll moves the radius one step, e.g.
            // 1.5 + 0.25 = 1.75, and at 8 it stays 8.
            float scroll = ReadScrollSign();
            if (scroll != 0f) {
                radius = Mathf.Clamp(radius + scroll * radiusStep, minRadius, maxRadius);
                // Each scroll restarts the preview window.
                _gizmoUntil = Time.time + gizmoDuration;
            }

            // While the preview is showing, keep the sphere on the surface the aim ray currently hits.
            if (showBrushGizmo && Time.time <= _gizmoUntil) {
                Ray ray = GetDigRay();
                RaycastHit hit;
                // Uses the same ray, reach and mask as TryEdit, so the sphere sits where an edit
                // would land; on a miss it is placed at full reach along the ray.
                _brushPoint = Physics.Raycast(ray, out hit, reach, digMask, QueryTriggerInteraction.Ignore) ? hit.point : ray.origin + ray.direction * reach;
                _hasBrushPoint = true;
            }
        }

        /// <summary>Casts the aim ray and carves the current <see cref="Radius"/>. Returns false if no surface was hit or the landscape is missing.</summary>
        public bool TryDig(out RaycastHit hit) { return TryEdit(false, out hit); }

        /// <summary>Casts the aim ray and adds material at the current <see cref="Radius"/>. Returns false if no surface was hit or the landscape is missing.</summary>
        public bool TryBuild(out RaycastHit hit) { return TryEdit(true, out hit); }

        private bool TryEdit(bool build, out RaycastHit hit) {
            // The out value must be set before the early returns.
            hit = default;
            ProceduralWorldGenerator world = Landscape;
            if (world == null) return false;
            // Trigger colliders are ignored so they do not block the aim.
            if (!Physics.Raycast(GetDigRay(), out hit, reach, digMask, QueryTriggerInteraction.Ignore)) return false;

            if (build) world.Fill(hit.point, radius);
            else world.Dig(hit.point, radius);
            // Raised for both digging and building, with the point that was edited.
            Dug?.Invoke(hit.point);
            return true;
        }

        /// <summary>Public method-call version of a single dig click - use if you call this from your own scripts/UnityEvents.</summary>
        public bool Dig() { RaycastHit hit; return TryDig(out hit); }

        /// <summary>Public method-call version of a single build click - use if you call this from your own scripts/UnityEvents.</summary>
        public bool Build() { RaycastHit hit; return TryBuild(out hit); }

        private Ray GetDigRay() {
            // Order of preference: digOrigin, then the main camera, then this object.
            if (digOrigin != null) return new Ray(digOrigin.position, digOrigin.forward);
            Camera cam = Camera.main;
            if (cam != null) return new Ray(cam.transform.position, cam.transform.forward);
            return new Ray(transform.position, transform.forward);
        }

        private bool IsDigActive() { return continuous ? IsButtonHeld(true) : IsButtonPressed(true); }
        private bool IsBuildActive() { return continuous ? IsButtonHeld(false) : IsButtonPressed(false); }
        /// <summary>
        /// A missing mouse counts as not pressed.
        /// </summary>
        private static bool IsButtonHeld(bool left) { Mouse m = Mouse.current; return m != null && (left ? m.leftButton.isPressed : m.rightButton.isPressed); }
        private static bool IsButtonPressed(bool left) { Mouse m = Mouse.current; return m != null && (left ? m.leftButton.wasPressedThisFrame : m.rightButton.wasPressedThisFrame); }

        private static float ReadScrollSign() {
            if (Mouse.current == null) return 0f;
            float y = Mouse.current.scroll.ReadValue().y;
            // Values smaller than 0.01 are treated as no scroll.
            return Mathf.Abs(y) < 0.01f ? 0f : Mathf.Sign(y);
        }

        // OnRenderObject draws the wireframe sphere outline of the brush where LMB/RMB will strike, with no sphere mesh asset or extra renderer needed.
        private void OnRenderObject() {
            if (!showBrushGizmo || !_hasBrushPoint || Time.time > _gizmoUntil) return;
            EnsureLineMaterial();
            // The pass has to be set before GL.Begin so the lines use this material's blend and
            // depth settings.
            _lineMaterial.SetPass(0);
            // Push and pop keep the matrices that other rendering relies on.
            GL.PushMatrix();
            GL.Begin(GL.LINES);
            GL.Color(gizmoColor);
            // Three circles in the XY, XZ and YZ planes outline the sphere.
            DrawCircle(_brushPoint, radius, Vector3.right, Vector3.up);
            DrawCircle(_brushPoint, radius, Vector3.right, Vector3.forward);
            DrawCircle(_brushPoint, radius, Vector3.up, Vector3.forward);
            GL.End();
            GL.PopMatrix();
        }

        private static void DrawCircle(Vector3 centre, float r, Vector3 axisA, Vector3 axisB) {
            // Forty segments of 9 degrees each.
            const int Segments = 40;
            // Starting at angle 0 and ending at i = 40 (angle 2π) closes the loop.
            Vector3 prev = centre + axisA * r;
            for (int i = 1; i <= Segments; i++) {
                // e.g. i = 10 gives a = π/2, so next is centre + axisB * r.
                float a = (i / (float)Segments) * Mathf.PI * 2f;
                Vector3 next = centre + (axisA * Mathf.Cos(a) + axisB * Mathf.Sin(a)) * r;
                // GL.LINES takes vertex pairs, so each segment emits both of its endpoints.
                GL.Vertex(prev);
                GL.Vertex(next);
                prev = next;
            }
        }

        private static void EnsureLineMaterial() {
            if (_lineMaterial != null) return;
            // Hidden and not saved, so the material stays out of the scene and survives scene
            // loads.
            _lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored")) { hideFlags = HideFlags.HideAndDontSave };
            // Alpha blending lets the colour's 0.9 alpha show as slightly transparent.
            _lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            _lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // No culling, no depth writes and an Always depth test keep the outline visible when
            // it is behind or inside terrain.
            _lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            _lineMaterial.SetInt("_ZWrite", 0);
            _lineMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        }

        private void OnGUI() {
            if (!showInstructions) return;
            if (_hudStyle == null) {
                // Created lazily inside OnGUI because GUI.skin can only be read there.
                _hudStyle = new GUIStyle(GUI.skin.label) { fontSize = 22, alignment = TextAnchor.UpperLeft, wordWrap = false };
                _hudStyle.normal.textColor = Color.white;
            }
            // The radius is printed to one decimal place.
            GUIContent content = new GUIContent(
                "Controls\n" +
                "LMB - Dig\n" +
                "RMB - Build\n" +
                "Mouse Wheel - Brush Size\n" +
                "Double Space - Fly\n" +
                "\n" +
                $"Brush radius: {radius:0.0} m");
            // The height is measured at the 360-pixel width, so the label rectangle fits every
            // line.
            float height = _hudStyle.CalcHeight(content, 360f);
            GUI.Label(new Rect(10f, 10f, 360f, height), content, _hudStyle);
        }
    }
}
