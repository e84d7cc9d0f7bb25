// The stand-in's blank placeholders (not a Unity type). The game's scenes and prefabs are not
// here, so a serialized reference that nothing set gets a blank object of its type before Awake,
// as a loaded scene would have set it: a child object for a scene part (in a frame of its own where
// the code shows or hides the part's parent), a sleeping prefab asset for a field named as a prefab
// or one that the code only copies, a blank asset for a sprite, texture, material or clip; an array
// holds the scene's count of them, and a part is inactive or inside another part, where the build
// says so (Player.counts, Player.inactive, Player.within).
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

        /// <summary>How many blank elements a serialized array (or list) of references that nothing set holds
        /// where the build gives no count (Player.counts): the game indexes such arrays by rarity,
        /// grade, party slot or day, so an empty one would fail where the scene's would not.</summary>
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
        /// the placeholder carry in their names or their fields' (the longest such), else the
        /// shortest-named.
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
            for (var t = Above(where); t != null; t = t.parent) names.Add(t.name + " " + t.gameObject.placeholderField);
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

        /// <summary>A renderer that a prefab held shows something: a blank sprite renderer a blank sprite,
        /// named after the prefab (a boss chip's parts are copied from its renderers' sprites).</summary>
        internal static void FillRenderer(Component blank)
        {
            if (blank is SpriteRenderer renderer && renderer.sprite == null)
            {
                renderer.sprite = Sprite.Create(null, new Rect(0f, 0f, 100f, 100f), new Vector2(50f, 50f));
                renderer.sprite.name = blank.transform.root.name;
            }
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
                var value = Make(f, ObjectName(f.Name), owner, nesting);
                if (value != null) f.SetValue(target, value);
            }
        }

        static string Key(FieldInfo field) { return field.DeclaringType.Name + "." + field.Name; }

        /// <summary>The scene's count for a field where the build gives one.</summary>
        static int? Count(FieldInfo field)
        {
            int count;
            return Player.counts.TryGetValue(Key(field), out count) ? count : (int?)null;
        }

        /// <summary>The part that the build says this part stood in, where it says so.</summary>
        static Transform Within(FieldInfo field, Component owner)
        {
            string other;
            if (!Player.within.TryGetValue(Key(field), out other)) return null;
            var value = field.DeclaringType.GetField(other, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
            return value is GameObject go ? go.transform : value is Component c ? c.transform : null;
        }

        static object Make(FieldInfo field, string name, Component owner, int nesting)
        {
            var type = field.FieldType;
            if (type == typeof(string)) return "";
            if (type.IsArray)
            {
                var element = type.GetElementType();
                if (!typeof(Object).IsAssignableFrom(element) || element.IsAbstract) return Array.CreateInstance(element, 0);
                var array = Array.CreateInstance(element, Count(field) ?? ArrayLength);
                for (int i = 0; i < array.Length; i++) array.SetValue(MakeObject(element, name + i, owner, null), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // A list of references is set in the scene as an array is.
                var list = (IList)Activator.CreateInstance(type);
                var element = type.GetGenericArguments()[0];
                if (!typeof(Object).IsAssignableFrom(element) || element.IsAbstract) return list;
                int count = Count(field) ?? ArrayLength;
                for (int i = 0; i < count; i++) list.Add(MakeObject(element, name + i, owner, null));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type)) return MakeObject(type, name, owner, field);
            if (type.IsValueType || nesting > 3) return null;
            var plain = Activator.CreateInstance(type, true);
            FillObject(plain, owner, nesting + 1);
            return plain;
        }

        /// <summary>A blank object of type for a reference (field: the field, where it is a single reference).</summary>
        static Object MakeObject(Type type, string name, Component owner, FieldInfo field)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            if (type == typeof(GameObject)) return MakeGameObject(name, owner, IsPrefab(name, field), field);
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
                var prefab = IsPrefab(name, field);
                var go = MakeGameObject(IsEngineType(type) || prefab ? name : type.Name, owner, prefab, field);
                go.placeholderField = name;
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

        /// <summary>A reference is a prefab asset where its field is named as one, or where the code does
        /// nothing with it but copy it (a screen's window, a list's item, an effect), whatever it is called.</summary>
        static bool IsPrefab(string name, FieldInfo field)
        {
            return IsPrefabName(name) || (field != null && CodeUse.IsCloned(field));
        }

        static GameObject MakeGameObject(string name, Component owner, bool prefab, FieldInfo field)
        {
            if (prefab) return Prefab(name);
            if (field == null) return Child(name, owner.transform);
            // A part whose parent the code shows or hides (a title's frame in a row) sat in a frame of
            // its own, not right under the row.
            var parent = Within(field, owner) ?? owner.transform;
            var part = CodeUse.IsFramed(field) ? Child(name, Child(name + "Frame", parent).transform) : Child(name, parent);
            // A part whose children the code walks as the items of a list holds the scene's count of them.
            var count = Count(field);
            if (count > 0) part.transform.GetChild(count.Value - 1);
            if (Player.inactive.Contains(Key(field))) part.SetActive(false);
            return part;
        }
    }
}
