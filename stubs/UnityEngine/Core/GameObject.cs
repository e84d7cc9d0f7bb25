// Stand-in of UnityEngine.GameObject: the hierarchy node that holds components, with
// SetActive (OnEnable/OnDisable), GetComponent(s)(InChildren/InParent), AddComponent and Find.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly RectTransform _transform;
        bool _activeSelf = true;

        bool _placeholder;

        /// <summary>A blank object the stand-in made for a scene part or reference that nothing set:
        /// it answers a component or child that the code asks of it with a blank one. Its rect is
        /// the screen's, as large as a phone shows a part that the scene laid out (a list's view
        /// shows its rows); Unity's 100×100 is the rect of an object made in code.</summary>
        internal bool placeholder
        {
            get { return _placeholder; }
            set
            {
                if (value && !_placeholder) _transform.sizeDelta = new Vector2(Screen.width, Screen.height);
                _placeholder = value;
            }
        }
        /// <summary>The placeholder this one is a copy of (a table's blank cell template): a component
        /// that the copy makes before it is placed looks for its controller above the template.</summary>
        internal GameObject placeholderOrigin;
        /// <summary>The name of the field that a placeholder named after its class stands for
        /// (ReceivedPresentScrollView for a PresentBoxScrollView).</summary>
        internal string placeholderField;
        /// <summary>A prefab asset: outside every scene, so its components sleep until a copy is made.</summary>
        internal bool prefabAsset;
        internal bool dontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool root)
        {
            this.name = name;
            _transform = new RectTransform();
            Attach(_transform);
            if (root) Player.AddRoot(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || destroyed) return false;
                var parent = _transform.parent;
                if (parent == null) return !prefabAsset;
                return parent.gameObject.activeInHierarchy;
            }
        }

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Player.UpdateActiveState(this);
        }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Player.Register(mb);
            else if (c is ParticleSystem ps) Player.Register(ps);
        }

        internal void ActivateTree() { Player.UpdateActiveState(this); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return AddComponent(componentType, false); }

        /// <summary>A blank component stands for one that a prefab held as the editor added it:
        /// its Reset message has run, as the editor runs it on adding a component.</summary>
        internal Component AddComponent(Type componentType, bool blank)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return _transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (blank && c is MonoBehaviour mb) Player.Call(mb, "Reset");
            if (blank) Placeholders.FillRenderer(c);
            Placeholders.Fill(c);
            Player.UpdateActiveState(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            if (placeholder && Placeholders.CanMake(type)) return AddComponent(Placeholders.Made(type, this), true);
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = FindInChildren<T>(this, includeInactive);
            if (found != null) return found;
            // The part sat on a child of the missing prefab: a blank child holds it.
            if (placeholder && Placeholders.CanMake(typeof(T))) return (T)(object)Placeholders.Child(typeof(T).Name, _transform).AddComponent(Placeholders.Made(typeof(T), this), true);
            return default(T);
        }

        static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return default(T);
            foreach (var c in go.components) if (c is T t && !c.destroyed) return t;
            for (int i = 0; i < go._transform.childCount; i++)
            {
                var found = FindInChildren<T>(go._transform.GetChild(i).gameObject, includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            // The parts sat on children of the missing prefab: a blank child holds one.
            if (list.Count == 0 && placeholder && Placeholders.CanMake(typeof(T))) list.Add(GetComponentInChildren<T>(includeInactive));
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            for (int i = 0; i < go._transform.childCount; i++)
            {
                CollectInChildren(go._transform.GetChild(i).gameObject, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                foreach (var c in t.gameObject.components) if (c is T found && !c.destroyed) return found;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (name.StartsWith("/"))
            {
                var parts = name.Substring(1).Split('/');
                foreach (var root in Player.Roots())
                {
                    if (root.name != parts[0] || !root.activeInHierarchy) continue;
                    if (parts.Length == 1) return root;
                    var t = root.transform.FindExisting(string.Join("/", parts, 1, parts.Length - 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in Player.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    var t = go.transform.FindExisting(name);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            return go;
        }

        public bool CompareTag(string tag) { return this.tag == tag; }
    }
}
