// Stand-in for Java.Lang (Object with the Xamarin value conversions, JavaSystem, and the types the app's aliases name).
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        readonly object value;

        public Object() { }
        /// <summary>
        /// The handle and ownership are ignored here; Xamarin's constructor wraps the given JNI
        /// reference as this object's Java peer.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        Object(object value) { this.value = value; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here; in Xamarin it releases the reference to the Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public override string ToString() => value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();
        public override bool Equals(object obj) => value != null ? obj is Object o && value.Equals(o.value) : base.Equals(obj);
        public override int GetHashCode() => value != null ? value.GetHashCode() : base.GetHashCode();

        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public static explicit operator int(Object o) => Convert.ToInt32(o.value);
    }

    public static class JavaSystem
    {
        /// <summary>
        /// Runs a .NET collection here; Xamarin calls java.lang.System.gc() on the Java VM.
        /// </summary>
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
