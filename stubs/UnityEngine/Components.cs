// Stand-in of Unity's scene components that the game drives (Camera, Canvas, CanvasGroup,
// renderers, ParticleSystem, Animator, AudioSource, physics and light): plain state, no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        const string MainCameraTag = "MainCamera";
        static Camera _main;

        /// <summary>The first enabled camera tagged MainCamera, as Unity's (kept until it is no
        /// longer one); a scene with none answers with a blank one, as its missing scene would have
        /// held its own.</summary>
        public static Camera main
        {
            get
            {
                if (_main != null && _main.isActiveAndEnabled && _main.tag == MainCameraTag) return _main;
                _main = null;
                foreach (var go in StandIn.Player.SceneObjects())
                {
                    if (!go.activeInHierarchy || go.tag != MainCameraTag) continue;
                    foreach (var c in go.GetComponents<Camera>()) if (c.enabled) return _main = c;
                }
                var scene = GameObject.Find(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                if (scene == null) return null;
                var blank = StandIn.Placeholders.Child("Main Camera", scene.transform);
                blank.tag = MainCameraTag;
                return _main = blank.AddComponent<Camera>();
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
        /// <summary>No perspective lens here: every camera is orthographic. Half the height of the
        /// view in world units; a blank camera's shows one world unit to a pixel.</summary>
        public float orthographicSize { get; set; } = Screen.height / 2f;

        float PixelsPerUnit { get { return orthographicSize > 0f ? Screen.height / (2f * orthographicSize) : 1f; } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var screen = WorldToScreenPoint(position);
            return new Vector3(screen.x / Screen.width, screen.y / Screen.height, screen.z);
        }
        /// <summary>An orthographic view along the camera's facing, centred on the screen; z is the
        /// distance in front of the camera in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x * PixelsPerUnit + Screen.width / 2f, local.y * PixelsPerUnit + Screen.height / 2f, local.z);
        }
        /// <summary>The ray from the camera's plane at that screen point, along the camera's facing.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var rotation = transform.rotation;
            var offset = new Vector3((position.x - Screen.width / 2f) / PixelsPerUnit, (position.y - Screen.height / 2f) / PixelsPerUnit, 0f);
            return new Ray(transform.position + rotation * offset, rotation * Vector3.forward);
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

    /// <summary>No particles here, only the clock of the system: it plays from the moment its
    /// object is active (Unity's play-on-awake) and on Play(), its time runs with the frames (scaled
    /// game time), and it stops once its duration has passed (it does not loop).</summary>
    public sealed class ParticleSystem : Component
    {
        /// <summary>Seconds one play lasts: Unity's default duration of a new particle system.</summary>
        const float Duration = 5f;

        bool _playing;
        bool _wasActive;

        public bool isPlaying { get { return _playing; } }
        public bool isStopped { get { return !_playing; } }
        public float time { get; set; }

        /// <summary>Plays from the start, or goes on playing if it already plays.</summary>
        public void Play()
        {
            if (_playing) return;
            _playing = true;
            time = 0f;
        }

        public void Stop() { _playing = false; }

        /// <summary>Called by the player loop each frame and when its object's active state changes:
        /// an object that becomes active plays (play-on-awake); one that goes inactive stops.</summary>
        internal void Step(float deltaTime)
        {
            bool active = !destroyed && gameObject.activeInHierarchy;
            if (active && !_wasActive) { _playing = false; Play(); }
            else if (!active && _wasActive) Stop();
            _wasActive = active;
            if (!_playing || deltaTime <= 0f) return;
            time = Math.Min(time + deltaTime, Duration);
            if (time >= Duration) _playing = false;
        }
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
        /// <summary>The UI's world is the screen's pixels, centred on the screen (the point the
        /// host's touches give for an object): a screen point maps into the rect's own space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f, 0f));
            localPoint = new Vector2(local.x, local.y);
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
