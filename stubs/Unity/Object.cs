// Stand-in for the Unity engine's objects: Object, GameObject, Component, MonoBehaviour and Transform,
// with the engine's rules for what the plug-in and the game's stand-in use, and no rotation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool Destroyed;

        public virtual string name { get; set; } = "";

        // As in the engine, a destroyed object is false and equals null.
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.Destroyed;
        public static bool operator ==(Object left, Object right) => (bool)left == (bool)right && (!left || ReferenceEquals(left, right));
        public static bool operator !=(Object left, Object right) => !(left == right);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            // Destruction happens at once, as DestroyImmediate would in Unity, whose Destroy waits
            // until the end of the frame; OnDisable is never sent, and a Transform can be
            // destroyed here, which Unity refuses.
            if (!obj) return;
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.Children.ToList()) Destroy(child.gameObject);
                foreach (var component in gameObject.Components.ToList()) Destroy(component);
                gameObject.transform.SetParent(null, false);
                GameObject.All.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour) behaviour.Send("OnDestroy");
                component.gameObject.Components.Remove(component);
            }
            obj.Destroyed = true;
        }

        // A mesh, material or picture copies its values; a GameObject copies its whole tree.
        public static T Instantiate<T>(T original) where T : Object
        {
            // A component is copied on its own, without its GameObject, and keeps sharing
            // reference fields with the original; Unity instead copies the component's whole
            // GameObject and returns the matching component of the copy.
            return original is GameObject gameObject ? (T)(Object)Instantiate(gameObject, null) : (T)original.MemberwiseClone();
        }

        // Copies the tree with every component's serialized fields. References to objects inside the
        // tree point at their copies; a UnityEvent keeps its persistent calls but not its listeners.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            var copy = Copy(original, copies);
            foreach (var pair in copies.Where(pair => pair.Key is Component))
            {
                for (var type = pair.Key.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Every field without NonSerialized is copied, private ones included,
                        // while Unity copies only public fields and those marked SerializeField.
                        if (field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        var value = field.GetValue(pair.Key);
                        if (value is Object obj && copies.TryGetValue(obj, out var inside)) value = inside;
                        else if (value is Events.UnityEvent unityEvent) value = unityEvent.CopyPersistent(copies);
                        field.SetValue(pair.Value, value);
                    }
                }
            }
            copy.name += "(Clone)";
            copy.transform.SetParent(parent, false);
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? typeof(RectTransform) : null);
            copy.activeSelf = original.activeSelf;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (var component in original.Components.Where(component => !(component is Transform)))
            {
                // Copies get neither Awake nor OnEnable here, although Unity runs them for
                // behaviours of an active copy.
                var made = (Component)Activator.CreateInstance(component.GetType(), true);
                made.gameObject = copy;
                copy.Components.Add(made);
                copies[component] = made;
            }
            foreach (var child in original.transform.Children) Copy(child.gameObject, copies).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        // Every live GameObject, in the order made, for the engine's frames.
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject", Type transformType = null)
        {
            this.name = name;
            transform = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform));
            transform.gameObject = this;
            Components.Add(transform);
            All.Add(this);
        }

        public void SetActive(bool value)
        {
            var was = activeInHierarchy;
            activeSelf = value;
            // Only OnEnable is sent, and only on becoming active; Unity first sends Awake to
            // behaviours that were added while inactive, and it sends OnDisable on deactivation.
            if (!was && activeInHierarchy) SendDown(this, "OnEnable");
        }

        // As in the engine, Awake and then OnEnable run as the component is added to an active object.
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Send("Awake");
                behaviour.Send("OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return;
            found.AddRange(gameObject.Components.OfType<T>());
            foreach (var child in gameObject.transform.Children) Collect(child.gameObject, includeInactive, found);
        }

        private static void SendDown(GameObject gameObject, string message)
        {
            if (!gameObject.activeSelf) return;
            foreach (var behaviour in gameObject.Components.OfType<MonoBehaviour>().ToList()) behaviour.Send(message);
            foreach (var child in gameObject.transform.Children.ToList()) SendDown(child.gameObject, message);
        }
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject _gameObject;

        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var node = transform; node != null; node = node.parent)
            {
                if (includeInactive || node.gameObject.activeInHierarchy)
                {
                    var found = node.GetComponent<T>();
                    if (found != null) return found;
                }
            }
            return default;
        }
    }

    public class MonoBehaviour : Component
    {
        // Calls one of the engine's messages, such as Update, where the class or a base class has it.
        internal void Send(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal readonly List<Transform> Children = new List<Transform>();
        [NonSerialized] private Transform _parent;
        private Vector3 _localPosition;

        public Vector3 localScale = Vector3.one;

        // As in the engine, setting the parent keeps the place in the world.
        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var at = position;
            _parent?.Children.Remove(this);
            _parent = parent;
            _parent?.Children.Add(this);
            if (worldPositionStays) position = at;
        }

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Vector3 up => Vector3.up;

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var scale = lossyScale;
            var offset = point - position;
            return new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
        }

        public Transform GetChild(int index) => Children[index];
        public Transform Find(string name) => Children.FirstOrDefault(child => child.name == name);
        public int GetSiblingIndex() => parent == null ? 0 : parent.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.Children.Remove(this);
            parent.Children.Insert(Math.Min(index, parent.Children.Count), this);
        }

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    // The host's call that runs one engine frame.
    public static class EngineLoop
    {
        // Advances Time.time, then calls Update and then LateUpdate on every live, active MonoBehaviour.
        public static void RunFrame(float seconds = 1f / 60f)
        {
            // Start is never sent, so a behaviour's Start, which Unity calls before its first
            // Update, does not run.
            Time.time += seconds;
            foreach (var message in new[] { "Update", "LateUpdate" })
            {
                var behaviours = GameObject.All.Where(gameObject => gameObject.activeInHierarchy)
                    .SelectMany(gameObject => gameObject.Components.OfType<MonoBehaviour>()).ToList();
                foreach (var behaviour in behaviours.Where(behaviour => behaviour && behaviour.gameObject.activeInHierarchy)) behaviour.Send(message);
            }
        }
    }
}
