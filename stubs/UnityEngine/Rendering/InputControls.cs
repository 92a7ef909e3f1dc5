// Stand-in for the Unity engine: input system controls (ButtonControl, KeyControl, Vector2Control) whose state the host sets.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A button. The host presses and releases it between frames (SetPressed); a press shows
    /// as wasPressedThisFrame during the first frame that runs after it.
    /// </summary>
    public class ButtonControl
    {
        private bool _pressed;
        private int _pressFrame = -1;

        /// <summary>Whether the button is down.</summary>
        public bool isPressed => _pressed;

        /// <summary>Whether the button went down in this frame.</summary>
        public bool wasPressedThisFrame => _pressed && Time.frameCount == _pressFrame;

        // Host side (not Unity API): presses or releases the button; the change counts for the next frame that runs.
        public void SetPressed(bool pressed)
        {
            if (pressed == _pressed)
            {
                return;
            }

            _pressed = pressed;
            if (pressed)
            {
                _pressFrame = Time.frameCount + 1;
            }
        }
    }

    /// <summary>A keyboard key.</summary>
    public class KeyControl : ButtonControl
    {
    }

    /// <summary>
    /// A two-dimensional per-frame delta (mouse movement, wheel). The host sets it between frames
    /// (SetValue); it holds that value for the next frame only and reads zero after it.
    /// </summary>
    public class Vector2Control
    {
        private Vector2 _value;
        private int _valueFrame = -1;

        /// <summary>The value in this frame.</summary>
        public Vector2 ReadValue()
        {
            // Set between frames, the value already reads back before that frame runs.
            int frame = Time.frameCount;
            return frame == _valueFrame || frame == _valueFrame - 1 ? _value : Vector2.zero;
        }

        // Host side (not Unity API): sets the value; a per-frame delta holds it for the next frame that runs only.
        public void SetValue(Vector2 value)
        {
            _value = value;
            _valueFrame = Time.frameCount + 1;
        }
    }
}
