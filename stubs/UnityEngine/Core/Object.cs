// Stand-in of UnityEngine.Object: names, Unity's "destroyed equals null", Instantiate, Destroy
// and DontDestroyOnLoad, as the game calls them; MissingReferenceException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId = 1;
        readonly int _id = _nextId++;
        string _name = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int GetInstanceID() { return _id; }

        /// <summary>
        /// Only the short type name goes in the brackets here, whereas Unity's ToString shows the
        /// namespace-qualified name.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        /// <summary>
        /// Equality here is reference identity alone, so a destroyed object never equals null
        /// through Equals, although it does through ==; Unity's Equals treats a destroyed object as
        /// equal to null, as its == does.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return _id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)Clone(original, null, false);
            var t = TransformOf(clone);
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = (T)Clone(original, parent, false);
            var t = TransformOf(clone);
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static Object Instantiate(Object original) { return Clone(original, null, false); }

        static Transform TransformOf(Object o)
        {
            if (o is GameObject go) return go.transform;
            if (o is Component c) return c.transform;
            return null;
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
            {
                Dictionary<Object, Object> map;
                return Cloner.CloneGameObject(go, parent, worldPositionStays, out map);
            }
            if (original is Component c)
            {
                Dictionary<Object, Object> map;
                Cloner.CloneGameObject(c.gameObject, parent, worldPositionStays, out map);
                return map[c];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            Cloner.CopySerializedFields(original, copy, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Player.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Player.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var t = TransformOf(target);
            if (t != null) t.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Player.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components)
                {
                    if (c is T found && !(c is Behaviour b && !b.enabled)) return found;
                }
            }
            return null;
        }

        internal virtual void OnDestroyedByEngine() { destroyed = true; }
    }

    /// <summary>What Unity throws where the code reaches through a destroyed object.</summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    /// <summary>Copies components and serialized fields the way Instantiate does.</summary>
    static class Cloner
    {
        public static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var clone = CloneTree(original, map);
            clone.name = original.name + "(Clone)";
            // References inside the copied tree point at the copies, as Unity remaps them.
            foreach (var pair in map)
            {
                if (pair.Key is Component oc && !(oc is Transform))
                {
                    CopySerializedFields(oc, pair.Value, map);
                }
            }
            clone.transform.CopyLocalFrom(original.transform);
            if (parent != null)
            {
                clone.transform.SetParent(parent, worldPositionStays);
            }
            else
            {
                Player.AddRoot(clone);
            }
            // The copies wake up once the whole tree is in place.
            clone.ActivateTree();
            return clone;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name, false);
            clone.placeholder = original.placeholder;
            if (original.placeholder) clone.placeholderOrigin = original;
            clone.prefabAsset = false;
            clone.SetActiveSilently(original.activeSelf);
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (var c in original.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                map[c] = copy;
            }
            for (int i = 0; i < original.transform.childCount; i++)
            {
                var child = original.transform.GetChild(i).gameObject;
                var childClone = CloneTree(child, map);
                childClone.transform.CopyLocalFrom(child.transform);
                childClone.transform.AttachTo(clone.transform);
            }
            return clone;
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType);
        }

        public static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsGenericType) return false;
            if (t.IsInterface || t.IsAbstract) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 || t.Namespace == "UnityEngine";
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (var cur = t; cur != null && cur != typeof(Object) && cur != typeof(object); cur = cur.BaseType)
            {
                foreach (var f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            foreach (var f in AllFields(t)) if (IsSerialized(f)) yield return f;
        }

        public static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, 0));
            }
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object uo)
            {
                Object mapped;
                if (map != null && map.TryGetValue(uo, out mapped)) return mapped;
                return uo;
            }
            var vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || value is string) return value;
            if (depth > 10) return null;
            if (vt.IsArray)
            {
                var src = (Array)value;
                var dst = Array.CreateInstance(vt.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), vt.GetElementType(), map, depth + 1), i);
                return dst;
            }
            if (value is IList list && vt.IsGenericType)
            {
                var dst = (IList)Activator.CreateInstance(vt);
                var et = vt.GetGenericArguments()[0];
                foreach (var item in list) dst.Add(CopyValue(item, et, map, depth + 1));
                return dst;
            }
            if (vt.IsValueType && vt.Namespace == "UnityEngine") return value;
            object copy = Activator.CreateInstance(vt, true);
            foreach (var f in SerializedFields(vt))
            {
                f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
            }
            return copy;
        }
    }
}
