// The stand-in's player loop (not a Unity type): what the Unity player does for the game's
// code each frame. The start (host/) and the tests call Frame or RunUntil; it runs the
// MonoBehaviour lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// coroutines, Invoke, destruction at the end of the frame and scene loads.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        /// <summary>Scene name to the class of the controller that the scene holds, as a build's
        /// scene list would give it. A loaded scene is a blank root object named after the scene.</summary>
        public static readonly Dictionary<string, Type> scenes = new Dictionary<string, Type>();

        /// <summary>What the build's scenes and prefabs held where the code counts on it, by "Class._field":
        /// how many elements a serialized array or list of references held (a card's cells, a filter's
        /// buttons), or how many children a single part held (the items of a list built from them).
        /// An array not named here holds 32 blank elements, and a part no children until asked.</summary>
        public static readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        /// <summary>The parts that the build's scenes and prefabs saved inactive where the code counts on
        /// it, by "Class._field" (a panel that the code shows where it applies); a blank part not
        /// named here is active.</summary>
        public static readonly HashSet<string> inactive = new HashSet<string>();

        /// <summary>The parts that the build's scenes and prefabs held inside another part of the same
        /// object where the code counts on it: "Class._field" to the other part's field (a module
        /// inside the panel that shows it); a blank part not named here stands right under its owner.</summary>
        public static readonly Dictionary<string, string> within = new Dictionary<string, string>();

        /// <summary>Every exception that the game's code threw into the engine (Unity logs them and goes on).</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        static readonly List<GameObject> _roots = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<ParticleSystem> _particles = new List<ParticleSystem>();
        static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Invocation> _invokes = new List<Invocation>();
        static readonly List<KeyValuePair<string, AsyncOperation>> _sceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        /// <summary>The objects at the top of the hierarchy (App, the loaded scene, copies made at the root).</summary>
        public static IEnumerable<GameObject> Roots() { return _roots.ToArray(); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<Transform>();
            for (int i = _roots.Count - 1; i >= 0; i--) stack.Push(_roots[i].transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.destroyed) continue;
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.prefabAsset && !_roots.Contains(go)) _roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { _roots.Remove(go); }

        internal static void Register(MonoBehaviour mb) { _behaviours.Add(mb); }

        internal static void Register(ParticleSystem ps) { _particles.Add(ps); }

        /// <summary>Runs one frame of deltaTime seconds of game time (scaled by Time.timeScale).</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            LoadPendingScenes();
            foreach (var mb in _behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update");
            }
            RunInvokes();
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb.destroyed || mb.coroutines.Count == 0) continue;
                foreach (var co in mb.coroutines.ToArray())
                {
                    if (co.ready) co.Step();
                    if (co.done) mb.coroutines.Remove(co);
                }
            }
            // The particle systems run between the scripts' Update and LateUpdate, as Unity's do.
            _particles.RemoveAll(ps => ps.destroyed);
            foreach (var ps in _particles.ToArray()) ps.Step(Time.deltaTime);
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate");
            }
            RunDestroys();
        }

        /// <summary>Runs frames until done() holds or timeoutSeconds of real time have passed;
        /// gives background work (HTTP, the realtime channel) a moment between frames.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 30f, float deltaTime = 1f / 60f)
        {
            var start = clock.Elapsed.TotalSeconds;
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds - start > timeoutSeconds) return false;
                Frame(deltaTime);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Destroys every object and forgets the loop's state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var go in _roots.ToArray()) DestroyNow(go);
            _roots.Clear();
            _behaviours.Clear();
            _particles.Clear();
            _destroys.Clear();
            _invokes.Clear();
            _sceneLoads.Clear();
            exceptions.Clear();
            SceneManager.activeScene = new Scene("");
            Time.Reset();
        }

        /// <summary>Makes a blank object, as a scene part that the missing scene would have held.</summary>
        public static GameObject CreatePlaceholder(string name, Transform parent)
        {
            var go = Placeholders.Child(name, parent);
            return go;
        }

        /// <summary>Loads a scene at once (the first scene of a build).</summary>
        public static void LoadScene(string name)
        {
            var op = new AsyncOperation();
            _sceneLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            LoadPendingScenes();
        }

        internal static void QueueSceneLoad(string name, AsyncOperation op)
        {
            _sceneLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
        }

        static void LoadPendingScenes()
        {
            while (_sceneLoads.Count > 0)
            {
                var load = _sceneLoads[0];
                _sceneLoads.RemoveAt(0);
                foreach (var root in _roots.ToArray())
                {
                    if (!root.dontDestroyOnLoad) DestroyNow(root);
                }
                var go = new GameObject(load.Key, false);
                go.placeholder = true;
                AddRoot(go);
                SceneManager.activeScene = new Scene(load.Key);
                Type controller;
                if (scenes.TryGetValue(load.Key, out controller))
                {
                    go.AddComponent(controller);
                }
                else
                {
                    Debug.LogWarning("Scene '" + load.Key + "' has no controller in the stand-in's scene table.");
                }
                load.Value.done = true;
                SceneManager.RaiseSceneLoaded(SceneManager.activeScene, LoadSceneMode.Single);
                ResumeWaitingFor(load.Value);
            }
        }

        /// <summary>A routine that waits for a load goes on as the load completes: after the new
        /// scene's Awake and OnEnable, before its Start and first Update.</summary>
        static void ResumeWaitingFor(AsyncOperation op)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (mb.destroyed) continue;
                foreach (var co in mb.coroutines.ToArray())
                {
                    if (co.waitingFor != op || co.done) continue;
                    co.Step();
                    if (co.done) mb.coroutines.Remove(co);
                }
            }
        }

        internal static void UpdateActiveState(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                UpdateActiveState(c);
            }
            foreach (Transform child in go.transform) UpdateActiveState(child.gameObject);
        }

        internal static void UpdateActiveState(Component c)
        {
            if (c is ParticleSystem ps) ps.Step(0f);
            var mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed) return;
            var go = mb.gameObject;
            bool active = go.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed) return;
            }
            bool shouldEnable = active && mb.enabled && mb.awoken;
            if (shouldEnable && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!shouldEnable && mb.enableCalled)
            {
                mb.enableCalled = false;
                Call(mb, "OnDisable");
            }
            if (!go.activeInHierarchy && mb.coroutines.Count > 0) mb.StopAllCoroutines();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = new List<Object>();
            for (int i = 0; i < _destroys.Count; i++)
            {
                if (_destroys[i].Value <= Time.time) { due.Add(_destroys[i].Key); _destroys.RemoveAt(i); i--; }
            }
            foreach (var obj in due) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.Detach();
                go.destroyed = true;
                go.transform.destroyed = true;
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed || c is Transform) return;
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
                mb.StopAllCoroutines();
                CancelInvoke(mb, null);
                _behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            _invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _invokes.Exists(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (var inv in _invokes.ToArray())
            {
                if (inv.at > Time.time) continue;
                _invokes.Remove(inv);
                if (!inv.owner.destroyed) Call(inv.owner, inv.method);
            }
        }

        /// <summary>Calls a message method (public or not, declared anywhere in the class chain)
        /// the way Unity does; what it throws is logged and kept in exceptions.</summary>
        internal static void Call(MonoBehaviour mb, string message, params object[] args)
        {
            var m = FindMethod(mb.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Sends a message with one argument (OnApplicationPause, OnApplicationQuit) to every behaviour.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in _behaviours.ToArray())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, message, args);
            }
        }

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = type.FullName + ":" + name + ":" + argCount;
            MethodInfo found;
            if (_methods.TryGetValue(key, out found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            _methods[key] = found;
            return found;
        }
    }
}
