// Stand-in for the Unity engine's objects, components, scene and loop: plain, in-process, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (bool)a || (bool)b ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destruction happens at once, with OnDisable and OnDestroy sent inside the call, unlike
        /// Unity, which defers Destroy to the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject go) go.DestroyTree();
            else if (o is Component c) c.DestroyComponent();
            else o.destroyed = true;
        }

        public static void DestroyImmediate(Object o) => Destroy(o);

        /// <summary>
        /// Only a GameObject is kept here and a component passed in is ignored, unlike Unity, which
        /// keeps the component's whole object.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            if (o is GameObject go) go.keepOnLoad = true;
        }

        public static GameObject Instantiate(GameObject original) => Scene.Clone(original, true, original.name + "(Clone)");

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Scene.Clone(original, false, original.name + "(Clone)");
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            Scene.Add(copy);
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Scene.objects.SelectMany(go => go.components).OfType<T>().Where(c => (bool)c).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool keepOnLoad;

        public GameObject(string name = "New Game Object") : this(name, true) { }

        internal GameObject(string name, bool intoScene)
        {
            this.name = name;
            Add(typeof(Transform), false);
            if (intoScene) Scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public SceneManagement.Scene scene => new SceneManagement.Scene { isLoaded = inScene && !Scene.unloading };

        /// <summary>
        /// This stub adds only a MeshRenderer and a plain Collider, unlike Unity, which adds a
        /// MeshFilter with the primitive's mesh and a collider matching its shape.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Add(type, inScene);

        internal Component Add(Type type, bool wake)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (wake) { c.Send("Awake"); c.Send("OnEnable"); }
            return c;
        }

        public T GetComponent<T>() => components.Where(c => (bool)c).OfType<T>().FirstOrDefault();
        /// <summary>
        /// includeInactive is ignored, since nothing here can be inactive, so components on the
        /// whole tree are always returned.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.Tree().SelectMany(t => t.gameObject.components).OfType<T>().ToArray();

        internal void DestroyTree()
        {
            transform.SetParent(null);
            foreach (Transform t in transform.Tree().Reverse().ToList())
            {
                foreach (Component c in t.gameObject.components.Skip(1).ToList()) c.DestroyComponent();
                t.destroyed = t.gameObject.destroyed = true;
                Scene.objects.Remove(t.gameObject);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void DestroyComponent()
        {
            if (destroyed) return;
            if (gameObject.inScene) { Send("OnDisable"); Send("OnDestroy"); }
            destroyed = true;
            gameObject.components.Remove(this);
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls one of Unity's messages (private or not, base classes included) if the component has it.</summary>
        internal void Send(string message)
        {
            Type type = GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method != null && !destroyed && gameObject.inScene)
            {
                try { method.Invoke(this, null); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled sends neither OnEnable nor OnDisable here, unlike Unity; it only decides
        /// whether SendAll passes loop messages on.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// This stub matches direct children by name only, unlike Unity, where the name may be a
        /// path through several children such as "a/b".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));

        public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;

        public Vector3 position
        {
            get => parent ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            return Vector3.Scale(new Vector3(1 / s.x, 1 / s.y, 1 / s.z), Quaternion.Inverse(rotation) * (p - position));
        }

        public void GetPositionAndRotation(out Vector3 p, out Quaternion r) { p = position; r = rotation; }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    /// <summary>The one scene: its objects, copies of objects, and its unloading.</summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool unloading;

        internal static void Add(GameObject root)
        {
            List<Transform> tree = root.transform.Tree().ToList();
            foreach (Transform t in tree) { t.gameObject.inScene = true; objects.Add(t.gameObject); }
            foreach (Component c in tree.SelectMany(t => t.gameObject.components).ToList()) c.Send("Awake");
            foreach (Component c in tree.SelectMany(t => t.gameObject.components).ToList()) c.Send("OnEnable");
        }

        /// <summary>Destroys every object not kept with DontDestroyOnLoad, with the scene no longer loaded meanwhile.</summary>
        internal static void Unload()
        {
            unloading = true;
            foreach (GameObject go in objects.Where(o => !o.transform.parent && !o.keepOnLoad).ToList()) Object.Destroy(go);
            unloading = false;
        }

        /// <summary>
        /// Copies an object with its children and components, as Unity does: each component is made anew and its
        /// public fields are copied, those pointing inside the original pointed at the copy.
        /// </summary>
        internal static GameObject Clone(GameObject original, bool intoScene, string name)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original.transform, null, map);
            copy.name = name;
            // Only public instance fields are carried over, unlike Unity, which also copies
            // private fields marked SerializeField.
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(pair.Key);
                        if (value is Object o && map.TryGetValue(o, out Object mapped)) value = mapped;
                        f.SetValue(pair.Value, value);
                    }
            if (intoScene) Add(copy);
            return copy;
        }

        static GameObject Copy(Transform source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.gameObject.name, false);
            map[source.gameObject] = go;
            map[source] = go.transform;
            go.transform.localPosition = source.localPosition;
            go.transform.localRotation = source.localRotation;
            go.transform.localScale = source.localScale;
            go.transform.SetParent(parent, false);
            foreach (Component c in source.gameObject.components.Skip(1))
                map[c] = go.Add(c.GetType(), false);
            foreach (Transform child in source.children) Copy(child, go.transform, map);
            return go;
        }

        internal static void SendAll(string message)
        {
            foreach (Component c in objects.SelectMany(o => o.components).ToList())
                if (!(c is Behaviour b) || b.enabled) c.Send(message);
        }
    }

    /// <summary>The engine loop: a physics step, a frame, or both over some seconds.</summary>
    public static class Engine
    {
        public static void PhysicsStep()
        {
            Time.fixedTime += Time.fixedDeltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            Scene.SendAll("FixedUpdate");
        }

        /// <summary>
        /// No component ever receives Start here, unlike Unity, which calls Start once before a
        /// component's first Update.
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = Time.fixedDeltaTime;
            Scene.SendAll("Update");
            Scene.SendAll("LateUpdate");
        }

        public static void Simulate(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i > 0; i--)
            {
                PhysicsStep();
                Frame();
            }
        }

        public static void UnloadScene() => Scene.Unload();
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime = 0.02f;
        public static float fixedTime;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public bool isLoaded;
    }
}
