// Stand-in for Unity's Java bridge (UnityEngine.AndroidJavaClass and AndroidJavaObject). A Java
// class name resolves to the C# replacement class of the same full name (stubs/Android); static calls
// and fields go to its members by reflection, as the device would run the Java class. A class without
// a replacement throws, as Unity does off Android.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        readonly Type type;

        internal AndroidJavaObject(Type type) { this.type = type; }

        protected static Type Resolve(string className) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
            ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);

        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;

        object Invoke(string name, object[] args)
        {
            var m = type.GetMethods(Any | BindingFlags.Static).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length)
                ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.FullName + "." + name);
            try { return m.Invoke(null, args); }
            catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException.ToString()); }
        }

        object Field(string name)
        {
            var f = type.GetField(name, Any | BindingFlags.Static);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(name, Any | BindingFlags.Static) ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
            return p.GetValue(null);
        }

        static T Convert<T>(object r) =>
            typeof(T) == typeof(AndroidJavaObject) && r != null && !(r is AndroidJavaObject) ? (T)(object)new AndroidJavaObject(r.GetType()) : (T)r;

        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Invoke(methodName, args));
        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);
        public T GetStatic<T>(string fieldName) => Convert<T>(Field(fieldName));
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Resolve(className)) { }
    }
}
