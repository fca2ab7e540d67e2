// Stand-in for the Unity engine: the members that the app calls, so that its code compiles and its
// start class runs outside Unity. Game objects keep their components and hierarchy, messages reach
// the app's methods, PlayerPrefs are kept in a file; nothing is drawn, and input devices are absent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Player")]

namespace UnityEngine
{
    public class Object
    {
        internal bool _Destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj._Destroyed = true;
            // Unity destroys at the end of the frame and sends OnDisable and OnDestroy; here the
            // object goes at once with neither, and its children are not destroyed but stay active
            // and keep getting frames.
            if (obj is GameObject go)
            {
                lock (Engine._Objects) Engine._Objects.Remove(go);
                go.transform.parent = null;
                foreach (var c in go._Components) c._Destroyed = true;
            }
            else if (obj is Component c)
                c.gameObject?._Components.Remove(c);
        }

        /// <summary>
        /// Only this conversion treats a destroyed object as missing: == is not overloaded as in
        /// Unity, so a destroyed object still compares unequal to null.
        /// </summary>
        public static implicit operator bool(Object obj) => obj != null && !obj._Destroyed;
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal Component _Clone() => (Component)MemberwiseClone();

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject._InChildren<T>(includeInactive).ToArray();

        public void SendMessage(string methodName) => gameObject.SendMessage(methodName, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Coroutine
    {
        internal IEnumerator _Routine;
        internal float _ResumeAt;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _Started;
        internal readonly List<KeyValuePair<string, float>> _Invokes = new List<KeyValuePair<string, float>>();
        internal readonly List<Coroutine> _Coroutines = new List<Coroutine>();

        public void Invoke(string methodName, float time)
        {
            lock (_Invokes) _Invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
        }

        public bool IsInvoking(string methodName)
        {
            lock (_Invokes) return _Invokes.Any(i => i.Key == methodName);
        }

        /// <summary>
        /// Unity runs a new coroutine at once up to its first yield; here the first step waits for
        /// the next due pass, after Update and LateUpdate.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { _Routine = routine, _ResumeAt = Time.time };
            lock (_Coroutines) _Coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Runs the invokes and coroutine steps that are due, as the engine does once a frame.
        /// </summary>
        internal void _RunDue()
        {
            string[] due;
            lock (_Invokes)
            {
                due = _Invokes.Where(i => i.Value <= Time.time).Select(i => i.Key).ToArray();
                _Invokes.RemoveAll(i => i.Value <= Time.time);
            }
            foreach (var method in due)
                GameObject._Call(this, method, null);

            Coroutine[] running;
            lock (_Coroutines) running = _Coroutines.Where(c => c._ResumeAt <= Time.time).ToArray();
            foreach (var c in running)
            {
                if (!c._Routine.MoveNext())
                {
                    lock (_Coroutines) _Coroutines.Remove(c);
                    continue;
                }
                // Any yielded value other than WaitForSeconds, such as a nested coroutine, counts
                // as zero seconds, whereas Unity waits for a nested coroutine to finish.
                c._ResumeAt = Time.time + ((c._Routine.Current as WaitForSeconds)?._Seconds ?? 0f);
            }
        }
    }

    /// <summary>
    /// The engine's frame, which the player drives: Start before a behaviour's first Update, then
    /// Update and LateUpdate on every enabled behaviour of an active game object, then the invokes
    /// and coroutine steps that are due.
    /// </summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> _Objects = new List<GameObject>();
        static readonly Queue<Action> _NextFrame = new Queue<Action>();

        internal static void NextFrame(Action action)
        {
            lock (_NextFrame) _NextFrame.Enqueue(action);
        }

        static MonoBehaviour[] _Behaviours()
        {
            lock (_Objects)
                return _Objects.Where(o => o.activeInHierarchy).SelectMany(o => o._Components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToArray();
        }

        internal static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            Action[] actions;
            lock (_NextFrame)
            {
                actions = _NextFrame.ToArray();
                _NextFrame.Clear();
            }
            foreach (var action in actions) action();

            foreach (var b in _Behaviours())
            {
                if (!b._Started)
                {
                    b._Started = true;
                    GameObject._Call(b, "Start", null);
                }
                GameObject._Call(b, "Update", null);
            }
            foreach (var b in _Behaviours()) GameObject._Call(b, "LateUpdate", null);
            foreach (var b in _Behaviours()) b._RunDue();
        }

        internal static void Quit()
        {
            foreach (var b in _Behaviours()) GameObject._Call(b, "OnApplicationQuit", null);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float _Seconds;

        public WaitForSeconds(float seconds) => _Seconds = seconds;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _Components = new List<Component>();
        bool _Active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            _Add(new Transform());
            lock (Engine._Objects) Engine._Objects.Add(this);
        }

        /// <summary>
        /// Adds a component; a behaviour is sent Awake and OnEnable at once, as the engine does.
        /// </summary>
        internal T _Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            // The name is copied once; in Unity a component's name is its game object's, but here
            // renaming either later leaves the other unchanged.
            component.name = name;
            _Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                _Call(behaviour, "Awake", null);
                if (activeInHierarchy) _Call(behaviour, "OnEnable", null);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component, new() => _Add(new T());

        public Transform transform => (Transform)_Components[0];

        public GameObject gameObject => this;

        public bool activeSelf => _Active;

        public bool activeInHierarchy => _Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_Active == value) return;
            _Active = value;
            // Unlike Unity, only this object's behaviours, disabled ones included, hear OnEnable
            // or OnDisable; children whose activeInHierarchy changes are not told.
            SendMessage(value ? "OnEnable" : "OnDisable", SendMessageOptions.DontRequireReceiver);
        }

        public T GetComponent<T>() => _Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _Components.OfType<T>().ToArray();

        internal IEnumerable<T> _InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in _Components.OfType<T>()) yield return c;
            foreach (var child in transform._Children.ToArray())
                foreach (var c in child.gameObject._InChildren<T>(includeInactive)) yield return c;
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (var behaviour in _Components.OfType<MonoBehaviour>().ToArray())
                received |= _Call(behaviour, methodName, null);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        internal static bool _Call(MonoBehaviour target, string methodName, object[] arguments)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (arguments?.Length ?? 0));
                if (method == null) continue;
                try
                {
                    if (method.Invoke(target, arguments) is IEnumerator routine) target.StartCoroutine(routine);
                }
                catch (TargetInvocationException e)
                {
                    // As in the engine, an exception in a script is logged and the frame goes on.
                    Debug.LogError(e.InnerException);
                }
                return true;
            }
            return false;
        }
    }

    public class Transform : Component
    {
        Transform _Parent;
        internal readonly List<Transform> _Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles { get; set; }

        /// <summary>
        /// Only parent offsets are summed; the parent scale and rotation that Unity applies are
        /// ignored.
        /// </summary>
        public Vector3 position
        {
            get => (_Parent?.position ?? Vector3.zero) + localPosition;
            set => localPosition = value + (_Parent?.position ?? Vector3.zero) * -1f;
        }

        public Transform parent
        {
            get => _Parent;
            // Unity keeps the world position when the parent changes; here localPosition is kept,
            // so the world position moves with the new parent.
            set
            {
                _Parent?._Children.Remove(this);
                _Parent = value;
                _Parent?._Children.Add(this);
            }
        }

        /// <summary>
        /// Finds a child by name, or by a path of names separated by '/'.
        /// </summary>
        public Transform Find(string name)
        {
            Transform found = this;
            foreach (var part in name.Split('/'))
                if ((found = found?._Children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return found;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }
        public Rect pixelRect { get; set; }
    }

    public enum QueueMode { PlayNow }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Plays nothing and always returns true.
        /// </summary>
        public bool Play() => true;

        public void PlayQueued(string animation, QueueMode queue) { }
    }

    public class AudioSource : Behaviour
    {
        public void Play() { }
    }

    public class Texture : Object { }

    public enum TextureFormat { RGB24, PVRTC_RGB4, ETC_RGB4 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) { }

        /// <summary>
        /// Takes any image that has bytes; there is nothing to decode them for.
        /// </summary>
        public bool LoadImage(byte[] data) => data != null && data.Length > 0;
    }

    public class Sprite : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public Vector3(float x, float y) : this(x, y, 0) { }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black => new Color(0, 0, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Vector3 size { get; set; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch _Clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// The time at the start of the frame, which the engine sets.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Stored only: the frame does not scale time or deltaTime by it, as Unity does.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => (float)_Clock.Elapsed.TotalSeconds;
    }

    public enum KeyCode { Backspace, Tab, Return, KeypadEnter, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, T, Y, U, I, O }

    /// <summary>
    /// No keyboard, mouse or touch screen is attached: nothing is ever pressed.
    /// </summary>
    public static class Input
    {
        public static int touchCount => 0;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
    }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public bool isKey { get; internal set; }
        public char character { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public EventType type { get; internal set; }
    }

    public enum EventType { KeyDown, KeyUp }

    public enum RuntimePlatform { WindowsEditor, LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        static string _PersistentDataPath;

        /// <summary>
        /// A folder of this user's; the engine can point it elsewhere.
        /// </summary>
        public static string persistentDataPath
        {
            get => _PersistentDataPath ?? (_PersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RestaurantPOS"));
            internal set => _PersistentDataPath = value;
        }

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => false;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Logs the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public enum ScreenOrientation { Portrait, LandscapeRight }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 800;
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    /// <summary>
    /// Kept in "PlayerPrefs.txt" in the persistent data folder, a "key\ttype\tvalue" line each.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _Values;

        static string _File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> _Load()
        {
            if (_Values != null) return _Values;
            _Values = new Dictionary<string, object>();
            if (File.Exists(_File))
                foreach (var line in File.ReadAllLines(_File).Select(l => l.Split(new[] { '\t' }, 3)).Where(p => p.Length == 3))
                    _Values[line[0]] = line[1] == "i" ? int.Parse(line[2]) : line[1] == "f" ? float.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture) : (object)line[2];
            return _Values;
        }

        static void _Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(_File, _Values.Select(p => p.Key + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Unity writes on PlayerPrefs.Save or at quit; here every set rewrites the whole file at
        /// once.
        /// </summary>
        static void _Set(string key, object value)
        {
            lock (typeof(PlayerPrefs))
            {
                _Load()[key] = value;
                _Save();
            }
        }

        static T _Get<T>(string key, T defaultValue)
        {
            lock (typeof(PlayerPrefs))
                return _Load().TryGetValue(key, out var value) && value is T t ? t : defaultValue;
        }

        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return _Load().ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            lock (typeof(PlayerPrefs))
                if (_Load().Remove(key)) _Save();
        }

        public static int GetInt(string key) => _Get(key, 0);
        public static float GetFloat(string key) => _Get(key, 0f);
        public static string GetString(string key) => _Get(key, "");
        public static void SetInt(string key, int value) => _Set(key, value);
        public static void SetFloat(string key, float value) => _Set(key, value);
        public static void SetString(string key, string value) => _Set(key, value);
    }
}
