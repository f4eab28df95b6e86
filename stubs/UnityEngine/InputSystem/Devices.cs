// Stand-in for the devices of the Unity Input System package: keyboard, mouse, gamepads and their
// controls. The host sets the state; InputSystem.Update (run at the start of each frame) makes it
// the frame's state, from which pressed/released-this-frame are derived.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        private readonly Dictionary<string, ButtonControl> _buttons = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Vector2Control> _vectors = new Dictionary<string, Vector2Control>(StringComparer.OrdinalIgnoreCase);

        public string name => GetType().Name;

        protected Vector2Control AddVector(string path, bool resetsEachFrame = false)
        {
            var c = new Vector2Control(resetsEachFrame);
            _vectors[path] = c;
            return c;
        }

        /// <summary>The control at a binding path below the device ("space", "dpad/down", "leftStick"); buttons exist on first use.</summary>
        public object GetControl(string path)
        {
            if (_vectors.TryGetValue(path, out var v)) return v;
            if (!_buttons.TryGetValue(path, out var b)) _buttons[path] = b = new ButtonControl();
            return b;
        }

        public ButtonControl Button(string path) => (ButtonControl)GetControl(path);

        /// <summary>Host side: hold or let go of a button ("space", "leftButton", "buttonSouth").</summary>
        public void SetButton(string path, bool down) => Button(path).Set(down);

        internal void Advance()
        {
            foreach (var b in _buttons.Values) b.Advance();
            foreach (var v in _vectors.Values) v.Advance();
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => InputSystem.Last<Keyboard>();

        public event Action<char> onTextInput;

        public ButtonControl spaceKey => Button("space");
        public ButtonControl escapeKey => Button("escape");
        public ButtonControl enterKey => Button("enter");
        public ButtonControl numpadEnterKey => Button("numpadEnter");
        public ButtonControl backspaceKey => Button("backspace");
        public ButtonControl backquoteKey => Button("backquote");
        public ButtonControl rKey => Button("r");

        /// <summary>Host side: characters typed as text.</summary>
        public void Type(string text)
        {
            foreach (char c in text) onTextInput?.Invoke(c);
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current => InputSystem.Last<Mouse>();

        /// <summary>Movement in pixels over the frame; a value the host sets lasts one frame.</summary>
        public readonly Vector2Control delta;
        public Mouse() { delta = AddVector("delta", resetsEachFrame: true); }

        public ButtonControl leftButton => Button("leftButton");
        public ButtonControl rightButton => Button("rightButton");
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.Last<Gamepad>();
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(InputSystem.All<Gamepad>());

        public readonly Vector2Control leftStick;
        public readonly Vector2Control rightStick;
        public Gamepad()
        {
            leftStick = AddVector("leftStick");
            rightStick = AddVector("rightStick");
        }
    }

    public class Touchscreen : InputDevice
    {
        public static Touchscreen current => InputSystem.Last<Touchscreen>();
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new List<InputDevice> { new Keyboard(), new Mouse() };
        internal static readonly List<InputActionMap> s_EnabledMaps = new List<InputActionMap>();
        internal static readonly object s_Lock = new object();

        // From first use on, the frame loop latches the host's device state at the start of every
        // frame; a reset leaves a fresh keyboard and mouse and no enabled actions.
        static InputSystem()
        {
            EngineLoop.BeforeUpdate += Update;
            EngineLoop.Resetting += () =>
            {
                lock (s_Lock)
                {
                    s_Devices.Clear();
                    s_Devices.Add(new Keyboard());
                    s_Devices.Add(new Mouse());
                    s_EnabledMaps.Clear();
                }
            };
        }

        public static ReadOnlyArray<InputDevice> devices { get { lock (s_Lock) return new ReadOnlyArray<InputDevice>(s_Devices.ToArray()); } }

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var d = new T();
            lock (s_Lock) s_Devices.Add(d);
            return d;
        }

        public static void RemoveDevice(InputDevice device)
        {
            lock (s_Lock) s_Devices.Remove(device);
        }

        internal static T Last<T>() where T : InputDevice
        {
            lock (s_Lock)
                for (int i = s_Devices.Count - 1; i >= 0; i--)
                    if (s_Devices[i] is T t) return t;
            return null;
        }

        internal static T[] All<T>() where T : InputDevice
        {
            var list = new List<T>();
            lock (s_Lock) foreach (var d in s_Devices) if (d is T t) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Takes the state the host set as this frame's state, then updates every enabled action.</summary>
        public static void Update()
        {
            InputActionMap[] maps;
            lock (s_Lock)
            {
                foreach (var d in s_Devices) d.Advance();
                maps = s_EnabledMaps.ToArray();
            }
            foreach (var m in maps) m.Advance();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class ButtonControl
    {
        private bool _host, _now, _tapped, _released;

        public bool isPressed => _now;
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void Set(bool down)
        {
            if (down && !_host) _tapped = true;
            if (!down && _host) _released = true;
            _host = down;
        }

        internal void Advance()
        {
            wasPressedThisFrame = _tapped;
            wasReleasedThisFrame = _released;
            _now = _host;
            _tapped = _released = false;
        }
    }

    public sealed class Vector2Control
    {
        private readonly bool _resets;
        private Vector2 _host, _now;

        internal Vector2Control(bool resetsEachFrame) { _resets = resetsEachFrame; }

        public Vector2 ReadValue() => _now;

        /// <summary>Host side: a stick's position, or the mouse movement for the next frame.</summary>
        public void Set(Vector2 value) => _host = value;

        internal void Advance()
        {
            _now = _host;
            if (_resets) _host = default;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        public ReadOnlyArray(T[] items) { _items = items ?? Array.Empty<T>(); }
        public int Count => _items?.Length ?? 0;
        public T this[int index] => _items[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? Array.Empty<T>())).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
