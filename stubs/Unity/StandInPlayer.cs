// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Does the player loop's part: holds the scene, sends Awake/OnEnable/Start/Update/OnDisable
    /// (found by reflection, public or private), steps coroutines and performs deferred Destroy.
    /// </summary>
    public static class StandInPlayer
    {
        sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public int frame;
            public bool stopped;
            public readonly Coroutine handle = new Coroutine();
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Exceptions thrown by messages and coroutines; like Unity, they are logged (stderr) and the loop goes on.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Every live GameObject, in creation order.</summary>
        public static IEnumerable<GameObject> AllGameObjects() => objects.Where(g => !g.destroyed).ToArray();

        internal static void Register(GameObject g) => objects.Add(g);
        internal static void Register(Component c) => components.Add(c);

        /// <summary>One frame: Start for behaviours not started yet, Update, coroutines, deferred Destroy, then per-frame input is cleared.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.frameCount++;
            for (int i = 0; i < components.Count; i++)
            {
                if (!(components[i] is MonoBehaviour mb) || mb.started || !Live(mb)) continue;
                if (!mb.awoken || !mb.enableSent) Wake(mb);
                if (mb.started || !Live(mb)) continue;
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
            }
            // Only Update is sent each frame after Start; unlike Unity's player loop, there is no
            // FixedUpdate or LateUpdate, so a behaviour that relies on them gets no calls here.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.started && Live(mb)) Send(mb, "Update");
            foreach (var r in routines.ToArray())
            {
                if (r.stopped || r.frame == Time.frameCount) continue;
                if (!Live(r.owner)) { Finish(r); continue; }
                // Only AsyncOperation and Coroutine yields are waited on; any other yielded value,
                // including Unity's WaitForSeconds or WaitUntil, resumes on the next frame here,
                // while Unity holds those for their time or condition.
                if (r.wait is AsyncOperation op && !op.isDone) continue;
                if (r.wait is Coroutine co && !co.done) continue;
                if (!Step(r)) Finish(r);
            }
            FlushDestroy();
            Input.EndFrame();
        }

        /// <summary>Forgets every GameObject and coroutine; Input and Time back to defaults.</summary>
        public static void Reset()
        {
            objects.Clear();
            components.Clear();
            routines.Clear();
            pending.Clear();
            exceptions.Clear();
            Input.Reset();
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            UI.InputField.focused = null;
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.go != null && mb.go.activeInHierarchy;

        static object Send(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = mb.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
        }

        static void Report(Exception e)
        {
            exceptions.Add(e);
            Console.Error.WriteLine(e);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (!mb.enableSent && Live(mb)) { mb.enableSent = true; Send(mb, "OnEnable"); }
        }

        static void Sleep(Component c)
        {
            if (c is MonoBehaviour mb && mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (g.activeInHierarchy != was) Walk(g, !was);
        }

        // g's activeInHierarchy has just changed to on; so has that of its descendants that are activeSelf.
        static void Walk(GameObject g, bool on)
        {
            foreach (var c in g.components.ToArray())
            {
                if (on) { if (!g.activeInHierarchy) return; Wake(c); }
                else { Sleep(c); StopRoutines(c); }
            }
            foreach (var t in g.transform.children.ToArray())
                if (t.go != null && t.go.activeSelf) Walk(t.go, on);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!Live(mb))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = mb, frame = Time.frameCount };
            r.stack.Push(routine);
            routines.Add(r);
            if (!Step(r)) Finish(r);
            return r.handle;
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs as a sub-coroutine. False when it has ended.
        static bool Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); return false; }
                if (!more) { r.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = top.Current;
                return true;
            }
            return false;
        }

        static void Finish(Routine r)
        {
            r.stopped = true;
            r.handle.done = true;
            routines.Remove(r);
        }

        static void StopRoutines(Component c)
        {
            foreach (var r in routines.ToArray()) if (r.owner == (object)c) Finish(r);
        }

        internal static void ScheduleDestroy(Object o)
        {
            if (!ReferenceEquals(o, null) && !o.destroyed && !pending.Contains(o)) pending.Add(o);
        }

        static void FlushDestroy()
        {
            if (pending.Count == 0) return;
            while (pending.Count > 0)
            {
                var o = pending[0];
                pending.RemoveAt(0);
                if (o.destroyed) continue;
                if (o is GameObject g)
                {
                    // No OnDestroy is sent here or in Kill, whereas Unity calls OnDestroy on each
                    // behaviour of a destroyed object; only OnDisable reaches them, and only while
                    // they were active.
                    if (g.activeInHierarchy) Walk(g, false);
                    g.transform.Reparent(null);
                    Kill(g);
                }
                else if (o is Transform) Debug.LogError("A Transform cannot be destroyed; destroy its GameObject.");
                else if (o is Component c)
                {
                    if (c.go != null && c.go.activeInHierarchy) Sleep(c);
                    StopRoutines(c);
                    c.go?.components.Remove(c);
                    c.destroyed = true;
                }
                else o.destroyed = true;
            }
            objects.RemoveAll(x => x.destroyed);
            components.RemoveAll(x => x.destroyed);
        }

        static void Kill(GameObject g)
        {
            g.destroyed = true;
            foreach (var c in g.components) { c.destroyed = true; StopRoutines(c); }
            foreach (var t in g.transform.children.ToArray()) Kill(t.go);
        }

        internal static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var c in components)
                if (c is T t && !c.destroyed && c.go != null && c.go.activeInHierarchy) found.Add(t);
            return found.ToArray();
        }

        // Clones a GameObject with its children and components.
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CopyTree(original, pairs);
            copy.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to);
            copy.transform.Reparent(parent);
            if (copy.activeInHierarchy) Walk(copy, true);
            return copy;
        }

        static GameObject CopyTree(GameObject src, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name) { active = src.active };
            Transform st = src.transform, dt = g.transform;
            dt.localPosition = st.localPosition;
            dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.sizeDelta = sr.sizeDelta;
                dr.offsetMin = sr.offsetMin;
                dr.offsetMax = sr.offsetMax;
            }
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                pairs.Add((c, n));
            }
            foreach (var child in st.children) CopyTree(child.go, pairs).transform.Reparent(dt);
            return g;
        }

        // Every field (public and private, up the base types), shallow; a UnityEvent is made anew, without listeners.
        // The prefabs instantiated here hold no references, arrays or lists to remap.
        static void CopyFields(Component from, Component to)
        {
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(from);
                    // Unlike Unity's Instantiate, which copies only serialized fields and points
                    // references into the original at their copies, this copies private and
                    // non-serialized fields too and leaves every reference on the original's
                    // objects.
                    f.SetValue(to, v is Events.UnityEventBase ? Activator.CreateInstance(v.GetType()) : v);
                }
        }
    }
}
