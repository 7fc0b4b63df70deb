// Stand-in of the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static GameObject Instantiate(GameObject original) { return Player.Clone(original, null); }
        public static GameObject Instantiate(GameObject original, Transform parent) { return Player.Clone(original, parent); }
        public static void Destroy(Object obj) { if (!(obj is null)) Player.MarkDestroy(obj); }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool asset;
        [NonSerialized] bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            asset = Player.makingAsset;
            // Each new object gets a RectTransform as its first component in this stub, whereas
            // Unity's GameObject constructor adds a plain Transform.
            Attach(new RectTransform());
            if (!asset) Player.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get { return m_active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            if (asset) return;
            // Only Awake runs on activation and coroutines stop on deactivation; unlike Unity,
            // OnEnable and OnDisable are never called.
            foreach (var b in Player.Behaviours(this))
            {
                if (value) Player.Awake(b);
                else b.StopAllCoroutines();
            }
        }

        internal Component Attach(Component c)
        {
            c.m_gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour b) Player.Awake(b);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public static GameObject Find(string name)
        {
            return Player.objects.FirstOrDefault(g => g.activeInHierarchy && (g.name == name || Player.PathOf(g).EndsWith("/" + name)));
        }

        public void SendMessage(string methodName, object value)
        {
            bool found = false;
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
            {
                var m = Player.FindMethod(b.GetType(), methodName);
                if (m == null) continue;
                found = true;
                var ps = m.GetParameters();
                object arg = value;
                if (ps.Length == 1 && value is string s && ps[0].ParameterType != typeof(string))
                    arg = Convert.ChangeType(s, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                Player.Call(b, m, ps.Length == 0 ? null : new[] { arg });
            }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        // What the console's `screen` shows for this component, if anything.
        public virtual string ScreenText { get { return null; } }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Here this is a plain field, so setting it runs no OnEnable or OnDisable as Unity's
        /// enabled property does, though Frame skips disabled behaviours.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Player.FindMethod(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(routine, methodName);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.Where(c => c.methodName == methodName)) c.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done = () => true;
        public bool isDone { get { return done(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float until;
        int frame;

        internal Coroutine(IEnumerator routine, string methodName)
        {
            stack.Push(routine);
            this.methodName = methodName;
        }

        internal bool Ready()
        {
            if (done || frame == Player.frame) return false;
            switch (waiting)
            {
                case WaitForSeconds _: return Time.time >= until;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        internal void Step()
        {
            frame = Player.frame;
            while (!done)
            {
                bool moved;
                try { moved = stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                waiting = stack.Peek().Current;
                if (waiting is IEnumerator nested) { stack.Push(nested); continue; }
                if (waiting is WaitForSeconds ws) until = Time.time + ws.seconds;
                return;
            }
        }
    }
}
