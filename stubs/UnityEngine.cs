// Stand-in for the Unity engine (UnityEngine): the objects, components, player loop, maths and
// services that the scripts of src/ use. Nothing is rendered, simulated or heard. A host drives it
// a frame at a time with PlayerLoop.Step and builds each scene's objects on SceneManager.sceneLoaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // Unity's null test: false for null and for a destroyed object.
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>
        /// Destroys at once, where Unity waits until the end of the current frame; here the object
        /// leaves its parent and the object list immediately.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            o.destroyed = true;
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour b && b.awoken) b.Call("OnDestroy");
                return;
            }
            var g = (GameObject)o;
            foreach (var child in g.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var component in g.components.ToList()) Destroy(component);
            g.transform.parent?.children.Remove(g.transform);
            GameObject.all.Remove(g);
        }

        /// <summary>
        /// Takes only a GameObject here, so a component fails the cast, whereas Unity keeps the
        /// component's whole object.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;

        // The components of that type on active objects, in an array of that type.
        public static Object[] FindObjectsOfType(Type type)
        {
            // Only components are searched, so asking for GameObject finds nothing here, unlike
            // Unity; results come in creation order, which Unity does not promise.
            var found = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
            var array = Array.CreateInstance(type, found.Length);
            Array.Copy(found, array, found.Length);
            return (Object[])array;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        /// <summary>
        /// Any string is taken as a tag, whereas Unity throws for a tag not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only a flag here: no OnEnable or OnDisable is sent, as Unity would.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Awake waits for the next PlayerLoop.Step here, whereas Unity calls it inside
        /// AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c);

        /// <summary>
        /// No receiver is silently nothing here; Unity's default logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToList()) b.Call(methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent ? parent.rotation * localPosition + parent.position : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        // As in Unity, the child keeps its place in the world.
        public void SetParent(Transform newParent)
        {
            var (p, r) = (position, rotation);
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            (position, rotation) = (p, r);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 point) => rotation = Quaternion.LookRotation(point - position);
        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public static void print(object message) => Debug.Log(message);

        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Start(this, routine);

        // Counts the cancels of each method, so a cancel drops only the invokes already pending.
        readonly Dictionary<string, int> cancels = new Dictionary<string, int>();

        public void Invoke(string methodName, float time) => StartCoroutine(Later(methodName, time, cancels.GetValueOrDefault(methodName)));
        public void CancelInvoke(string methodName) => cancels[methodName] = cancels.GetValueOrDefault(methodName) + 1;

        IEnumerator Later(string methodName, float time, int cancelsBefore)
        {
            yield return new WaitForSeconds(time);
            if (cancels.GetValueOrDefault(methodName) == cancelsBefore) Call(methodName);
        }

        // Unity's messages reach private methods too, found by name.
        internal object Call(string methodName, params object[] args) =>
            GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    /// <summary>
    /// The host's side: Unity's player loop, stepped a frame at a time. Scripts and the task
    /// continuations they start run inline on the calling thread, as on Unity's main thread.
    /// </summary>
    public static class PlayerLoop
    {
        class MainThread : TaskScheduler
        {
            protected override void QueueTask(Task task) => TryExecuteTask(task);
            protected override bool TryExecuteTaskInline(Task task, bool queued) => TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => Enumerable.Empty<Task>();
        }

        static readonly TaskScheduler mainThread = new MainThread();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        static readonly Dictionary<IEnumerator, (float time, int frame)> resumeAt = new Dictionary<IEnumerator, (float, int)>();
        static int frame;

        public static void Run(Action action) =>
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, mainThread).GetAwaiter().GetResult();

        public static void Step(float seconds) => Run(() =>
        {
            frame++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Each(b => { if (!b.awoken) { b.awoken = true; b.Call("Awake"); } });
            Each(b =>
            {
                if (b.started) return;
                b.started = true;
                if (b.Call("Start") is IEnumerator routine) b.StartCoroutine(routine);
            });
            // One FixedUpdate per frame whatever its length, whereas Unity runs it on its own
            // fixed step, zero or more times a frame.
            Each(b => b.Call("FixedUpdate"));
            Each(b => b.Call("Update"));
            // Routines of an owner on a hidden object still resume here; Unity stops a script's
            // coroutines when its object is deactivated.
            foreach (var (owner, routine) in routines.ToList())
                if (owner && frame > resumeAt[routine].frame && Time.time >= resumeAt[routine].time) Resume(owner, routine);
            routines.RemoveAll(r => !r.owner);
            SceneManager.LoadPending();
        });

        // Ends every object and routine and starts time again, for a host that begins anew.
        public static void Reset()
        {
            foreach (var g in GameObject.all.ToList()) Object.Destroy(g);
            routines.Clear();
            resumeAt.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            AudioListener.volume = 1;
            Application.hasQuit = false;
        }

        internal static void Start(MonoBehaviour owner, IEnumerator routine)
        {
            routines.Add((owner, routine));
            Resume(owner, routine);
        }

        static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                resumeAt[routine] = (Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0), frame);
            else
                routines.Remove((owner, routine));
        }

        static void Each(Action<MonoBehaviour> message)
        {
            var live = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in live)
                if (b && b.gameObject.activeInHierarchy) message(b);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only for this process; Unity's PlayerPrefs are saved and survive
        /// restarts.
        /// </summary>
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void DeleteAll() => ints.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static bool hasQuit { get; internal set; }
        public static void OpenURL(string url) => Debug.Log("Opening " + url);
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);

        public static void Quit()
        {
            hasQuit = true;
            Debug.Log("Application quit");
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            var half = angle * MathF.PI / 360;
            var n = axis * (MathF.Sin(half) / axis.magnitude);
            return new Quaternion(n.x, n.y, n.z, MathF.Cos(half));
        }

        // Unity's order: z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));

        public static Quaternion LookRotation(Vector3 forward) =>
            Euler(-MathF.Asin(forward.y / forward.magnitude) * 180 / MathF.PI, MathF.Atan2(forward.x, forward.z) * 180 / MathF.PI, 0);
    }

    public struct Color { }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Floor(float f) => MathF.Floor(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
    }

    public class AudioClip : Object { }

    public class Sprite : Object { }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    // Says which clip plays while the listener is not muted.
    public class AudioSource : Component
    {
        public AudioClip clip;
        /// <summary>
        /// Stays true until Stop, since no clip here has a length; in Unity it turns false when the
        /// clip ends.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => PlayOneShot(clip);
        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip sound)
        {
            isPlaying = true;
            if (AudioListener.volume > 0) Debug.Log("Sound: " + sound?.name);
        }
    }

    public class Animator : Component
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0;
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public class Collider : Component { }

    public enum ScreenOrientation { Portrait, LandscapeLeft }

    public static class Screen
    {
        public static ScreenOrientation orientation;
    }

    // The mouse: no button held and no axis moved, unless the host says so.
    public static class Input
    {
        public static readonly HashSet<int> buttonsHeld = new HashSet<int>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static bool GetMouseButton(int button) => buttonsHeld.Contains(button);
        /// <summary>
        /// An unknown axis reads 0 here, whereas Unity throws for an axis not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    public class HideInInspector : Attribute { }
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name;
    }

    // A scene is loaded at the end of the frame that asked for it, as in Unity.
    public static class SceneManager
    {
        static string pending;
        static Scene active;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static void LoadScene(string sceneName) => pending = sceneName;
        public static Scene GetActiveScene() => active;

        internal static void LoadPending()
        {
            if (pending == null) return;
            foreach (var g in GameObject.all.Where(g => !g.kept && !g.transform.parent).ToList()) Object.Destroy(g);
            active = new Scene { name = pending };
            pending = null;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public bool interactable = true;
    }

    // Clamps its value to [minValue, maxValue] as Unity's does.
    public class Slider : Component
    {
        float current;
        public float minValue, maxValue = 1;
        public float value { get => current; set => current = Math.Clamp(value, minValue, maxValue); }
    }
}
