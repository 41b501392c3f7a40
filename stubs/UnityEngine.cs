// Stand-in for the Unity engine: the objects, components and frames that Runeheim Core and its
// start use, and no more. Frames.Run plays the engine's player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every component added to a GameObject, in the order they were added.
        internal static readonly List<Component> Live = new List<Component>();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => Live.OfType<T>().ToArray();
    }

    public enum FindObjectsSortMode { None }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component and calls its Awake at once, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Live.Add(c);
            Frames.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class RectTransform
    {
        public Rect rect;
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float x, y, width, height;
    }

    public struct Vector2
    {
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float x, y;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order) { this.order = order; }
        public int order { get; }
    }

    /// <summary>The player loop: the host calls Run once a frame.</summary>
    public static class Frames
    {
        /// <summary>
        /// One frame: Start for components that have not started, then every Update, then every
        /// LateUpdate, each in DefaultExecutionOrder order. Components added during the frame wait
        /// for the next one.
        /// </summary>
        public static void Run(float unscaledDelta)
        {
            Time.frameCount++;
            Time.unscaledTime += unscaledDelta;
            var all = Object.Live.OfType<MonoBehaviour>()
                .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrderAttribute>()?.order ?? 0).ToList();
            foreach (var b in all.Where(b => !b.started)) { b.started = true; Call(b, "Start"); }
            foreach (var b in all) Call(b, "Update");
            foreach (var b in all) Call(b, "LateUpdate");
        }

        internal static void Call(Component c, string message) =>
            c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
    }
}
