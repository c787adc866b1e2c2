/*
 * A plain stand-in for the Unity engine, not the engine: only the members the plug-in calls, plus what
 * a host needs to set up a world. As in Unity, Awake and OnDestroy are messages, found by name (private
 * ones too) and invoked by reflection. Awake runs once, when a component is added to an active object
 * or when its inactive object is activated.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Destroying a component sends it OnDestroy.
        public static void Destroy(Object obj)
        {
            if (obj is Component component) component.Send("OnDestroy");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool awake;

        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public sealed class Transform
    {
        internal readonly GameObject gameObject;
        internal readonly List<GameObject> children = new List<GameObject>();

        internal Transform(GameObject gameObject) { this.gameObject = gameObject; }

        public void SetParent(Transform parent) { parent.children.Add(gameObject); }
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform;
        readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (active) Wake(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in components)
                if (component is T found) return found;
            return null;
        }

        // This object first, then its children.
        public T GetComponentInChildren<T>(bool includeInactive) where T : Component
        {
            if (!active && !includeInactive) return null;
            var found = GetComponent<T>();
            foreach (var child in transform.children)
                if (found == null) found = child.GetComponentInChildren<T>(includeInactive);
            return found;
        }

        public void SetActive(bool value)
        {
            active = value;
            // A plain loop, because an Awake may add components.
            for (int i = 0; active && i < components.Count; i++) Wake(components[i]);
        }

        static void Wake(Component component)
        {
            if (component.awake) return;
            component.awake = true;
            component.Send("Awake");
        }
    }
}
