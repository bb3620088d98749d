// Stand-in for the Unity engine (UnityEngine): not Unity, only the members that the game's scripts
// call, each doing its plain work, so that the scripts build and run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Instantiating a component here gives a shallow copy of that component alone, still
        /// attached to the same GameObject. Unity instead copies the component's whole GameObject
        /// and returns the copy's component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)original.Copy(null);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return (GameObject)original.Copy(parent);
        }

        /// <summary>
        /// Only a GameObject is removed here, and it is removed at once. Unity also destroys
        /// components and assets, and does so after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            (obj as GameObject)?.Remove();
        }

        internal virtual Object Copy(Transform parent)
        {
            return (Object)MemberwiseClone();
        }
    }

    public class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            transform = Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(type => type != typeof(RectTransform)))
            {
                Attach((Component)Activator.CreateInstance(type));
            }
        }

        internal static IEnumerable<GameObject> Active => all.Where(obj => obj.activeInHierarchy);

        public static GameObject Find(string name)
        {
            return Active.FirstOrDefault(obj => obj.name == name);
        }

        /// <summary>
        /// Only the flag changes and no OnEnable or OnDisable is called, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return Attach(new T());
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Register();
            return component;
        }

        internal override Object Copy(Transform parent)
        {
            // The copy keeps the original's name, unlike Unity, whose Instantiate adds "(Clone)"
            // to it.
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.components.Clear();
            foreach (Component component in components)
            {
                var clone = (Component)component.Copy(null);
                if (clone is Transform tx)
                {
                    copy.transform = tx;
                    tx.children = new List<Transform>();
                    tx.SetParent(parent);
                }
                copy.Attach(clone);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }

        internal void Remove()
        {
            all.Remove(this);
            components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => behaviour.Unregister());
            transform.children.ToList().ForEach(child => child.gameObject.Remove());
            transform.SetParent(null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>
    /// Runs the player loop: Awake on adding, Start before the first Update, Update each frame while
    /// active, then one step of each running coroutine.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        bool started;

        internal void Register()
        {
            started = false;
            live.Add(this);
            // Awake runs as soon as the component is added, even on an inactive object. Unity
            // waits until the object is first active.
            Call("Awake");
        }

        internal void Unregister()
        {
            live.Remove(this);
        }

        void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }

        bool Running => live.Contains(this) && enabled && gameObject.activeInHierarchy;

        /// <summary>
        /// Each yielded value, even a WaitForSeconds, waits exactly one frame, unlike Unity. A
        /// routine stops only when its owner is destroyed, whereas Unity also stops it when the
        /// object is deactivated.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add((this, routine));
            }
        }

        /// <summary>Runs one frame and moves Time.time on by Time.deltaTime.</summary>
        public static void RunFrame()
        {
            // Every frame lasts exactly 1/targetFrameRate seconds, or 1/60 when that is unset.
            // Unity measures the real time between frames.
            Time.deltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour behaviour in live.ToArray().Where(behaviour => !behaviour.started && behaviour.Running))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in live.ToArray().Where(behaviour => behaviour.started && behaviour.Running))
            {
                behaviour.Call("Update");
            }
            foreach (var entry in routines.ToArray())
            {
                if (!live.Contains(entry.owner) || !entry.routine.MoveNext())
                {
                    routines.Remove(entry);
                }
            }
        }
    }

    /// <summary>Position only: rotation and scale enter no position.</summary>
    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Vector3 position => parent == null ? localPosition : parent.position + localPosition;
        public int childCount => children.Count;

        /// <summary>
        /// The local position is kept, so the world position follows the new parent. Unity's
        /// SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return point - position;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>
    /// Vector equality here is exact, unlike Unity's == on vectors, which also treats nearly equal
    /// vectors as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0 ? this / magnitude : zero;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public record struct Rect(float x, float y, float width, float height);

    public record struct Bounds(Vector3 min, Vector3 size);

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static void RGBToHSV(Color rgb, out float H, out float S, out float V)
        {
            float max = Math.Max(rgb.r, Math.Max(rgb.g, rgb.b));
            float delta = max - Math.Min(rgb.r, Math.Min(rgb.g, rgb.b));
            V = max;
            S = max > 0 ? delta / max : 0;
            float h = delta == 0 ? 0 : max == rgb.r ? (rgb.g - rgb.b) / delta : max == rgb.g ? 2 + (rgb.b - rgb.r) / delta : 4 + (rgb.r - rgb.g) / delta;
            H = (h / 6 + 1) % 1;
        }

        public static Color HSVToRGB(float H, float S, float V)
        {
            float Channel(float n)
            {
                float k = (n + H * 6) % 6;
                return V - V * S * Math.Max(0, Math.Min(k, Math.Min(4 - k, 1)));
            }
            return new Color(Channel(5), Channel(3), Channel(1));
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0, 1);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public const float Rad2Deg = 180 / PI;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Application
    {
        public static int targetFrameRate;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum KeyCode { LeftShift }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureFormat { ARGB32 }

    public class ExecuteInEditMode : Attribute { }

    /// <summary>Kept in PlayerPrefs.txt in the working folder, so values survive a restart.</summary>
    public static class PlayerPrefs
    {
        const string FILE = "PlayerPrefs.txt";
        static readonly Dictionary<string, string> values = File.Exists(FILE)
            ? File.ReadAllLines(FILE).Select(line => line.Split('\t')).ToDictionary(kv => kv[0], kv => kv[1])
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => HasKey(key) ? int.Parse(values[key]) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => HasKey(key) ? values[key] : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        static void Save() => File.WriteAllLines(FILE, values.Select(kv => kv.Key + "\t" + kv.Value));
    }

    /// <summary>Loads PNG files from the Resources folder beside the program.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!File.Exists(file))
            {
                return null;
            }
            StbImageSharp.StbImage.stbi_set_flip_vertically_on_load(1);
            var image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var tex = new Texture2D(image.Width, image.Height, TextureFormat.ARGB32, false) { name = Path.GetFileName(path) };
            tex.SetPixels(Enumerable.Range(0, image.Width * image.Height)
                .Select(i => new Color(image.Data[4 * i] / 255f, image.Data[4 * i + 1] / 255f, image.Data[4 * i + 2] / 255f, image.Data[4 * i + 3] / 255f)).ToArray());
            return tex as T;
        }

        public static void UnloadUnusedAssets() { }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Any array length is accepted, whereas Unity rejects an array that does not match the
        /// texture's size.
        /// </summary>
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply() { }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;
        public int renderQueue;
        Dictionary<string, string> tags = new Dictionary<string, string>();

        public void SetOverrideTag(string tag, string value) => tags[tag] = value;

        internal override Object Copy(Transform parent)
        {
            var copy = (Material)base.Copy(parent);
            copy.tags = new Dictionary<string, string>(tags);
            return copy;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = { new Material() };
        /// <summary>
        /// Returns the shared material itself. Unity's material getter makes a copy for this
        /// renderer the first time it is read.
        /// </summary>
        public Material material { get => materials[0]; set => materials[0] = value; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];

        public Bounds bounds
        {
            get
            {
                var min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z));
                var max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z));
                return new Bounds(min, max - min);
            }
        }
    }

    /// <summary>An orthographic camera looking along +z.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>
        /// Picks the first active object that has a Camera. Unity picks an enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => GameObject.Active.Select(obj => obj.GetComponent<Camera>()).FirstOrDefault(camera => camera != null);

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float halfHeight = orthographicSize, halfWidth = orthographicSize * Screen.width / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * halfWidth, c.y + (p.y / Screen.height * 2 - 1) * halfHeight, c.z + p.z);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>Prints what it plays; it plays for the clip's length over the pitch.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        float endTime = float.MinValue;

        public bool isPlaying => Time.time < endTime;

        public void Play()
        {
            endTime = Time.time + clip.length / pitch;
            Console.WriteLine($"Sound: {clip.name} (pitch {pitch:0.00})");
        }
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) => Console.WriteLine($"Animator {this.name}: {name}");
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine($"Analytics {customEventName}: " + string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value)));
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() => listeners.ToList().ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Slider : Behaviour
    {
        /// <summary>
        /// A plain field that is neither clamped to a range nor raises onValueChanged, unlike
        /// Unity's Slider.
        /// </summary>
        public float value;
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
        public bool interactable = true;
    }
}
