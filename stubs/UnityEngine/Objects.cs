// Stand-in for the game engine's object model (UnityEngine): objects with the engine's null rules,
// game objects with components and a hierarchy, and the behaviour messages (Awake, OnEnable,
// OnDisable) that the engine sends by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new();
        private bool _destroyed;
        private string _name;

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value; }

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be copied here, since any other original fails this cast,
            // while Unity also instantiates components.
            var copy = GameObject.Clone((GameObject)(Object)original, new Dictionary<Object, Object>());
            copy.transform.SetParent(parent, false);
            copy.SendAwake();
            return (T)(Object)copy;
        }

        /// <summary>
        /// Destroys at once, whereas Unity delays destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Cast<Transform>().ToList()) DestroyImmediate(child.gameObject);
                go.transform.SetParent(null, false);
                foreach (var c in go.Components.ToList()) c.MarkDestroyed();
            }
            else if (obj is Component c)
            {
                c.gameObject.Components.Remove(c);
            }
            // No OnDisable or OnDestroy message is sent, unlike Unity.
            obj.MarkDestroyed();
        }

        internal void MarkDestroyed() { _destroyed = true; Live.Remove(this); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();

        /// <summary>
        /// Gives a new empty object named after the path on each call and never null; Unity returns
        /// the built-in asset itself.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object here carries a RectTransform, which serves as its Transform.
            AddComponent(typeof(RectTransform));
            foreach (var type in components) AddComponent(type);
        }

        public GameObject() : this("New Game Object") { }

        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && Components.Count > 0) return transform;
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Components.Add(component);
            if (activeInHierarchy && component is Behaviour behaviour) behaviour.Wake();
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool before = activeInHierarchy;
            _active = value;
            if (before == activeInHierarchy) return;
            foreach (var behaviour in transform.SelfAndDescendants().Where(t => t == transform || t.gameObject._active)
                         .SelectMany(t => t.gameObject.Components.OfType<Behaviour>()).ToList())
            {
                if (value) behaviour.Wake();
                else behaviour.Send("OnDisable");
            }
        }

        internal void SendAwake()
        {
            if (!activeInHierarchy) return;
            foreach (var behaviour in transform.SelfAndDescendants().SelectMany(t => t.gameObject.Components.OfType<Behaviour>()).ToList())
                behaviour.Wake();
        }

        /// <summary>Copies the object, its components and its children; references inside the copied tree are pointed at the copies.</summary>
        internal static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name + "(Clone)") { layer = original.layer, _active = original._active };
            map[original] = copy;
            foreach (var component in original.Components)
            {
                Component target = component is Transform ? copy.transform : (Component)Activator.CreateInstance(component.GetType(), true);
                map[component] = target;
            }
            foreach (var component in original.Components)
            {
                var target = (Component)map[component];
                if (!(component is Transform))
                {
                    CopyFields(component, target);
                    target.Attach(copy);
                    copy.Components.Add(target);
                }
            }
            foreach (Transform child in original.transform)
            {
                var childCopy = Clone(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            var rect = (RectTransform)original.transform;
            ((RectTransform)copy.transform).CopyLayout(rect);
            foreach (var component in original.Components.Where(c => !(c is Transform)))
                Remap((Component)map[component], map);
            return copy;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null && type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        private static void CopyFields(Component from, Component to)
        {
            // Copies every instance field, public or private, whereas Unity copies only serialized
            // fields.
            foreach (var f in Fields(from.GetType()))
            {
                var value = f.GetValue(from);
                // Listeners added at run time are not copied, as in the engine.
                if (value is Events.UnityEventBase) value = Activator.CreateInstance(value.GetType());
                f.SetValue(to, value);
            }
        }

        private static void Remap(Component target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(target.GetType()))
                if (f.GetValue(target) is Object o && map.TryGetValue(o, out var mapped))
                    f.SetValue(target, mapped);
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;
        internal void Attach(GameObject go) => _gameObject = go;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        private bool _awake;
        /// <summary>
        /// Setting this sends no OnEnable or OnDisable, and Wake and SetActive ignore it, unlike
        /// Unity, which sends those messages only to enabled behaviours.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;

        internal void Wake()
        {
            if (!_awake)
            {
                _awake = true;
                Send("Awake");
            }
            Send("OnEnable");
        }

        /// <summary>Calls a message method, private or public, the way the engine does.</summary>
        internal void Send(string message)
        {
            for (var type = GetType(); type != null && type != typeof(Behaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try { method.Invoke(this, null); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException!).Throw(); }
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        /// <summary>Runs the coroutine to its end at once; nested enumerators run in place.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) stack.Push(nested);
            }
            return new Coroutine();
        }
    }

    public class Coroutine { }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Calls only the constructor; Unity also sends Awake and OnEnable to the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }
}
