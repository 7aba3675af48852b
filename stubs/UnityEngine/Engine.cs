// Stand-in for the Unity engine (UnityEngine): its objects, components and frame loop, as far as
// the scripts in src/ use them. A host program (example/, the tests) runs the frames through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; } = "";

        /// <summary>
        /// Destroys at once and takes only a GameObject, since anything else fails at the cast;
        /// Unity also accepts components and delays destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            foreach (Transform t in go.transform.Tree().ToList())
            {
                t.gameObject.destroyed = true;
                GameObject.all.Remove(t.gameObject);
            }
            go.transform.SetParent(null);
        }

        /// <summary>
        /// Position and rotation are ignored here; Unity places the clone with them.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = ((GameObject)original).Copy();
            clone.name += "(Clone)";
            return clone;
        }

        public static T[] FindObjectsOfType<T>()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool destroyed;
        /// <summary>
        /// Any string is taken as a tag here; Unity throws when a tag that is not defined in the
        /// project is set.
        /// </summary>
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable is called on the new component, unlike Unity.
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        // Depth-first, the object itself first: the scripts index this array.
        public T[] GetComponentsInChildren<T>()
        {
            // Inactive children are included here, while Unity's GetComponentsInChildren without
            // includeInactive skips them.
            return transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        }

        public void SendMessage(string methodName, object value = null)
        {
            object[] args = value == null ? new object[0] : new[] { value };
            bool received = false;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
                if (method != null)
                {
                    received = true;
                    Host.Call(behaviour, method, args);
                }
            }
            if (!received) Console.Error.WriteLine("SendMessage " + methodName + " has no receiver!");
        }

        // Copies the hierarchy and its components' fields as Unity's serializer does: arrays are copied.
        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                Component target = (Component)Activator.CreateInstance(component.GetType());
                target.gameObject = copy;
                copy.components.Add(target);
                // Private fields are copied too, and references into the copied hierarchy still
                // point at the originals; Unity copies only public or SerializeField fields and
                // remaps such references to the clones.
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsNotSerialized))
                    {
                        object value = field.GetValue(component);
                        field.SetValue(target, value is Array array ? array.Clone() : value);
                    }
            }
            foreach (Transform child in transform.children)
                child.gameObject.Copy().transform.SetParent(copy.transform);
            return copy;
        }

        // Only objects active in the hierarchy; "A/B" is a B whose parent is an A.
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            return all.FirstOrDefault(g => g.activeInHierarchy && g.name == path[path.Length - 1] && HasParents(g.transform, path, path.Length - 2));
        }

        static bool HasParents(Transform t, string[] path, int i)
        {
            return i < 0 || (t.parent != null && t.parent.name == path[i] && HasParents(t.parent, path, i - 1));
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return all.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        internal IEnumerable<Transform> Tree()
        {
            return new[] { this }.Concat(children.ToList().SelectMany(c => c.Tree()));
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }

        public static void print(object message) { Console.WriteLine(message); }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float since;
        internal int frame;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // The engine's side: what it does each frame, for the program that hosts the scripts.
    public static class Host
    {
        static List<Coroutine> coroutines = new List<Coroutine>();
        static int frameCount;

        // Start once on enabled behaviours of active objects, then Update, then coroutines whose wait is over.
        public static void Frame()
        {
            frameCount++;
            List<MonoBehaviour> live = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (MonoBehaviour behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                if (Call(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
            }
            foreach (MonoBehaviour behaviour in live.Where(b => !b.gameObject.destroyed)) Call(behaviour, "Update");
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                // Only destruction stops a coroutine here; in Unity, deactivating its GameObject
                // stops it as well.
                if (coroutine.owner.gameObject.destroyed) Stop(coroutine);
                else if (Ready(coroutine)) Step(coroutine);
            }
            Input.key = null;
        }

        // Unloads the scene: every object and coroutine, and the loaded bundles.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToList()) Object.Destroy(go);
            coroutines.Clear();
            AssetBundle.loaded.Clear();
        }

        static object Call(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return method == null ? null : Call(behaviour, method, new object[0]);
        }

        // An exception is printed and ends only that call, as in Unity.
        internal static object Call(MonoBehaviour behaviour, MethodInfo method, object[] args)
        {
            try { return method.Invoke(behaviour, args); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); return null; }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // Starts even when the owner's object is inactive, which Unity refuses.
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            bool more;
            try { more = coroutine.routine.MoveNext(); }
            catch (Exception e) { Console.Error.WriteLine(e); more = false; }
            if (!more)
            {
                Stop(coroutine);
                return;
            }
            coroutine.wait = coroutine.routine.Current;
            coroutine.since = Time.time;
            coroutine.frame = frameCount;
        }

        static void Stop(Coroutine coroutine)
        {
            coroutine.done = true;
            coroutines.Remove(coroutine);
        }

        static bool Ready(Coroutine coroutine)
        {
            switch (coroutine.wait)
            {
                case WaitForSeconds wait: return Time.time >= coroutine.since + wait.seconds;
                case WWW wait: return wait.isDone;
                case Coroutine wait: return wait.done;
                case AsyncOperation wait: return wait.isDone;
                default: return coroutine.frame < frameCount;
            }
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Read live, so it changes within a frame; Unity's Time.time holds one value for the whole
        /// frame.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static KeyCode? key;
        public static bool GetKeyUp(KeyCode key) { return Input.key == key; }

        // For the host: the key is pressed and let go during the next frame.
        public static void Press(KeyCode key) { Input.key = key; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum ScreenOrientation { Portrait = 1 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// These two are settable here but read-only in Unity.
        /// </summary>
        public static string persistentDataPath { get; set; }
        public static NetworkReachability internetReachability { get; set; }
        public static event Action quitting;

        // No browser here: the address is printed.
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        /// <summary>
        /// Only raises quitting; unlike a Unity player, the process does not exit.
        /// </summary>
        public static void Quit() { quitting?.Invoke(); }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            if (AssetBundle.loaded.Any(b => b.scene == name)) Console.WriteLine("Loaded level " + name);
            else Console.Error.WriteLine("Level '" + name + "' couldn't be loaded: no loaded AssetBundle holds it");
            return new AsyncOperation();
        }
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Done at once here; in Unity, isDone turns true only when the loading finishes, often
        /// frames later.
        /// </summary>
        public bool isDone => true;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}
