// Stand-in for the EventSystem's pointer and keyboard focus: the host clicks, hovers, types and sets controls, written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class PointerHost
    {
        private static GameObject _hovered;
        internal static TMP_InputField Focused;

        static PointerHost()
        {
            EngineHost.Resetting += () =>
            {
                _hovered = null;
                Focused = null;
            };
        }

        // Pointer events reach an active object.
        private static bool Reachable(GameObject go) => go && go.activeInHierarchy;

        // The handlers of one object, enabled ones only, as the event system sends them.
        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            }
            return list;
        }

        // Pressing on anything else takes the keyboard focus from the focused input field.
        private static void Press(GameObject go)
        {
            if (Focused && Focused.gameObject != go) Focused = null;
        }

        public static void Click(GameObject go)
        {
            if (!Reachable(go)) return;
            Press(go);
            var data = new PointerEventData();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                List<IPointerClickHandler> handlers = Handlers<IPointerClickHandler>(t.gameObject);
                if (handlers.Count == 0) continue;
                foreach (IPointerClickHandler h in handlers) Engine.Guard(() => h.OnPointerClick(data));
                return;
            }
        }

        // As the event system does: exit from the old object and its parents, enter into the new one and its
        // parents, leaving out the parents both share.
        public static void Hover(GameObject go)
        {
            if (!Reachable(go)) go = null;
            List<GameObject> old = Chain(_hovered), now = Chain(go);
            var data = new PointerEventData();
            _hovered = go;
            foreach (GameObject o in old)
            {
                if (now.Contains(o)) break;
                foreach (IPointerExitHandler h in Handlers<IPointerExitHandler>(o)) Engine.Guard(() => h.OnPointerExit(data));
            }
            foreach (GameObject o in now)
            {
                if (old.Contains(o)) break;
                foreach (IPointerEnterHandler h in Handlers<IPointerEnterHandler>(o)) Engine.Guard(() => h.OnPointerEnter(data));
            }
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (Transform t = go ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        public static void TypeInto(TMP_InputField field, string text)
        {
            if (!Reachable(field.gameObject) || !field.Usable) return;
            Focused = field;
            Engine.Guard(() => field.text = text);
        }

        public static void Set(GameObject go, string value)
        {
            Selectable control = (Selectable)go.GetComponent<Slider>() ?? (Selectable)go.GetComponent<Toggle>() ?? go.GetComponent<TMP_Dropdown>();
            if (control is null) throw new ArgumentException("no slider, toggle or dropdown on " + go.name);
            if (!Reachable(go) || !control.Usable) return;
            Press(go);
            if (control is Slider slider) Engine.Guard(() => slider.value = float.Parse(value, CultureInfo.InvariantCulture));
            else if (control is Toggle toggle) Engine.Guard(() => toggle.isOn = bool.Parse(value));
            else Engine.Guard(() => ((TMP_Dropdown)control).value = int.Parse(value, CultureInfo.InvariantCulture));
        }
    }
}
