// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of every scene object and asset. A destroyed object compares equal to null.</summary>
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = Dead(a), bn = Dead(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Takes effect at the end of the current StandInPlayer.Frame.</summary>
        public static void Destroy(Object obj) => StandInPlayer.ScheduleDestroy(obj);
        public static GameObject Instantiate(GameObject original, Transform parent) => StandInPlayer.Clone(original, parent);
        public static T[] FindObjectsOfType<T>() where T : Object => StandInPlayer.FindObjectsOfType<T>();
    }

    /// <summary>A component made with new (not through AddComponent) has no gameObject and is just an object.</summary>
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name
        {
            get => go != null ? go.name : base.name;
            set { if (go != null) go.name = value; else base.name = value; }
        }
        public T GetComponent<T>() => go != null ? go.GetComponent<T>() : default;
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go != null ? go.GetComponentsInChildren<T>(includeInactive) : new T[0];
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started, enableSent;
        public Coroutine StartCoroutine(IEnumerator routine) => StandInPlayer.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        /// <summary>Always a RectTransform, so GetComponent&lt;RectTransform&gt;() finds it.</summary>
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            StandInPlayer.Register(this);
            transform = new RectTransform();
            Attach(transform);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            StandInPlayer.Register(c);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Sends OnEnable (Awake first if needed) or OnDisable at once, down the active hierarchy.</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            StandInPlayer.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy) StandInPlayer.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        /// <summary>This object's and its descendants' components, skipping inactive objects unless asked.</summary>
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t) found.Add(t);
            foreach (var child in g.transform.children) Collect(child.gameObject, includeInactive, found);
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        /// <summary>Nothing is rendered; the rotation is kept so that a turned layer can be read back.</summary>
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>About the transform's own axes.</summary>
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>Keeps the local position and scale; fires OnEnable/OnDisable if the move changes activeInHierarchy.</summary>
        public void SetParent(Transform parent)
        {
            bool was = go != null && go.activeInHierarchy;
            Reparent(parent);
            if (go != null) StandInPlayer.ActiveChanged(go, was);
        }
        internal void Reparent(Transform p)
        {
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    /// <summary>Returned by StartCoroutine; yielding it waits until that coroutine ends.</summary>
    public sealed class Coroutine
    {
        internal bool done;
        internal Coroutine() { }
    }

    /// <summary>A coroutine that yields it waits until isDone.</summary>
    public class AsyncOperation
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone => task == null || task.IsCompleted;
    }
}
