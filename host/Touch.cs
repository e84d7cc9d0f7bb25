// The Unity player's part (not game code): the touch screen and the display. The scenes' art
// and their buttons' wiring are missing, so the screen is read back as the text of its active Text
// components, a tap invokes a button's onClick (or a pointer-click handler), a drag sends a moving
// finger's begin-drag, drag and end-drag, and the handlers that the scenes wired to their buttons
// (OnClick… methods) are called by name. A finger touches an object at its place on the screen:
// the UI's world is the screen's pixels, centred on the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Jalriren.Core;
using Jalriren.SceneController;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Touch
    {
        static IEnumerable<GameObject> ActiveObjects()
        {
            foreach (var root in UnityEngine.StandIn.Player.Roots())
            {
                if (!Drawn(root)) continue;
                foreach (var go in Walk(root.transform)) yield return go;
            }
        }

        /// <summary>
        /// Whether the screen shows what a root object holds. Unity draws UI, and a touch reaches it,
        /// only under a Canvas; a copy that the game left at the root (a window built before it
        /// opens) is not on the screen unless it carries its own. The stand-in holds neither the
        /// first scene's canvases nor the loaded scene's, so App's objects and the loaded scene count
        /// as drawn.
        /// </summary>
        static bool Drawn(GameObject root)
        {
            return root.GetComponents<App>().Length > 0 || root.GetComponents<Canvas>().Length > 0
                || root.name == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        /// <summary>Where an object is on the screen, in pixels from the bottom left.</summary>
        static Vector2 ScreenPoint(GameObject go)
        {
            var p = go.transform.position;
            return new Vector2(Screen.width / 2f + p.x, Screen.height / 2f + p.y);
        }

        static PointerEventData FingerOn(GameObject go)
        {
            return new PointerEventData(EventSystem.current) { position = ScreenPoint(go) };
        }

        static IEnumerable<GameObject> Walk(Transform t)
        {
            if (!t.gameObject.activeSelf) yield break;
            yield return t.gameObject;
            for (int i = 0; i < t.childCount; i++)
            {
                foreach (var go in Walk(t.GetChild(i))) yield return go;
            }
        }

        static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) parts.Insert(0, t.name);
            return string.Join("/", parts);
        }

        /// <summary>
        /// The last active object (the frontmost) whose name or path ends with nameOrPath, or with
        /// nameOrPath[n] the n-th of them (a list's rows).
        /// </summary>
        public static GameObject Find(string nameOrPath)
        {
            var index = Indexed(ref nameOrPath);
            var found = new List<GameObject>();
            foreach (var go in ActiveObjects())
            {
                var path = PathOf(go);
                if (go.name == nameOrPath || path.EndsWith("/" + nameOrPath) || path == nameOrPath) found.Add(go);
            }
            if (index >= 0) return index < found.Count ? found[index] : null;
            return found.LastOrDefault();
        }

        /// <summary>The n of "name[n]", with name left; -1 where there is none.</summary>
        static int Indexed(ref string name)
        {
            int index, bracket = name.LastIndexOf('[');
            if (bracket <= 0 || !name.EndsWith("]") || !int.TryParse(name.Substring(bracket + 1, name.Length - bracket - 2), out index)) return -1;
            name = name.Substring(0, bracket);
            return index;
        }

        /// <summary>What the screen shows as text, what can be tapped or typed into, and the handlers on offer.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + SceneLoader.Instance.currentSceneName);
            foreach (var go in ActiveObjects())
            {
                var text = go.GetComponents<Text>().FirstOrDefault();
                if (text != null && !string.IsNullOrEmpty(text.text)) sb.AppendLine("  " + go.name + ": " + text.text.Replace("\n", " / "));
                var raw = go.GetComponents<RawImage>().FirstOrDefault();
                if (raw != null && raw.texture != null) sb.AppendLine("  " + go.name + ": [" + raw.texture.name + "]");
                var image = go.GetComponents<Image>().FirstOrDefault();
                if (image != null && image.sprite != null) sb.AppendLine("  " + go.name + ": [" + image.sprite.name + "]");
                var input = go.GetComponents<InputField>().FirstOrDefault();
                if (input != null) sb.AppendLine("  [type] " + PathOf(go) + " = " + input.text);
                var button = go.GetComponents<Button>().FirstOrDefault();
                if (button != null && button.interactable && button.onClick.GetListenerCount() > 0) sb.AppendLine("  [tap] " + PathOf(go));
                var toggle = go.GetComponents<Toggle>().FirstOrDefault();
                if (toggle != null && toggle.interactable) sb.AppendLine("  [tap] " + PathOf(go) + " = " + (toggle.isOn ? "on" : "off"));
                // What the game itself lets a finger drag (not every scroll view of the engine's).
                if (go.GetComponents<MonoBehaviour>().Any(mb => mb is IDragHandler && mb.GetType().Assembly == typeof(App).Assembly)) sb.AppendLine("  [drag] " + PathOf(go));
            }
            foreach (var handler in Handlers().Distinct()) sb.AppendLine("  [call] " + handler);
            return sb.ToString();
        }

        static IEnumerable<MonoBehaviour> HandlerOwners()
        {
            foreach (var go in ActiveObjects())
            {
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                {
                    // The scenes also wired buttons to the game's other components (modules, list items).
                    if (mb != null && mb.GetType().Assembly == typeof(App).Assembly && OnClickMethods(mb.GetType()).Any()) yield return mb;
                }
            }
        }

        static IEnumerable<MethodInfo> OnClickMethods(Type type)
        {
            return type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => IsOnClickName(m.Name) && SimpleParameters(m));
        }

        /// <summary>The scenes' button handlers, as their code spells them (OnClick…, also OnClik… and OnCluck…).</summary>
        static bool IsOnClickName(string name)
        {
            return name.StartsWith("OnClick") || name.StartsWith("OnClik") || name.StartsWith("OnCluck");
        }

        static bool SimpleParameters(MethodInfo m)
        {
            return m.GetParameters().All(p => p.ParameterType == typeof(int) || p.ParameterType == typeof(string) || p.ParameterType == typeof(bool));
        }

        static IEnumerable<string> Handlers()
        {
            foreach (var owner in HandlerOwners())
            {
                foreach (var m in OnClickMethods(owner.GetType()))
                {
                    var args = string.Join(" ", m.GetParameters().Select(p => "<" + p.Name + ">"));
                    yield return owner.GetType().Name + "." + m.Name + (args.Length > 0 ? " " + args : "");
                }
            }
        }

        public static string Tap(string nameOrPath)
        {
            var go = Find(nameOrPath);
            if (go == null) return "nothing active is named " + nameOrPath;
            var button = go.GetComponents<Button>().FirstOrDefault();
            if (button != null)
            {
                if (!button.interactable) return nameOrPath + " is not interactable";
                button.onClick.Invoke();
                return null;
            }
            var handler = go.GetComponents<MonoBehaviour>().OfType<IPointerClickHandler>().FirstOrDefault();
            if (handler == null) return nameOrPath + " takes no tap";
            handler.OnPointerClick(FingerOn(go));
            return null;
        }

        /// <summary>Puts a finger down on (down) or lifts it from a pointer-down/up handler: a button held down.</summary>
        public static string Press(string nameOrPath, bool down)
        {
            var go = Find(nameOrPath);
            if (go == null) return "nothing active is named " + nameOrPath;
            var data = FingerOn(go);
            if (down)
            {
                var handler = go.GetComponents<MonoBehaviour>().OfType<IPointerDownHandler>().FirstOrDefault();
                if (handler == null) return nameOrPath + " takes no press";
                handler.OnPointerDown(data);
            }
            else
            {
                var handler = go.GetComponents<MonoBehaviour>().OfType<IPointerUpHandler>().FirstOrDefault();
                if (handler == null) return nameOrPath + " takes no release";
                handler.OnPointerUp(data);
            }
            return null;
        }

        /// <summary>
        /// A finger put on the object that moves dx, dy pixels and lifts: begin-drag, a drag event for
        /// every step of at most 10 pixels, and end-drag, sent to the object or, as Unity's event
        /// system does, to the nearest object above it that takes a drag. The finger going down and
        /// up is press and release (a garden object in edit is picked up by a held press).
        /// </summary>
        public static string Drag(string nameOrPath, float dx, float dy)
        {
            var go = Find(nameOrPath);
            if (go == null) return "nothing active is named " + nameOrPath;
            var target = go.transform;
            while (target != null && !target.gameObject.GetComponents<MonoBehaviour>().OfType<IDragHandler>().Any()) target = target.parent;
            if (target == null) return nameOrPath + " takes no drag";
            var handlers = target.gameObject.GetComponents<MonoBehaviour>();
            var data = FingerOn(go);
            var start = data.position;
            foreach (var h in handlers.OfType<IBeginDragHandler>()) h.OnBeginDrag(data);
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(dx * dx + dy * dy) / 10f));
            for (int i = 1; i <= steps; i++)
            {
                data.position = start + new Vector2(dx, dy) * ((float)i / steps);
                foreach (var h in handlers.OfType<IDragHandler>()) h.OnDrag(data);
            }
            foreach (var h in handlers.OfType<IEndDragHandler>()) h.OnEndDrag(data);
            return null;
        }

        /// <summary>Calls Type.Method (or Type[n].Method) on the frontmost (or n-th) active owner of that type, with int, bool or string arguments.</summary>
        public static string Call(string target, string[] args)
        {
            var dot = target.LastIndexOf('.');
            if (dot < 0) return "call Type.Method [args]";
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            // Type[n]: the n-th active one of that type (a list's items).
            var index = Indexed(ref typeName);
            var owners = HandlerOwners().Where(mb => mb.GetType().Name == typeName).ToList();
            // A scene's button may be wired to a component with no OnClick… handler (SoloBattleScene.SuspendAndOpenMenu).
            if (owners.Count == 0) owners = ActiveObjects().SelectMany(go => go.GetComponents<MonoBehaviour>()).Where(mb => mb != null && mb.GetType().Name == typeName).ToList();
            if (index >= owners.Count) return "no active " + typeName + "[" + index + "]";
            var owner = index >= 0 ? owners[index] : owners.LastOrDefault();
            if (owner == null) return "no active " + typeName;
            // Not every wired handler is named OnClick…: any public one taking such arguments.
            var method = OnClickMethods(owner.GetType()).Concat(owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(SimpleParameters))
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null) return typeName + " has no handler " + methodName + " taking " + args.Length + " argument(s)";
            var values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray();
            method.Invoke(owner, values);
            return null;
        }

        public static string Type(string nameOrPath, string text)
        {
            var go = Find(nameOrPath);
            var input = go == null ? null : go.GetComponents<InputField>().FirstOrDefault();
            if (input == null)
            {
                // Some screens read what was typed from the Text the input field shows it in.
                var shown = go == null ? null : go.GetComponents<Text>().FirstOrDefault();
                if (shown == null) return "no active input field " + nameOrPath;
                shown.text = text;
                return null;
            }
            input.text = text;
            input.onEndEdit.Invoke(text);
            return null;
        }
    }
}
