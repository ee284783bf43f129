// Stand-in for UnityEngine's Object, Component, Behaviour, MonoBehaviour and ScriptableObject, written for this project's scripts.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool Destroyed;
        internal string NameField = "";

        public string name
        {
            get => this is Component c ? c.gameObject.NameField : NameField;
            set { if (this is Component c) c.gameObject.NameField = value; else NameField = value; }
        }

        public override bool Equals(object other) => other is Object o ? this == o : other == null && Destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed, bNull = b is null || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.Destroyed;

        public static void Destroy(Object obj) { if (obj) Engine.DestroyLater(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.SceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copier.Instantiate(original, parent, null, null);
    }

    public class Component : Object
    {
        internal GameObject Owner;
        internal bool Awoken, Started, EnableSent;

        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;
        public bool CompareTag(string tag) => Owner.CompareTag(tag);
        internal virtual bool EnabledSelf => true;

        public T GetComponent<T>() => Owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => Owner.GetComponentInParent<T>();
        public T[] GetComponents<T>() => Owner.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal override bool EnabledSelf => _enabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (Owner != null && Owner.Live && Owner.activeInHierarchy && Awoken) Engine.SetEnabled(this, value);
            }
        }

        internal void SetEnabledQuietly(bool value) => _enabled = value;

        public bool isActiveAndEnabled => _enabled && Owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Engine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.Stop(routine); }
        public void StopAllCoroutines() => Engine.StopWhere(c => c.Owner == this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Copier.ApplyDefaults(so);
            return so;
        }
    }
}
