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

        // The current value; zero while disabled.
        public T ReadValue<T>() where T : struct => _value == null ? default : (T)_value;

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // An action enabled while its control is held waits for the next change of that control.
        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            // Nothing is read from the controls on enable, so even a Value action waits for its
            // control's next change; the Input System runs an initial state check for Value
            // actions when they are enabled, so those perform at once if their control is already
            // actuated.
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
                Fire(canceled);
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

        // Binding indices count as the engine's do: each binding, a composite followed by its parts.
        private (Binding Binding, string Part) At(int bindingIndex)
        {
            int i = 0;
            foreach (Binding b in Bindings)
            {
                if (i++ == bindingIndex)
                {
                    return (b, null);
                }
                foreach (string part in b.Parts.Keys)
                {
                    if (i++ == bindingIndex)
                    {
                        return (b, part);
                    }
                }
            }
            throw new ArgumentOutOfRangeException(nameof(bindingIndex));
        }

        internal string PathAt(int bindingIndex)
        {
            (Binding b, string part) = At(bindingIndex);
            return part == null ? b.Path : b.Parts[part];
        }

        internal void Override(int bindingIndex, string path)
        {
            (Binding b, string part) = At(bindingIndex);
            // The new path replaces the binding's own path and the old one is lost; the Input
            // System keeps the original path and stores the new one as an override beside it,
            // which can later be removed again.
            if (part == null)
            {
                b.Path = path;
            }
            else
            {
                b.Parts[part] = path;
            }
        }

        // Each callback runs on its own: one that throws is logged and the others still run.
        private void Fire(Action<CallbackContext> handlers)
        {
            foreach (Action<CallbackContext> handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                Engine.Guard(() => handler(new CallbackContext(_value)));
            }
        }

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
        public InputAction action { get; private set; }

        public void Set(InputAction action) => this.action = action;

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex) =>
            new RebindingOperation(action, bindingIndex);

        // The control's name as the binding's path ends, capitalized ("<Keyboard>/space" shows "Space").
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            string path = action.PathAt(bindingIndex);
            // Built only from the lower-cased path, so "<Keyboard>/leftShift" shows "Leftshift"
            // here, where the Input System shows the control's display name, "Left Shift".
            string name = path.Substring(path.LastIndexOf('/') + 1);
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        // Once started, the next button pressed that no excluded path starts becomes the binding's path.
        public sealed class RebindingOperation : IDisposable
        {
            private readonly InputAction _action;
            private readonly int _bindingIndex;
            private readonly List<string> _excluded = new List<string>();
            private Action<RebindingOperation> _onComplete;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                _action = action;
                _bindingIndex = bindingIndex;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                _excluded.Add(path.ToLowerInvariant());
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                _onComplete = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                InputHost.Rebinding.Add(this);
                return this;
            }

            public void Dispose() => InputHost.Rebinding.Remove(this);

            internal void Pressed(string path)
            {
                if (_excluded.Exists(path.StartsWith))
                {
                    return;
                }
                InputHost.Rebinding.Remove(this);
                _action.Override(_bindingIndex, path);
                Engine.Guard(() => _onComplete?.Invoke(this));
            }
        }
    }
}
