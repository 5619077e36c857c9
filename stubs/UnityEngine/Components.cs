// Stand-in for the Unity engine: the engine components and services the game calls (physics
// bodies and boxes, camera, renderers without rendering, animator parameters, sound without
// sound, files, logging), UI, events and pointer interfaces.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        private static void Write(string level, object message)
        {
            Console.Error.WriteLine(level + message);
        }

        public static void Log(object message) { Write("[Log] ", message); }
        public static void Log(object message, Object context) { Write("[Log] ", message); }
        public static void LogWarning(object message) { Write("[Warning] ", message); }
        public static void LogWarning(object message, Object context) { Write("[Warning] ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("[Warning] ", string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write("[Warning] ", string.Format(format, args)); }
        public static void LogError(object message) { Write("[Error] ", message); }
        public static void LogError(object message, Object context) { Write("[Error] ", message); }
        public static void LogException(Exception exception) { Write("[Exception] ", exception); }
        /// <summary>
        /// Draws nothing and ignores its arguments, whereas Unity draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/NAME.json beside the running program; null when it is missing.</summary>
        public static Object Load(string path)
        {
            // Only a file named path plus .json is looked for, so any other kind of asset is never
            // found, while Unity loads any asset kept under a Resources folder.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
        }
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;
    }

    /// <summary>Nothing is drawn: a renderer only knows whether it would be seen.</summary>
    public class Renderer : Component
    {
        private Material ownMaterial;

        public bool enabled = true;

        /// <summary>
        /// The first read makes a new material with a zero offset, unlike Unity, which copies the
        /// shared material; the offset set on it then stays with this renderer.
        /// </summary>
        public Material material { get { return ownMaterial ?? (ownMaterial = new Material()); } set { ownMaterial = value; } }

        public bool isVisible
        {
            get
            {
                // Only the transform position is tested against each active camera's viewport
                // square, ignoring bounds and depth, whereas Unity counts a renderer visible when
                // any camera renders any part of it.
                if (!enabled || destroyed || !gameObject.activeInHierarchy) return false;
                foreach (GameObject go in Runtime.objects)
                {
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.isActiveAndEnabled && camera.Sees(transform.position)) return true;
                }
                return false;
            }
        }

        internal override Component CloneForCopy()
        {
            var clone = (Renderer)base.CloneForCopy();
            if (ownMaterial != null) clone.ownMaterial = new Material { mainTextureOffset = ownMaterial.mainTextureOffset };
            return clone;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    /// <summary>An orthographic camera.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect = 16f / 9f;

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3(center.x + (position.x - 0.5f) * 2 * orthographicSize * aspect, center.y + (position.y - 0.5f) * 2 * orthographicSize, center.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3((position.x - center.x) / (2 * orthographicSize * aspect) + 0.5f, (position.y - center.y) / (2 * orthographicSize) + 0.5f, position.z - center.z);
        }

        internal bool Sees(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1;
        }
    }

    /// <summary>Keeps its parameters (triggers are kept as bools) and speed; plays nothing.</summary>
    public class Animator : Behaviour
    {
        private Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private Dictionary<int, int> ints = new Dictionary<int, int>();

        public float speed = 1;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        /// <summary>
        /// Gives -1 for every name, which Unity gives only for a layer that does not exist.
        /// </summary>
        public int GetLayerIndex(string layerName) { return -1; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { bools[id] = true; }
        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(StringToHash(name), out bool value) && value; }
        public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }
        public int GetInteger(string name) { return ints.TryGetValue(StringToHash(name), out int value) ? value : 0; }

        internal override Component CloneForCopy()
        {
            var clone = (Animator)base.CloneForCopy();
            clone.bools = new Dictionary<int, bool>(bools);
            clone.ints = new Dictionary<int, int>(ints);
            return clone;
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
    }

    /// <summary>Each physics step: velocity += (gravity × gravityScale + forces / mass) × dt, then position += velocity × dt.</summary>
    public class Rigidbody2D : Component
    {
        internal Vector2 force;

        public Vector2 velocity;
        public float gravityScale = 1;
        public float mass = 1;

        public void AddForce(Vector2 force) { this.force += force; }
    }

    /// <summary>An axis-aligned box at its object's world position; it belongs to the body on its object or a parent.</summary>
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal Vector2 Center { get { return (Vector2)transform.position + offset; } }
        internal abstract Vector2 HalfSize { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        /// <summary>
        /// Half of size, not scaled by the transform, whereas Unity scales a box collider by its
        /// object's scale.
        /// </summary>
        internal override Vector2 HalfSize { get { return size / 2; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D other, Vector2 normal)
        {
            collider = other;
            contacts = new[] { new ContactPoint2D { normal = normal } };
        }

        /// <summary>The other collider.</summary>
        public Collider2D collider { get; }
        public GameObject gameObject { get { return collider.gameObject; } }
        /// <summary>contacts[0].normal points from the other collider toward the body.</summary>
        public ContactPoint2D[] contacts { get; }
    }

    public class AudioClip : Object { }

    /// <summary>Plays nothing: Play logs the clip's name and marks the source as playing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        /// <summary>
        /// Stays true after Play until Stop, since no clip ever ends here, whereas Unity clears it
        /// when playback finishes.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("[Audio] play " + (clip != null ? clip.name : "(no clip)"));
        }

        public void Stop() { isPlaying = false; }
    }

    /// <summary>Reads the file at its path at once; error is set when it is missing.</summary>
    public class WWW
    {
        public WWW(string url)
        {
            this.url = url;
            if (File.Exists(url)) bytes = File.ReadAllBytes(url);
            else error = "Cannot read " + url;
        }

        public string url { get; }
        public byte[] bytes { get; }
        public string error { get; }
        public bool isDone { get { return true; } }

        public AudioClip GetAudioClip() { return error == null ? new AudioClip { name = Path.GetFileNameWithoutExtension(url) } : null; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        /// <summary>Not Unity API: the snapshot that the last transition put in force.</summary>
        public static AudioMixerSnapshot inForce { get; private set; }

        /// <summary>
        /// Takes effect at once and ignores timeToReach, whereas Unity blends to the snapshot over
        /// that time.
        /// </summary>
        public void TransitionTo(float timeToReach) { inForce = this; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Only so that the namespace exists: the game loads no scenes.</summary>
    public static class SceneManager { }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public float fillAmount = 1;
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Behaviour
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }

        private bool on = true;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A change fires onValueChanged.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
