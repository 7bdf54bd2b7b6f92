// Stand-in for the Unity engine (not rebuilt): objects, components, game objects and their
// messages, the renderer/material/shader trio, and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;
        internal bool dying;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal static bool Alive(Object obj)
        {
            return !(obj is null) && !obj.destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return Alive(exists);
        }

        /// <summary>A destroyed object equals null, as in Unity.</summary>
        public static bool operator ==(Object x, Object y)
        {
            if (x is null && y is null)
            {
                return true;
            }
            if (y is null)
            {
                return !Alive(x);
            }
            if (x is null)
            {
                return !Alive(y);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return this == null;
            }
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Takes effect at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            UnityHost.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            UnityHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public override string name
        {
            get { return owner is null ? base.name : owner.name; }
            set
            {
                if (owner is null)
                {
                    base.name = value;
                }
                else
                {
                    owner.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return owner is null ? default(T) : owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner is null ? null : owner.GetComponent(type);
        }

        public void SendMessage(string methodName)
        {
            owner.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            owner.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;
        internal bool enableSent;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (owner is null || destroyed || !owner.activeSelf || !awoken)
                {
                    return;
                }
                if (value)
                {
                    UnityHost.Activate(this);
                }
                else
                {
                    UnityHost.Deactivate(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && !destroyed && !(owner is null) && owner.activeSelf; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (!CanRunCoroutines())
            {
                return null;
            }
            return Scheduler.Start(this, routine);
        }

        /// <summary>Runs the method of that name (private included) that returns an IEnumerator.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            return StartNamed(methodName, new object[0]);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return StartNamed(methodName, new object[] { value });
        }

        public void StopCoroutine(Coroutine routine)
        {
            Scheduler.Stop(routine);
        }

        public void StopAllCoroutines()
        {
            Scheduler.StopOwner(this);
        }

        private Coroutine StartNamed(string methodName, object[] args)
        {
            MethodInfo method = Messages.Find(GetType(), methodName, args);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no method returning IEnumerator on " + GetType().Name);
                return null;
            }
            if (!CanRunCoroutines())
            {
                return null;
            }
            IEnumerator routine;
            try
            {
                routine = (IEnumerator)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
            return routine == null ? null : Scheduler.Start(this, routine);
        }

        private bool CanRunCoroutines()
        {
            if (destroyed || owner is null || owner.destroyed || !owner.activeSelf)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive or destroyed");
                return false;
            }
            return true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(instance, "Awake");
            Messages.Send(instance, "OnEnable");
            return instance;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            UnityHost.Register(this);
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed; }
        }

        /// <summary>Sends OnEnable (and Awake the first time) or OnDisable to the components; deactivating stops their coroutines.</summary>
        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            active = value;
            foreach (Component component in components.ToArray())
            {
                if (active != value || component.destroyed)
                {
                    continue;
                }
                if (value)
                {
                    UnityHost.Activate(component);
                }
                else
                {
                    UnityHost.Deactivate(component);
                    if (component is MonoBehaviour behaviour)
                    {
                        Scheduler.StopOwner(behaviour);
                    }
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Awake runs at once when the object is active, then OnEnable; Start comes before its first Update.</summary>
        public Component AddComponent(Type componentType)
        {
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                throw new ArgumentException("AddComponent needs a concrete Component type, not " + componentType.FullName);
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            if (active && !destroyed)
            {
                UnityHost.Activate(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            Component found = GetComponent(typeof(T));
            return found is null ? default(T) : (T)(object)found;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (!component.destroyed && type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            return UnityHost.FindObject(name);
        }

        public void SendMessage(string methodName)
        {
            Deliver(methodName, new object[0]);
        }

        /// <summary>Reaches every method of that name (private included) on every component: one taking the value, else one taking nothing.</summary>
        public void SendMessage(string methodName, object value)
        {
            Deliver(methodName, new object[] { value });
        }

        private void Deliver(string methodName, object[] args)
        {
            bool received = false;
            if (active && !destroyed)
            {
                foreach (Component component in components.ToArray())
                {
                    if (component.destroyed)
                    {
                        continue;
                    }
                    MethodInfo method = Messages.Find(component.GetType(), methodName, args);
                    object[] used = args;
                    if (method == null && args.Length == 1)
                    {
                        used = new object[0];
                        method = Messages.Find(component.GetType(), methodName, used);
                    }
                    if (method != null)
                    {
                        received = true;
                        Messages.Invoke(component, method, used);
                    }
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver on '" + name + "'" + (active ? "" : " (inactive)"));
            }
        }
    }

    /// <summary>Renderer stand-in: holds materials only.</summary>
    public class Renderer : Component
    {
        private Material shared;
        private Material instance;

        public Material sharedMaterial
        {
            get { return shared; }
            set
            {
                shared = value;
                instance = null;
            }
        }

        /// <summary>The first read makes this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (instance is null)
                {
                    instance = shared is null ? new Material(new Shader()) : new Material(shared);
                    shared = instance;
                }
                return instance;
            }
            set
            {
                shared = value;
                instance = value;
            }
        }
    }

    public class Material : Object
    {
        private int? ownQueue;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "New Material";
        }

        public Material(Material source)
        {
            shader = source.shader;
            ownQueue = source.ownQueue;
            name = source.name + " (Instance)";
        }

        public Shader shader { get; set; }

        /// <summary>Its own value once set, else the shader's.</summary>
        public int renderQueue
        {
            get { return ownQueue ?? (shader is null ? 2000 : shader.renderQueue); }
            set { ownQueue = value; }
        }
    }

    public class Shader : Object
    {
        public int renderQueue { get; set; } = 2000;
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
