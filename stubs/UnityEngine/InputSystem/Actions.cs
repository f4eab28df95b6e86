// Stand-in for the action maps, actions and bindings of the Unity Input System package. Binding
// paths ("<Keyboard>/space", "<Gamepad>/dpad/down") and the "2DVector" composite resolve against
// the devices the map allows (all devices when its filter is unset), frame by frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputActionMap : IDisposable
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public string name { get; }
        public bool enabled { get; private set; }
        /// <summary>Null: every device; otherwise only these.</summary>
        public ReadOnlyArray<InputDevice>? devices { get; set; }

        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value)
        {
            var a = new InputAction(this, name, type);
            _actions.Add(a);
            return a;
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            lock (InputSystem.s_Lock) InputSystem.s_EnabledMaps.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            lock (InputSystem.s_Lock) InputSystem.s_EnabledMaps.Remove(this);
        }

        public void Dispose() => Disable();

        internal IEnumerable<InputDevice> Candidates() => devices.HasValue ? devices.Value : InputSystem.devices;

        internal void Advance()
        {
            foreach (var a in _actions) a.Advance();
        }
    }

    public sealed class InputAction
    {
        private sealed class Binding
        {
            public string path;
            public Dictionary<string, string> parts;
        }

        private readonly InputActionMap _map;
        private readonly List<Binding> _bindings = new List<Binding>();
        private bool _pressed, _pressedThisFrame, _releasedThisFrame;

        public string name { get; }
        public InputActionType type { get; }
        /// <summary>
        /// Stored only; this stub never uses it to filter which controls a binding may pick up, as
        /// the Input System does.
        /// </summary>
        public string expectedControlType { get; set; }

        internal InputAction(InputActionMap map, string name, InputActionType type)
        {
            _map = map;
            this.name = name;
            this.type = type;
        }

        public void AddBinding(string path) => _bindings.Add(new Binding { path = path });

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var b = new Binding { path = composite, parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
            _bindings.Add(b);
            return new CompositeSyntax(b.parts);
        }

        public readonly struct CompositeSyntax
        {
            private readonly Dictionary<string, string> _parts;
            internal CompositeSyntax(Dictionary<string, string> parts) { _parts = parts; }
            public CompositeSyntax With(string name, string binding)
            {
                _parts[name] = binding;
                return this;
            }
        }

        public bool IsPressed() => _pressed;
        public bool WasPressedThisFrame() => _pressedThisFrame;
        public bool WasReleasedThisFrame() => _releasedThisFrame;

        public T ReadValue<T>() where T : struct
        {
            if (typeof(T) == typeof(Vector2)) return (T)(object)ReadVector();
            // Float reads give only 1 or 0 from any pressed button here, so analog controls such
            // as triggers never yield values in between as they do in the Input System.
            if (typeof(T) == typeof(float)) return (T)(object)(AnyButton(b => b.isPressed) ? 1f : 0f);
            return default;
        }

        internal void Advance()
        {
            bool now = AnyButton(b => b.isPressed);
            bool tapped = AnyButton(b => b.wasPressedThisFrame);
            _pressedThisFrame = !_pressed && (now || tapped);
            _releasedThisFrame = (_pressed && !now) || (_pressedThisFrame && !now);
            _pressed = now;
        }

        // The strongest binding wins, as when several controls drive one value.
        private Vector2 ReadVector()
        {
            Vector2 best = default;
            foreach (var b in _bindings)
            {
                Vector2 v = default;
                if (b.parts != null)
                {
                    float x = Part(b, "Right") - Part(b, "Left");
                    float y = Part(b, "Up") - Part(b, "Down");
                    float m = MathF.Sqrt(x * x + y * y);
                    v = m > 1f ? new Vector2(x / m, y / m) : new Vector2(x, y);
                }
                else
                {
                    foreach (var c in Resolve(b.path))
                        if (c is Vector2Control vc && vc.ReadValue().sqrMagnitude > v.sqrMagnitude) v = vc.ReadValue();
                }
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        private float Part(Binding b, string part)
        {
            if (!b.parts.TryGetValue(part, out var path)) return 0f;
            foreach (var c in Resolve(path))
                if (c is ButtonControl bc && bc.isPressed) return 1f;
            return 0f;
        }

        private bool AnyButton(Func<ButtonControl, bool> test)
        {
            foreach (var b in _bindings)
            {
                IEnumerable<string> paths = b.parts != null ? b.parts.Values : new[] { b.path };
                foreach (var path in paths)
                    foreach (var c in Resolve(path))
                        if (c is ButtonControl bc && test(bc)) return true;
            }
            return false;
        }

        // "<Layout>/control/path" against each allowed device of that layout (or a subclass of it).
        private IEnumerable<object> Resolve(string path)
        {
            int close = path.IndexOf('>');
            if (!path.StartsWith("<") || close < 0 || close + 2 > path.Length) yield break;
            string layout = path.Substring(1, close - 1);
            string control = path.Substring(close + 2);
            foreach (var d in _map.Candidates())
            {
                for (var t = d.GetType(); t != typeof(InputDevice); t = t.BaseType)
                {
                    if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase))
                    {
                        yield return d.GetControl(control);
                        break;
                    }
                }
            }
        }
    }
}
