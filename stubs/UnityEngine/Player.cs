// Stand-in of the Unity engine: the player loop (lifecycle calls, coroutines, the main-thread queue, Instantiate and Destroy).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly List<Object> toDestroy = new List<Object>();
        internal static bool makingAsset;
        static bool loading;
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        internal static float time;
        internal static int frame;
        static volatile bool quit;

        // The main thread's SynchronizationContext: what UniRx's ObserveOnMainThread hands on to.
        public static readonly SynchronizationContext Context = new MainThreadContext();
        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Player.Post(() => d(state)); }
        }

        public static void Post(Action action) { queue.Enqueue(action); }

        // Objects made inside this call are prefabs: kept out of the scene, never awoken.
        public static GameObject Asset(Func<GameObject> make)
        {
            makingAsset = true;
            try { return make(); }
            finally { makingAsset = false; }
        }

        // A scene is built inside this call; its behaviours are awoken once it is all in place, as a loaded scene is.
        public static void Load(Action build)
        {
            loading = true;
            try { build(); }
            finally { loading = false; }
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var b in list) Awake(b);
        }

        internal static IEnumerable<MonoBehaviour> Behaviours(GameObject root)
        {
            foreach (var c in root.components.ToList())
                if (c is MonoBehaviour b) yield return b;
            foreach (var child in root.transform.children.ToList())
                foreach (var b in Behaviours(child.gameObject)) yield return b;
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken || b.gameObject.asset || !b.gameObject.activeInHierarchy) return;
            if (loading) { if (!pendingAwake.Contains(b)) pendingAwake.Add(b); return; }
            b.awoken = true;
            // Only Awake is called here; Unity also calls OnEnable right after Awake on an active
            // behaviour.
            Call(b, "Awake");
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Call(MonoBehaviour b, string name, params object[] args)
        {
            var m = FindMethod(b.GetType(), name);
            if (m != null && m.GetParameters().Length == args.Length) Call(b, m, args);
        }

        internal static void Call(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static List<MonoBehaviour> Live()
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(b => !b.destroyed && b.enabled && b.awoken).ToList();
        }

        // One frame: the queued main-thread actions, Start, Update, coroutines, then the destroys of the frame.
        public static void Frame(float deltaTime)
        {
            // Only Start and Update are called on behaviours in this loop; Unity's player loop
            // also runs FixedUpdate and LateUpdate, which are never called here.
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            Input.NextFrame();
            while (queue.TryDequeue(out var action)) Run(action);
            foreach (var b in Live())
            {
                if (b.destroyed) continue;
                if (!b.started) { b.started = true; Call(b, "Start"); }
                Call(b, "Update");
            }
            foreach (var b in Live())
                foreach (var c in b.coroutines.ToList())
                    if (c.Ready()) c.Step();
            foreach (var b in Live()) b.coroutines.RemoveAll(c => c.done);
            DestroyPending();
        }

        public static void Focus(bool focus)
        {
            foreach (var b in Live()) Call(b, "OnApplicationFocus", focus);
        }

        internal static void MarkDestroy(Object obj)
        {
            if (!toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        static void DestroyPending()
        {
            var list = toDestroy.ToList();
            toDestroy.Clear();
            foreach (var obj in list)
            {
                if (obj is GameObject g) DestroyNow(g);
                else if (obj is Component c && !c.destroyed) DestroyComponent(c);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.awoken) Call(b, "OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        static void DestroyNow(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var child in g.transform.children.ToList()) DestroyNow(child.gameObject);
            foreach (var c in g.components.ToList())
                if (c is MonoBehaviour) DestroyComponent(c);
            g.destroyed = true;
            g.transform.destroyed = true;
            g.transform.SetParent(null, false);
            objects.Remove(g);
        }

        // Ends the scene: every object destroyed, the queue and the clock cleared.
        public static void Reset()
        {
            foreach (var g in objects.Where(g => g.transform.parent is null).ToList()) DestroyNow(g);
            objects.Clear();
            toDestroy.Clear();
            while (queue.TryDequeue(out _)) { }
            time = 0;
            Input.Clear();
        }

        internal static string PathOf(GameObject g)
        {
            return g.transform.parent is null ? "/" + g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;
        }

        // Instantiate: a fresh copy of the hierarchy; references inside it point into the copy; Awake at once.
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, false);
            foreach (var b in Behaviours(copy)) Awake(b);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components.Skip(1))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in original.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Player).Assembly;
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.IsInitOnly) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.Clone(o => (Object)Remap(o, map));
                case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                    var copy = (Array)a.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                    return copy;
                // Other values, such as lists and instances of serializable classes, are handed
                // over as the same reference, so original and copy share them; Unity's Instantiate
                // copies serialized lists and classes and remaps object references inside them.
                default: return value;
            }
        }

        // The player as it runs on the tablet: frames on the real clock, the console's lines from the input.
        public static void Run(TextReader input)
        {
            quit = false;
            var reader = new Thread(() =>
            {
                string read;
                while (!quit && (read = input.ReadLine()) != null)
                {
                    string line = read;
                    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    if (words[0] == "wait" && words.Length > 1) Thread.Sleep((int)(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) * 1000));
                    else if (words[0] == "quit") break;
                    else Post(() => TabletConsole.Execute(line));
                }
                Post(() => quit = true);
            }) { IsBackground = true };
            reader.Start();
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!quit)
            {
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
                Thread.Sleep(15);
            }
            Reset();
        }
    }
}
