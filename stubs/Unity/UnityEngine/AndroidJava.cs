// Stand-in for Unity's Java bridge: dispatches by reflection onto C# classes named as the Java classes.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A Java object: the C# object whose class has the Java class's full name.</summary>
    public class AndroidJavaObject : IDisposable
    {
        const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        internal readonly Type type;
        internal readonly object obj;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = FindType(className);
            obj = Activator.CreateInstance(type, Unwrap(args));
        }

        internal AndroidJavaObject(Type type, object obj)
        {
            this.type = type;
            this.obj = obj;
        }

        /// <summary>Searches the loaded assemblies, then loads the one named as the Java package.</summary>
        internal static Type FindType(string name)
        {
            return Serializer.FindType(name) ?? Assembly.Load(name.Substring(0, name.LastIndexOf('.'))).GetType(name, true);
        }

        internal static object Invoke(Type type, object target, string name, object[] args, BindingFlags flags)
        {
            object[] a = Unwrap(args);
            MethodInfo m = type.GetMethods(flags).FirstOrDefault(x => x.Name == name && Fits(x.GetParameters(), a));
            if (m == null)
                throw new MissingMethodException(type.FullName, name);
            return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, a, null);
        }

        static bool Fits(ParameterInfo[] p, object[] a)
        {
            return p.Length == a.Length && p.Zip(a, (x, y) => y == null ? !x.ParameterType.IsValueType : x.ParameterType.IsInstanceOfType(y)).All(b => b);
        }

        static object[] Unwrap(object[] args)
        {
            return (args ?? new object[0]).Select(a => a is AndroidJavaObject j ? j.obj : a).ToArray();
        }

        internal static T To<T>(object r)
        {
            if (r is T t)
                return t;
            if (r == null)
                return default;
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(r.GetType(), r);
            return (T)Convert.ChangeType(r, typeof(T));
        }

        public T Call<T>(string methodName, params object[] args) { return To<T>(Invoke(type, obj, methodName, args, Flags)); }

        public void Call(string methodName, params object[] args) { Invoke(type, obj, methodName, args, Flags); }

        public T CallStatic<T>(string methodName, params object[] args) { return To<T>(Invoke(type, null, methodName, args, Flags)); }

        public void CallStatic(string methodName, params object[] args) { Invoke(type, null, methodName, args, Flags); }

        public T Get<T>(string fieldName) { return To<T>(type.GetField(fieldName, Flags).GetValue(obj)); }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it releases the reference to the
        /// Java object.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>A Java class, for static calls.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindType(className), null) { }
    }

    /// <summary>C# side of a Java interface: Java calls reach the subclass's method of the same name.</summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            return AndroidJavaObject.To<AndroidJavaObject>(AndroidJavaObject.Invoke(GetType(), this, methodName, args,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
        }
    }
}
