// Stand-in for UnityEngine's Transform and RectTransform (parent/child hierarchy, composed local TRS), written for this project's scripts.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 eulers) => localRotation = (localRotation * Quaternion.Euler(eulers)).normalized;
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy, willBeActive = go.activeSelf && (p == null || p.gameObject.activeInHierarchy);
            if (go.Live && wasActive && !willBeActive) Engine.Deactivate(go);
            if (_parent != null)
            {
                go.SceneHandle = root.gameObject.SceneHandle;
                _parent.Children.Remove(this);
            }
            _parent = p;
            p?.Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (go.Live && !wasActive && willBeActive) Engine.Activate(go);
        }

        internal void Detach()
        {
            _parent?.Children.Remove(this);
            _parent = null;
        }

        /// <summary>
        /// Only direct children whose names match exactly are found, while Unity's Transform.Find
        /// also takes a path such as "a/b" and follows it down through descendants.
        /// </summary>
        public Transform Find(string n) => Children.Find(c => c.name == n);
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            // Anchors and pivot are ignored in this stub, so anchoredPosition is simply the x and
            // y of localPosition, while Unity measures it from the anchor reference point.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }
    }
}
