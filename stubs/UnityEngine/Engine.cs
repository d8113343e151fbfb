// Stand-in for the Unity engine: the player loop, scenes, prefabs and resources that the host runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;

namespace UnityEngine
{
    public static class Engine
    {
        internal const float DeltaTime = 0.02f;
        private const float Epsilon = 1e-4f;

        internal static readonly List<GameObject> Objects = new();
        internal static readonly Dictionary<string, Object> Assets = new();
        private static readonly Dictionary<string, Action> Scenes = new();
        private static readonly List<(Object target, float time)> Doomed = new();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float resume)> Routines = new();
        private static HashSet<(Collider, Collider)> _touching = new();
        private static HashSet<Collider> _known = new();
        private static bool _loading;

        internal static string PendingScene;
        internal static int Frame;

        public static string Scene { get; private set; }

        public static bool Quit { get; internal set; }

        public static void Reset()
        {
            foreach (var go in Objects.ToArray())
            {
                DestroyNow(go);
            }

            Assets.Clear();
            Doomed.Clear();
            Routines.Clear();
            _touching.Clear();
            _known.Clear();
            InputSystem.InputSystem.Assets.Clear();
            DOTween.KillAll();
            PendingScene = Scene = null;
            Frame = 0;
            Quit = false;
        }

        public static void AddScene(string name, Action build) => Scenes[name] = build;

        public static void AddResource(string path, Object asset) => Assets[path] = asset;

        public static GameObject MakePrefab(GameObject go)
        {
            Objects.Remove(go);
            foreach (var child in go.transform.Children)
            {
                MakePrefab(child.gameObject);
            }

            return go;
        }

