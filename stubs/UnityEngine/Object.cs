// Stand-in for the Unity engine (not Unity's code): its object model, game objects, components and transforms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SelectionBase : Attribute
    {
    }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        // a destroyed object compares equal to null, as in Unity
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T FindObjectOfType<T>() where T : Object => Scene.objects.SelectMany(o => o.components).OfType<T>().FirstOrDefault();

        // takes effect at the end of the frame
        public static void Destroy(Object obj)
        {
            Scene.pendingDestroys.Add(obj);
        }

        // clones the original's whole GameObject into the scene and returns the clone's counterpart of the original
        public static T Instantiate<T>(T original) where T : Object
        {
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<Object, Object>();
            CloneTree(root, null, clones);
            foreach (var pair in clones)
            {
                if (pair.Key is Component component)
                {
                    CopyFields(component, (Component)pair.Value, clones);
                }
            }
            return (T)clones[original];
        }

        static void CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> clones)
        {
            // The clone keeps the original's name exactly, where Unity appends "(Clone)" to the
            // cloned root's name.
            var clone = new GameObject(original.name) { layer = original.layer };
            clone.transform.parent = parent;
            clones[original] = clone;
            clones[original.transform] = clone.transform;
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                clones[component] = clone.AddComponent(component.GetType());
            }
            foreach (var child in original.transform.children)
            {
                CloneTree(child.gameObject, clone.transform, clones);
            }
        }

        // public and [SerializeField] fields are copied; the others keep their initializers
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> clones)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        // Only arrays are copied; a List or any other non-Object reference ends up
                        // shared by original and clone, where Unity's serialization gives the
                        // clone its own copy.
                        field.SetValue(to, Remap(field.GetValue(from), clones));
                    }
                }
            }
        }

        // references into the cloned hierarchy point at the clones
        static object Remap(object value, Dictionary<Object, Object> clones)
        {
            if (value is Object obj && clones.TryGetValue(obj, out var clone))
            {
                return clone;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), clones), i);
                }
                return copy;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Scene.objects.Add(this);
            Scene.changes++;
        }

        public Transform transform { get; }

        public static GameObject Find(string name) => Scene.objects.FirstOrDefault(o => o.name == name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.owner = this;
            components.Add(component);
            Scene.changes++;
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (var child in transform.children)
            {
                if (found != null)
                {
                    break;
                }
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        /// <summary>
        /// Code outside this class can't read or set localPosition, unlike Unity's public
        /// Transform.localPosition.
        /// </summary>
        [SerializeField] Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        internal Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition); }
            set
            {
                if (parentTransform is null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                Vector3 scale = parentTransform.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        // a new parent keeps the world position and rotation
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    // The host's part of Unity's player loop: the scene's objects, one frame at a time, and the end-of-frame destroys.
    public static class Scene
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> pendingDestroys = new List<Object>();
        // counts the changes to the scene's objects and components
        internal static int changes;

        // keeps a hierarchy out of the scene, as a prefab asset: not found, not queried, not run; Instantiate clones it in
        public static void MakePrefab(GameObject root)
        {
            objects.Remove(root);
            changes++;
            foreach (var child in root.transform.children)
            {
                MakePrefab(child.gameObject);
            }
        }

        public static void Clear()
        {
            objects.Clear();
            changes++;
            pendingDestroys.Clear();
            Input.keys = new Switches<KeyCode>();
            XboxCtrlrInput.XCI.Reset();
        }

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.frameCount++;
            // Only Start, Update, LateUpdate and OnDestroy are ever sent in this stub; Unity also
            // sends Awake and OnEnable when a behaviour is created or enabled.
            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            // Physics steps once per frame with the frame's own delta and no FixedUpdate is sent,
            // where Unity steps on a fixed timestep and calls FixedUpdate before each step.
            Physics.Step(deltaTime);
            foreach (var behaviour in Behaviours().Where(b => b.started))
            {
                Call(behaviour, "Update");
            }
            foreach (var behaviour in Behaviours().Where(b => b.started))
            {
                Call(behaviour, "LateUpdate");
            }
            while (pendingDestroys.Count > 0)
            {
                var destroys = pendingDestroys.ToList();
                pendingDestroys.Clear();
                destroys.ForEach(DestroyNow);
            }
        }

        static List<MonoBehaviour> Behaviours() => objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        // calls a behaviour's (private) message method by name; an exception goes to stderr, as to Unity's console
        static void Call(Component component, string message)
        {
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                gameObject.components.ToList().ForEach(DestroyNow);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                Call(component, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
            changes++;
        }
    }
}
