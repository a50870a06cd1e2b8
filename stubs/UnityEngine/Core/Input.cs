// Stand-in for the Unity engine: the Input System's keyboard, mouse and gamepad, whose state play and the tests set. Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool pending;
        private bool now;
        private bool before;

        public bool isPressed
        {
            get { return now; }
        }

        public bool wasPressedThisFrame
        {
            get { return now && !before; }
        }

        internal void Update()
        {
            before = now;
            now = pending;
        }
    }

    public sealed class KeyControl : ButtonControl
    {
    }

    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue()
        {
            return value;
        }
    }

    public sealed class StickControl : Vector2Control
    {
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public sealed class Keyboard
    {
        /// <summary>
        /// Keyboard.current is never null here, while the Input System gives null when no keyboard
        /// is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl wKey => InputState.Key("w");
        public KeyControl aKey => InputState.Key("a");
        public KeyControl sKey => InputState.Key("s");
        public KeyControl dKey => InputState.Key("d");
        public KeyControl eKey => InputState.Key("e");
        public KeyControl fKey => InputState.Key("f");
        public KeyControl qKey => InputState.Key("q");
        public KeyControl rKey => InputState.Key("r");
        public KeyControl spaceKey => InputState.Key("space");
        public KeyControl enterKey => InputState.Key("enter");
        public KeyControl numpadEnterKey => InputState.Key("numpadEnter");
        public KeyControl escapeKey => InputState.Key("escape");
        public KeyControl leftShiftKey => InputState.Key("leftShift");
        public KeyControl rightShiftKey => InputState.Key("rightShift");
        public KeyControl upArrowKey => InputState.Key("upArrow");
        public KeyControl downArrowKey => InputState.Key("downArrow");
        public KeyControl leftArrowKey => InputState.Key("leftArrow");
        public KeyControl rightArrowKey => InputState.Key("rightArrow");
    }

    public sealed class Mouse
    {
        /// <summary>
        /// Mouse.current is likewise always present here, unlike the Input System, which gives null
        /// with no mouse.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton => InputState.Control("leftButton");
        public ButtonControl rightButton => InputState.Control("rightButton");
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public sealed class Gamepad
    {
        // No gamepad is connected unless one is made.
        public static Gamepad current { get; internal set; }

        public StickControl leftStick { get; } = new StickControl();
    }

    // The host's side: controls by their Input System names, updated at the start of each frame.
    internal static class InputState
    {
        private static readonly Dictionary<string, ButtonControl> controls = new Dictionary<string, ButtonControl>();
        internal static Vector2 pendingDelta;

        internal static ButtonControl Control(string name)
        {
            if (!controls.TryGetValue(name, out ButtonControl control))
            {
                control = name.EndsWith("Button") ? new ButtonControl() : new KeyControl();
                controls[name] = control;
            }
            return control;
        }

        internal static KeyControl Key(string name)
        {
            return (KeyControl)Control(name);
        }

        internal static void Update()
        {
            foreach (ButtonControl control in controls.Values)
            {
                control.Update();
            }
            Mouse.current.delta.value = pendingDelta;
            Mouse.current.position.value += pendingDelta;
            pendingDelta = Vector2.zero;
        }

        internal static void ResetState()
        {
            controls.Clear();
            pendingDelta = Vector2.zero;
            Mouse.current.delta.value = Vector2.zero;
            Mouse.current.position.value = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Gamepad.current = null;
        }
    }
}
