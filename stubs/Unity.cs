// Stand-in for the Unity engine: objects that compare equal to null once destroyed, named game
// objects with components and children, coroutines run to their end at once, and the clock that
// the host advances each frame.
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Every object not yet destroyed, for Find and FindObjectsOfTypeAll.
        /// </summary>
        internal static readonly List<Object> Live = new();

        private bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public string name { get; set; }

        /// <summary>
        /// Unity delays destruction until after the current update loop; this stub marks the
        /// object, its components and its children destroyed at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj._destroyed = true;
            Live.Remove(obj);

            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.Components)
                    Destroy(component);

                foreach (Transform child in gameObject.transform.Children)
                    Destroy(child.gameObject);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static bool operator ==(Object a, Object b) =>
            a is null || a._destroyed
                ? b is null || b._destroyed
                : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public int layer { get; set; }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new() { name = name, gameObject = this };
            Components.Add(component);
            return component;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Components.OfType<T>()
                .Concat(transform.Children.SelectMany(
                    child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();

        public static GameObject Find(string name) =>
            Live.OfType<GameObject>().FirstOrDefault(o => o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new();

        /// <summary>
        /// Unlike Unity, the transform is not removed from an earlier parent's children.
        /// </summary>
        public void SetParent(Transform parent)
        {
            parent.Children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine to its end within this call, so every yield passes at once; Unity
        /// resumes a coroutine frame by frame.
        /// </summary>
        public void StartCoroutine(Il2CppSystem.Collections.IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
    }

    /// <summary>
    /// Keeps the integers and triggers that were set.
    /// </summary>
    public sealed class Animator : Component
    {
        private readonly Dictionary<string, int> _integers = new();
        private readonly HashSet<string> _triggers = new();

        public void SetInteger(string name, int value) => _integers[name] = value;

        public int GetInteger(string name) => _integers.GetValueOrDefault(name);

        public void SetTrigger(string name) => _triggers.Add(name);

        public void ResetTrigger(string name) => _triggers.Remove(name);

        public bool GetBool(string name) => _triggers.Contains(name);
    }

    public sealed class Renderer : Component
    {
    }

    public static class Time
    {
        public static float unscaledTime { get; set; }

        public static float unscaledDeltaTime { get; set; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => System.Math.Max(a, b);

        public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
    }

    public static class Resources
    {
        public static Il2CppArrayBase<T> FindObjectsOfTypeAll<T>() where T : Object =>
            new(Object.Live.OfType<T>().ToArray());
    }
}
