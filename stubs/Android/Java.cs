// Stand-in for the Java APIs that Android binds (Java.Lang, Java.IO, Java.Util): only the members
// that the SDK calls, written for this machine, which has no Android.
namespace Java.Lang
{
    public class Object
    {
        public Class Class => new Class(GetType());
    }

    /// <summary>Java reflection, answered by .NET reflection on the stand-in's classes.</summary>
    public class Class
    {
        private readonly System.Type type;

        internal Class(System.Type type)
        {
            this.type = type;
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var method = type.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                && m.GetParameters().Length == (parameterTypes?.Length ?? 0));
            return method == null ? throw new Exception("java.lang.NoSuchMethodException: " + name) : new Reflect.Method(method);
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class UnsupportedOperationException : Exception
    {
        public UnsupportedOperationException(string message) : base(message)
        {
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Lang.Reflect
{
    public class Method
    {
        private readonly System.Reflection.MethodInfo method;

        internal Method(System.Reflection.MethodInfo method)
        {
            this.method = method;
        }

        public object Invoke(object receiver, params object[] args) => method.Invoke(receiver, args);
    }
}

namespace Java.IO
{
    /// <summary>As on Android, this is a Java exception and no System.IO.IOException.</summary>
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    public class UUID
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string text) => new UUID(Guid.Parse(text));

        public override string ToString() => value.ToString();

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }

    public static class Arrays
    {
        /// <summary>As Java's: a range past the end of the original is padded with zeros.</summary>
        public static byte[] CopyOfRange(byte[] original, int from, int to)
        {
            byte[] copy = new byte[to - from];
            Array.Copy(original, from, copy, 0, Math.Min(to, original.Length) - from);
            return copy;
        }
    }
}
