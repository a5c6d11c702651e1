// Stand-in for the Unity engine's player loop and static services: EngineLoop (the frame: Awake,
// Start, physics, Update, coroutines and Invoke, OnAnimatorIK, LateUpdate, destroys), Time, Input,
// Application, Screen, Cursor, Debug, Resources and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class Invocation { public string method; public float next, rate; }

        static bool s_InFrame;
        internal static int loading;
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        static bool Immediate => s_InFrame && loading == 0;

        /// <summary>Forgets every object and restarts the clock, for a new scene in the same process.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.All)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            GameObject.All.Clear();
            s_Destroys.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            Application.hasQuit = false;
            Physics.Reset();
        }

        public static int Run(float deltaTime, int maxFrames)
        {
            int frames = 0;
            while (frames < maxFrames && !Application.hasQuit)
            {
                Frame(deltaTime);
                frames++;
            }
            return frames;
        }

        public static void Frame(float deltaTime)
        {
            s_InFrame = true;
            try
            {
                Time.deltaTime = deltaTime;
                Input.BeginFrame();
                foreach (var go in GameObject.All.ToList()) AwakeTree(go);
                bool startedAny = true;
                while (startedAny)
                {
                    startedAny = false;
                    foreach (var b in Behaviours().Where(b => b.awoken && !b.started))
                    {
                        if (!b.isActiveAndEnabled) continue;
                        b.started = true;
                        startedAny = true;
                        Send(b, "Start");
                    }
                }
                Physics.Step();
                Broadcast("Update");
                foreach (var b in Behaviours())
                {
                    foreach (var co in b.coroutines.ToList())
                        if (b.gameObject.activeInHierarchy && b.coroutines.Contains(co) && Time.frameCount >= co.resumeFrame && Time.time >= co.resumeAt)
                            Step(co);
                    foreach (var inv in b.invocations.ToList())
                    {
                        if (!b.gameObject.activeInHierarchy || b.destroyed || Time.time < inv.next) continue;
                        if (inv.rate > 0f) inv.next += inv.rate; else b.invocations.Remove(inv);
                        Send(b, inv.method);
                    }
                }
                foreach (var animator in GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Animator>()).ToList())
                    if (animator.isActiveAndEnabled)
                        foreach (var b in animator.gameObject.components.OfType<MonoBehaviour>().ToList())
                            if (b.started && b.isActiveAndEnabled) Send(b, "OnAnimatorIK", 0);
                Broadcast("LateUpdate");
                foreach (var due in s_Destroys.Where(d => d.Value <= Time.time).ToList())
                {
                    s_Destroys.Remove(due);
                    if (due.Key) DestroyNow(due.Key);
                }
            }
            finally
            {
                s_InFrame = false;
            }
            Time.time += deltaTime;
            Time.frameCount++;
        }

        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();

        /// <summary>The project's script execution order: lower runs first, 0 by default.</summary>
        public static void SetExecutionOrder(Type type, int order) => s_Order[type] = order;

        static List<MonoBehaviour> Behaviours() =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .OrderBy(b => s_Order.TryGetValue(b.GetType(), out int order) ? order : 0).ToList();

        static void Broadcast(string message)
        {
            foreach (var b in Behaviours())
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Send(b, message);
        }

        internal static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator it = co.stack.Peek();
                bool moved;
                try { moved = it.MoveNext(); }
                catch (Exception e) { Report(e); break; }
                if (!moved) { co.stack.Pop(); continue; }
                if (it.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.resumeFrame = Time.frameCount + 1;
                // Only WaitForSeconds gets its own delay here; any other yielded value, such as
                // WaitForEndOfFrame or WaitForFixedUpdate, just waits one frame, while Unity
                // resumes those at the end of the frame or after a physics step.
                co.resumeAt = it.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return;
            }
            co.owner.coroutines.Remove(co);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (s_Methods.TryGetValue(key, out var found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1);
            return s_Methods[key] = m;
        }

        internal static void Send(Component c, string message, object arg = null)
        {
            var m = FindMethod(c.GetType(), message);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        static void Report(Exception e) => Console.WriteLine("[exception] " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);

        internal static void ComponentAdded(Component c)
        {
            if (Immediate && c.gameObject.activeInHierarchy) Awaken(c);
        }

        internal static void AwakeTree(GameObject go, bool force = false)
        {
            if (!force && !Immediate) return;
            foreach (var c in go.GetComponentsInChildren<Component>())
                if (!c.awoken) Awaken(c);
        }

        internal static void AwakeCreatedSince(int count)
        {
            foreach (var go in GameObject.All.Skip(count).ToList()) AwakeTree(go);
        }

        static void Awaken(Component c)
        {
            c.awoken = true;
            if (c is MonoBehaviour) Send(c, "Awake");
        }

        internal static void ScheduleDestroy(Object obj, float when) => s_Destroys.Add(new KeyValuePair<Object, float>(obj, when));

        /// <summary>
        /// A Transform passed here is only flagged destroyed and stays on its GameObject, whereas
        /// Unity refuses to destroy a Transform and logs an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                GameObject.All.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void SendToAll(string message)
        {
            foreach (var b in Behaviours()) Send(b, message);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The members are numbered from 0 upwards in this order, so their int values differ from
    /// Unity's KeyCode, where Return is 13, Escape 27, Space 32 and A to Z run from 97.
    /// </summary>
    public enum KeyCode { None, Space, Return, Escape, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        static HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        /// <summary>The host's key press: GetKeyDown reports it during the next frame.</summary>
        public static void Press(KeyCode key) => s_Pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        internal static void BeginFrame()
        {
            s_Down = s_Pressed;
            s_Pressed = new HashSet<KeyCode>();
        }
    }

    public static class Application
    {
        static bool s_Quitting, s_Cancelled;
        internal static bool hasQuit;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool HasQuit => hasQuit;

        public static void Quit()
        {
            if (s_Quitting || hasQuit) return;
            s_Quitting = true;
            s_Cancelled = false;
            try { EngineLoop.SendToAll("OnApplicationQuit"); }
            finally { s_Quitting = false; }
            hasQuit = !s_Cancelled;
        }

        public static void CancelQuit() => s_Cancelled = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1024 by 768 until SetResolution is called, unlike Unity, which reports the
        /// actual window size.
        /// </summary>
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        /// <summary>
        /// Takes effect at once and ignores fullscreen, whereas Unity applies a resolution change
        /// only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[error] " + message);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>
        /// Looks only at components on the objects in GameObject.All, so
        /// FindObjectsOfTypeAll&lt;GameObject&gt;() or an asset type gives an empty array, unlike
        /// Unity, which also returns GameObjects, assets and hidden objects.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() => GameObject.All.SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>
        /// Loads only TextAssets and gives null for any other T, whereas Unity also loads textures,
        /// prefabs and other assets from Resources.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), "Resources");
            string dir = Path.GetDirectoryName(Path.Combine(folder, path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; }
        public Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static Scene s_Active = new Scene("Main");
        internal static Scene loadingScene = s_Active;

        /// <summary>The host's part: the code that builds a scene's objects when it is loaded.</summary>
        public static void Register(string sceneName, Action build) => s_Builders[sceneName] = build;

        public static Scene GetActiveScene() => s_Active;

        /// <summary>
        /// Builds the scene's objects during this call and leaves existing objects alone even in
        /// Single mode, whereas Unity loads the scene in the next frame and, in Single mode, first
        /// unloads the objects of the scenes already loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_Builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            var scene = new Scene(sceneName);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            int count = GameObject.All.Count;
            Scene previous = loadingScene;
            loadingScene = scene;
            EngineLoop.loading++;
            try { build(); }
            finally
            {
                EngineLoop.loading--;
                loadingScene = previous;
            }
            EngineLoop.AwakeCreatedSince(count);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.scene = scene;
    }
}
