// Stand-in for UnityEngine.Events (UnityEvent and UnityAction), written for this project's scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        // Persistent listeners are the ones added while the host builds a scene or an asset (the editor's wiring).
        internal readonly List<(Delegate Call, bool Persistent)> Calls = new List<(Delegate, bool)>();

        protected void Add(Delegate call) => Calls.Add((call, EngineHost.Wiring));

        protected void Remove(Delegate call)
        {
            // Only the last matching runtime listener is removed here, while Unity's
            // RemoveListener removes every matching one.
            int i = Calls.FindLastIndex(c => !c.Persistent && c.Call.Equals(call));
            if (i >= 0) Calls.RemoveAt(i);
        }

        public void RemoveAllListeners() => Calls.RemoveAll(c => !c.Persistent);

        protected void Run(Action<Delegate> invoke)
        {
            // Calls run in the order they were added here, while Unity runs all persistent
            // listeners before the runtime ones.
            foreach ((Delegate call, bool _) in Calls.ToArray())
            {
                if (call.Target is Object o && o == null) continue;
                invoke(call);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Run(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 a) => Run(d => ((UnityAction<T0>)d)(a));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 a, T1 b) => Run(d => ((UnityAction<T0, T1>)d)(a, b));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 a, T1 b, T2 c) => Run(d => ((UnityAction<T0, T1, T2>)d)(a, b, c));
    }
}
