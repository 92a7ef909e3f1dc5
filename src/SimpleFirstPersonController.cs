/*
 * The demo player. WASD moves, the mouse turns the body (yaw) and the camera (pitch), Shift runs,
 * and a double tap of Space toggles flying, as the shovel's on-screen help says. While walking,
 * gravity pulls the player down onto the landscape surface found by a downward ray; while flying,
 * the player moves where the camera looks, Space rises and Ctrl sinks. Swimming creatures find the
 * player through this component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>Minimal first-person walker/flyer for exploring the landscape.</summary>
    [DisallowMultipleComponent]
    public sealed class SimpleFirstPersonController : MonoBehaviour
    {
        [Tooltip("Walking speed, in metres per second.")]
        [Min(0.1f)] public float walkSpeed = 5f;
        [Tooltip("Flying speed, in metres per second.")]
        [Min(0.1f)] public float flySpeed = 12f;
        [Tooltip("Speed multiplier while Shift is held.")]
        [Min(1f)] public float runMultiplier = 2f;
        [Tooltip("Degrees turned per pixel of mouse movement.")]
        [Min(0.01f)] public float mouseSensitivity = 0.1f;
        [Tooltip("Downward acceleration while walking, in metres per second squared.")]
        [Min(0f)] public float gravity = 20f;
        [Tooltip("Height above the feet from which the ground ray starts, so slopes and steps up are found.")]
        [Min(0.1f)] public float groundProbeHeight = 1.7f;
        [Tooltip("Longest gap between two Space presses that still counts as a double tap, in seconds.")]
        [Min(0.05f)] public float doubleTapTime = 0.3f;
        [Tooltip("Transform pitched by the mouse. Empty = the camera among this object's children.")]
        public Transform cameraPivot;
        [Tooltip("Layers that count as ground. Nothing = all layers (filtered to the landscape chunks).")]
        public LayerMask groundMask;

        /// <summary>True while flying; a double tap of Space switches it.</summary>
        public bool IsFlying { get; private set; }

        /// <summary>Ground at most this far below the feet is stepped down onto instead of fallen to.</summary>
        const float StickDistance = 0.3f;

        float _yaw;
        float _pitch;
        float _fallSpeed;
        float _lastSpaceTime = float.NegativeInfinity;

        void Start()
        {
            if (cameraPivot == null)
            {
                Camera cam = GetComponentInChildren<Camera>();
                cameraPivot = cam != null ? cam.transform : transform;
            }
            _yaw = transform.eulerAngles.y;
        }

        void Update()
        {
            Look();
            HandleFlyToggle();

            Keyboard keyboard = Keyboard.current;
            Vector2 input = Vector2.zero;
            if (keyboard != null)
            {
                if (keyboard.wKey.isPressed) input.y += 1f;
                if (keyboard.sKey.isPressed) input.y -= 1f;
                if (keyboard.dKey.isPressed) input.x += 1f;
                if (keyboard.aKey.isPressed) input.x -= 1f;
            }
            float boost = keyboard != null && keyboard.leftShiftKey.isPressed ? runMultiplier : 1f;

            if (IsFlying) Fly(input, keyboard, flySpeed * boost);
            else Walk(input, walkSpeed * boost);
        }

        void Look()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null) return;
            Vector2 delta = mouse.delta.ReadValue();
            _yaw += delta.x * mouseSensitivity;
            _pitch = Mathf.Clamp(_pitch - delta.y * mouseSensitivity, -89f, 89f);
            transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
            if (cameraPivot != transform) cameraPivot.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
        }

        void HandleFlyToggle()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null || !keyboard.spaceKey.wasPressedThisFrame) return;

            if (Time.unscaledTime - _lastSpaceTime <= doubleTapTime)
            {
                IsFlying = !IsFlying;
                _fallSpeed = 0f;
                // A third tap starts a new pair instead of toggling back at once.
                _lastSpaceTime = float.NegativeInfinity;
            }
            else
            {
                _lastSpaceTime = Time.unscaledTime;
            }
        }

        void Fly(Vector2 input, Keyboard keyboard, float speed)
        {
            Vector3 move = cameraPivot.forward * input.y + transform.right * input.x;
            if (keyboard != null && keyboard.spaceKey.isPressed) move += Vector3.up;
            if (keyboard != null && keyboard.leftCtrlKey.isPressed) move -= Vector3.up;
            transform.position += Vector3.ClampMagnitude(move, 1f) * (speed * Time.deltaTime);
        }

        void Walk(Vector2 input, float speed)
        {
            Vector3 move = transform.forward * input.y + transform.right * input.x;
            Vector3 position = transform.position + Vector3.ClampMagnitude(move, 1f) * (speed * Time.deltaTime);

            _fallSpeed += gravity * Time.deltaTime;
            position.y -= _fallSpeed * Time.deltaTime;

            // The ray starts above the feet, so ground that rose under the last step is found too;
            // the feet never sink below it, and stay on ground that falls away under a step.
            if (CreatureLocomotionUtility.TryRaycastLandscape(position + Vector3.up * groundProbeHeight,
                    groundProbeHeight + 500f, groundMask, out RaycastHit ground) && position.y <= ground.point.y + StickDistance)
            {
                position.y = ground.point.y;
                _fallSpeed = 0f;
            }

            transform.position = position;
        }
    }
}
