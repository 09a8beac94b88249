// Stand-in for the Unity engine (UnityEngine with .UI, .Events and .AddressableAssets): a plain object
// model with Unity's null semantics, components, coroutines stepped by the host and an asset table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;
        public string name { get; set; }

        /// <summary>
        /// Marks the object and its components at once; Unity waits for the end of the frame and
        /// also destroys child objects, which survive here.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject go)
                go.components.ForEach(c => c.destroyed = true);
        }

        // Copies the hierarchy's names and component types; components start fresh, as from a prefab.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name);
            foreach (Component c in original.components.Where(c => !(c is Transform)))
                copy.AddComponent(c.GetType());
            foreach (Transform child in original.transform.children)
                Instantiate(child.gameObject, copy.transform);
            copy.transform.SetParent(parent);
            return copy;
        }

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Unity runs a component's Awake as soon as it is added.
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        /// <summary>
        /// Only adds to the new parent: the old one keeps the child listed and a null parent does
        /// nothing, where Unity moves the child and null makes it a root.
        /// </summary>
        public void SetParent(Transform parent)
        {
            if (parent)
                parent.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                t = t?.children.FirstOrDefault(c => c.gameObject.name == part);
            return t;
        }
    }

    /// <summary>
    /// Derives from Component, not from Transform as in Unity.
    /// </summary>
    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<IEnumerator> running = new();

        // Runs the routine to its first yield; StepFrame moves it on.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                running.Add(routine);
        }

        // Called by the host once a frame: each running coroutine takes one step.
        public static void StepFrame()
        {
            // Yielded values are ignored, so every yield lasts one frame, and routines outlive a
            // destroyed owner; Unity honours wait objects and stops such routines.
            foreach (IEnumerator routine in running.ToArray())
                if (!routine.MoveNext())
                    running.Remove(routine);
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Sprite : Object
    {
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color black => new Color(0, 0, 0);

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
    }

    public struct Vector2
    {
        public float x, y;
        public static Vector2 one => new Vector2(1, 1);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator *(float d, Vector2 v) => new Vector2(d * v.x, d * v.y);
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }
}

namespace UnityEngine.UI
{
    public class GridLayoutGroup : Component
    {
        public enum Constraint { Flexible, FixedColumnCount }
        public Constraint constraint = Constraint.FixedColumnCount;
        public Vector2 cellSize = new Vector2(64, 64);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The game's assets by key, filled as its content loads.
        public static readonly Dictionary<object, Object> assets = new();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T>((T)assets[key]);
    }

    public struct AsyncOperationHandle<T>
    {
        private readonly T result;
        public AsyncOperationHandle(T result) => this.result = result;
        public T WaitForCompletion() => result;
    }
}
