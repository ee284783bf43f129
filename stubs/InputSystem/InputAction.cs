// Stand-in for the Input System's actions and action maps (bindings by control path, composites, phases), written for this project's scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public class InputAction
    {
        public readonly struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(object value)
            {
                _value = value;
            }

            public T ReadValue<T>() where T : struct => _value == null ? default : (T)_value;
        }

        internal class Binding
        {
            public string Path;
            public string Composite;
            public readonly Dictionary<string, string> Parts = new Dictionary<string, string>();
        }

        internal readonly List<Binding> Bindings = new List<Binding>();
        private object _value;

        public InputAction(string name, InputActionType type, string binding)
        {
            this.name = name;
            this.type = type;
            if (binding != null)
            {
                Bindings.Add(new Binding { Path = binding.ToLowerInvariant() });
            }
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // An action enabled while its control is held waits for the next change of that control.
        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            InputHost.Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            InputHost.Enabled.Remove(this);
            bool held = Actuated(_value);
            _value = null;
            if (held)
            {
                canceled?.Invoke(new CallbackContext(null));
            }
        }

        internal void Clear()
        {
            enabled = false;
            _value = null;
        }

        // Called by the devices after a control changed: compares the action's new value with the last one.
        internal void Update()
        {
            object old = _value;
            object now = Compute();
            if (Equals(old, now))
            {
                return;
            }
            _value = now;
            bool was = Actuated(old);
            bool isNow = Actuated(now);
            if (type == InputActionType.PassThrough)
            {
                Fire(performed);
            }
            else if (isNow && !was)
            {
                Fire(performed);
            }
            else if (was && !isNow)
            {
                Fire(canceled);
            }
            else if (isNow && type == InputActionType.Value)
            {
                Fire(performed);
            }
        }

        internal bool Reads(string path) => Bindings.Exists(b => b.Path == path || b.Parts.ContainsValue(path));

        private void Fire(Action<CallbackContext> handlers) => handlers?.Invoke(new CallbackContext(_value));

        // A button counts as pressed from half way; values count when not zero.
        private bool Actuated(object value) =>
            value != null && (type != InputActionType.Button || Magnitude(value) >= 0.5f);

        private static float Magnitude(object value) => value is Vector2 v ? v.magnitude : Math.Abs((float)value);

        // The binding whose control is actuated most drives the action; null stands for zero.
        private object Compute()
        {
            object best = null;
            float most = 0;
            foreach (Binding b in Bindings)
            {
                object value;
                if (b.Composite == "2dvector")
                {
                    value = new Vector2(Part(b, "right") - Part(b, "left"), Part(b, "up") - Part(b, "down")).normalized;
                }
                else if (b.Composite == "1daxis")
                {
                    value = Part(b, "positive") - Part(b, "negative");
                }
                else
                {
                    value = InputHost.Read(b.Path);
                }
                float m = Magnitude(value);
                if (m > most)
                {
                    best = value;
                    most = m;
                }
            }
            return best;
        }

        private static float Part(Binding b, string part) =>
            b.Parts.TryGetValue(part, out string path) ? InputHost.Control(path).x : 0;
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public void Enable() => _actions.ForEach(a => a.Enable());

        public void Disable() => _actions.ForEach(a => a.Disable());

        internal void Add(InputAction action) => _actions.Add(action);
    }

    public static class InputActionSetupExtensions
    {
        public readonly struct CompositeSyntax
        {
            private readonly InputAction.Binding _binding;

            internal CompositeSyntax(InputAction.Binding binding)
            {
                _binding = binding;
            }

            public CompositeSyntax With(string name, string binding)
            {
                _binding.Parts[name.ToLowerInvariant()] = binding.ToLowerInvariant();
                return this;
            }
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type, string binding = null)
        {
            InputAction action = new InputAction(name, type, binding);
            map.Add(action);
            return action;
        }

        // Composites: "2DVector" (parts Up, Down, Left, Right; diagonals normalized) and "1DAxis" (Negative, Positive).
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            InputAction.Binding binding = new InputAction.Binding { Composite = composite.ToLowerInvariant() };
            action.Bindings.Add(binding);
            return new CompositeSyntax(binding);
        }
    }

    public class InputActionReference : ScriptableObject
    {
    }
}
