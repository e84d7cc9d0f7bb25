// Stand-in of Unity's asset types (Sprite, Texture, Texture2D, Material, Shader, AudioClip,
// ScriptableObject, AssetBundle, Resources, Caching): blank assets that carry the values the game sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The asset types hold whatever values they are given and load nothing from disk. A bundle
    /// answers each request at once with a blank asset of the asked type.
    /// </summary>
    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Rect textureRect { get { return rect; } }
        public float pixelsPerUnit { get { return 100f; } }
        /// <summary>
        /// The bounds here are always centred on the origin, whatever the pivot, unlike Unity,
        /// where the pivot shifts the centre.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a new shader for any name, unlike Unity, which returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        /// <summary>A blank material, for a serialized field that nothing set.</summary>
        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public void SetTexture(string name, Texture value) { _textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return _textures.TryGetValue(name, out t) ? t : null; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs, unlike Unity, which also calls Awake and OnEnable on the new
        /// instance.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public class AssetBundleManifest : Object { }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>A downloaded bundle: what it holds is a blank placeholder of the asked type.</summary>
    public class AssetBundle : Object
    {
        /// <summary>A bundle from downloaded bytes (the stand-in reads none of them; crc is not checked).</summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            return binary == null ? null : new AssetBundle();
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            Object asset;
            if (type == typeof(AssetBundleManifest) || name == "AssetBundleManifest") asset = new AssetBundleManifest();
            else if (type == typeof(GameObject) || type == typeof(Object)) asset = StandIn.Placeholders.Prefab(name);
            else asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return new AssetBundleRequest { asset = asset, done = true };
        }

        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }

    /// <summary>The player's cache of downloaded bundles: the stand-in keeps none on disk, so clearing always succeeds.</summary>
    public static class Caching
    {
        public static bool ClearCache() { return true; }
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is unloaded, and the operation comes back already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
    }
}
