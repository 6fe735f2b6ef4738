// Stand-in for the Unity engine API that the menu scripts call; Unity is not on these machines and is
// not rebuilt. It keeps a flat scene of GameObjects, calls the script messages by name, runs frames for
// the host (EngineHost) and keeps PlayerPrefs in a small file. Nothing is drawn.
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
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o && this == o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Destroy takes effect at once in this stub, marking the object, its children and their
        /// components destroyed and dropping it from the roots. Unity defers destruction to the end
        /// of the frame, so here DestroyImmediate is the same call.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.Tree()) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
                go.transform.parent = null;
                EngineHost.roots.Remove(go);
            }
            else if (obj != null) { obj.destroyed = true; }
        }

        public static void DestroyImmediate(Object obj) { Destroy(obj); }

        // Scenes are not unloaded by this stand-in, so every object already outlives a load.
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Component
        {
            return EngineHost.Live().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = Copy(original, parent);
            if (copy.activeInHierarchy) { copy.Enable(); }
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name, false) { activeSelf = original.activeSelf, tag = original.tag };
            copy.transform.localScale = original.transform.localScale;
            copy.transform.localPosition = original.transform.localPosition;
            foreach (Component c in original.components.Skip(1))
            {
                copy.Attach(c.CloneFor(copy));
            }
            copy.transform.parent = parent;
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

        internal virtual Component CloneFor(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            if (c is MonoBehaviour mb) { mb.awoken = mb.started = false; }
            return c;
        }

        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) { EngineHost.coroutines.Add(Tuple.Create(this, routine)); }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Vector3 localPosition = Vector3.zero;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
                if (value == null) { if (!gameObject.destroyed && !EngineHost.roots.Contains(gameObject)) EngineHost.roots.Add(gameObject); }
                else { EngineHost.roots.Remove(gameObject); }
            }
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;
        public string tag = "Untagged";
        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            if (inScene) { EngineHost.roots.Add(this); }
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() where T : Component { return components.OfType<T>().ToArray(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            if (activeInHierarchy) { Wake(c); }
            return c;
        }

        internal void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public void SetActive(bool value)
        {
            if (activeSelf == value) { return; }
            bool was = activeInHierarchy;
            List<GameObject> shown = Tree().Where(g => g.activeInHierarchy).ToList();
            activeSelf = value;
            if (was == activeInHierarchy) { return; }
            if (value) { Enable(); }
            else { foreach (MonoBehaviour mb in shown.SelectMany(g => g.components).OfType<MonoBehaviour>()) mb.Send("OnDisable"); }
        }

        // Awake (first time) then OnEnable for every script that has just become active in the hierarchy.
        internal void Enable()
        {
            foreach (GameObject g in Tree().Where(g => g.activeInHierarchy).ToList())
            {
                foreach (Component c in g.components.ToList()) { Wake(c); }
            }
        }

        private static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) { return; }
            if (!mb.awoken) { mb.awoken = true; mb.Send("Awake"); }
            if (!mb.destroyed) { mb.Send("OnEnable"); }
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject g in child.gameObject.Tree()) yield return g;
            }
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return EngineHost.Live().FirstOrDefault(g => g.tag == tag);
        }
    }

    /// <summary>The host's side of the engine: plays frames and unloads the scene.</summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Tuple<MonoBehaviour, IEnumerator>> coroutines = new List<Tuple<MonoBehaviour, IEnumerator>>();

        public static IEnumerable<GameObject> Live()
        {
            return roots.ToList().SelectMany(r => r.Tree()).Where(g => g.activeInHierarchy);
        }

        /// <summary>One frame: Start before a script's first Update, Update on every active script, then
        /// coroutines resume after their yield.</summary>
        public static void RunFrame()
        {
            List<MonoBehaviour> scripts = Live().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour mb in scripts.Where(m => !m.started && m.gameObject.activeInHierarchy)) { mb.started = true; mb.Send("Start"); }
            foreach (MonoBehaviour mb in scripts.Where(m => !m.destroyed && m.gameObject.activeInHierarchy)) { mb.Send("Update"); }
            foreach (var co in coroutines.ToList())
            {
                if (co.Item1.destroyed || (co.Item2.Current as AsyncOperation)?.isDone == false) { continue; }
                if (!co.Item2.MoveNext()) { coroutines.Remove(co); }
            }
        }

        /// <summary>Destroys every object, so the next scene starts fresh.</summary>
        public static void Unload()
        {
            roots.ToList().ForEach(Object.Destroy);
            coroutines.Clear();
            Time.timeScale = 1f;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    }

    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, int> values;

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FileName)
                        ? File.ReadAllLines(FileName).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                        : new Dictionary<string, int>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        /// <summary>
        /// Every SetInt rewrites the whole table to PlayerPrefs.txt in the working directory at
        /// once, unlike Unity, which saves on PlayerPrefs.Save or on quit. This stub stores only
        /// ints.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            File.WriteAllLines(FileName, Values.Select(p => p.Key + "\t" + p.Value));
        }

        public static void DeleteAll()
        {
            values = new Dictionary<string, int>();
            File.Delete(FileName);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public static class Application
    {
        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public class Camera : Component
    {
        public static Camera main
        {
            get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); }
        }
    }

    public class Canvas : Component
    {
        public Camera worldCamera;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        /// <summary>
        /// Both play methods only log the clip name and make no sound, unlike Unity, which plays
        /// the clip.
        /// </summary>
        public void PlayDelayed(float delay) { Debug.Log("AudioSource: plays " + clip.name + " after " + delay + "s"); }
        public void PlayOneShot(AudioClip oneShot) { Debug.Log("AudioSource: plays " + oneShot.name + " once"); }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override Component CloneFor(GameObject owner)
        {
            Button b = (Button)base.CloneFor(owner);
            b.onClick = new ButtonClickedEvent();
            return b;
        }

        public class ButtonClickedEvent
        {
            private Action listeners;
            public void AddListener(Action call) { listeners += call; }
            public void Invoke() { listeners?.Invoke(); }
        }
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public float fillAmount;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Scenes are not written: the load is only logged and is done at once.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Debug.Log("SceneManager: loads scene " + sceneName);
            return new AsyncOperation { isDone = true };
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex.ToString());
        }
    }
}
