// Stand-in for the Unity engine: input system devices (Mouse, Keyboard) whose state the host sets.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The mouse: two buttons, the wheel and the movement since the last frame.</summary>
    public sealed class Mouse
    {
        private static readonly Mouse Instance = new Mouse();

        private Mouse()
        {
        }

        /// <summary>The mouse (always present here).</summary>
        public static Mouse current => Instance;

        /// <summary>Left button.</summary>
        public ButtonControl leftButton { get; } = new ButtonControl();

        /// <summary>Right button.</summary>
        public ButtonControl rightButton { get; } = new ButtonControl();

        /// <summary>Wheel movement this frame (y is the vertical wheel).</summary>
        public Vector2Control scroll { get; } = new Vector2Control();

        /// <summary>Pointer movement this frame, in pixels.</summary>
        public Vector2Control delta { get; } = new Vector2Control();
    }

    /// <summary>The keyboard: the keys a first-person controller reads.</summary>
    public sealed class Keyboard
    {
        private static readonly Keyboard Instance = new Keyboard();

        private Keyboard()
        {
        }

        /// <summary>The keyboard (always present here).</summary>
        public static Keyboard current => Instance;

        /// <summary>The W key.</summary>
        public KeyControl wKey { get; } = new KeyControl();

        /// <summary>The A key.</summary>
        public KeyControl aKey { get; } = new KeyControl();

        /// <summary>The S key.</summary>
        public KeyControl sKey { get; } = new KeyControl();

        /// <summary>The D key.</summary>
        public KeyControl dKey { get; } = new KeyControl();

        /// <summary>The space bar.</summary>
        public KeyControl spaceKey { get; } = new KeyControl();

        /// <summary>The left Shift key.</summary>
        public KeyControl leftShiftKey { get; } = new KeyControl();

        /// <summary>The left Ctrl key.</summary>
        public KeyControl leftCtrlKey { get; } = new KeyControl();
    }
}
