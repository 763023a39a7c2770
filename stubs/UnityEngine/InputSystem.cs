// Stand-in for Unity's Input System: Keyboard, Mouse and Gamepad whose controls the start sets,
// and actions with grouped bindings evaluated once a frame. Unity can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public class InputControl
    {
        internal Vector2 value;
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
    }

    public abstract class InputDevice
    {
        internal readonly Dictionary<string, InputControl> Controls = new();
        public string name { get; }

        protected InputDevice(string name, params string[] controls)
        {
            this.name = name;
            foreach (var c in controls) Controls[c] = new InputControl { name = c, device = this };
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new();
        private Keyboard() : base("Keyboard", "w", "a", "s", "d", "escape", "space", "enter",
            "upArrow", "downArrow", "leftArrow", "rightArrow") { }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new();
        private Mouse() : base("Mouse", "position", "leftButton", "rightButton") { }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new();
        private Gamepad() : base("Gamepad", "leftStick", "rightStick", "dpad", "buttonWest", "buttonSouth",
            "buttonEast", "buttonNorth", "leftTrigger", "rightTrigger", "start") { }
    }

    public struct InputBinding
    {
        public string path;
        public string groups;
        internal string part;
        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };
        internal bool InGroup(string group) => (groups ?? "").Split(';').Contains(group);
    }

    public static class InputSystem
    {
        private static readonly InputDevice[] _devices = { Keyboard.current, Mouse.current, Gamepad.current };
        internal static readonly List<InputAction> Enabled = new();

        /// <summary>Sets a control, named "Device/control", as the device would; false for an unknown name.</summary>
        public static bool Set(string path, params float[] values)
        {
            var parts = path.Split('/');
            var control = Find(parts[0], parts.Length > 1 ? parts[1] : "");
            if (control == null) return false;
            control.value = new Vector2(values.Length > 0 ? values[0] : 0, values.Length > 1 ? values[1] : 0);
            return true;
        }

        internal static InputControl Find(string device, string control) =>
            _devices.FirstOrDefault(d => d.name == device)?.Controls.GetValueOrDefault(control);

        internal static void Update()
        {
            foreach (var action in Enabled.ToList()) action.Update();
        }

        internal static void Reset()
        {
            Enabled.Clear();
            foreach (var c in _devices.SelectMany(d => d.Controls.Values)) c.value = Vector2.zero;
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new();
        public string name { get; }
        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value)
        {
            var action = new InputAction(name, type);
            _actions.Add(action);
            return action;
        }

        public InputBinding? bindingMask { get => _actions.FirstOrDefault()?.bindingMask; set { foreach (var a in _actions) a.bindingMask = value; } }
        public void Enable() { foreach (var a in _actions) a.Enable(); }
        public void Disable() { foreach (var a in _actions) a.Disable(); }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputControl control { get; internal set; }
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }

        public struct CompositeSyntax
        {
            internal InputAction action;
            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                action._bindings.Add(new InputBinding { path = binding, groups = groups, part = name.ToLowerInvariant() });
                return this;
            }
        }

        private readonly List<InputBinding> _bindings = new();
        private readonly InputActionType _type;
        private Vector2 _value;
        private bool _pressed;
        private int _performedFrame = -1;

        public string name { get; }
        public bool enabled { get; private set; }
        public InputBinding? bindingMask { get; set; }
        public event Action<CallbackContext> performed = delegate { };
        public event Action<CallbackContext> canceled = delegate { };

        public InputAction(string name, InputActionType type = InputActionType.Value) { this.name = name; _type = type; }

        public void AddBinding(string path, string groups = null) => _bindings.Add(new InputBinding { path = path, groups = groups });
        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax { action = this };

        public void Enable() { if (!enabled) { enabled = true; InputSystem.Enabled.Add(this); } }
        public void Disable() { enabled = false; InputSystem.Enabled.Remove(this); _value = Vector2.zero; _pressed = false; }

        public T ReadValue<T>() where T : struct => (T)(object)(typeof(T) == typeof(float) ? (object)_value.x : _value);
        public bool WasPerformedThisFrame() => _performedFrame == Time.frameCount;

        private static InputControl Control(string path)
        {
            var parts = path.Split('/');
            return InputSystem.Find(parts[0].Trim('<', '>'), parts[1]);
        }

        /// <summary>The binding with the strongest actuation drives the action; composite parts add up to a direction.</summary>
        internal void Update()
        {
            var mask = bindingMask?.groups;
            var active = _bindings.Where(b => mask == null || b.InGroup(mask)).ToList();
            Vector2 value = Vector2.zero;
            InputControl source = null;
            foreach (var b in active.Where(b => b.part == null))
            {
                var c = Control(b.path);
                if (c != null && c.value.sqrMagnitude > value.sqrMagnitude) { value = c.value; source = c; }
            }
            var composite = Vector2.zero;
            InputControl compositeSource = null;
            foreach (var b in active.Where(b => b.part != null))
            {
                var c = Control(b.path);
                if (c == null || c.value.x < 0.5f) continue;
                compositeSource = c;
                composite += b.part switch { "up" => new Vector2(0, 1), "down" => new Vector2(0, -1), "left" => new Vector2(-1, 0), _ => new Vector2(1, 0) };
            }
            if (composite.sqrMagnitude > value.sqrMagnitude) { value = composite.normalized; source = compositeSource; }

            var context = new CallbackContext { action = this, control = source };
            if (_type == InputActionType.Button)
            {
                bool pressed = value.magnitude >= 0.5f;
                _value = value;
                if (pressed == _pressed) return;
                _pressed = pressed;
                if (pressed) { _performedFrame = Time.frameCount; performed(context); }
                else canceled(context);
                return;
            }
            if (value == _value) return;
            _value = value;
            if (value == Vector2.zero) { canceled(context); return; }
            _performedFrame = Time.frameCount;
            performed(context);
        }
    }
}
