// Stand-in for the Unity engine, not Unity's code: objects, scripts, the frame loop and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Tests only for a null reference, whereas Unity also gives false for a destroyed object.
        /// </summary>
        public static implicit operator bool(Object o) => !(o is null);

        /// <summary>
        /// Copies every instance field of each object in the tree, private or not, and then
        /// activates the clone. Unity copies only serialized fields and keeps the original's active
        /// state.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            List<Transform> tree = ((original as GameObject)?.transform ?? (original as Component).transform).Tree().ToList();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (Object part in tree.SelectMany(t => t.gameObject.components.Append<Object>(t.gameObject)))
            {
                map[part] = RuntimeHelpers.GetUninitializedObject(part.GetType());
            }
            foreach (var pair in map.ToList())
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            Engine.objects.AddRange(tree.Select(t => (GameObject)map[t.gameObject]));
            Transform copy = (Transform)map[tree[0]];
            copy.parent = parent;
            copy.position = position;
            copy.rotation = rotation;
            copy.gameObject.SetActive(true);
            return (T)map[original];
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    field.SetValue(to, Copy(field.GetValue(from), map));
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (map.TryGetValue(value, out object copy))
            {
                return copy;
            }
            if (value is IList list)
            {
                IList copies = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copies.Add(Copy(item, map));
                }
                return copies;
            }
            if (!value.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                return value;
            }
            copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;
    }

    public class GameObject : Object
    {
        public string name;
        public int layer;
        public Transform transform;
        public List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A method that no script has is skipped silently, whereas Unity by default logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>())
            {
                script.GetType().GetMethod(methodName, Engine.Methods)?.Invoke(script, new[] { value });
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent;

        public IEnumerable<Transform> children => Engine.objects.Select(o => o.transform).Where(t => t.parent == this);

        public Transform root => parent ? parent.root : this;

        public Vector3 position
        {
            get { return parent ? parent.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parent ? parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parent ? parent.rotation * localRotation : localRotation; }
            set { localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            // Keeps only the turn about the y axis and ignores value.y, unlike Unity, which points
            // forward along the whole vector.
            set { rotation = Quaternion.Euler(0, MathF.Atan2(value.x, value.z) * 180 / MathF.PI, 0); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(localRotation) * ((parent ? parent.InverseTransformPoint(point) : point) - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        internal IEnumerable<Transform> Tree() => children.SelectMany(child => child.Tree()).Prepend(this);
    }

    public static class Engine
    {
        internal const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public static List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Runs FixedUpdate exactly once per frame with a fixed deltaTime, whereas Unity runs it
        /// zero or more times to keep pace with real time.
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            while (Run("Awake", script => !script.awoken, script => script.awoken = true) | Run("Start", script => script.awoken && !script.started, script => script.started = true))
            {
            }
            if (Time.timeScale > 0)
            {
                Run("FixedUpdate", script => script.started);
                Physics.Step();
            }
            Run("Update", script => script.started);
        }

        static bool Run(string method, Func<MonoBehaviour, bool> due, Action<MonoBehaviour> mark = null)
        {
            bool ran = false;
            foreach (MonoBehaviour script in objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                if (script.gameObject.activeInHierarchy && due(script))
                {
                    mark?.Invoke(script);
                    script.GetType().GetMethod(method, Methods)?.Invoke(script, null);
                    ran = true;
                }
            }
            return ran;
        }
    }

    public static class Time
    {
        public static float timeScale = 1, deltaTime, fixedDeltaTime = 0.02f, time;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }

    public class SerializeField : Attribute
    {
    }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}
