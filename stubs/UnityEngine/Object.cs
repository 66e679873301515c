// Stand-in for the Unity engine's object model: objects, game objects, components and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool destroyed;

        /// <summary>
        /// Marks the object destroyed at once (the engine waits t seconds), with the components of a game object;
        /// it then compares equal to null.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is not null) obj.destroyed = true;
            if (obj is GameObject go) go.components.ForEach(c => c.destroyed = true);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)original.Copy();

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            T copy = Instantiate(original);
            if (copy is GameObject go) go.transform.parent = parent;
            return copy;
        }

        internal virtual Object Copy() => (Object)MemberwiseClone();

        private static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> components = new();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component and calls its Awake, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type));
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponentInChildren<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        internal T Attach<T>(T component) where T : Component
        {
            component.owner = this;
            components.Add(component);
            return component;
        }

        internal override Object Copy()
        {
            GameObject copy = new(name);
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components)
                if (c is not Transform) copy.Attach((Component)c.Copy());
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        /// <summary>A component made with new, outside AddComponent, gets a game object of its own.</summary>
        public GameObject gameObject
        {
            get
            {
                if (owner is null) new GameObject(GetType().Name).Attach(this);
                return owner;
            }
        }

        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Transform parent;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the coroutine through to its end at once: a yielded IEnumerator runs nested, a wait for
        /// seconds passes, and a WaitUntil whose condition is still false is an error, since nothing else
        /// runs that could make it true.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator nested) StartCoroutine(nested);
                else if (routine.Current is WaitUntil wait && !wait.predicate())
                    throw new InvalidOperationException("WaitUntil: the condition is false and nothing is left to run that could make it true.");
            }
        }
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }
}
