// Stand-in for UnityEngine's GameObject (components, activation, tags, layers, Find), written for this project's scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool ActiveSelf = true, Live, IsAsset;
        internal int SceneHandle;
        private Transform _transform;

        /// <summary>
        /// Any int is accepted as a layer here, while Unity rejects values outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform => _transform;
        public bool activeSelf => ActiveSelf;
        public bool activeInHierarchy => ActiveSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(_transform.root.gameObject.SceneHandle);

        public GameObject(string name, params Type[] components)
        {
            NameField = name;
            _transform = (Transform)Engine.Attach(this, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
            Engine.Register(this);
        }

        /// <summary>
        /// Any string is compared as it stands here, even one that is not a defined tag, where
        /// Unity reports an undefined tag as an error.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (ActiveSelf == value) return;
            bool parentActive = _transform.parent == null || _transform.parent.gameObject.activeInHierarchy;
            if (!value && parentActive && Live) Engine.Deactivate(this);
            ActiveSelf = value;
            if (value && parentActive && Live) Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component
        {
            Component c = Engine.Attach(this, typeof(T));
            if (Live && activeInHierarchy) Engine.Wake(c);
            return (T)c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in Components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(_transform, list, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            Collect(_transform, results, false);
        }

        private static void Collect<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.Components.OfType<T>());
            foreach (Transform child in t.Children) Collect(child, list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // Calls the message on each script of this object, as SendMessage with DontRequireReceiver.
        internal void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in Components.ToArray())
            {
                if (c is MonoBehaviour && !c.Destroyed) Engine.Send(c, methodName, value);
            }
        }

        // The scripts only look up active roots by "/Name".
        public static GameObject Find(string name) =>
            Engine.Objects.FirstOrDefault(go => go.Live && go._transform.parent == null && "/" + go.NameField == name && go.activeInHierarchy);
    }
}
