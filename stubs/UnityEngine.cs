// Stand-in for the Unity engine, the game's host, which is not on this machine: a plain object registry,
// GameObject hierarchy, frames and keys, written from what src/ calls; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public Object() { Live.Add(this); }

        public virtual string name { get; set; }

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o._destroyed;
        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// This stub destroys at once, detaching and running OnDestroy during the call; Unity
        /// defers the destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (Dead(obj)) return;
            obj._destroyed = true;
            Live.Remove(obj);
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }

        // Copies the GameObject with its children and their components' field values under parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var go = new GameObject(original.name);
            CopyFields(original.transform, go.transform);
            go.transform.SetParent(parent, false);
            foreach (var c in original.components.Skip(1)) go.Add(c.GetType(), c);
            foreach (var child in original.transform.children.ToArray()) Instantiate(child.gameObject, go.transform);
            return go;
        }

        // Like Unity's serialization, leaves out [NonSerialized] fields and delegates (event subscribers).
        internal static void CopyFields(Component from, Component to)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, f.GetValue(from));
        }

        // Unity calls private lifecycle methods (Awake, Update, OnDestroy) by name.
        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every GameObject here gets a RectTransform as its first component; Unity gives a
            // plain Transform unless a UI component needs a RectTransform.
            Add(typeof(RectTransform), null);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Add(type, null);

        internal Component Add(Type type, Component copyOf)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (copyOf != null) CopyFields(copyOf, c);
            Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        /// <summary>
        /// This stub has no active state, so includeInactive is ignored and every descendant is
        /// searched; in Unity, false skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();
        private IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components.OfType<T>()) return c;
            return default(T);
        }

        internal override void OnDestroyed()
        {
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            transform.SetParent(null, false);
            foreach (var c in components.ToArray()) Destroy(c);
        }
    }

    public class Component : Object
    {
        [field: NonSerialized] public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
            Call(this, "OnDestroy");
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] private Transform _parent;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;

        /// <summary>
        /// worldPositionStays is ignored because this stub keeps no positions.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
        }

        // Looks a descendant up by child names, "a/b".
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f), anchoredPosition;
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode { LeftShift, RightShift, LeftControl, RightControl }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => Held.Contains(key);
    }

    /// <summary>The host's side of the engine (not Unity API): the keys a player holds, and game frames.</summary>
    public static class Host
    {
        public static void HoldKeys(params KeyCode[] keys)
        {
            Input.Held.Clear();
            Input.Held.UnionWith(keys);
        }

        // One frame: time advances and every live MonoBehaviour's Update runs.
        public static void RunFrame(float seconds)
        {
            Time.frameCount++;
            Time.unscaledTime += seconds;
            // Only Update is called; Unity also calls OnEnable and, before a behaviour's first
            // Update, Start, which this stub never calls.
            foreach (var b in Object.Live.OfType<MonoBehaviour>().ToArray())
                if (b != null) Object.Call(b, "Update");
        }
    }

    public static class Resources
    {
        // Every live object of the type, hidden ones too.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
        /// <summary>
        /// Each call creates a new object named after the path; Unity returns its built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public class Font : Object { }
    public class Sprite : Object { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 one => new Vector3 { x = 1f, y = 1f, z = 1f };
    }

    public struct Rect
    {
        public float width, height;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public enum TextAnchor { MiddleLeft }
    public enum HorizontalWrapMode { Overflow }
    public enum VerticalWrapMode { Overflow }
}
