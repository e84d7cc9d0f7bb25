// Stand-in of Unity's scene components that the game drives (Camera, Canvas, CanvasGroup,
// renderers, ParticleSystem, Animator, AudioSource, physics and light): plain state, no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera; a scene with none answers with a blank one, as its
        /// missing scene would have held its own.</summary>
        public static Camera main
        {
            get
            {
                var camera = Object.FindObjectOfType<Camera>();
                if (camera != null) return camera;
                var scene = GameObject.Find(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                return scene == null ? null : StandIn.Placeholders.Child("Main Camera", scene.transform).AddComponent<Camera>();
            }
        }
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var go in StandIn.Player.SceneObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (var c in go.GetComponents<Camera>()) if (c.enabled) list.Add(c);
                }
                return list.ToArray();
            }
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width + 0.5f, position.y / Screen.height + 0.5f, position.z);
        }
        /// <summary>No lens here: an orthographic view along the camera's facing, one world unit to a pixel, centred on the screen.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x + Screen.width / 2f, local.y + Screen.height / 2f, local.z);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            var rotation = transform.rotation;
            var origin = transform.position + rotation * new Vector3(position.x - Screen.width / 2f, position.y - Screen.height / 2f, 0f);
            return new Ray(origin, rotation * Vector3.forward);
        }
    }

    public struct Ray
    {
        Vector3 _direction;
        public Vector3 origin;
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public bool Raycast(Ray ray, out float enter)
        {
            float a = Vector3.Dot(ray.direction, normal);
            float num = -Vector3.Dot(ray.origin, normal) - distance;
            if (Math.Abs(a) < 1e-6f) { enter = 0f; return false; }
            enter = num / a;
            return enter > 0f;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Renderer : Component
    {
        Material _material;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool enabled { get; set; } = true;
        public Material material
        {
            get { return _material ?? (_material = new Material(Shader.Find("Standard"))); }
            set { _material = value; }
        }
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        bool _playing;
        public bool isPlaying { get { return _playing; } }
        public bool isStopped { get { return !_playing; } }
        public float time { get; set; }
        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float time;
        public int shortNameHash { get { return hash; } }
        public float length { get { return 0f; } }
        public float normalizedTime { get { return time; } }
    }

    public sealed class Animator : Behaviour
    {
        AnimatorStateInfo _state;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return _state; }
        /// <summary>No animation clips here: a state ends as soon as it begins.</summary>
        public void PlayInFixedTime(int stateNameHash, int layer, float fixedTime)
        {
            _state = new AnimatorStateInfo { hash = stateNameHash, time = 1f };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public bool loop { get; set; }
        public float time { get; set; }
        public int timeSamples { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; private set; }
        public void AddForce(Vector2 force) { velocity += force; }
    }

    /// <summary>Lays text out at a fixed width per character: fontSize wide, one line of fontSize high.</summary>
    public struct TextGenerationSettings
    {
        public Vector2 generationExtents;
        public int fontSize;
    }

    public sealed class TextGenerator
    {
        public int characterCountVisible { get; private set; }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            int size = Math.Max(1, settings.fontSize);
            int perLine = Math.Max(1, (int)(settings.generationExtents.x / size));
            int lines = Math.Max(1, (int)(settings.generationExtents.y / size));
            characterCountVisible = Math.Min(str.Length, perLine * lines);
            return true;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>No screen here: a screen point maps onto the rect as if the rect filled the screen's centre.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f) - rect.anchoredPosition;
            return true;
        }
    }
    public sealed class SphereCollider : Component { }
    public sealed class Light : Behaviour { }

    public sealed class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }
}
