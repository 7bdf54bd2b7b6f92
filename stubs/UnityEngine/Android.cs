// Stand-in for the Unity engine (not rebuilt): the Java bridge. A Java class name stands for the C#
// type of the same full name in the loaded assemblies ("$" for a nested class), reached by
// reflection; a class that is not there throws as a missing class would on a device.
using System;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }

        public AndroidJavaException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        private const BindingFlags AnyAccess = BindingFlags.Public | BindingFlags.NonPublic;

        private readonly Type type;
        private readonly object instance;

        /// <summary>Creates an instance of the class with the constructor that takes these arguments.</summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            type = FindClass(className);
            object[] values = Unwrap(args);
            ConstructorInfo constructor = (ConstructorInfo)Pick(type.GetConstructors(BindingFlags.Instance | AnyAccess), values);
            if (constructor == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + values.Length + " argument(s)");
            }
            try
            {
                instance = constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, Convert(constructor, values), null);
            }
            catch (Exception e)
            {
                throw new AndroidJavaException(e.GetType().Name + ": " + e.Message, e);
            }
        }

        internal AndroidJavaObject(Type type, object instance)
        {
            this.type = type;
            this.instance = instance;
        }

        /// <summary>The C# object this stands for (null for a class).</summary>
        public object Target
        {
            get { return instance; }
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(instance == null, methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Result<ReturnType>(Invoke(instance == null, methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(true, methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Result<ReturnType>(Invoke(true, methodName, args));
        }

        /// <summary>A static field or property.</summary>
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            BindingFlags flags = BindingFlags.Static | AnyAccess | BindingFlags.FlattenHierarchy;
            FieldInfo field = type.GetField(fieldName, flags);
            if (field != null)
            {
                return Result<FieldType>(field.GetValue(null));
            }
            PropertyInfo property = type.GetProperty(fieldName, flags);
            if (property == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field '" + fieldName + "' in " + type.FullName);
            }
            try
            {
                return Result<FieldType>(property.GetValue(null));
            }
            catch (TargetInvocationException e)
            {
                throw new AndroidJavaException(e.InnerException.GetType().Name + ": " + e.InnerException.Message, e.InnerException);
            }
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return instance == null ? type.FullName : instance.ToString();
        }

        internal static Type FindClass(string className)
        {
            Type found = Resources.FindType(className.Replace('/', '.').Replace('$', '+'));
            if (found == null)
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
            return found;
        }

        private object Invoke(bool statics, string methodName, object[] args)
        {
            object[] values = Unwrap(args);
            BindingFlags flags = AnyAccess | (statics ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            MethodInfo method = (MethodInfo)Pick(Array.FindAll(type.GetMethods(flags), m => m.Name == methodName), values);
            if (method == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (statics ? "static " : "") + "method '" + methodName
                    + "' taking " + values.Length + " argument(s) in " + type.FullName);
            }
            try
            {
                return method.Invoke(statics ? null : instance, BindingFlags.DoNotWrapExceptions, null, Convert(method, values), null);
            }
            catch (Exception e)
            {
                throw new AndroidJavaException(e.GetType().Name + ": " + e.Message, e);
            }
        }

        private static object[] Unwrap(object[] args)
        {
            if (args == null)
            {
                return new object[] { null };
            }
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = args[i] is AndroidJavaObject wrapped ? (wrapped.instance ?? wrapped.type) : args[i];
            }
            return values;
        }

        /// <summary>The method with that many parameters that take the values: as they are first, then after a conversion.</summary>
        private static MethodBase Pick(MethodBase[] methods, object[] values)
        {
            MethodBase convertible = null;
            foreach (MethodBase method in methods)
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != values.Length)
                {
                    continue;
                }
                bool exact = true;
                bool possible = true;
                for (int i = 0; i < values.Length && possible; i++)
                {
                    Type p = parameters[i].ParameterType;
                    object v = values[i];
                    if (v == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(v))
                    {
                        continue;
                    }
                    exact = false;
                    possible = CanConvert(v, p);
                }
                if (exact)
                {
                    return method;
                }
                if (possible && convertible == null)
                {
                    convertible = method;
                }
            }
            return convertible;
        }

        private static bool CanConvert(object value, Type target)
        {
            if (value == null)
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(target) && value is Delegate)
            {
                return true;
            }
            Type t = Nullable.GetUnderlyingType(target) ?? target;
            return (t.IsPrimitive || t.IsEnum || t == typeof(decimal)) && value is IConvertible && !(value is string);
        }

        private static object[] Convert(MethodBase method, object[] values)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] converted = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                Type p = parameters[i].ParameterType;
                object v = values[i];
                if (v == null || p.IsInstanceOfType(v))
                {
                    converted[i] = v;
                }
                else if (v is Delegate del)
                {
                    converted[i] = Delegate.CreateDelegate(p, del.Target, del.Method);
                }
                else
                {
                    Type t = Nullable.GetUnderlyingType(p) ?? p;
                    converted[i] = t.IsEnum ? Enum.ToObject(t, v) : System.Convert.ChangeType(v, t);
                }
            }
            return converted;
        }

        /// <summary>An AndroidJavaObject result type gets the value wrapped (null stays null); others are cast or converted.</summary>
        private static T Result<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) && !(value is AndroidJavaObject))
            {
                object wrapped = typeof(T) == typeof(AndroidJavaClass)
                    ? new AndroidJavaClass(value as Type ?? value.GetType())
                    : new AndroidJavaObject(value.GetType(), value);
                return (T)wrapped;
            }
            if (value is T same)
            {
                return same;
            }
            return (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }

    /// <summary>Stands for the class itself: calls reach its statics.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }

        internal AndroidJavaClass(Type type) : base(type, null)
        {
        }
    }
}
