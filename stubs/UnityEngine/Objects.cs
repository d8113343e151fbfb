// Stand-in for the Unity engine: objects, game objects, components, behaviours and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool Destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.Destroyed;

        public static bool operator ==(Object a, Object b) => (!a && !b) || ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original) => Instantiate(original, null);

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = Engine.Copy(original, parent);
            Engine.WakeTree(copy);
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Engine.Copy(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.WakeTree(copy);
            return copy;
        }

        public static void Destroy(Object obj, float t = 0f) => Engine.Doom(obj, t);

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).Kept = true;

        public static T FindFirstObjectByType<T>() where T : Object => Engine.FindAll<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        internal bool Kept;

        public string tag = "Untagged";
        internal int layer;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        internal bool activeSelf { get; private set; } = true;

        internal bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public Transform transform => (Transform)Components[0];

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            if (component is Transform && Components.Count > 0)
            {
                Components[0] = component;
            }
            else
            {
                Components.Add(component);
            }

            if (component is MonoBehaviour behaviour)
            {
                Engine.Wake(behaviour);
            }

            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            var wasActive = activeInHierarchy;
            activeSelf = value;
            if (!wasActive && activeInHierarchy)
            {
                Engine.WakeTree(this);
            }
            else if (wasActive && !activeInHierarchy)
            {
                Engine.Halt();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Walks up the parents without checking whether they are active. Unity's
        /// GetComponentInParent&lt;T&gt;() skips inactive objects unless includeInactive is set.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent)
            {
                var component = t.gameObject.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }

            return default;
        }

        /// <summary>
        /// An undefined tag gives false in this stub, unlike Unity, which reports an error.
        /// </summary>
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

        internal bool Awoken;
        internal bool Started;

        /// <summary>
        /// Returns nothing here, unlike Unity, which returns a Coroutine that StopCoroutine
        /// accepts.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Advance(this, routine);

        internal void Send(string message, params object[] args)
        {
            var key = (GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                }

                Messages[key] = method;
            }

            try
            {
                method?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new();

        public Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                Attach(value);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            // Parent localScale is ignored, so a scaled parent does not stretch child positions as
            // it does in Unity.
            get => _parent ? _parent.position + _parent.rotation * localPosition : localPosition;
            set => localPosition = _parent ? Quaternion.Inverse(_parent.rotation) * (value - _parent.position) : value;
        }

        public Quaternion rotation
        {
            get => _parent ? _parent.rotation * localRotation : localRotation;
            set => localRotation = _parent ? Quaternion.Inverse(_parent.rotation) * value : value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;

        internal void Attach(Transform newParent)
        {
            _parent?.Children.Remove(this);
            _parent = newParent;
            _parent?.Children.Add(this);
        }
    }

    /// <summary>
    /// Adds nothing to Transform, while Unity's RectTransform holds anchors, pivot and size.
    /// </summary>
    public class RectTransform : Transform
    {
    }
}
