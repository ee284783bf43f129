// Stand-in for UnityEngine's Time, Debug, Application, yield instructions and inspector attributes, written for this project's scripts.
using System;
using System.Collections;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Every frame reports a fixed 0.02 seconds here, where Unity's deltaTime is the measured
        /// time since the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float unscaledDeltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Print(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => EngineHost.Print("[warning] " + message);
        public static void LogError(object message) => EngineHost.Print("[error] " + message);
        public static void LogException(Exception e) => EngineHost.Print("[error] " + e);
        /// <summary>
        /// Both DrawRay overloads and the Gizmos calls below draw nothing in this stub, while Unity
        /// draws them in the editor's Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
    }

    public static class Application
    {
        public static bool isEditor => EngineHost.InEditor;
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public sealed class Coroutine
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { Owner = owner; Routine = routine; }
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal bool Done, AtEndOfFrame;
        internal int ResumeFrame;
        internal float ResumeTime;
        internal Coroutine Waiting;
        internal Func<bool> Predicate;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> Predicate;
        public WaitUntil(Func<bool> predicate) { Predicate = predicate; }
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Serialization
{
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
