// Stand-in for UnityEngine's Animator (a state machine over a host-made controller asset), written for this project's scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    // Host-facing controller asset: states, transitions and the default state (the first state when not named).
    public class AnimatorController : RuntimeAnimatorController
    {
        public List<AnimatorState> States = new List<AnimatorState>();
        public List<AnimatorTransition> Transitions = new List<AnimatorTransition>();
        public string DefaultState;

        internal AnimatorState Find(string name) => States.Find(s => s.Name == name);
    }

    public class AnimatorState
    {
        public string Name;
        public float Length = 1;
        public bool Loop;
        public List<StateMachineBehaviour> Behaviours = new List<StateMachineBehaviour>();
    }

    // Fires on Trigger, or when the bool parameter Bool equals BoolValue,
    // or (with neither) when the From state has played its length.
    public class AnimatorTransition
    {
        public string From;
        public string To;
        public string Trigger;
        public string Bool;
        public bool BoolValue = true;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        internal string Name;

        public bool IsName(string name) => Name != null && Name == name;
    }

    public class Animator : Behaviour
    {
        private static bool _registered;
        public RuntimeAnimatorController runtimeAnimatorController;
        private readonly Dictionary<int, float> _values = new Dictionary<int, float>();
        private readonly HashSet<int> _triggers = new HashSet<int>();
        [NonSerialized] private AnimatorState _state;
        [NonSerialized] private float _time;

        public Animator()
        {
            if (!_registered)
            {
                _registered = true;
                EngineHost.AddStage(FrameStage.AfterUpdate, () =>
                {
                    foreach (GameObject go in EngineHost.AllObjects())
                    {
                        foreach (Animator a in go.GetComponents<Animator>())
                        {
                            if (a.isActiveAndEnabled)
                            {
                                a.Advance(Time.deltaTime);
                            }
                        }
                    }
                });
            }
        }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name)
            {
                h = (h ^ ch) * 16777619;
            }
            return (int)h;
        }

        public void SetBool(string name, bool value) => _values[StringToHash(name)] = value ? 1 : 0;
        public bool GetBool(string name) => GetFloat(name) != 0;
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => _values[id] = Mathf.Lerp(GetFloat(id), value, dampTime <= 0 ? 1 : deltaTime / (dampTime + deltaTime));
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _values.TryGetValue(id, out float v) ? v : 0;
        public void SetTrigger(string name) => _triggers.Add(StringToHash(name));

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Init();
            return Info();
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            Init();
            AnimatorState next = (runtimeAnimatorController as AnimatorController)?.Find(stateName);
            if (next == null)
            {
                Debug.LogWarning($"Animator.GotoState: State could not be found ({stateName})");
                return;
            }
            Enter(next);
        }

        private AnimatorStateInfo Info() => new AnimatorStateInfo { Name = _state?.Name };

        private void Init()
        {
            if (_state == null && runtimeAnimatorController is AnimatorController c && c.States.Count > 0)
            {
                Enter(c.Find(c.DefaultState ?? "") ?? c.States[0]);
            }
        }

        private void Enter(AnimatorState next)
        {
            if (_state != null)
            {
                AnimatorStateInfo old = Info();
                _state.Behaviours.ForEach(b => Engine.Guard(() => b.OnStateExit(this, old, 0)));
            }
            _state = next;
            _time = 0;
            AnimatorStateInfo info = Info();
            next.Behaviours.ForEach(b => Engine.Guard(() => b.OnStateEnter(this, info, 0)));
        }

        // One frame: the state's clock runs, then the first transition whose condition holds is taken.
        private void Advance(float dt)
        {
            Init();
            if (!(runtimeAnimatorController is AnimatorController c) || _state == null)
            {
                return;
            }
            _time += dt;
            foreach (AnimatorTransition t in c.Transitions)
            {
                if (t.From != _state.Name)
                {
                    continue;
                }
                bool fire = (t.Trigger == null || _triggers.Contains(StringToHash(t.Trigger))) && (t.Bool == null || GetBool(t.Bool) == t.BoolValue)
                    && (t.Trigger != null || t.Bool != null || _time >= _state.Length);
                if (fire && c.Find(t.To) != null)
                {
                    if (t.Trigger != null)
                    {
                        _triggers.Remove(StringToHash(t.Trigger));
                    }
                    Enter(c.Find(t.To));
                    return;
                }
            }
            if (_state.Loop && _time >= _state.Length)
            {
                _time -= _state.Length;
            }
        }
    }
}
