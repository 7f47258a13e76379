// Stand-in for Java.Lang (Object with the Xamarin value conversions, JavaSystem, and the types the app's aliases name).
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        static long handles;
        IntPtr handle = new IntPtr(Interlocked.Increment(ref handles));
        readonly object value;

        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { if (handle != IntPtr.Zero) this.handle = handle; }
        Object(object value) { this.value = value; }

        public IntPtr Handle => handle;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { handle = IntPtr.Zero; }

        public override string ToString() => value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();
        public override bool Equals(object obj) => value != null ? obj is Object o && value.Equals(o.value) : base.Equals(obj);
        public override int GetHashCode() => value != null ? value.GetHashCode() : base.GetHashCode();

        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(long value) => new Object(value);
        public static implicit operator Object(float value) => new Object(value);
        public static implicit operator Object(double value) => new Object(value);
        public static implicit operator Object(bool value) => new Object(value);
        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public static explicit operator int(Object o) => Convert.ToInt32(o.value);
        public static explicit operator long(Object o) => Convert.ToInt64(o.value);
        public static explicit operator float(Object o) => Convert.ToSingle(o.value);
        public static explicit operator double(Object o) => Convert.ToDouble(o.value);
        public static explicit operator bool(Object o) => Convert.ToBoolean(o.value);
        public static explicit operator string(Object o) => o?.ToString();
    }

    public static class JavaSystem
    {
        public static void Gc() => GC.Collect();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public sealed class Boolean : Object { }
    public sealed class Float : Object { }
    public class Thread : Object { }
}

// Namespaces that only `using` lines of the app name.
namespace Java.Interop { internal static class CoreNamespace { } }
namespace Java.Util { internal static class CoreNamespace { } }
namespace Java.Util.Concurrent { internal static class CoreNamespace { } }
namespace Java.Nio { internal static class CoreNamespace { } }
namespace Java.Net
{
    // Stand-in for java.net.InetAddress: a name resolves through the device's hosts table (Host.Hosts), then DNS.
    public class InetAddress : Java.Lang.Object
    {
        InetAddress(string address) { HostAddress = address; }
        public string HostAddress { get; }

        public static InetAddress GetByName(string host)
        {
            if (AndroidStandIn.Host.Hosts.TryGetValue(host, out string address)) return new InetAddress(address);
            try { return new InetAddress(System.Net.Dns.GetHostAddresses(host)[0].ToString()); }
            catch (System.Exception e) { throw new UnknownHostException(host + ": " + e.Message); }
        }
    }

    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message) : base(message) { }
    }
}
namespace Java.Security { internal static class CoreNamespace { } }
