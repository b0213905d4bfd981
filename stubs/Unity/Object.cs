// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform, and the engine's frame loop (PlayerLoop.RunFrame), which the host
// example drives instead of the Unity player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Every object that exists and is not destroyed, in creation order.</summary>
        internal static readonly List<Object> Live = new List<Object>();

        private string _name = "";
        internal bool Destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object? a, Object? b)
        {
            bool aNull = a is null || a.Destroyed;
            bool bNull = b is null || b.Destroyed;
            if (aNull || bNull)
                return aNull && bNull;

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        public override bool Equals(object? other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroyed at the end of the frame; a GameObject takes its children with it.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null && !PlayerLoop.PendingDestroy.Contains(obj))
                PlayerLoop.PendingDestroy.Add(obj);
        }

        /// <summary>
        /// This only flags the objects and unhooks them, and no OnDestroy message is sent, whereas
        /// Unity sends OnDestroy to the behaviours of destroyed objects that had been active.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
                return;

            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                MarkDestroyed(go);
            }
            else if (obj is Component component)
            {
                component.gameObject.Components.Remove(component);
                component.Destroyed = true;
                Live.Remove(component);
            }
            else
            {
                obj.Destroyed = true;
                Live.Remove(obj);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform)
                MarkDestroyed(child.gameObject);

            foreach (Component component in go.Components)
            {
                component.Destroyed = true;
                Live.Remove(component);
            }

            go.Destroyed = true;
            Live.Remove(go);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Copies the object's GameObject with its children and components. Fields of the copied
        /// components that point into the copied hierarchy are pointed at the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform? parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, copies);
            copy.name = source.name + "(Clone)";

            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            else
            {
                copy.transform.localPosition = source.transform.position;
                copy.transform.localRotation = source.transform.rotation;
            }

            foreach (Object value in copies.Values)
            {
                if (value is Transform || value is not Component component)
                    continue;

                for (Type? type = component.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object target && copies.TryGetValue(target, out Object? mapped))
                            field.SetValue(component, mapped);
                    }
                }
            }

            // Awake runs here on every copied behaviour, inactive ones included, and AddComponent
            // does the same. Unity defers Awake until the GameObject is active in the hierarchy.
            foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true))
                PlayerLoop.Invoke(behaviour, "Awake");

            return (T)copies[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name)
            {
                tag = source.tag,
                hideFlags = source.hideFlags
            };
            copy.SetActive(source.activeSelf);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copies[source] = copy;
            copies[source.transform] = copy.transform;

            foreach (Component component in source.Components)
            {
                if (component is Transform)
                    continue;

                // MemberwiseClone copies every field, private ones included, and shares lists and
                // other referenced objects with the original. Unity copies by serialization, so
                // unserialized fields start fresh and serialized lists are new.
                Component clone = (Component)component.MemberwiseClone();
                clone.Destroyed = false;
                clone.Holder = copy;
                Live.Add(clone);
                copy.Components.Add(clone);
                copies[component] = clone;
            }

            foreach (Transform child in source.transform)
                CopyTree(child.gameObject, copies).transform.SetParent(copy.transform, false);

            return copy;
        }

        /// <summary>The first live component of type T; inactive objects only when asked.</summary>
        public static T? FindObjectOfType<T>(bool includeInactive) where T : Object =>
            Live.OfType<T>().FirstOrDefault(o => includeInactive || o is not Component c || c.gameObject.activeInHierarchy);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)Components[0];

        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy =>
            _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This only flips the flag, whereas Unity also sends OnEnable or OnDisable and runs a
        /// deferred Awake on first activation.
        /// </summary>
        public void SetActive(bool value) => _activeSelf = value;

        /// <summary>Creates the component and runs its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true)!;
            component.Holder = this;
            Components.Add(component);
            PlayerLoop.Invoke(component, "Awake");
            return component;
        }

        public T? GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            List<T> found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;

            found.AddRange(go.Components.OfType<T>());
            foreach (Transform child in go.transform)
                Collect(child.gameObject, found, includeInactive);
        }

        public T? GetComponentInChildren<T>(bool includeInactive) where T : class =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>A primitive object with a renderer and a collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject Holder = null!;

        public GameObject gameObject => Holder;
        public Transform transform => Holder.transform;

        public override string name
        {
            get => Holder.name;
            set => Holder.name = value;
        }

        public T? GetComponent<T>() where T : class => Holder.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class =>
            Holder.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>
    /// Local pose relative to the parent; world pose composed through the parents.
    /// </summary>
    public sealed class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform? _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        private Vector3 LossyScale => _parent == null ? localScale : Vector3.Scale(_parent.LossyScale, localScale);

        public Transform? parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Vector3 position
        {
            get => _parent == null
                ? localPosition
                : _parent.position + _parent.rotation * Vector3.Scale(_parent.LossyScale, localPosition);
            set
            {
                if (_parent == null)
                {
                    localPosition = value;
                    return;
                }

                Vector3 local = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                Vector3 scale = _parent.LossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public void SetParent(Transform? newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;

            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);

            // Only position and rotation are restored here and localScale is left as it was,
            // whereas Unity also adjusts the local scale to keep the world scale.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }

    /// <summary>
    /// The engine's frame: Update, then LateUpdate, on every enabled behaviour of an active object
    /// (found by name, as Unity does), then the destroys of the frame, then the clock moves on.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo?> Methods = new Dictionary<(Type, string), MethodInfo?>();

        /// <summary>
        /// Only Update and LateUpdate are sent, whereas Unity also sends Start before a behaviour's
        /// first Update and FixedUpdate; this loop calls neither.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;

            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in Object.Live.OfType<MonoBehaviour>().ToArray())
                {
                    if (behaviour.Destroyed || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy)
                        continue;

                    Invoke(behaviour, message);
                }
            }

            foreach (Object obj in PendingDestroy.ToArray())
                Object.DestroyImmediate(obj);

            PendingDestroy.Clear();
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
        }

        internal static void Invoke(Component component, string message)
        {
            Type type = component.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo? method))
            {
                for (Type? t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);

                Methods[(type, message)] = method;
            }

            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException exc) when (exc.InnerException != null)
            {
                Debug.LogException(exc.InnerException);
            }
        }
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }
}
