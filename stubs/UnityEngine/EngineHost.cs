// Stand-in for the engine's player loop: the host-facing API (scenes, assets, frames) and the object lifecycle, written for this project's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FrameStage { Network, Physics, AfterUpdate, Tweens, AfterLateUpdate }

    public static class EngineHost
    {
        public static bool InEditor;
        public static bool QuitRequested { get; internal set; }
        public static Action<string> Print = Console.WriteLine;
        public static event Action Resetting;

        public static void RegisterScene(string name, string path, Action build) => SceneManager.Register(name, path, build);

        public static T Asset<T>(Func<T> make)
        {
            Engine.AssetDepth++;
            try
            {
                return make();
            }
            finally
            {
                Engine.AssetDepth--;
            }
        }

        internal static bool Wiring => Engine.AssetDepth > 0 || Engine.Building != 0;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        public static void AddStage(FrameStage stage, Action action) => Engine.Stages[(int)stage].Add(action);

        public static void Reset()
        {
            foreach (GameObject go in Engine.Objects)
            {
                go.Destroyed = true;
                foreach (Component c in go.Components) c.Destroyed = true;
            }
            Engine.Objects.Clear();
            Engine.AllComponents.Clear();
            Engine.Routines.Clear();
            Engine.PendingDestroys.Clear();
            SceneManager.Clear();
            Engine.AssetDepth = Engine.Building = 0;
            Time.time = 0;
            Time.frameCount = 0;
            QuitRequested = false;
            InEditor = false;
            Resetting?.Invoke();
        }

        public static GameObject InstantiateWith(GameObject original, Vector3 pos, Quaternion rot, Action<GameObject> beforeAwake) =>
            (GameObject)Copier.Instantiate(original, null, (pos, rot), beforeAwake);

        public static IEnumerable<GameObject> AllObjects() => Engine.Objects.Where(go => go.Live && !go.Destroyed).ToArray();
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> AllComponents = new List<Component>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<Object> PendingDestroys = new List<Object>();
        internal static readonly List<Action>[] Stages = Enumerable.Range(0, 5).Select(_ => new List<Action>()).ToArray();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static List<GameObject> _built;
        internal static int AssetDepth, Building;
        private static bool _inFrame;

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
            if (AssetDepth > 0) go.IsAsset = true;
            else if (Building != 0)
            {
                go.SceneHandle = Building;
                _built.Add(go);
            }
            else
            {
                go.SceneHandle = SceneManager.Active;
                go.Live = true;
            }
        }

        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Owner = go;
            go.Components.Add(c);
            AllComponents.Add(c);
            Copier.ApplyDefaults(c);
            return c;
        }

        private static MethodInfo Message(Type type, string name)
        {
            if (_messages.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != typeof(Component); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            }
            return _messages[(type, name)] = m;
        }

        internal static void Send(Component c, string name, object arg = null)
        {
            MethodInfo m = Message(c.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Any message whose method returns an IEnumerator starts a coroutine here, Awake
                // and Update included, while Unity does this only for Start and some event
                // messages.
                if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        // Runs a callback into the scripts as the engine does: an exception is logged and the frame goes on.
        internal static void Guard(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private static bool Running(Component c) => !c.Destroyed && c.Owner.Live && c.EnabledSelf && c.Owner.activeInHierarchy;

        internal static void Wake(Component c)
        {
            if (c.Destroyed || !c.Owner.activeInHierarchy) return;
            if (!c.Awoken)
            {
                c.Awoken = true;
                Send(c, "Awake");
            }
            if (!c.EnableSent && Running(c))
            {
                c.EnableSent = true;
                Send(c, "OnEnable");
            }
        }

        private static void WakeObject(GameObject go)
        {
            foreach (Component c in go.Components.ToArray()) Wake(c);
        }

        internal static void Activate(GameObject go)
        {
            if (go.Destroyed || !go.activeInHierarchy) return;
            WakeObject(go);
            foreach (Transform t in go.transform.Children.ToArray()) Activate(t.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.Components.ToArray()) SetEnabled(c, false);
            StopWhere(r => r.Owner.Owner == go);
            foreach (Transform t in go.transform.Children.ToArray()) Deactivate(t.gameObject);
        }

        internal static void SetEnabled(Component c, bool value)
        {
            if (value) Wake(c);
            else if (c.EnableSent)
            {
                c.EnableSent = false;
                Send(c, "OnDisable");
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Routines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.Routine.MoveNext();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                more = false;
            }
            if (co.Done) return;
            if (!more)
            {
                Stop(co);
                foreach (Coroutine parent in Routines.Where(r => r.Waiting == co).ToArray()) Advance(parent);
                return;
            }
            object y = co.Routine.Current;
            co.ResumeFrame = Time.frameCount + (_inFrame ? 1 : 0);
            co.ResumeTime = y is WaitForSeconds w ? Time.time + w.Seconds : 0;
            co.AtEndOfFrame = y is WaitForEndOfFrame;
            co.Predicate = (y as WaitUntil)?.Predicate;
            co.Waiting = y as Coroutine ?? (y is IEnumerator e ? Start(co.Owner, e) : null);
        }

        internal static void Stop(Coroutine co)
        {
            co.Done = true;
            Routines.Remove(co);
        }

        internal static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine co in Routines.Where(r => match(r)).ToArray()) Stop(co);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in Routines.ToArray())
            {
                if (co.Done || co.AtEndOfFrame != endOfFrame) continue;
                if (co.Owner.Destroyed) Stop(co);
                else if (endOfFrame || (Time.frameCount >= co.ResumeFrame && Time.time >= co.ResumeTime - 1e-4f
                    && (co.Waiting == null || co.Waiting.Done) && (co.Predicate == null || co.Predicate()))) Advance(co);
            }
        }

        internal static void DestroyLater(Object obj) => PendingDestroys.Add(obj);

        internal static void DestroyNow(Object obj)
        {
            if (obj.Destroyed) return;
            if (obj is GameObject go)
            {
                if (go.Live) Deactivate(go);
                var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.Components.ToArray()) Remove(c);
                }
                go.transform.Detach();
                foreach (GameObject g in all)
                {
                    g.Destroyed = true;
                    Objects.Remove(g);
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                SetEnabled(c, false);
                Remove(c);
                c.Owner.Components.Remove(c);
            }
            else if (!(obj is Component)) obj.Destroyed = true;
        }

        private static void Remove(Component c)
        {
            if (c.Awoken) Send(c, "OnDestroy");
            StopWhere(r => r.Owner == c);
            c.Destroyed = true;
            AllComponents.Remove(c);
        }

        private static void LoadPending()
        {
            int handle = SceneManager.Pending;
            if (handle == 0) return;
            SceneManager.Pending = 0;
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.Live && go.transform.parent == null && go.SceneHandle != SceneManager.DontDestroyHandle) DestroyNow(go);
            }
            SceneManager.Active = handle;
            _built = new List<GameObject>();
            Building = handle;
            try
            {
                SceneManager.Get(handle).Build();
            }
            finally
            {
                Building = 0;
            }
            foreach (GameObject go in _built) go.Live = true;
            foreach (GameObject go in _built)
            {
                if (!go.Destroyed && go.activeInHierarchy) WakeObject(go);
            }
            Guard(SceneManager.RaiseLoaded);
        }

        private static void Each(string message)
        {
            foreach (Component c in AllComponents.ToArray())
            {
                if (c.Started && Running(c)) Send(c, message);
            }
        }

        private static void RunStage(FrameStage stage)
        {
            foreach (Action a in Stages[(int)stage].ToArray()) a();
        }

        internal static void Frame()
        {
            _inFrame = true;
            LoadPending();
            RunStage(FrameStage.Network);
            foreach (Component c in AllComponents.ToArray())
            {
                if (!c.Started && c.Awoken && Running(c))
                {
                    c.Started = true;
                    Send(c, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
            // a frame, depending on the time that has passed.
            Each("FixedUpdate");
            RunStage(FrameStage.Physics);
            Each("Update");
            RunStage(FrameStage.AfterUpdate);
            RunCoroutines(false);
            RunStage(FrameStage.Tweens);
            Each("LateUpdate");
            RunStage(FrameStage.AfterLateUpdate);
            RunCoroutines(true);
            // Destroy calls take effect only here, after the WaitForEndOfFrame coroutines have
            // run, so those coroutines still see the objects, while in Unity the objects are
            // already gone by then.
            while (PendingDestroys.Count > 0)
            {
                Object[] due = PendingDestroys.ToArray();
                PendingDestroys.Clear();
                foreach (Object obj in due) DestroyNow(obj);
            }
            Time.frameCount++;
            // Time moves a fixed 0.02 s per frame, whatever the real time, so after 3 frames
            // Time.time is 0.06, unlike Unity's measured time.
            Time.time = Time.frameCount * 0.02f;
            _inFrame = false;
        }
    }
}
