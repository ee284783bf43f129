// Stand-in for the engine's serializer: Instantiate's deep copy and the defaults of serialized fields, written for this project's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Copier
    {
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Type[] _core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(object) };

        // Unity serializes a script's public and [SerializeField] fields; the engine's own components (our stand-ins) keep all their state.
        private static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] result)) return result;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && Array.IndexOf(_core, t) < 0; t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField)))) list.Add(f);
                }
            }
            return _fields[type] = list.ToArray();
        }

        private static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
            && t.Namespace?.StartsWith("System") != true && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null;

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // The serialized value of a field in the copy, or false when the serializer does not keep this type.
        private static bool Convert(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (type.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value is Object o && map.TryGetValue(o, out Object m)) result = m;
                return true;
            }
            if (type == typeof(string))
            {
                result = value ?? "";
                return true;
            }
            if (depth > 7) return false;
            if ((type.IsArray && type.GetArrayRank() == 1) || IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (object item in (IEnumerable)value ?? Array.Empty<object>())
                {
                    // Elements go through the same rules, so lists of lists and arrays of arrays
                    // are copied here, while Unity's serializer does not keep such nested
                    // collections.
                    if (Convert(item, element, map, depth + 1, out object c)) items.Add(c);
                }
                IList target = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray) target[i] = items[i];
                    else target.Add(items[i]);
                }
                result = target;
                return true;
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                var e = (UnityEventBase)Activator.CreateInstance(value?.GetType() ?? type, true);
                foreach ((Delegate call, bool persistent) in ((UnityEventBase)value)?.Calls ?? e.Calls)
                {
                    if (!persistent) continue;
                    bool remap = call.Target is Object t && map.ContainsKey(t);
                    e.Calls.Add((remap ? Delegate.CreateDelegate(call.GetType(), map[(Object)call.Target], call.Method) : call, true));
                }
                result = e;
                return true;
            }
            Type actual = value?.GetType() ?? type;
            if (!IsSerializableClass(actual)) return false;
            result = Activator.CreateInstance(actual, true);
            CopyFields(value, result, map, depth + 1);
            return true;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(to.GetType()))
            {
                object v = from == null ? f.GetValue(to) : f.GetValue(from);
                if (from == null && v != null) continue;
                if (Convert(v, f.FieldType, map, depth, out object c)) f.SetValue(to, c);
            }
        }

        internal static void ApplyDefaults(object target) => CopyFields(null, target, null, 0);

        internal static Object Instantiate(Object original, Transform parent, (Vector3 Pos, Quaternion Rot)? pose, Action<GameObject> beforeAwake)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            // Only a GameObject or a Component can be copied here, because any other Object, such
            // as a ScriptableObject, fails this cast, while Unity's Instantiate clones it.
            Transform source = original is GameObject g ? g.transform : ((Component)original).transform;
            GameObject root = Clone(source, parent, map);
            root.name = source.name + "(Clone)";
            if (pose.HasValue)
            {
                root.transform.position = pose.Value.Pos;
                root.transform.rotation = pose.Value.Rot;
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
            }
            beforeAwake?.Invoke(root);
            if (root.Live) Engine.Activate(root);
            return map[original];
        }

        private static GameObject Clone(Transform source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject from = source.gameObject;
            var go = new GameObject(from.name, source is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.ActiveSelf = from.ActiveSelf;
            go.layer = from.layer;
            go.tag = from.tag;
            Transform t = go.transform;
            t.SetParent(parent, false);
            t.localPosition = source.localPosition;
            t.localRotation = source.localRotation;
            t.localScale = source.localScale;
            if (source is RectTransform rt) CopyFields(rt, t, map, 0);
            map[from] = go;
            map[source] = t;
            foreach (Component c in from.Components)
            {
                if (c is Transform) continue;
                Component n = Engine.Attach(go, c.GetType());
                if (n is Behaviour b) b.SetEnabledQuietly(c.EnabledSelf);
                map[c] = n;
            }
            foreach (Transform child in source.Children) Clone(child, t, map);
            return go;
        }
    }
}
