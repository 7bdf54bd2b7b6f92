// Stand-in for the Unity engine (not rebuilt): the Java bridge. A Java class name stands for the C# type
// of that full name ("$" for a nested class), reached by reflection; a missing class throws as on a device.
using System;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Unity's AndroidJavaObject implements IDisposable and releases its Java reference on Dispose.
    /// This stub has no Dispose, so a using statement around one does not compile here.
    /// </summary>
    public class AndroidJavaObject
    {
        private const BindingFlags AnyAccess = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions;

        private readonly Type type;
        private readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = FindClass(className);
            instance = Reach(() => Activator.CreateInstance(type, AnyAccess | BindingFlags.Instance, null, Unwrap(args), null));
        }

        internal AndroidJavaObject(Type type, object instance)
        {
            this.type = type;
            this.instance = instance;
        }

        /// <summary>
        /// On an AndroidJavaClass, whose instance is null, Call invokes a static method of the
        /// class here. Unity's AndroidJavaClass.Call instead calls an instance method of the
        /// java.lang.Class object itself.
        /// </summary>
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

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Result<FieldType>(Reach(() => type.InvokeMember(fieldName, BindingFlags.GetField | BindingFlags.Static | BindingFlags.FlattenHierarchy | AnyAccess, null, null, null)));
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
            BindingFlags flags = BindingFlags.InvokeMethod | AnyAccess | (statics ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            return Reach(() => type.InvokeMember(methodName, flags, null, statics ? null : instance, Unwrap(args)));
        }

        private static object Reach(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (Exception e)
            {
                throw new AndroidJavaException(e.GetType().Name + ": " + e.Message, e);
            }
        }

        private static object[] Unwrap(object[] args)
        {
            return args == null ? new object[] { null } : Array.ConvertAll(args, arg => arg is AndroidJavaObject wrapped ? wrapped.instance ?? wrapped.type : arg);
        }

        private static T Result<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(value.GetType(), value) : (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }
    }
}
