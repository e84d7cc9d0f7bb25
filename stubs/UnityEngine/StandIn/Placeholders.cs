// The stand-in's blank placeholders (not a Unity type). The game's scenes and prefabs are not
// here, so a serialized reference that nothing set gets a blank object of its type before Awake,
// as a loaded scene would have set it: a child object for a scene part, a sleeping prefab asset
// for a field named as a prefab, a blank asset for a sprite, texture, material or clip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    static class Placeholders
    {
        const int MaxDepth = 5;

        /// <summary>How many blank elements a serialized array (or list) of references that nothing set holds:
        /// the game indexes such arrays by rarity, grade, party slot or day, so an empty one would
        /// fail where the scene's would not.</summary>
        const int ArrayLength = 32;
        [ThreadStatic] static int _depth;

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        /// <summary>Whether a placeholder object may answer GetComponent(type) with a blank one.</summary>
        internal static bool CanMake(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
                && type != typeof(Transform) && type != typeof(RectTransform);
        }

        static readonly Dictionary<Type, List<Type>> _made = new Dictionary<Type, List<Type>>();

        /// <summary>
        /// The component a placeholder holds when asked for type: a generic one of the game's (a
        /// table view's cell of its item kind) is the class of the game that derives from it, as the
        /// missing prefab held; anything else is the type itself. Where several derive from it (a
        /// list's cells of two kinds), it is the one whose name, less "ListItem", the objects above
        /// the placeholder carry (the longest such), else the shortest-named.
        /// </summary>
        internal static Type Made(Type type, GameObject where)
        {
            if (!type.IsConstructedGenericType || IsEngineType(type)) return type;
            List<Type> derived;
            lock (_made)
            {
                if (!_made.TryGetValue(type, out derived))
                {
                    derived = type.Assembly.GetTypes().Where(t => !t.IsAbstract && t != type && type.IsAssignableFrom(t)).ToList();
                    _made[type] = derived;
                }
            }
            if (derived.Count == 0) return type;
            if (derived.Count == 1) return derived[0];
            var names = new List<string>();
            for (var t = Above(where); t != null; t = t.parent) names.Add(t.name);
            return derived.OrderByDescending(d => names.Any(n => n.Contains(Stem(d))) ? Stem(d).Length : -1).ThenBy(d => d.Name.Length).First();
        }

        /// <summary>What stands above an object; for a copy of a table's blank cell template not yet
        /// placed, what stands above the template.</summary>
        static Transform Above(GameObject go)
        {
            if (go.transform.parent == null && go.placeholderOrigin != null) return go.placeholderOrigin.transform.parent;
            return go.transform.parent;
        }

        static string Stem(Type cell)
        {
            return cell.Name.Replace("ListItem", "");
        }

        internal static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name, false);
            go.placeholder = true;
            go.transform.AttachTo(parent);
            return go;
        }

        static bool IsPrefabName(string fieldName)
        {
            return fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Objects are named as a scene names them: "_titleText" becomes "TitleText".</summary>
        static string ObjectName(string fieldName)
        {
            var n = fieldName.TrimStart('_');
            if (n.StartsWith("<")) n = n.Substring(1, n.IndexOf('>') - 1);
            return n.Length == 0 ? fieldName : char.ToUpperInvariant(n[0]) + n.Substring(1);
        }

        /// <summary>Gives the serialized fields of a new component that nothing set a blank value.</summary>
        internal static void Fill(Component owner)
        {
            if (IsEngineType(owner.GetType())) return;
            if (_depth > MaxDepth) return;
            _depth++;
            try
            {
                FillObject(owner, owner, 0);
            }
            finally
            {
                _depth--;
            }
        }

        static void FillObject(object target, Component owner, int nesting)
        {
            foreach (var f in Cloner.SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                var value = Make(f.FieldType, ObjectName(f.Name), owner, nesting);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object Make(Type type, string name, Component owner, int nesting)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray)
            {
                var element = type.GetElementType();
                if (!typeof(Object).IsAssignableFrom(element) || element.IsAbstract) return Array.CreateInstance(element, 0);
                var array = Array.CreateInstance(element, ArrayLength);
                for (int i = 0; i < ArrayLength; i++) array.SetValue(MakeObject(element, name + i, owner), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // A list of references is set in the scene as an array is.
                var list = (IList)Activator.CreateInstance(type);
                var element = type.GetGenericArguments()[0];
                if (!typeof(Object).IsAssignableFrom(element) || element.IsAbstract) return list;
                for (int i = 0; i < ArrayLength; i++) list.Add(MakeObject(element, name + i, owner));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type)) return MakeObject(type, name, owner);
            if (type.IsValueType || nesting > 3) return null;
            var plain = Activator.CreateInstance(type, true);
            FillObject(plain, owner, nesting + 1);
            return plain;
        }

        static Object MakeObject(Type type, string name, Component owner)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            if (type == typeof(GameObject)) return MakeGameObject(name, owner);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (!IsEngineType(type))
                {
                    // A reference to a controller above this object is most likely that controller.
                    var above = Above(owner.gameObject);
                    while (above != null)
                    {
                        var c = above.gameObject.components.Find(x => type.IsInstanceOfType(x));
                        if (c != null) return c;
                        above = above.parent;
                    }
                }
                // A spawner's "parent transform" (CreateKeyRing, CreateEmblem) is where it stands: what it
                // spawns there outlives the spawner, which destroys itself.
                if ((type == typeof(Transform) || type == typeof(RectTransform)) && name == "ParentTransform" && owner.transform.parent != null)
                {
                    return owner.transform.parent;
                }
                // A game's manager or module is found by its class name elsewhere (FindDeep("BattleUIManager")).
                var go = MakeGameObject(IsEngineType(type) || IsPrefabName(name) ? name : type.Name, owner);
                if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
                return go.AddComponent(type, true);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        /// <summary>A blank prefab asset (what a bundle or a prefab field holds).</summary>
        internal static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name, false);
            prefab.placeholder = true;
            prefab.prefabAsset = true;
            return prefab;
        }

        static GameObject MakeGameObject(string name, Component owner)
        {
            if (IsPrefabName(name)) return Prefab(name);
            return Child(name, owner.transform);
        }
    }
}
