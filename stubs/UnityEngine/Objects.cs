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
        internal bool destroyed;
        internal bool dying;

        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object exists)
        {
            return !(exists is null) && !exists.destroyed;
        }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            return x is null || y is null ? !x && !y : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is null ? !this : other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            UnityHost.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            UnityHost.DestroyNow(obj);
        }

        /// <summary>
        /// The body is empty, so this stub does nothing with the target, unlike Unity, which keeps
        /// the object alive when a new scene loads.
        /// </summary>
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

        /// <summary>
        /// Only the getter is overridden here, so setting a component's name writes the component's
        /// own field and leaves the game object's name as it is, unlike Unity, where the
        /// component's name always reads and writes its game object's name.
        /// </summary>
        public override string name
        {
            get { return owner is null ? base.name : owner.name; }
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
                enabledValue = value;
                if (awoken && value)
                {
                    UnityHost.Activate(this);
                }
                else if (awoken)
                {
                    UnityHost.Deactivate(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destroyed || !owner || !owner.activeSelf)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive or destroyed");
                return null;
            }
            return Scheduler.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = Messages.Find(GetType(), methodName, new object[0]);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no method returning IEnumerator on " + GetType().Name);
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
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

        /// <summary>
        /// This stub starts a game object with no components, unlike Unity, which always gives a
        /// new game object a Transform component.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            UnityHost.objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            if (activeSelf == value || destroyed)
            {
                return;
            }
            activeSelf = value;
            foreach (Component component in components.ToArray())
            {
                if (activeSelf != value || component.destroyed)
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
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.owner = this;
            components.Add(component);
            if (activeSelf && !destroyed)
            {
                UnityHost.Activate(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.Find(component => !component.destroyed && type.IsInstanceOfType(component));
        }

        public static GameObject Find(string name)
        {
            return UnityHost.objects.Find(go => go.activeSelf && go.name == name);
        }

        public void SendMessage(string methodName)
        {
            Deliver(methodName, new object[0]);
        }

        public void SendMessage(string methodName, object value)
        {
            Deliver(methodName, new object[] { value });
        }

        private void Deliver(string methodName, object[] args)
        {
            bool received = false;
            if (activeSelf && !destroyed)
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
                Debug.LogError("SendMessage " + methodName + " has no receiver on '" + name + "'" + (activeSelf ? "" : " (inactive)"));
            }
        }
    }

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
        }
    }

    public class Material : Object
    {
        private int? ownQueue;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            ownQueue = source.ownQueue;
        }

        public Shader shader { get; }

        public int renderQueue
        {
            get { return ownQueue ?? shader.renderQueue; }
            set { ownQueue = value; }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Shader.renderQueue is read-only in Unity and comes from the shader itself, but this stub
        /// lets it be set and starts it at 2000.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    public class TooltipAttribute : PropertyAttribute
    {
        /// <summary>
        /// The tooltip argument is dropped here, unlike Unity, which keeps it in the attribute's
        /// tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class SerializeField : Attribute
    {
    }
}