        public static IEnumerable<T> FindAll<T>() =>
            Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).OfType<T>();

        public static void PressKey(KeyCode key) => Input.Keys.Add(key);

        public static void SetAxis(string axisName, float value) => Input.Axes[axisName] = value;

        /// <summary>
        /// Sets a field as Unity does from a scene or prefab file, private and inherited ones included.
        /// </summary>
        public static T Set<T>(this T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static void Step()
        {
            if (PendingScene != null)
            {
                LoadPending();
            }

            while (Behaviours().FirstOrDefault(b => !b.Started) is { } fresh)
            {
                fresh.Started = true;
                fresh.Send("Start");
            }

            // FixedUpdate runs exactly once per Step in this stub. Unity runs it zero or more
            // times per frame on its own fixed timestep.
            Broadcast("FixedUpdate");
            Triggers();
            Broadcast("Update");
            foreach (var r in Routines.ToArray().Where(r => r.resume <= Time.time + Epsilon))
            {
                Routines.Remove(r);
                Advance(r.owner, r.routine);
            }

            DOTween.Step(DeltaTime);
            Broadcast("LateUpdate");
            foreach (var d in Doomed.ToArray().Where(d => d.time <= Time.time + Epsilon))
            {
                Doomed.Remove(d);
                DestroyNow(d.target);
            }

            Input.Keys.Clear();
            Input.Axes.Clear();
            Frame++;
        }

        private static IEnumerable<MonoBehaviour> Behaviours() => Objects.ToArray()
            .SelectMany(o => o.Components.OfType<MonoBehaviour>().ToArray())
            .Where(b => b && b.enabled && b.gameObject.activeInHierarchy);

        private static void Broadcast(string message)
        {
            foreach (var b in Behaviours().Where(b => b.Started))
            {
                b.Send(message);
            }
        }

        private static void LoadPending()
        {
            foreach (var go in Objects.Where(o => !o.transform.parent && !o.Kept).ToArray())
            {
                DestroyNow(go);
            }

            Scene = PendingScene;
            PendingScene = null;
            _loading = true;
            Scenes[Scene]();
            _loading = false;
            foreach (var b in Objects.ToArray().SelectMany(o => o.Components.OfType<MonoBehaviour>().ToArray()))
            {
                Wake(b);
            }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (_loading || !b || !b.gameObject.activeInHierarchy)
            {
                return;
            }

            if (!b.Awoken)
            {
                b.Awoken = true;
                b.Send("Awake");
            }

            if (b.enabled)
            {
                b.Send("OnEnable");
            }
        }

        internal static void WakeTree(GameObject go)
        {
            foreach (var b in go.Components.OfType<MonoBehaviour>().ToArray())
            {
                Wake(b);
            }

            foreach (var child in go.transform.Children.ToArray())
            {
                WakeTree(child.gameObject);
            }
        }

        /// <summary>
        /// Copies a tree with its serialized fields; references into the tree point at the copy's own parts.
        /// </summary>
        internal static GameObject Copy(GameObject original, Transform parent)
        {
            var wasLoading = _loading;
            _loading = true;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, parent, map);
            foreach (var (from, to) in map.Where(m => m.Key is Component))
            {
                for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                 BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                 .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        // Non-reference values are copied as they are, so a list or serializable
                        // class object is shared between original and copy, and [NonSerialized]
                        // public fields are copied too. Unity's Instantiate gives the copy its own
                        // list or object, with references into the tree remapped, and skips
                        // [NonSerialized] fields.
                        var value = field.GetValue(from);
                        field.SetValue(to, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
                    }
                }
            }

            _loading = wasLoading;
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            map[original] = copy;
            foreach (var component in original.Components)
            {
                map[component] = component == original.transform && component.GetType() == typeof(Transform)
                    ? copy.transform
                    : copy.AddComponent(component.GetType());
            }

            copy.transform.Attach(parent);
            foreach (var child in original.transform.Children)
            {
                CopyTree(child.gameObject, copy.transform, map);
            }

            copy.SetActive(original.activeSelf);
            return copy;
        }

        internal static void Doom(Object target, float seconds) => Doomed.Add((target, Time.time + seconds));

        private static void DestroyNow(Object target)
        {
            if (!target)
            {
                return;
            }

            if (target is GameObject go)
            {
                foreach (var child in go.transform.Children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }

                go.transform.Attach(null);
                foreach (var component in go.Components.ToArray())
                {
                    DestroyNow(component);
                }

                Objects.Remove(go);
            }
            else if (target is Component component)
            {
                // Destroying here sends OnDestroy only. Unity first sends OnDisable to a behaviour
                // that is enabled on an active object.
                if (component is MonoBehaviour { Awoken: true } b)
                {
                    b.Send("OnDestroy");
                }

                component.gameObject.Components.Remove(component);
            }

            target.Destroyed = true;
        }

        /// <summary>
        /// Coroutines stop when their object is deactivated.
        /// </summary>
        internal static void Halt() => Routines.RemoveAll(r => r.owner && !r.owner.gameObject.activeInHierarchy);

        internal static void Advance(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner && routine.MoveNext())
            {
                var wait = routine.Current is WaitForSeconds w ? w.Seconds : DeltaTime;
                Routines.Add((owner, routine, Time.time + wait));
            }
        }

        /// <summary>
        /// A collider that starts to overlap a trigger sends OnTriggerEnter to the behaviours of both objects.
        /// What a collider overlaps on its first step in the world counts as touching already.
        /// </summary>
        private static void Triggers()
        {
            var colliders = FindAll<Collider>().ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            for (var i = 0; i < colliders.Length; i++)
            {
                for (var j = i + 1; j < colliders.Length; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    // This stub pairs a trigger only with a non-trigger collider, checks for no
                    // Rigidbody and sends only OnTriggerEnter. Unity needs a Rigidbody on one of
                    // the two, can also pair two triggers, and sends OnTriggerStay and
                    // OnTriggerExit. Unity also sends OnTriggerEnter for an object that appears
                    // already overlapping a trigger.
                    if (a.isTrigger == b.isTrigger || !a.Overlaps(b))
                    {
                        continue;
                    }

                    touching.Add((a, b));
                    if (_touching.Contains((a, b)) || !_known.Contains(a) || !_known.Contains(b))
                    {
                        continue;
                    }

                    foreach (var (self, other) in new[] { (a, b), (b, a) })
                    {
                        foreach (var behaviour in self.gameObject.Components.OfType<MonoBehaviour>().ToArray())
                        {
                            behaviour.Send("OnTriggerEnter", other);
                        }
                    }
                }
            }

            _touching = touching;
            _known = colliders.ToHashSet();
        }
    }
}
