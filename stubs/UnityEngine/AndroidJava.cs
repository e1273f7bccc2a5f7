// Stand-in for Unity's Java bridge (UnityEngine.AndroidJavaClass and AndroidJavaObject). A Java
// class name resolves to the C# replacement class of the same full name (stubs/Android); calls and
// fields go to its members by reflection, as the device would run the Java class. A class without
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
        readonly object target;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = Resolve(className);
            target = Activator.CreateInstance(type, args);
        }

        internal AndroidJavaObject(Type type, object target) { this.type = type; this.target = target; }

        protected static Type Resolve(string className) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
            ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);

        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;

        object Invoke(string name, object[] args, bool isStatic)
        {
            var flags = Any | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            var m = type.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length)
                ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.FullName + "." + name);
            try { return m.Invoke(isStatic ? null : target, args); }
            catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException.ToString()); }
        }

        object Field(string name, bool isStatic)
        {
            var flags = Any | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            var owner = isStatic ? null : target;
            var f = type.GetField(name, flags);
            if (f != null) return f.GetValue(owner);
            var p = type.GetProperty(name, flags) ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
            return p.GetValue(owner);
        }

        static T Convert<T>(object r) =>
            typeof(T) == typeof(AndroidJavaObject) && r != null && !(r is AndroidJavaObject) ? (T)(object)new AndroidJavaObject(r.GetType(), r) : (T)r;

        public T Call<T>(string methodName, params object[] args) => Convert<T>(Invoke(methodName, args, false));
        public void Call(string methodName, params object[] args) => Invoke(methodName, args, false);
        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Invoke(methodName, args, true));
        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args, true);
        public T Get<T>(string fieldName) => Convert<T>(Field(fieldName, false));
        public T GetStatic<T>(string fieldName) => Convert<T>(Field(fieldName, true));
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Resolve(className), null) { }
    }
}
