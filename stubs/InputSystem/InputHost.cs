// Stand-in for the Input System's keyboard and mouse devices, with the host-facing way to drive them, written for this project's scripts.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputHost
    {
        private const string Position = "<mouse>/position";
        private const string Delta = "<mouse>/delta";
        private const string Wheel = "<mouse>/scroll";

        // Control path (lower case) -> state; buttons use x (0 or 1), the mouse's controls are vectors.
        private static readonly Dictionary<string, Vector2> _controls = new Dictionary<string, Vector2>();
        private static readonly HashSet<string> _fresh = new HashSet<string>();
        internal static readonly List<InputAction> Enabled = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> Rebinding = new List<InputActionRebindingExtensions.RebindingOperation>();

        static InputHost()
        {
            EngineHost.AddStage(FrameStage.Network, NextFrame);
            EngineHost.Resetting += () =>
            {
                Enabled.ForEach(a => a.Clear());
                Enabled.Clear();
                _controls.Clear();
                _fresh.Clear();
                Rebinding.Clear();
            };
        }

        public static void Press(string controlPath) => Set(controlPath.ToLowerInvariant(), new Vector2(1, 0));

        public static void Release(string controlPath) => Set(controlPath.ToLowerInvariant(), Vector2.zero);

        // Moves the pointer to a screen position; the delta of this move lasts for the next frame.
        public static void MoveMouse(float x, float y)
        {
            Vector2 to = new Vector2(x, y);
            Vector2 delta = Control(Delta) + to - Control(Position);
            _fresh.Add(Delta);
            Set(Position, to);
            Set(Delta, delta);
        }

        // One notch of the wheel; it lasts for the next frame.
        public static void Scroll(float x, float y)
        {
            _fresh.Add(Wheel);
            Set(Wheel, Control(Wheel) + new Vector2(x, y));
        }

        internal static Vector2 Control(string path) => _controls.GetValueOrDefault(path);

        internal static object Read(string path)
        {
            Vector2 v = Control(path);
            return path == Position || path == Delta || path == Wheel ? (object)v : v.x;
        }

        // Callbacks run at once, on the host's thread, for every enabled action bound to this control
        // whose value changed (an action re-enabled while its control is held waits for its next change);
        // then a pressed button completes the rebinding operations that wait.
        private static void Set(string path, Vector2 value)
        {
            if (Control(path).Equals(value))
            {
                return;
            }
            _controls[path] = value;
            foreach (InputAction action in Enabled.ToArray())
            {
                if (action.enabled && action.Reads(path))
                {
                    action.Update();
                }
            }
            if (Read(path) is float pressed && pressed >= 0.5f)
            {
                foreach (InputActionRebindingExtensions.RebindingOperation operation in Rebinding.ToArray())
                {
                    operation.Pressed(path);
                }
            }
        }

        // Delta and wheel keep a value set between frames for one frame, then return to zero.
        private static void NextFrame()
        {
            foreach (string path in new[] { Delta, Wheel })
            {
                if (!_fresh.Remove(path))
                {
                    Set(path, Vector2.zero);
                }
            }
        }
    }
}
