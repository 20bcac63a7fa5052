// Stand-in for Unity's Input System: the keyboard, mouse, gamepad and project-wide actions this plug-in reads,
// with host-side levers to press keys and actions. A press counts as "this frame" only in the frame it was set for.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class InputControl
    {
        public InputDevice device { get; internal set; }
    }

    public class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue value;
        public TValue ReadValue() => value;
        // host side
        public void Set(TValue newValue) => value = newValue;
    }

    public class InputDevice : InputControl
    {
        public InputDevice() => device = this;
    }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (key == Key.None) throw new System.ArgumentOutOfRangeException(nameof(key));
                if (!keys.TryGetValue(key, out KeyControl control)) keys[key] = control = new KeyControl { device = this };
                return control;
            }
        }
    }

    public class Pointer : InputDevice
    {
        /// <summary>
        /// The delta keeps its last set value until set again, while Unity puts it back to zero
        /// every frame.
        /// </summary>
        public Vector2Control delta { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();
    }

    public class Gamepad : InputDevice
    {
        /// <summary>
        /// This gamepad always exists, so current is never null here; in Unity it is null while no
        /// gamepad is connected.
        /// </summary>
        public static Gamepad current { get; } = new Gamepad();
    }

    public static class InputSystem
    {
        public static InputActionAsset actions { get; } = new InputActionAsset("Move", "Jump", "Crouch", "Sprint");
    }

    public class InputActionAsset
    {
        readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();
        internal InputActionAsset(params string[] names) { foreach (string name in names) actions[name] = new InputAction(name); }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actions.TryGetValue(actionNameOrId, out InputAction action)) return action;
            if (throwIfNotFound) throw new System.ArgumentException(actionNameOrId);
            return null;
        }
    }

    public class InputAction
    {
        readonly ButtonControl button = new ButtonControl();
        object value;
        public string name { get; }
        internal InputAction(string name) => this.name = name;

        // The control driving the action, null while idle.
        public InputControl activeControl => button.isPressed ? button : null;
        public bool WasPressedThisFrame() => button.wasPressedThisFrame;
        public bool IsPressed() => button.isPressed;
        /// <summary>
        /// A value of another type gives default here, where Unity throws because it cannot read
        /// that type.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;

        // host side: press or let go, from a device (a keyboard or a gamepad)
        public void SetPressed(bool pressed, InputDevice device = null)
        {
            button.device = device ?? Keyboard.current;
            button.SetPressed(pressed);
        }

        // host side: a value action such as "Move"
        public void SetValue<TValue>(TValue newValue) where TValue : struct => value = newValue;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        int pressFrame = -1;
        public bool isPressed => value > 0.5f;
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;

        // host side: a press counts as new in the next frame
        public void SetPressed(bool pressed)
        {
            if (pressed && !isPressed) pressFrame = Time.frameCount + 1;
            value = pressed ? 1f : 0f;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl<Vector2> { }
}
